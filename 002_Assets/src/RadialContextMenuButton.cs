/*
 * A single radial menu button that forwards presses to one subscribed callback, shows at most one
 * coloured exclamation mark, and animates that mark and its own spawn. Do_SpawnButton fades and
 * slides the button in. A new spawn or a disable cancels any spawn still running, through
 * cancelToken.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MiriNor;

namespace SELTAVEL
{
    public class RadialContextMenuButton : MonoBehaviour
    {
        [SerializeField]private MH_Interactable button;

        [SerializeField]private CanvasGroup canvasGroup;
        [SerializeField]private RectTransform moveRectT;
        [SerializeField]private Image iconImage;

        [SerializeField]private RectTransform exclemationAnimAnchor;
        [SerializeField]private GameObject blueExclemationIcon;
        [SerializeField]private GameObject yellowExclemationIcon;
        [SerializeField]private GameObject orangeExclemationIcon;
        [SerializeField]private GameObject redExclemationIcon;

        private Action onPressed;
        private AwaitableCancelToken cancelToken = new AwaitableCancelToken();
        private Vector2 exclemationIconPosition;
        private Vector3 exclemationIconScale = Vector3.one;

        private void Awake()
        {
            button.onInteracted.AddListener(on_ButtonPressed);
        }

        private void OnDisable()
        {
            cancelToken.Do_Cancel();
        }

        /// <summary>
        /// The mark bobs 16 units and pulses between 80% and full size with
        /// RhythmManager.BounceCount; Mathf.Lerp clamps that value to 0..1.
        /// </summary>
        private void Update()
        {
            exclemationIconPosition.y = Mathf.Lerp(-8f, 8f, RhythmManager.BounceCount);
            exclemationAnimAnchor.anchoredPosition = exclemationIconPosition;

            exclemationIconScale.x = Mathf.Lerp(0.8f, 1f, RhythmManager.BounceCount);
            exclemationIconScale.y = exclemationIconScale.x;
            exclemationAnimAnchor.localScale = exclemationIconScale;
        }

        /// <summary>
        /// Replaces any earlier callback, since only one subscriber is kept.
        /// </summary>
        public void Do_Subscribe(Action onPressed)
        {
            this.onPressed = onPressed;
        }

        public void Do_Enable()
        {
            gameObject.SetActive(true);
        }

        public void Do_Enable(bool enable)
        {
            gameObject.SetActive(enable);
        }

        public void Do_SetIcon(Sprite icon)
        {
            iconImage.sprite = icon;
        }

        /// <summary>
        /// NONE, or any state without an icon here, hides all four marks.
        /// </summary>
        public void Do_SetExclemationState(ExclemationState state)
        {
            blueExclemationIcon.SetActive(state == ExclemationState.Blue);
            yellowExclemationIcon.SetActive(state == ExclemationState.Yellow);
            orangeExclemationIcon.SetActive(state == ExclemationState.Orange);
            redExclemationIcon.SetActive(state == ExclemationState.Red);
        }

        public async void Do_SpawnButton(Vector3 position, float delay)
        {
            // The target world position is set first so its anchored position can be read as the
            // end point. The slide then starts from anchored zero.
            moveRectT.position = position;

            canvasGroup.alpha = 0f;
            Vector2 startPos = Vector2.zero;
            Vector2 endPos = moveRectT.anchoredPosition;

            this.cancelToken.Do_Cancel();
            this.cancelToken = new AwaitableCancelToken();
            // Kept in a local so that after the delay this call checks its own token, not one a
            // later spawn has put in the field.
            AwaitableCancelToken cancelToken = this.cancelToken;

            await Awaitable.WaitForSecondsAsync(delay);

            if(cancelToken.Get_IsCancelled()) { return; }

            await Awaitables.Do_Lerp((float lerp) =>
            {
                canvasGroup.alpha = lerp;
                // The unclamped lerp keeps easeOutBack's overshoot instead of cutting it off at
                // the end point.
                moveRectT.anchoredPosition = Vector2.LerpUnclamped(startPos, endPos, lerp);
            }, 0.5f, EaseType.easeOutBack, CalculateType.Slope, cancelToken);
        }

        private void on_ButtonPressed()
        {
            onPressed?.Invoke();
        }
    }
}
