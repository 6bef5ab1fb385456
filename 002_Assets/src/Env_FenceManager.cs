/*
 * Rebuilds a fence of prefab pieces around a set of grid areas. Do_SetFence destroys the previous
 * pieces, collects outline cells that lie outside every area and outside the entrance area, and
 * places one piece per cell. Each piece's shape and rotation come from which of its four
 * neighbours are also fence cells. Every instantiated piece is kept in fences, so the next
 * Do_SetFence can remove it.
 */
using MiriNor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    public class Env_FenceManager : MonoBehaviour
    {
        [SerializeField]
        private GridAreaTransform entranceArea;

        [SerializeField]
        private GameObject straightPrefab;
        [SerializeField]
        private GameObject cornerPrefab;
        [SerializeField]
        private GameObject endPiece;

        private List<GameObject> fences = new List<GameObject>();

        /// <summary>
        /// Order matters: the old pieces are destroyed before the new set is built, so repeated
        /// calls never stack fences.
        /// </summary>
        public void Do_SetFence(IEnumerable<GridArea> gridAreas)
        {
            do_DestroyFence();

            var fencePoints = get_FencePoints(gridAreas);

            do_BuildFence(fencePoints);
        }
        /// <summary>
        /// A cell shared by the outlines of two neighbouring areas is kept once. A cell lying
        /// inside the other area is dropped, so touching areas get no fence between them.
        /// </summary>
        private IEnumerable<Vector2Int> get_FencePoints(IEnumerable<GridArea> gridAreas)
        {
            var fencePoints = new HashSet<Vector2Int>();
            var entranceArea = this.entranceArea.Get_GridArea();

            foreach (var area in gridAreas)
            {
                foreach (var pos in area.Get_Outline())
                {
                    if (get_IsFencePoint(pos, fencePoints, gridAreas, entranceArea))
                    {
                        fencePoints.Add(pos);
                    }
                }
            }

            return fencePoints;
        }
        /// <summary>
        /// Neighbours are tested in the order top, right, bottom, left, and the first match wins. A
        /// cell with top, right and bottom neighbours therefore becomes corner rotation 0. A cell
        /// with only left and right neighbours becomes straight rotation 0. A cell with no
        /// neighbour or only a left one becomes end rotation 3.
        /// </summary>
        private void do_BuildFence(IEnumerable<Vector2Int> fencePoints)
        {
            foreach (var pos in fencePoints)
            {
                var topFence = fencePoints.Contains(pos + Vector2Int.up);
                var rightFence = fencePoints.Contains(pos + Vector2Int.right);
                var bottomFence = fencePoints.Contains(pos + Vector2Int.down);
                var leftFence = fencePoints.Contains(pos + Vector2Int.left);

                if (topFence)
                {
                    if (rightFence)
                    {
                        do_CreatePiece(cornerPrefab, pos, 0);
                    }
                    else if (bottomFence)
                    {
                        do_CreatePiece(straightPrefab, pos, 1);
                    }
                    else if (leftFence)
                    {
                        do_CreatePiece(cornerPrefab, pos, 3);
                    }
                    else
                    {
                        do_CreatePiece(endPiece, pos, 0);
                    }
                }
                else if (rightFence)
                {
                    if (bottomFence)
                    {
                        do_CreatePiece(cornerPrefab, pos, 1);
                    }
                    else if (leftFence)
                    {
                        do_CreatePiece(straightPrefab, pos, 0);
                    }
                    else
                    {
                        do_CreatePiece(endPiece, pos, 1);
                    }
                }
                else if (bottomFence)
                {
                    if (leftFence)
                    {
                        do_CreatePiece(cornerPrefab, pos, 2);
                    }
                    else
                    {
                        do_CreatePiece(endPiece, pos, 2);
                    }
                }
                else
                {
                    // Reached when there is no top, right or bottom neighbour, whether or not a
                    // left neighbour exists.
                    do_CreatePiece(endPiece, pos, 3);
                }
            }
        }
        /// <summary>
        /// Destroys every piece created by do_CreatePiece, then empties the list so the next build
        /// starts from zero.
        /// </summary>
        private void do_DestroyFence()
        {
            foreach (var fence in fences)
            {
                Destroy(fence.gameObject);
            }

            fences.Clear();
        }

        /// <summary>
        /// The angle is a quarter-turn count about the Y axis, so 0 to 3 map to 0, 90, 180 and 270
        /// degrees. The piece is parented to this object, and the grid position is converted
        /// through GridManager before it is assigned as the local position.
        /// </summary>
        private void do_CreatePiece(GameObject prefab, Vector2Int gridPos, int angle)
        {
            var fence = Instantiate(prefab, transform);
            fences.Add(fence);
            var worldPos = Singleton<GridManager>.Instance.Get_GridPositionToWorldPosition(gridPos, true);

            fence.transform.localPosition = worldPos;
            fence.transform.localEulerAngles = new Vector3(0, angle * 90, 0);
        }
        /// <summary>
        /// A cell is rejected if it lies in the entrance, if it is already collected, or if it lies
        /// inside any of the given areas.
        /// </summary>
        private bool get_IsFencePoint(Vector2Int point, HashSet<Vector2Int> fencePoints, IEnumerable<GridArea> gridAreas, GridArea entranceArea)
        {
            if (entranceArea.Get_IsPointWithinThisArea(point)) return false;
            if (fencePoints.Contains(point)) return false;
            foreach (var area in gridAreas)
            {
                if (area.Get_IsPointWithinThisArea(point)) return false;
            }
            return true;
        }
    }
}
