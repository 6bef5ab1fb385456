/*
 * Runs eased UI animations. Animate is a coroutine that advances a progress value from 0 to 1 each
 * frame and passes it to every supplied callback. The Lerp helpers build such callbacks, which set
 * the scale or color of a UI element from that value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SELTAVEL.PortfolioApp
{
    /// <summary>
    /// Utility class for various animations
    /// </summary>
    public static class AnimationUtility
    {
        /// <summary>
        /// Coroutine used to animate over time using the provided animationActions as callback
        /// </summary>
        public static IEnumerator Animate(float duration, params Action<float>[] animationActions)
        {
            // With a duration of zero or less the loop never runs, and no callback is invoked.
            float elapsedTime = 0f;

            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                // Clamping makes the last step pass exactly 1, so the targets are reached even
                // when the final frame overshoots the duration.
                float t = Mathf.Clamp01(elapsedTime / duration);
                // The curve has flat ends: 0 stays 0, 0.5 stays 0.5 and 1 stays 1, with a slow
                // start and finish.
                t = AnimationCurve.EaseInOut(0, 0, 1, 1).Evaluate(t);

                foreach (var method in animationActions)
                {
                    method?.Invoke(t);
                }

                yield return new WaitForEndOfFrame();
            }
        }

        public static Action<float> LerpScale(RectTransform r, Vector3 start, Vector3 end)
        {
            return t => r.localScale = Vector3.Lerp(start, end, t);
        }

        public static Action<float> LerpScale(RectTransform r, Vector3 end)
        {
            // The start value is read when the callback is built, not when the animation begins,
            // and the same holds for the other single-target overloads.
            var start = r.localScale;
            return t => r.localScale = Vector3.Lerp(start, end, t);
        }

        public static Action<float> LerpColor(UnityEngine.UI.Image image, Color start, Color end)
        {
            return t => image.color = Color.Lerp(start, end, t);
        }

        public static Action<float> LerpColor(UnityEngine.UI.Image image, Color end)
        {
            var start = image.color;
            return t => image.color = Color.Lerp(start, end, t);
        }

        public static Action<float> LerpTextColor(TextMeshProUGUI text, Color start, Color end)
        {
            return t => text.color = Color.Lerp(start, end, t);
        }

        public static Action<float> LerpTextColor(TextMeshProUGUI text, Color end)
        {
            var start = text.color;
            return t => text.color = Color.Lerp(start, end, t);
        }
    }
}
