/*
 * Marks a spot in the world with an arrow that spins, bobs and shrinks in time with RhythmManager.
 * A coroutine started on each enable drives animateTransform every frame. The setters place the
 * whole arrow, lift it through heightTransform or resize it through baseScaleTransform.
 */
using System.Collections;
using UnityEngine;
using MiriNor;

namespace SELTAVEL
{
    public class WorldArrow : MonoBehaviour
    {
        private const float moveHeight = 0.5f;
        private const float moveTime = 2f;

        [SerializeField]private Transform animateTransform;
        [SerializeField]private Transform baseScaleTransform;
        [SerializeField]private Transform heightTransform;

        private void OnEnable()
        {
            // Unity stops coroutines when the object is disabled, so each enable starts one fresh
            // loop.
            StartCoroutine(routine_Animation());
        }

        public void Do_SetWorldPosition(Vector3 worldPosition)
        {
            // Flattened to ground level, whereas Do_SetGridPosition keeps whatever height the grid
            // conversion returns.
            worldPosition.y = 0f;

            transform.position = worldPosition;
        }

        public void Do_SetGridPosition(Vector2Int gridPosition)
        {
            transform.position = Singleton<GridManager>.Instance.Get_GridPositionToWorldPosition(gridPosition, true);
        }

        public void Do_SetArrowHeight(float height)
        {
            heightTransform.localPosition = new Vector3(heightTransform.localPosition.x, height, heightTransform.localPosition.z);
        }

        public void Do_SetBaseScale(float scale)
        {
            baseScaleTransform.localScale = new Vector3(scale, scale, scale);
        }

        private IEnumerator routine_Animation()
        {
            Vector3 positionA = Vector3.zero;
            Vector3 positionB = new Vector3(0f, moveHeight, 0f);

            Vector3 rotationA = Vector3.zero;
            Vector3 rotationB = new Vector3(0f, 360f, 0f);

            Vector3 scaleA = Vector3.one;
            Vector3 scaleB = new Vector3(0.8f, 0.8f, 0.8f);

            while(true)
            {
                // FourCount times a quarter maps a four-count to one full turn. Vector3.Lerp
                // clamps, so values past 4 hold at 360.
                animateTransform.localEulerAngles = Vector3.Lerp(rotationA, rotationB, RhythmManager.FourCount * 0.25f);
                
                float lerp = FrankMath.easeInOutCubic(RhythmManager.BounceCount);
                animateTransform.localPosition = Vector3.Lerp(positionA, positionB, lerp);
                animateTransform.localScale = Vector3.Lerp(scaleA, scaleB, lerp);

                yield return null;
            }
        }
    }
}
