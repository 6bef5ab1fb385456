/*
 * Turns a touch sequence into a hold, a single press or a double press, each raised as a
 * UnityEvent through an overridable hook. The cancelPress flag links the holding and press
 * handlers and is cleared when the touch ends. A single press is raised only after a 0.25 s delay,
 * so a second tap can still turn it into a double press.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL {
    public class GridObjectInput : MonoBehaviour, ITouchable {

        [SerializeField] private Transform middlePoint;

        [SerializeField] private TouchableEvents[] touchableEvents;

        [SerializeField] private float lookAtZoomPercentage;

        private float startTouchTime;
        private float lastPressTime;

        private bool cancelPress;

        private Coroutine invokePressRoutine;

        public UnityEvent onHold {
            get;
            private set;
        } = new UnityEvent();

        public UnityEvent onPressed {
            get;
            private set;
        } = new UnityEvent();

        public UnityEvent onDoublePressed {
            get;
            private set;
        } = new UnityEvent();

        void Start() {
            for (int i = 0; i < touchableEvents.Length; i++) {
                touchableEvents[i].Do_AddListeningForInterface(this);
            }
        }
        public void Input_OnStartTouch(Vector3 worldPosition) {
            // Stopping the pending delayed press here is what keeps a second quick tap from also
            // firing the first single press.
            if (invokePressRoutine != null) {
                StopCoroutine(invokePressRoutine);
            }

            startTouchTime = Time.time;
        }
        public void Input_OnHolding() {
            if (cancelPress) {
                return;
            }

            // Example: touch starts at 3.0 s, so the hold fires on the first holding call at or
            // after 4.0 s, and only once per touch.
            if (Time.time - startTouchTime >= 1.0f) {
                cancelPress = true;
                on_ObjectHold();
            }
        }
        public void Input_OnPressed() {
            if (cancelPress) {
                // The release that ends a hold clears the flag and raises no press.
                cancelPress = false;
                return;
            }

            if (Time.time - lastPressTime < 0.25f) {
                // Zeroing the last press time means a third quick tap starts a new pair rather
                // than pairing with the second.
                lastPressTime = 0.0f;
                on_ObjectDoubleTap();
                return;
            }

            lastPressTime = Time.time;

            // Fires 0.25 s later unless the next touch start stops this coroutine first.
            invokePressRoutine = StartCoroutine(Coroutines.InvokeAction(
                0.25f, 
                on_ObjectPressed));
        }
        public void Input_OnEndTouch() {
            cancelPress = false;
        }

        protected virtual void on_ObjectHold() {
            onHold?.Invoke();
        }
        protected virtual void on_ObjectDoubleTap() {
            onDoublePressed?.Invoke();
        }
        protected virtual void on_ObjectPressed() {
            onPressed?.Invoke();
        }
    }
}
