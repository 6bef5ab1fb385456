/*
 * Pulses a highlight cylinder in time with RhythmManager.BounceCount while it is enabled. OnEnable
 * starts the loop through Coroutines, and OnDisable stops it.
 */
using MiriNor;
using System.Collections;
using UnityEngine;

namespace SELTAVEL
{
    public class HighlightCylinder : MonoBehaviour
    {
        [SerializeField] private Renderer renderer;
        [SerializeField] private Color color;

        private Coroutine animationRoutine;

        private void OnEnable()
        {
            animationRoutine = Coroutines.PlayCoroutine(routine_Animation());
        }
        private void OnDisable()
        {
            if (animationRoutine != null)
                Coroutines.StopCoroutine(animationRoutine);
        }

        private IEnumerator routine_Animation()
        {
            Color col = renderer.material.color;
            Transform transform = renderer.transform;

            // The x and z scale and the colour's RGB are captured at start. Only the height goes
            // from 0.5 to 1 and the alpha from 0.3 to 0.8; a count of 0.5 gives height 0.75 and
            // alpha 0.55.
            Vector3 startScale = new(transform.localScale.x, 0.5f, transform.localScale.z);
            Vector3 endScale = new(startScale.x, 1f, startScale.z);

            Color startColor = new(col.r, col.g, col.b, 0.3f);
            Color endColor = new(col.r, col.g, col.b, 0.8f);

            while (true)
            {
                float count = RhythmManager.BounceCount;
                transform.localScale = Vector3.Lerp(startScale, endScale, count);
                renderer.material.color = Color.Lerp(startColor, endColor, count);
                yield return null;
            }
        }
    }
}
