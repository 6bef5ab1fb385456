/*
 * Adds a sliding fill to the toggle. Each state change drives one value toward 1 when selected or
 * 0 when not. That value sets the fill of two complementary masks and, when useHandle is on, the
 * handle's horizontal position. The last value is stored, so a slide that is interrupted continues
 * from where it stopped.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using NaughtyAttributes;

namespace MiriNor
{
	public class MH_SliderToggle : MH_Toggle
	{
		[Header("Slider Toggle")]
		[SerializeField] private UnityEngine.UI.Image leftMask;
        [SerializeField] private UnityEngine.UI.Image rightMask;
		[Space]
		[SerializeField] private bool useHandle;
		[ShowIf("useHandle")][SerializeField] private RectTransform thisRectT;
		[ShowIf("useHandle")][SerializeField] private RectTransform handleRectT;
		[Space]
		[SerializeField] private float slideTime = 0.5f;
		[SerializeField] private EaseType slideEaseType = EaseType.EaseOut;
		[SerializeField] private CalculateType slideCalculateType = CalculateType.Cubic;

		private float lerpValue;
		private Coroutine routine;


		protected override void do_SetSelectedState(bool instant)
		{
			base.do_SetSelectedState(instant);

			// Stops any slide in progress so that two coroutines never write lerpValue at once.
			if (routine != null) StopCoroutine(routine);

			float goal = IsSelected ? 1 : 0;

			if (instant) do_LerpSlider(goal);
			else routine = StartCoroutine(Coroutines.FloatLerp(do_LerpSlider, lerpValue, goal, slideTime, slideEaseType, slideCalculateType));
		}
		private void do_LerpSlider(float l)
		{
			lerpValue = l;

			leftMask.fillAmount = lerpValue;
			rightMask.fillAmount = 1f - lerpValue;

			if (!useHandle) return;

			// Keeps the handle's centre inside the track; for example, a track of 100 and a handle
			// of 20 give centres from 10 to 90.
			float leftX = handleRectT.rect.width * 0.5f;
			float rightX = thisRectT.rect.width;

			float pos = Mathf.LerpUnclamped(leftX, rightX - leftX, lerpValue);
			// Shifts the value by the track width times the handle's pivot x; with pivot 0.5 and
			// width 100, a left-edge value of 10 becomes -40.
			pos -= rightX * handleRectT.pivot.x;

			handleRectT.anchoredPosition = new Vector2(pos, handleRectT.anchoredPosition.y);
		}
	}
}
