using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace MiriNor
{
    /// <summary>
    ///  MonoBehaviour that shifts state when clicked
    /// </summary>
    public class MH_InteractableUI : MH_Interactable,
        IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        // --- CONSTANTS

        private bool isCanvasGroupInputEnabled = true;

        /// <summary>
        /// Press squashes to 95% by 90%, release overshoots to 105% by 115%, then the scale settles
        /// at 1. Times are in seconds.
        /// </summary>
        protected Vector3 downScale = new Vector3(.95f, .9f, 1f);
        protected Vector3 upScale = new Vector3(1.05f, 1.15f, 1);
        protected Vector3 defaultScale = Vector3.one;
        protected float toDownTime = .15f;
        protected float toUpTime = .05f;
        protected float toDefaultTime = .15f;

        // --- INSPECTOR

        [SerializeField] protected RectTransform animateAnchor;
        [SerializeField] protected SoundEffect pointerDownSfx;
        [SerializeField] protected SoundEffect pointerUpSfx;
        [SerializeField] protected SoundEffect pointerExitSfx;

        // --- FIELDS

        protected bool isDown;

        // --- COMPONENT FIELDS

        // Coroutines
        protected Coroutine scaleRoutine;

        /// <summary>
        /// NONE plays nothing.
        /// </summary>
        protected enum SoundEffectType
        {
            NONE,
            PointerDown,
            PointerUp,
            PointerExit
        }

        // --- UNITY FUNCTIONS

        private void OnEnable()
        {
            // The cached canvas-group flag is refreshed on every enable, so a change made while
            // the object was inactive is picked up.
            do_CheckCanvasGroup();
        }
        protected virtual void OnDisable()
        {
            // Disabling mid-press would otherwise leave the button stuck in its down scale and
            // color.
            Do_ResetButton();
        }
        /// <summary>
        /// Called by Unity when a canvas group on this object or a parent changes
        /// </summary>
        private void OnCanvasGroupChanged()
        {
            do_CheckCanvasGroup();
        }

        // --- MH_INTERACTABLE OVERRIDE

        public override bool Get_IsInputEnabled(bool excludeSecretInput = false)
        {
            // A non-interactable CanvasGroup blocks input even when the base class allows it.
            return base.Get_IsInputEnabled(excludeSecretInput) && isCanvasGroupInputEnabled;
        }
        public override void Do_ResetButton()
        {
            base.Do_ResetButton();

            isDown = false;

            // Reset coroutine
            if (scaleRoutine != null)
            {
                StopCoroutine(scaleRoutine);
                do_SetSecretInputEnabled(true); // the stopped routine would have given input back
            }

            // Reset transform
            if (animateAnchor != null)
            {
                animateAnchor.localScale = defaultScale;
            }
        }

        // --- LOCAL FUNCTIONS

        /// <summary>
        /// Check if the nearest canvas group allows interaction
        /// </summary>
        private void do_CheckCanvasGroup()
        {
            // Only the nearest group's interactable flag is read. If no group is found, the
            // previous value is kept.
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = GetComponentInParent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    return;
                }
            }

            isCanvasGroupInputEnabled = canvasGroup.interactable;
        }

        protected virtual void do_GoDown(System.Action onComplete)
        {
            do_PlayScaleRoutine(downScale, toDownTime, EaseType.EaseOut, onComplete);
        }
        protected virtual void do_GoUp(System.Action onComplete)
        {
            do_PlayScaleRoutine(upScale, toUpTime, EaseType.EaseOut, onComplete);
        }
        protected virtual void do_GoToDefault(System.Action onComplete)
        {
            do_PlayScaleRoutine(defaultScale, toDefaultTime, EaseType.EaseInOut, onComplete);
        }

        protected virtual void do_PlayScaleRoutine(Vector3 scale, float time, EaseType easeType, System.Action onComplete)
        {
            // Reset coroutine
            if (scaleRoutine != null)
            {
                StopCoroutine(scaleRoutine);
            }

            // Active check
            if (!gameObject.activeInHierarchy)
            {
                // Coroutines cannot start on an inactive object. In that case onComplete is not
                // invoked.
                return;
            }

            if (animateAnchor == null)
            {
                // With nothing to animate, it completes at once, so chained steps such as
                // on_Interacted still run.
                onComplete?.Invoke();
                return;
            }

            // Scale
            scaleRoutine = StartCoroutine(Coroutines.LocalScaleLerp(animateAnchor, scale, time, easeType, CalculateType.Cubic, onComplete));
        }

        protected virtual void do_PlaySoundEffect(SoundEffectType soundEffect)
        {
            switch (soundEffect)
            {
                case SoundEffectType.PointerDown:
                    pointerDownSfx?.Do_Play();
                    break;
                case SoundEffectType.PointerUp:
                    pointerUpSfx?.Do_Play();
                    break;
                case SoundEffectType.PointerExit:
                    pointerExitSfx?.Do_Play();
                    break;
            }
        }

        // --- MH_INTERACTABLE OVERRIDE

        protected override void on_DisableUpdate(bool isDisabled)
        {
            base.on_DisableUpdate(isDisabled);
            if (!isDisabled)
            {
                return;
            }

            // Only a press that is in progress needs undoing.
            if (!isDown)
            {
                return;
            }


            // This may occur if another object disables this one mid-input
            // If this one is mentally left disabled, and buttons aren't being recycled, so it doesn't get reset:
            // 1. Reset state
            // 2. Color and scale back to default
            // 3. Call audio event
            isDown = false;
            do_GoToDefault(null);
            do_PlaySoundEffect(SoundEffectType.PointerExit);
        }

        // --- EVENT SYSTEM

        /// <summary>
        /// UnityEngine.EventSystems.PointerEventData info
        /// http://answers.unity.com/storage/temp/15265-beginners-guide-to-understanding.pdf
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (!Get_IsInputEnabled())
            {
                return;
            }

            // Up and exit act only on presses that started on this button.
            isDown = true;

            // Visual change on Down
            // Pressed: Compress both in color and scale
            do_GoDown(null);
            do_PlaySoundEffect(SoundEffectType.PointerDown);
        }
        /// <summary>
        /// UnityEngine.EventSystems.PointerEventData info
        /// http://answers.unity.com/storage/temp/15265-beginners-guide-to-understanding.pdf
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (!Get_IsInputEnabled())
            {
                return;
            }

            if (!isDown) // Unpressed or already released
            {
                return;
            }

            // Do up check to prevent pointer exit calls not being received when touching and dragging off the button
            if (Mouse.current != null && Mouse.current.leftButton.isPressed)
            {
                OnPointerExit(eventData);
                return;
            }

            foreach (Touch touch in Touch.activeTouches)
            {
                if (touch.isInProgress)
                {
                    OnPointerExit(eventData);
                    return;
                }
            }

            isDown = false;
            do_SetSecretInputEnabled(false); // prevent input from being interrupted during this.do_GoUp()

            // Visual change on Up
            // Released: Expand, then return to default
            do_PlaySoundEffect(SoundEffectType.PointerUp);
            // The sequence is sound, then expand, and only when the expand finishes: settle,
            // restore input, and interact.
            do_GoUp(() =>
            {
                do_GoToDefault(null);
                do_SetSecretInputEnabled(true);
                on_Interacted(); // interaction goes last in case it disables this button in the process
            });
        }
        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (!Get_IsInputEnabled())
            {
                return;
            }

            if (!isDown)
            {
                return;
            }

            isDown = false;

            // Visual change on Up
            // Unpressed: Animated transition from compressed to normal scale and color
            do_GoToDefault(null);
            do_PlaySoundEffect(SoundEffectType.PointerExit);
        }
    }
}
