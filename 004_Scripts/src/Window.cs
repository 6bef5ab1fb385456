/*
 * Base class for windows that a WindowManager opens and closes. The manager registers itself
 * through Do_SetWindow. Do_Animate, Do_PlaySoundEffect and the virtual before/after hooks are
 * available for showing and hiding. A raycast blocker stays on from setup until an animation
 * finishes without being cancelled, so the window only takes input after that. Windows that allow
 * manual closing can close from the close button, or from a press and release both outside
 * windowRectT. Both paths ignore attempts in the first 0.1 seconds after the window is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using MiriNor;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace MiriNor
{
	public class Window : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// Both values are in seconds and are compared against Time.time differences.
		/// </summary>
		private const float doubleClickProtectionTime = 0.1f;
		private const float closeButtonProtectionTime = 0.1f;

		[Header("Window")]
		[SerializeField] private string prefabKey;
		[SerializeField] private bool canBeManuallyClosed;
		[Space]
        [SerializeField] private RectTransform windowRectT;
        [SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private RectTransform animateRectT;
		[SerializeField] private GameObject raycastBlocker;
		[SerializeField] private MH_Interactable closeButton;
        [Space]
        [SerializeField] private SoundEffect openWindowSfx;
        [SerializeField] private SoundEffect closeWindowSfx;
        [SerializeField] private SoundEffect showWindowSfx;
        [SerializeField] private SoundEffect hideWindowSfx;

        /// <summary>
        /// Set only by Do_SetWindow; do_CloseWindow needs it to be set before any close can happen.
        /// </summary>
        protected WindowManager manager;
        /// <summary>
        /// Time.time at the last OnEnable; close attempts within closeButtonProtectionTime of it
        /// are ignored, so a click that lands just as the window appears does not close it.
        /// </summary>
        private float enableTime;
        private bool isPointerDown;


		protected virtual void Awake()
        {
			do_SetCloseButton();
        }

        protected virtual void OnEnable()
        {
            enableTime = Time.time;
        }

        public bool Get_IsMatch(string prefabKey) => this.prefabKey.Equals(prefabKey);

        public void Do_SetWindow(WindowManager manager)
        {
            this.manager = manager;

            // The window starts invisible and blocked until an animation reveals it.
            raycastBlocker.SetActive(true);
			canvasGroup.alpha = 0f;
		}

		public virtual void Do_PrepareWindow() { }

        public void Do_SetAnimateValues(Vector2 position, Vector3 scale, float alpha)
        {
            animateRectT.anchoredPosition = position;
            animateRectT.localScale = scale;
            canvasGroup.alpha = alpha;
        }

        /// <summary>
        /// Activating the object here also runs OnEnable on a hidden window, which resets
        /// enableTime and so restarts the close protection window.
        /// </summary>
        public async Awaitable Do_Animate(float animateTime, EaseType easeType, CalculateType calculateType, Vector2 fromPosition, Vector2 toPosition, Vector3 fromScale, Vector3 toScale, float fromAlpha, float toAlpha, AwaitableCancelToken cancelToken)
        {
            gameObject.SetActive(true);
            raycastBlocker.SetActive(true);

            // blocks through vector2, vector3, and float are sent at once to give the final interpolated values in the same frame.
            // This way, window animations do not use multiple frames to complete and look much smoother
            await Awaitables.Do_RoutineBlocksLerp(animateTime, easeType, calculateType, cancelToken,
                new Vector2RoutineBlock((Vector2 v2) => animateRectT.anchoredPosition = v2, fromPosition, toPosition),
                new Vector3RoutineBlock((Vector3 v3) => animateRectT.localScale = v3, fromScale, toScale),
                new FloatRoutineBlock((float f) => canvasGroup.alpha = f, fromAlpha, toAlpha));

            // A cancelled animation returns with the blocker still on, so the window stays
            // non-interactive until another animation completes.
            if (cancelToken != null && cancelToken.Get_IsCancelled()) return;

            raycastBlocker.SetActive(false);
        }

		public void Do_Destroy() => Destroy(gameObject);

        public void Do_PlaySoundEffect(SoundEffectType soundEffectType)
        {
            SoundEffect soundEffect = null;

            switch(soundEffectType)
            {
                case SoundEffectType.OpenWindow:
                    soundEffect = openWindowSfx;
                    break;
                case SoundEffectType.CloseWindow:
					soundEffect = closeWindowSfx;
					break;
				case SoundEffectType.ShowWindow:
					soundEffect = showWindowSfx;
					break;
				case SoundEffectType.HideWindow:
					soundEffect = hideWindowSfx;
					break;
			}

			// NONE, or a sound field left unassigned, plays nothing.
			soundEffect?.Do_Play();
        }

		public virtual void On_BeforeShow() { }
		public virtual void On_AfterShow() { }

		public virtual void On_BeforeHide() { }
		public virtual void On_AfterHide() { }

		public enum SoundEffectType { NONE = 0, OpenWindow = 1, CloseWindow = 2, ShowWindow = 3, HideWindow = 4 } 


		#region Close Button

		private void do_SetCloseButton()
		{
			if (closeButton == null) return;

			closeButton.onInteracted.AddListener(on_CloseButton);
			// The listener is still added when the button is hidden; on_CloseButton checks
			// canBeManuallyClosed again before closing.
			if (!canBeManuallyClosed) closeButton.gameObject.SetActive(false);
		}
		/// <summary>
		/// Blocks input on the window for doubleClickProtectionTime and then releases it; because
		/// it is async void, callers cannot await it.
		/// </summary>
		protected async void do_DoubleClickProtection()
        {
			raycastBlocker.SetActive(true);
			await Awaitable.WaitForSecondsAsync(doubleClickProtectionTime);
			raycastBlocker.SetActive(false);
		}
		/// <summary>
		/// Virtual so that subclasses can run their own steps around, or instead of, asking the
		/// manager to close.
		/// </summary>
		protected virtual void do_CloseWindow()
		{
			manager.Do_CloseWindow(this);
		}
		
		#endregion



		#region Manual Closing With Background Click

		private void on_CloseButton()
		{
			if (!canBeManuallyClosed) return;
			if (Time.time - enableTime < closeButtonProtectionTime) return;

			do_CloseWindow();
		}
        public void OnPointerDown(PointerEventData eventData)
        {
			if (!canBeManuallyClosed) return;
			if (Time.time - enableTime < closeButtonProtectionTime) return;
			// Presses inside the window's rect are ignored; only presses on the surrounding area
			// arm a close.
			if (RectTransformUtility.RectangleContainsScreenPoint(windowRectT, eventData.position)) return;

			isPointerDown = true;
        }
        public void OnPointerUp(PointerEventData eventData)
        {
			// A close needs a press that was armed earlier and a release that is also outside
			// windowRectT.
			if (!isPointerDown) return;
			if (RectTransformUtility.RectangleContainsScreenPoint(windowRectT, eventData.position)) return;

			isPointerDown = false;
			// Goes through on_CloseButton, so the flag and timing checks run again before closing.
			on_CloseButton();
        }

        #endregion
    }
}
