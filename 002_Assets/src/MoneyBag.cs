/*
 * Shows a bag whose visibility, size and exclamation icon follow a money amount. Presses are
 * forwarded to one subscribed callback. Every frame, the animation anchor is scaled from the
 * shared rhythm bounce value.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SELTAVEL {
    public class MoneyBag : MonoBehaviour, MiriNor.ITouchable {
        [SerializeField] private MiriNor.TouchableEvents touchableEvents;
        [SerializeField] private Vector2Int scaleRanges = new Vector2Int(20, 200);
        [SerializeField] private ExclemationIcon exclemationIcon;
        [SerializeField] private Transform model;
        [SerializeField] private Transform animationAnchor;
        [SerializeField] private float maxScale = 1.5f;
        private readonly Vector3 minAnimScale = new Vector3(1, 1, 1);
        private readonly Vector3 maxAnimScale = new Vector3(0.8f, 1.5f, 0.8f);
        private Action onPressed;

        private void Awake() {
            // Registering here routes touch input to the Input_ methods below.
            touchableEvents.Do_AddListeningForInterface(this);
        }

        public void Do_Subscribe(Instance_Building building, Action onPressed) {
            if(building != null) {
                building.ExcIcon.Do_AddSubIcon(exclemationIcon);
            }

            // Each call replaces the previous callback, so only the latest subscriber is notified.
            this.onPressed = onPressed;
        }

        public void Do_SetMoneyBag(int amount) {
            bool hasMoney = amount > 0;

            // Zero or negative amounts hide the whole object.
            gameObject.SetActive(hasMoney);
            // The model scale is remapped from the amount range in scaleRanges onto a scale
            // between one and maxScale on every axis.
            model.localScale = MiriNor.FrankMath.Remap(scaleRanges.x, scaleRanges.y, Vector3.one, new Vector3(maxScale, maxScale, maxScale), amount);

            exclemationIcon.Do_SetExclemationState(amount == 0 ? ExclemationState.None : ExclemationState.Action);
        }

        public void Input_OnPressed() {
            onPressed?.Invoke();
        }

        public void Input_OnHolding() {}
        public void Input_OnStartTouch(Vector3 worldPosition) {}
        public void Input_OnEndTouch() {}

        private IEnumerator routine_Animation() {
            Vector3 minScale = Vector3.one;
            Vector3 maxScale = new Vector3(0.9f, 1.4f, 0.9f);
            float time = 1;
            WaitForSeconds wait = new WaitForSeconds(0.3f);

            while(true) {
                yield return StartCoroutine(MiriNor.Coroutines.LocalScaleLerp(animationAnchor, minScale, maxScale, time, MiriNor.EaseType.Linear, MiriNor.CalculateType.TimeDelta, null));
                yield return wait;
                yield return StartCoroutine(MiriNor.Coroutines.LocalScaleLerp(animationAnchor, maxScale, minScale, time, MiriNor.EaseType.Linear, MiriNor.CalculateType.TimeDelta, null));
                yield return wait;
            }
        }

        private float bounceCount;

        private void Update() {
            bounceCount = RhythmManager.BounceCount;
            // Vector3.Lerp clamps its factor, so a bounce value of 0 gives (1,1,1), 0.5 gives
            // (0.9,1.25,0.9), and anything at or past 1 gives (0.8,1.5,0.8).
            animationAnchor.localScale = Vector3.Lerp(minAnimScale, maxAnimScale, bounceCount);
        }
    }
}
