/*
 * Static coroutine helpers. The runner methods hand routines to CoroutineObject.Instance,
 * optionally wrapped so a callback follows. Every tween builds on Lerp, which gets an easing
 * function from FrankMath.CalcMethod and feeds it normalised time each frame. The typed helpers
 * only turn that progress into a float, scale, position or colour using unclamped interpolation.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
    /// <summary>
    /// Global coroutine runner (on CoroutineObject) and tween routines.
    /// </summary>
    public static class Coroutines
    {
        public delegate float CalcMethod(float x);
        public delegate void FloatChange(float f);
        public delegate void Vector2Change(Vector2 v2);
        public delegate void Vector3Change(Vector3 v3);
        public delegate void ColorChange(Color color);

        #region Runner
        public static Coroutine PlayCoroutine(IEnumerator routine, Action onComplete = null)
        {
            // Without a callback the routine runs as is; otherwise it is wrapped so onComplete
            // runs after its last step.
            return CoroutineObject.Instance.Do_PlayCoroutine(onComplete == null ? routine : routine_WithCallback(routine, onComplete));
        }

        public static void StopCoroutine(Coroutine routine)
        {
            CoroutineObject.Instance.Do_StopRoutine(routine);
        }

        public static void RoutineQueue(float delay, Action onComplete, params IEnumerator[] routines)
        {
            CoroutineObject.Instance.Do_PlayRoutineQueue(delay, onComplete, routines);
        }

        /// <summary>
        /// Time that passed this frame for the time base of the calculate type
        /// </summary>
        public static float Get_DeltaTime(CalculateType calculateType)
        {
            // Bits 4-6 (mask 0x70) hold the time base, and only Unscaled switches to
            // unscaledDeltaTime; every other base, LateUpdate and FixedUpdate included, uses
            // Time.deltaTime. For example, Unscaled|Sine is 33, and 33 & 0x70 = 32, which is
            // Unscaled.
            return ((int)calculateType & 0x70) == (int)CalculateType.Unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        private static IEnumerator routine_WithCallback(IEnumerator routine, Action onComplete)
        {
            // Steps the inner routine by hand and re-yields its Current, so its wait objects still
            // reach Unity; if the outer routine is stopped, onComplete never runs.
            while (routine.MoveNext())
            {
                yield return routine.Current;
            }
            onComplete.Invoke();
        }

        private static object get_Wait(CalculateType calculateType)
        {
            // LateUpdate resumes at end of frame; any other base yields null and resumes next
            // frame.
            return ((int)calculateType & 0x70) == (int)CalculateType.LateUpdate ? new WaitForEndOfFrame() : null;
        }
        #endregion

        #region Helpers
        public static IEnumerator InvokeAction(float delay, Action action)
        {
            // WaitForSeconds counts scaled time, so the delay stretches with Time.timeScale.
            yield return new WaitForSeconds(delay);
            action?.Invoke();
        }

        public static IEnumerator EndOfFrame(params Action[] actions)
        {
            yield return new WaitForEndOfFrame();
            // All actions run in the same frame, in array order; null entries are skipped.
            foreach (Action action in actions)
            {
                action?.Invoke();
            }
        }
        #endregion

        #region Tweens
        public static IEnumerator Lerp(FloatChange onLerp, float time, EaseType easeType, CalculateType calculateType = default, Action onComplete = null)
        {
            CalcMethod calcMethod = FrankMath.CalcMethod(easeType, calculateType);
            float timer = 0f;
            // If time is 0 or less the loop is skipped and onLerp gets 1 at once, so timer / time
            // never divides by zero. With time 1 and frames of 0.25, the values 0, 0.25, 0.5 and
            // 0.75 go through the ease, and then exactly 1.
            while (timer < time)
            {
                onLerp?.Invoke(calcMethod(timer / time));
                // The first value is sent before any frame passes; the timer advances only after
                // each wait.
                yield return get_Wait(calculateType);
                timer += Get_DeltaTime(calculateType);
            }
            // Forces the end value, since the last value sent inside the loop is always below 1.
            onLerp?.Invoke(1f);
            onComplete?.Invoke();
        }

        public static IEnumerator FloatLerp(FloatChange onChange, float from, float to, float time, EaseType easeType = default, CalculateType calculateType = default, Action onComplete = null)
        {
            // Unclamped, so any ease output outside 0..1 carries the value past from or to.
            return Lerp(l => onChange(Mathf.LerpUnclamped(from, to, l)), time, easeType, calculateType, onComplete);
        }

        public static IEnumerator RoutineBlocksLerp(float time, EaseType easeType, CalculateType calculateType, Action onComplete, params RoutineBlock[] routineBlocks)
        {
            // All blocks share one timer and ease, so they stay in step.
            return Lerp(l =>
            {
                foreach (RoutineBlock block in routineBlocks)
                {
                    block.Lerp(l);
                }
            }, time, easeType, calculateType, onComplete);
        }

        public static IEnumerator LocalScaleLerp(Transform transform, Vector3 to, float time, EaseType easeType, CalculateType calculateType = default, Action onComplete = null)
        {
            // The start value is read when this method is called, not when the routine first runs;
            // the same holds for the other overloads that omit from.
            return LocalScaleLerp(transform, transform.localScale, to, time, easeType, calculateType, onComplete);
        }

        /// <summary>
        /// Uses the default CalculateType (0), whose empty time-base bits mean deltaTime and a
        /// yield every frame.
        /// </summary>
        public static IEnumerator LocalScaleLerp(Transform transform, Vector3 to, float time, EaseType easeType, Action onComplete)
        {
            return LocalScaleLerp(transform, transform.localScale, to, time, easeType, default, onComplete);
        }

        public static IEnumerator LocalScaleLerp(Transform transform, Vector3 from, Vector3 to, float time, EaseType easeType, CalculateType calculateType = default, Action onComplete = null)
        {
            return Lerp(l => transform.localScale = Vector3.LerpUnclamped(from, to, l), time, easeType, calculateType, onComplete);
        }

        public static IEnumerator LocalPositionLerp(Transform transform, Vector3 to, float animationDuration, EaseType easeType, CalculateType calculateType = default, Action onComplete = null)
        {
            return LocalPositionLerp(transform, transform.localPosition, to, animationDuration, easeType, calculateType, onComplete);
        }

        public static IEnumerator LocalPositionLerp(Transform transform, Vector3 from, Vector3 to, float animationDuration, EaseType easeType, CalculateType calculateType = default, Action onComplete = null)
        {
            return Lerp(l => transform.localPosition = Vector3.LerpUnclamped(from, to, l), animationDuration, easeType, calculateType, onComplete);
        }

        public static IEnumerator AnchoredPositionLerp(RectTransform rectTransform, Vector2 to, float time, EaseType easeType, CalculateType calculateType = default, Action onComplete = null)
        {
            return AnchoredPositionLerp(rectTransform, rectTransform.anchoredPosition, to, time, easeType, calculateType, onComplete);
        }

        public static IEnumerator AnchoredPositionLerp(RectTransform rectTransform, Vector2 from, Vector2 to, float time, EaseType easeType, CalculateType calculateType = default, Action onComplete = null)
        {
            return Lerp(l => rectTransform.anchoredPosition = Vector2.LerpUnclamped(from, to, l), time, easeType, calculateType, onComplete);
        }

        public static IEnumerator ColorLerp(Graphic graphic, Color to, float time, EaseType easeType, CalculateType calculateType, Action onComplete)
        {
            Color from = graphic.color;
            return Lerp(l => graphic.color = Color.LerpUnclamped(from, to, l), time, easeType, calculateType, onComplete);
        }

        /// <summary>
        /// Scales up to bumpScale times the current scale and back
        /// </summary>
        public static IEnumerator ScaleBump(Transform transform, float bumpScale, float time, Action onComplete = null)
        {
            Vector3 scale = transform.localScale;
            // Sin(l·π) rises from 0 to 1 and falls back, so with bumpScale 1.2 the scale peaks at
            // 1.2 times halfway through and then returns to the start.
            return Lerp(l => transform.localScale = scale * (1f + (bumpScale - 1f) * Mathf.Sin(l * Mathf.PI)), time, EaseType.Linear, default, onComplete);
        }

        /// <summary>
        /// Scales from nothing to full size with an overshoot
        /// </summary>
        public static IEnumerator ScaleSpawn(Transform transform, Action onComplete = null)
        {
            // Always ends at Vector3.one, not at the scale the transform had before.
            return LocalScaleLerp(transform, Vector3.zero, Vector3.one, 0.3f, EaseType.EaseOutBack, default, onComplete);
        }
        #endregion
    }
}
