/*
 * Slides a start panel up and down by animating the top anchor of a RectTransform between 0 and 1.
 * Showing activates the object before the slide starts. An animated hide deactivates it once the
 * slide reaches 0, while an instant hide snaps to 0 and deactivates at once.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Computer_Start : MonoBehaviour
    {
		#region INSPECTOR FIELDS
		[SerializeField] private RectTransform moveRectT;
		#endregion //INSPECTOR FIELDS
		#region FIELDS
		private bool isShowing = false;
		private Coroutine moveRoutine = null;
		#endregion //FIELDS
		#region METHODS
		public void Do_ToggleShow()
		{
			if (isShowing) Do_Hide(false);
			else Do_Show();
		}
		public void Do_Show()
		{
			if (isShowing) return;
			if (moveRoutine != null) StopCoroutine(moveRoutine);
			isShowing = true;
			gameObject.SetActive(true);
			// The duration scales with the remaining distance, 0.4 for a full open; e.g. from 0.25
			// it is 0.75 * 0.4 = 0.3. The opening slide steps in FixedUpdate.
			moveRoutine = StartCoroutine(Coroutines.FloatLerp(do_SetOffset, moveRectT.anchorMax.y, 1f, (1f - moveRectT.anchorMax.y) * 0.4f, EaseType.EaseInOut, CalculateType.FixedUpdate));
		}
		public void Do_Hide(bool instant)
		{
			if (instant)
			{
				if (moveRoutine != null) StopCoroutine(moveRoutine);
				do_SetOffset(0f);
				isShowing = false;
				gameObject.SetActive(false);
				return;
			}
			if(!isShowing) return;
			if (moveRoutine != null) StopCoroutine(moveRoutine);
			isShowing = false;
			// Closing is twice as fast per unit, 0.2 for the full height, and deactivation waits
			// until the slide has finished.
			moveRoutine = StartCoroutine(Coroutines.FloatLerp(do_SetOffset, moveRectT.anchorMax.y, 0f, moveRectT.anchorMax.y * 0.2f, EaseType.EaseOut, CalculateType.LateUpdate, () =>
			{
				gameObject.SetActive(false);
			}));
		}
		private void do_SetOffset(float f)
		{
			moveRectT.anchorMax = new Vector2(moveRectT.anchorMax.x, f);
			// Setting offsetMax.y to zero keeps the panel's top edge exactly on the moving anchor.
			moveRectT.offsetMax = new Vector2(moveRectT.offsetMax.x, 0f);
		}
		#endregion //METHODS
    }
}
