/*
 * Turns day progress from 0 to 1 into sun lighting. The light peaks at noon-like progress 0.5 and
 * falls back towards both ends.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Sun : MonoBehaviour
    {
        [SerializeField]
        private Transform turnPivot;
        [SerializeField]
        private Light light;

        private Vector3 angle;

        public void Do_SetDayProgress(float progress)
        {
            do_SetAngle(progress);
            // The color comes from the folded progress, not the raw one.
            do_SetColor(get_BounceLerpedTime(progress));
        }

        private void do_SetAngle(float lerpedTime)
        {

        }
        private void do_SetColor(float bouncedLerp)
        {
            // At fold 0 the light is 1500 K with zero intensity. At fold 1 it is 7000 K with
            // intensity 1.
            light.colorTemperature = Mathf.Lerp(1500, 7000, bouncedLerp);
            light.intensity = Mathf.Lerp(0, 1, bouncedLerp);
        }
        /// <summary>
        /// Folds progress into a triangle: 0 gives 0, 0.25 gives 0.5, 0.5 gives 1 and 0.75 gives
        /// 0.5, returning to 0 at 1.
        /// </summary>
        private float get_BounceLerpedTime(float lerpedTime)
        {
            if (lerpedTime < 0.5f)
            {
                return lerpedTime * 2;
            }
            else
            {
                return 1 - (lerpedTime - 0.5f) * 2;
            }
        }
    }
}
