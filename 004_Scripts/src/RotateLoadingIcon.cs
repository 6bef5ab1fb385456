/*
 * Animates a loading icon while enabled, using two independent looping coroutines. One swings an
 * Image's fillAmount from one end of fillAmountRange to the other and back, and the other spins a
 * RectTransform one full turn about Z. Each loop picks a new random duration from its range at the
 * start of every cycle, and OnDisable stops whichever coroutines were started.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

namespace MiriNor
{
    public class RotateLoadingIcon : MonoBehaviour
    {
        #region Fill Data

        [SerializeField] bool animateImageFill = false;

        [ShowIf(nameof(animateImageFill))]
        [MinMaxSlider(0f, 1f)]
        [SerializeField] private Vector2 fillAmountRange = new Vector2(0f, 1f);

        [ShowIf(nameof(animateImageFill))]
        [SerializeField] Image imageToFill = null;

        [ShowIf(nameof(animateImageFill))]
        [MinMaxSlider(0f, 5f)]
        [SerializeField] private Vector2 fillCycleTimeRange = new Vector2(1f, 2f);

        /// <summary>
        /// Evaluated anew on each read, so every access returns a different random duration; each
        /// routine reads it once per cycle.
        /// </summary>
        private float fillCycleTime => Random.Range(fillCycleTimeRange.x, fillCycleTimeRange.y);

        #endregion Fill Data

        #region Rotation Data

        [Space]
        [SerializeField] bool animateRotation = false;

        [ShowIf(nameof(animateRotation))]
        [SerializeField] RectTransform rectToRotate;

        [ShowIf(nameof(animateRotation))]
        [MinMaxSlider(0f, 5f)]
        [SerializeField] private Vector2 rotationCycleTimeRange = new Vector2(1f, 2f);
        private float rotationCycleTime => Random.Range(rotationCycleTimeRange.x, rotationCycleTimeRange.y);

        #endregion Rotation Data

        #region Coroutine Storage

        private Coroutine fillRoutine;
        private Coroutine rotationRoutine;

        #endregion Coroutine Storage

        #region MonoBehaviour

        void OnEnable()
        {
            if (animateImageFill)
            {
                // Starts from a random fill within the range before the coroutine takes over.
                imageToFill.fillAmount = Random.Range(fillAmountRange.x, fillAmountRange.y);
                fillRoutine = StartCoroutine(FillRoutine());
            }

            if (animateRotation)
            {
                rotationRoutine = StartCoroutine(RotationRoutine());
            }
        }

        #endregion MonoBehavior

        void OnDisable()
        {
            if(fillRoutine != null)
            {
                StopCoroutine(fillRoutine);
            }
            if (rotationRoutine != null)
            {
                StopCoroutine(rotationRoutine);
            }
        }

        #region Coroutine

        IEnumerator FillRoutine()
        {
            while (true)
            {
                float randomFillCycleTime = fillCycleTime;
                // The first half of the cycle fills from fillAmountRange.x to .y and the second
                // half drains back. With a 2-second cycle and a range of 0 to 1, the fill is 0.5
                // at 0.5 s and again at 1.5 s.
                float halfCycleTime = randomFillCycleTime / 2f;
                float fillTimer = 0f;

                while (fillTimer < randomFillCycleTime)
                {
                    if (fillTimer < halfCycleTime)
                    {
                        imageToFill.fillAmount = Mathf.Lerp(fillAmountRange.x, fillAmountRange.y, fillTimer / halfCycleTime);
                    }
                    else
                    {
                        imageToFill.fillAmount = Mathf.Lerp(fillAmountRange.y, fillAmountRange.x, (fillTimer - halfCycleTime) / halfCycleTime);
                    }

                    fillTimer += Time.deltaTime;
                    yield return null;
                }

                // When the chosen duration is zero, the inner loop never yields, so this extra
                // yield keeps the outer loop from repeating forever within one frame.
                if (randomFillCycleTime <= 0f)
                    yield return null;
            }
        }

        IEnumerator RotationRoutine()
        {
            while (true)
            {
                float randomRotationCycleTime = rotationCycleTime;
                float rotationTimer = 0f;

                while (rotationTimer < randomRotationCycleTime)
                {
                    // Turns from 0 to just under 360 degrees, and the next cycle restarts at 0;
                    // this looks continuous because 0 and 360 are the same angle.
                    rectToRotate.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(0, 360, rotationTimer / randomRotationCycleTime));
                    rotationTimer += Time.deltaTime;
                    yield return null;
                }

                if (randomRotationCycleTime <= 0f)
                    yield return null;
            }
        }

        #endregion Coroutine
    }
}
