/*
 * Keeps a boolean block map over a Grid's bounding box so callers can ask whether cells or
 * rectangles are free. The constructor marks every cell not covered by a grid area as blocked, and
 * afterwards Do_BlockPoints and Do_BlockArea only ever set cells to blocked. Cells outside the box
 * read as blocked, and writes to them are ignored. Rectangles passed to Do_BlockArea are also kept
 * in lists that callers can read back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    public class GridAreaBlocker
    {

        public GridAreaBlocker(Grid grid, bool excludeWalkableAreas)
        {
            this.excludeWalkableAreas = excludeWalkableAreas;
            grid.Get_GridInfo(out Vector2Int minGridPoint, out Vector2Int maxGridPoint);
            // The array size equals the exclusive bounding size; for example, min (0,0) and max
            // (4,5) give a 4 by 5 array.
            var dimension = maxGridPoint - minGridPoint;
            this.minGridPoint = minGridPoint;
            blockedGridPoints = new bool[dimension.x, dimension.y];
            Vector2Int gridPoint = Vector2Int.zero;
            for (int x = 0; x < dimension.x; x++)
            {
                gridPoint.x = minGridPoint.x + x;
                for (int y = 0; y < dimension.y; y++)
                {
                    gridPoint.y = minGridPoint.y + y;
                    blockedGridPoints[x, y] = !grid.Get_IsPointWithinGrid(gridPoint);
                }
            }
        }
        /// <summary>
        /// Fixed at construction; when true, Do_BlockArea leaves cells inside the walkable area as
        /// they were.
        /// </summary>
        private bool excludeWalkableAreas;
        private Vector2Int minGridPoint;
        private bool[,] blockedGridPoints;
        private List<GridArea> blockedAreas = new List<GridArea>();
        private List<GridArea> walkableAreas = new List<GridArea>();



        public bool Get_IsPointBlocked(Vector2Int gridPoint)
        {
            return get_BlockedValue(gridPoint);
        }

        /// <summary>
        /// Any blocked cell, including one outside the map, makes the whole area blocked; a
        /// zero-size area returns false.
        /// </summary>
        public bool Get_IsAreaBlocked(GridArea gridArea)
        {
            Vector2Int gridPoint = Vector2Int.zero;
            for (int x = 0; x < gridArea.size.x; x++)
            {
                gridPoint.x = gridArea.position.x + x;
                for (int y = 0; y < gridArea.size.y; y++)
                {
                    gridPoint.y = gridArea.position.y + y;
                    if (get_BlockedValue(gridPoint))
                        return true;
                }
            }
            return false;
        }

        public GridArea[] Get_BlockedAreas() => this.blockedAreas.ToArray();
        public GridArea[] Get_WalkableAreas() => this.walkableAreas.ToArray();

        public void Do_BlockPoints(params Vector2Int[] gridPoints)
        {
            for (int i = 0; i < gridPoints.Length; i++)
                do_SetBlockedValue(gridPoints[i]);
        }

        /// <summary>
        /// walkableArea is tested against offsets from gridArea.position, not against absolute
        /// cells. For example, blocking (10,10) size (3,3) with walkable (1,0) size (1,3) and
        /// exclusion on leaves cells (11,10) to (11,12) untouched. A walkable area of zero width is
        /// not recorded.
        /// </summary>
        public void Do_BlockArea(GridArea gridArea, GridArea walkableArea)
        {
            this.blockedAreas.Add(gridArea);
            if (walkableArea.size.x != 0)
                this.walkableAreas.Add(walkableArea);
            Vector2Int localPoint = Vector2Int.zero;
            for (int x = 0; x < gridArea.size.x; x++)
            {
                localPoint.x = x;
                for (int y = 0; y < gridArea.size.y; y++)
                {
                    localPoint.y = y;
                    if (
                        !excludeWalkableAreas
                        || !walkableArea.Get_IsPointWithinThisArea(localPoint)
                    )
                        do_SetBlockedValue(gridArea.position + localPoint);
                }
            }
        }



        private Vector2Int get_ArrayPoint(Vector2Int gridPoint) => gridPoint - minGridPoint;
        private bool get_IsValidArrayPoint(Vector2Int arrayPoint) =>
            arrayPoint.x >= 0 && arrayPoint.x < this.blockedGridPoints.GetLength(0)
            && arrayPoint.y >= 0 && arrayPoint.y < this.blockedGridPoints.GetLength(1);

        /// <summary>
        /// Translates the cell into array space first; for example, min (2,3) and cell (5,4) read
        /// index (3,1).
        /// </summary>
        private bool get_BlockedValue(Vector2Int gridPoint)
        {
            Vector2Int arrayPoint = get_ArrayPoint(gridPoint);
            if (!get_IsValidArrayPoint(arrayPoint)) return true;
            return this.blockedGridPoints[arrayPoint.x, arrayPoint.y];
        }

        private bool do_SetBlockedValue(Vector2Int gridPoint)
        {
            Vector2Int arrayPoint = get_ArrayPoint(gridPoint);
            if (!get_IsValidArrayPoint(arrayPoint)) return false;
            this.blockedGridPoints[arrayPoint.x, arrayPoint.y] = true;
            return true;
        }


    }

}
