/*
 * Slides a UI bar between its starting local position and a point half its height lower, and fades
 * an optional back button along with it. Each frame, Update first decides whether the bar should
 * show. It does this either by toggling on clicks outside the bar or by whether the pointer is
 * within the bar's vertical band. It then moves the bar toward the matching position. ForceHide
 * and Show let other components override that state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor.FilmPlayer
{
	public class BottomBar : MonoBehaviour
	{
		private bool show = true;
		[SerializeField]
		private float timeToAnimate = 1;
		[SerializeField]
		private bool clickToShow = true;
		private bool forceHide = false;
		private Vector2 startPosition, hidePosition;
		private float speed = 10;
		private RectTransform rectTransform;
		[SerializeField]
		private Button backButton = null;
		[SerializeField]
		private bool alwaysShowBackButton = false;
		/// <summary>
		/// True once the back button fade for the current state has started; each state change
		/// clears it, so one fade runs per change.
		/// </summary>
		private bool isInAnimation = false;

		public bool ForceHide
		{
			set
			{
				forceHide = value;
			}
		}

		private void Start()
		{
			rectTransform = GetComponent<RectTransform>();
			startPosition = transform.localPosition;
			// Example: a bar 80 high hides 40 below its start.
			hidePosition = new Vector2(transform.localPosition.x, transform.localPosition.y - (rectTransform.sizeDelta.y / 2));
			float distance = Vector3.Distance(startPosition, hidePosition);
			// With that 40 distance and timeToAnimate 1, speed is 40 units per second, so the
			// slide always takes timeToAnimate seconds whatever the bar height.
			speed = distance / timeToAnimate;

			if (alwaysShowBackButton)
			{
				backButton.image.color = Color.white;
			}
		}

		private void Update()
		{
			if (clickToShow)
			{
				if (Input.GetMouseButtonDown(0))
				{
					if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition) == false)
					{
						show = !show;
						isInAnimation = false;
					}
				}
			}
			else
			{
				Vector2 point;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, null, out point);
				// Pinning x to the rect centre makes only the pointer's vertical position count,
				// so hovering anywhere across that band shows the bar.
				point.x = rectTransform.rect.center.x;
				if (rectTransform.rect.Contains(point))
				{
					if (show == false)
					{
						show = true;
						isInAnimation = false;
					}
				}
				else
				{
					if (show == true)
					{
						show = false;
						isInAnimation = false;
					}
				}
			}

			// forceHide sends the bar down the hidden branch whatever show holds.
			if (show && forceHide == false)
			{
				if (backButton != null
					&& isInAnimation == false
					&& alwaysShowBackButton == false)
				{
					StartCoroutine(Coroutines.ColorLerp(backButton.image, Color.white, timeToAnimate, EaseType.Linear, CalculateType.Cubic, null));
					isInAnimation = true;
				}
				transform.localPosition = Vector2.MoveTowards(transform.localPosition, startPosition, speed * Time.deltaTime);
			}
			else
			{
				if (backButton != null
						&& isInAnimation == false
						&& alwaysShowBackButton == false)
				{
					// The hide fade runs over a fixed one second, unlike the show fade, which uses
					// timeToAnimate.
					StartCoroutine(Coroutines.ColorLerp(backButton.image, Color.clear, 1, EaseType.Linear, CalculateType.Cubic, null));
					isInAnimation = true;
				}
				transform.localPosition = Vector2.MoveTowards(transform.localPosition, hidePosition, speed * Time.deltaTime);
			}
		}

		public void Show(bool show)
		{
			this.show = show;
		}
	}
}
