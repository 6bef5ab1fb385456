/*
 * Do_PlaySplash activates the object, sets alpha to zero and starts a fade-in, hold and fade-out
 * coroutine. Either that coroutine's end or Do_SkipSplash reaches do_Finish, which clears the
 * routine, hides the object and reports whether the splash was skipped.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// One splash screen: fades in, shows for a while and fades out; can be skipped.
    /// </summary>
    public class Splash : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup = null;
        [SerializeField] private float fadeInTime = 0.5f;
        [SerializeField] private float showTime = 2f;
        [SerializeField] private float fadeOutTime = 0.5f;

        private Coroutine splashRoutine;
        private Action<bool> onFinished;

        /// <summary>
        /// Plays the splash; onFinished tells whether it was skipped
        /// </summary>
        public void Do_PlaySplash(Action<bool> onFinished)
        {
            this.onFinished = onFinished;
            gameObject.SetActive(true);
            canvasGroup.alpha = 0f;
            splashRoutine = StartCoroutine(routine_Splash());
        }

        public void Do_SkipSplash()
        {
            // Before playing or after finishing this does nothing, so onFinished fires at most
            // once per play.
            if (splashRoutine == null)
            {
                return;
            }

            StopCoroutine(splashRoutine);
            do_Finish(true);
        }

        private IEnumerator routine_Splash()
        {
            // Fades pass CalculateType.Unscaled, which Get_DeltaTime maps to unscaledDeltaTime.
            yield return Coroutines.FloatLerp(f => canvasGroup.alpha = f, 0f, 1f, fadeInTime, EaseType.EaseOut, CalculateType.Unscaled);
            yield return new WaitForSeconds(showTime);
            yield return Coroutines.FloatLerp(f => canvasGroup.alpha = f, 1f, 0f, fadeOutTime, EaseType.EaseIn, CalculateType.Unscaled);
            do_Finish(false);
        }

        private void do_Finish(bool skipped)
        {
            // Cleared before the callback, so a skip called from inside onFinished does nothing.
            splashRoutine = null;
            gameObject.SetActive(false);
            onFinished?.Invoke(skipped);
        }
    }
}
