/*
 * Builds a per-cell permission grid over a Grid's bounding box. Each cell holds the highest
 * blocking level written to it, and a query passes when that level is at or below the required
 * permission. Cells outside the unlocked grid start at 3. Construct then adds tiles, buildings
 * (minus the ones to exclude) and the forbidden areas. Writes only ever raise a cell, so the order
 * of the sources does not change the result. Positions outside the box are ignored on write and
 * fail every query.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public class GridMask
    {
        /// <summary>
        /// Value for cells outside the grid; only a required permission of 3 or more passes such a
        /// cell.
        /// </summary>
        private const int blockedPermission = 3;
        private Vector2Int minPoint;
        private Vector2Int size;
        /// <summary>
        /// Indexed as [x - minPoint.x, y - minPoint.y].
        /// </summary>
        private int[,] mask;

        public GridMask(Grid grid)
        {
            Vector2Int maxPoint;
            grid.Get_GridInfo(out minPoint, out maxPoint);
            // Valid cells run from minPoint up to, but not including, minPoint + size on each
            // axis.
            size = maxPoint - minPoint;

            mask = new int[size.x, size.y];

            Vector2Int position = new Vector2Int();
            for (int x = 0; x < size.x; x++)
            {
                position.x = minPoint.x + x;
                for(int y = 0; y < size.y; y ++)
                {
                    position.y = minPoint.y + y;
                    if (!grid.Get_IsPointWithinGrid(position))
                    {
                        mask[x, y] = blockedPermission;
                    }
                }
            }
        }

        /// <summary>
        /// The GridObjects in toExclude are passed to BuildingManager along with the mask.
        /// </summary>
        public static GridMask Construct(params GridObject[] toExclude)
        {
            GridMask gridMask = new GridMask(GridManager.Instance.Grid);
            TileManager.Instance.Do_UpdateGridMask(gridMask);
            BuildingManager.Instance.Do_UpdateGridMask(gridMask, toExclude);
            GridManager.Instance.Do_UpdateGridMask(gridMask);
            return gridMask;
        }

        public bool Get_HasRequiredPermission(Vector2Int point, GridAreaPermission requiredPermission)
        {
            return get_HasRequiredPermission(point.x, point.y, requiredPermission);
        }

        public void Do_AddGridObject(GridObject gridObject)
        {
            var gridAreaTransforms = gridObject.Movement.Get_GridAreaTransforms();
            Do_AddGridAreaTransforms(gridAreaTransforms);
        }

        public void Do_AddGridAreaTransforms(IEnumerable<GridAreaTransform> gridAreaTransform)
        {
            foreach(var area in gridAreaTransform)
            {
                Do_AddGridAreaTransform(area);
            }
        }

        public void Do_AddGridAreaTransform(GridAreaTransform gridAreaTransform)
        {
            GridArea gridArea = gridAreaTransform.Get_GridArea();
            // The area's blocking level, raised into each covered cell.
            int permission = (int)gridAreaTransform.BlockingPermission;
            for(int i = 0; i < gridArea.size.x; i ++)
            {
                for (int j = 0; j < gridArea.size.y; j++)
                {
                    do_SetPermission(gridArea.position.x + i, gridArea.position.y + j, permission);
                }
            }
        }

        public void Do_AddTile(Tile_Instance tile)
        {
            // A tile raises its single cell to at least Unbuildable.
            do_SetPermission(tile.gridPosition.x, tile.gridPosition.y, (int)GridAreaPermission.Unbuildable);
        }

        public bool Get_IsBuildable(GridObject gridObject)
        {
            return Get_IsBuildable(gridObject.Movement.Get_GridAreaTransforms());
        }

        public bool Get_IsBuildable(IEnumerable<GridAreaTransform> gridAreas)
        {
            foreach (var gridArea in gridAreas)
            {
                if (!Get_IsBuildable(gridArea))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Every covered cell must be at or below PlacingPermission; for example, a cell at 2 with
        /// a required value of 1 fails, and checking stops at the first failure.
        /// </summary>
        public bool Get_IsBuildable(GridAreaTransform areaTransform)
        {
            int requiredPermission = (int)areaTransform.PlacingPermission;

            GridArea gridArea = areaTransform.Get_GridArea();
            for (int i = 0; i < gridArea.size.x; i++)
            {
                int x = gridArea.position.x + i;
                for (int j = 0; j < gridArea.size.y; j++)
                {
                    int y = gridArea.position.y + j;
                    if (!get_HasRequiredPermission(x, y, requiredPermission))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool Get_IsTileable(Vector2Int gridPosition)
        {
            return get_HasRequiredPermission(gridPosition.x, gridPosition.y, GridAreaPermission.Tileable);
        }

        public bool Get_IsTileable(int gridX, int gridY)
        {
            return get_HasRequiredPermission(gridX, gridY, GridAreaPermission.Tileable);
        }

        public bool Get_IsWalkable(Vector2Int gridPosition)
        {
            if (!get_IsValidGridPosition(gridPosition.x, gridPosition.y))
                return false;
            return get_HasRequiredPermission(gridPosition.x, gridPosition.y, GridAreaPermission.Walkable);
        }

        /// <summary>
        /// Unlike the Vector2Int overload, an out-of-range position is logged as an error before
        /// false is returned.
        /// </summary>
        public bool Get_IsWalkable(int gridX, int gridY)
        {
            if (!get_IsValidGridPosition(gridX, gridY))
            {
                Debug.LogError($"Invalid position: {gridX},{gridY}");
                return false;
            }
            return get_HasRequiredPermission(gridX, gridY, GridAreaPermission.Walkable);
        }

        private bool get_HasRequiredPermission(int gridX, int gridY, GridAreaPermission requiredPermission)
        {
            int requiredPermissionConverted = (int)requiredPermission;
            return get_HasRequiredPermission(gridX, gridY, requiredPermissionConverted);
        }

        private bool get_HasRequiredPermission(int gridX, int gridY, int requiredPermission)
        {
            if (!get_IsValidGridPosition(gridX, gridY))
                return false;
            // With minPoint (-6,-4), the query (0,0) reads mask[6,4].
            return mask[gridX - minPoint.x, gridY - minPoint.y] <= requiredPermission;
        }

        private bool get_IsValidGridPosition(int gridX, int gridY)
        {
            return get_IsValidX(gridX) && get_IsValidY(gridY);
        }

        private bool get_IsValidX(int gridX)
        {
            return gridX >= minPoint.x && gridX < minPoint.x + size.x;
        }

        private bool get_IsValidY(int gridY)
        {
            return gridY >= minPoint.y && gridY < minPoint.y + size.y;
        }

        private void do_SetPermission(int gridX, int gridY, int permission)
        {
            if (!get_IsValidGridPosition(gridX, gridY))
                return;

            int maskValue = mask[gridX - minPoint.x, gridY - minPoint.y];
            // Keeps the stronger block: an existing 1 with a new 0 stays 1.
            maskValue = Mathf.Max(maskValue, permission);
            mask[gridX - minPoint.x, gridY - minPoint.y] = maskValue;
        }
    }
}
