/*
 * Scrolls a ScrollRect to its bottom over half a second, and restarts the animation when asked
 * again while one is running.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp.Components
{
    public class ScrollDownButton : MonoBehaviour
    {
        [SerializeField, Required] private ScrollRect scrollRect;

        private Coroutine animationCoroutine;

        public void ScrollToBottom()
        {
            // Stops a running animation first, so two coroutines never write the position at the
            // same time.
            if (animationCoroutine != null)
                StopCoroutine(animationCoroutine);

            animationCoroutine = StartCoroutine(AnimateScrollToBottom());
        }

        private IEnumerator AnimateScrollToBottom()
        {
            if (scrollRect == null)
            {
                Debug.LogError("ScrollRect is not assigned.");
                yield break;
            }

            float duration = 0.5f; // duration of the scroll animation
            float elapsedTime = 0f;
            float startPosition = scrollRect.verticalNormalizedPosition;

            while (elapsedTime < duration)
            {
                // Uses scaled time, so with Time.timeScale at 0 the position never moves and the
                // loop keeps waiting.
                elapsedTime += Time.deltaTime;
                // Example: with a start of 0.8, after 0.25 s t is 0.5 and the position is 0.4.
                float t = Mathf.Clamp01(elapsedTime / duration);
                scrollRect.verticalNormalizedPosition = Mathf.Lerp(startPosition, 0f, t); // 0 = bottom
                yield return null;
            }

            scrollRect.verticalNormalizedPosition = 0f; // Ensure it's at the bottom
        }
    }
}
