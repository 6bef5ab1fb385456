/*
 * Base class for computer screens that fade and scale in and out. Show and hide set an active flag
 * and call a before-hook. They then either jump straight to the end state or run a smoothed lerp
 * whose duration depends on how far the alpha still has to travel, and call an after-hook at the
 * end. The base hooks activate the object before showing and deactivate it after hiding;
 * subclasses override them to load their content.
 */
using UnityEngine;

using MiriNor;

namespace SELTAVEL
{
	public class Computer_Screen : MonoBehaviour
	{
		private static readonly Vector3 minScale = new Vector3(0.9f, 0.9f, 1f);
		private static readonly Vector3 maxScale = Vector3.one;
		#region INSPECTOR FIELDS
		[Header("Screen"), SerializeField] private ComputerProgram program;
		[SerializeField] private CanvasGroup fadeCanvasGroup;
		[SerializeField] private Transform scaleTransform;
		[SerializeField] private MH_Button[] openButtons, closeButtons;
		#endregion //INSPECTOR FIELDS
		#region FIELDS
		/// <summary>
		/// Holds the target state rather than the visible one. It flips at the start of a
		/// transition, so a second animated call in the same direction is ignored.
		/// </summary>
		private bool isScreenActive = false;
		private Coroutine routine = null;
		#endregion //FIELDS
		#region PROPERTIES
		public ComputerProgram Program => program;
		#endregion
		#region UNITY METHODS
		protected virtual void Awake()
		{
			// Every open button shows and every close button hides this screen with an animated
			// transition.
			for (int i = 0; i < openButtons.Length; i++) openButtons[i].onInteracted.AddListener(on_OpenButton);
			for (int i = 0; i < closeButtons.Length; i++) closeButtons[i].onInteracted.AddListener(on_CloseButton);
		}
		#endregion //UNITY METHODS
		#region METHODS
		public void Do_ShowScreen(bool instant)
		{
			// Instant changes skip the already-active check, so the hooks run again even if the
			// screen is already in that state.
			if (instant)
			{
				do_StopRoutine();
				isScreenActive = true;
				on_BeforeShow();
				do_Lerp(1f);
				on_AfterShow();
			}
			else
			{
				if (isScreenActive) return;
				do_StopRoutine();
				isScreenActive = true;
				on_BeforeShow();
				// The duration is 0.2 for a full fade and proportionally shorter for a partial
				// one; e.g. starting at alpha 0.5 gives (1 - 0.5) * 0.2 = 0.1.
				routine = StartCoroutine(Coroutines.FloatLerp(do_Lerp, fadeCanvasGroup.alpha, 1f, (1f - fadeCanvasGroup.alpha) * 0.2f, EaseType.SmoothStep, CalculateType.LateUpdate, on_AfterShow));
			}
		}
		public void Do_HideScreen(bool instant)
		{
			if (instant)
			{
				do_StopRoutine();
				isScreenActive = false;
				on_BeforeHide();
				do_Lerp(0f);
				on_AfterHide();
			}
			else
			{
				if (!isScreenActive) return;
				do_StopRoutine();
				isScreenActive = false;
				on_BeforeHide();
				routine = StartCoroutine(Coroutines.FloatLerp(do_Lerp, fadeCanvasGroup.alpha, 0f, fadeCanvasGroup.alpha * 0.2f, EaseType.SmoothStep, CalculateType.LateUpdate, on_AfterHide));
			}
		}
		public void Do_ShowScreen(bool show, bool instant)
		{
			if (show) Do_ShowScreen(instant);
			else Do_HideScreen(instant);
		}
		public void Do_ToggleScreen(bool instant)
		{
			if (isScreenActive) Do_HideScreen(instant);
			else Do_ShowScreen(instant);
		}
		#endregion //METHODS
		#region PRIVATE METHODS
		private void do_Lerp(float lerp)
		{
			// One value drives both effects: at 0 the screen is transparent and scaled to 0.9 on x
			// and y, at 1 it is opaque and full size.
			fadeCanvasGroup.alpha = lerp;
			scaleTransform.localScale = Vector3.Lerp(minScale, maxScale, lerp);
		}
		private void do_StopRoutine()
		{
			if (routine != null) StopCoroutine(routine);
		}
		private void on_OpenButton()
		{
			Do_ShowScreen(false);
		}
		private void on_CloseButton()
		{
			Do_HideScreen(false);
		}
		#endregion //PRIVATE METHODS
		#region PROTECTED METHODS
		protected virtual void on_BeforeShow()
		{
			gameObject.SetActive(true);
		}
		protected virtual void on_AfterShow() { }
		protected virtual void on_BeforeHide() { }
		/// <summary>
		/// Deactivating here also stops any coroutines still running on this object.
		/// </summary>
		protected virtual void on_AfterHide() 
		{
			gameObject.SetActive(false);
		}
		#endregion //PROTECTED METHODS
	}
}
