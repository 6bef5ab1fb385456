/*
 * Turns an anchor in quarter steps about Y from the Inspector and offsets it by the combined
 * footprint of the listed grid areas. When the object is selected, it draws that footprint as a
 * gizmo. do_Rotate and OnDrawGizmosSelected build the same bounding box: the smallest position and
 * the largest position plus size over all areas.
 */
using MiriNor;
using NaughtyAttributes;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    public class GridAreaTest : MonoBehaviour
    {

        [SerializeField]
        private Vector2Int gridPosition;

        [SerializeField]
        private int rotation;

        [SerializeField]
        private Transform anchor;

        [SerializeField]
        private GridAreaTransform[] areas;

        /// <summary>
        /// Runs from the component's Inspector context menu; each call steps rotation 0, 1, 2, 3
        /// and back to 0.
        /// </summary>
        [ContextMenu("Rotate")]
        private void do_Rotate()
        {
            rotation = (rotation + 1) % 4;

            anchor.localEulerAngles = new Vector3(0, rotation * 90, 0);

            // With no areas, the rotation still applies but the position is left as it was.
            if (areas.Get_IsEmptyCollection())
                return;

            if(rotation == 0)
            {
                anchor.localPosition = Vector3.zero;
                return;
            }

            // Seeding with the extreme ints lets the first area set both corners.
            Vector2Int min = new Vector2Int(int.MaxValue, int.MaxValue);
            Vector2Int max = new Vector2Int(int.MinValue, int.MinValue);

            foreach (var area in areas)
            {
                var gridArea = area.Get_GridArea();
                min.x = Mathf.Min(min.x, gridArea.position.x);
                min.y = Mathf.Min(min.y, gridArea.position.y);

                max.x = Mathf.Max(max.x, gridArea.position.x + gridArea.size.x);
                max.y = Mathf.Max(max.y, gridArea.position.y + gridArea.size.y);
            }

            // Only the box size sets the offset, not its min corner; grid y maps to world z. For a
            // 3 by 2 box, rotations 1, 2 and 3 give (0,0,2), (3,0,2) and (3,0,0).
            Vector2Int size = max - min;

            if (rotation == 1)
            {
                anchor.localPosition = new Vector3(0, 0, size.y);
            }
            else if (rotation == 2)
            {
                anchor.localPosition = new Vector3(size.x, 0, size.y);
            }
            else if (rotation == 3)
            {
                anchor.localPosition = new Vector3(size.x, 0, 0);
            }

        }

        private void OnDrawGizmosSelected()
        {
            if (areas.Get_IsEmptyCollection())
                return;

            Vector2Int min = new Vector2Int(int.MaxValue, int.MaxValue);
            Vector2Int max = new Vector2Int(int.MinValue, int.MinValue);

            foreach (var area in areas)
            {
                var gridArea = area.Get_GridArea();
                min.x = Mathf.Min(min.x, gridArea.position.x);
                min.y = Mathf.Min(min.y, gridArea.position.y);

                max.x = Mathf.Max(max.x, gridArea.position.x + gridArea.size.x);
                max.y = Mathf.Max(max.y, gridArea.position.y + gridArea.size.y);
            }

            Gizmos.color = Color.wheat;

            // The gizmo box is rebuilt from the min corner plus the size.
            var totalArea = new GridArea(min, max - min);
            totalArea.Do_DrawGizmo();
        }
    }

}
