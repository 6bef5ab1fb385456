/*
 * Drives one ground tile's material: the variant texture and color, a season grass color, and a
 * grass overlay chosen from a 4 by 4 atlas by which of its four neighbouring cells hold tiles.
 * Static helpers scan all tracked instances to find a tile by cell, build an occupancy mask over
 * the grid bounds, or block occupied cells. Do_FixTileParts and Do_FixNeighbours feed that mask
 * back into each tile's grass choice. Tiles follow season changes through a listener added in
 * Start and removed in OnDestroy.
 */
namespace SELTAVEL
{
    using MiriNor;
    using System;
    using System.Linq;
    using UnityEngine;

    public class Tile_Instance : TrackInstances<Tile_Instance>
    {
        #region Private Variables
        /// <summary>
        /// Half of grassSpacingSize (0.015625 / 2), used as the inset into each atlas cell.
        /// </summary>
        private const float grassStart = 0.0078125f;
        /// <summary>
        /// One tile plus one spacing is 0.25, the atlas step used in Do_SetGrassLayer.
        /// </summary>
        private const float grassTileSize = 0.234375f;
        private const float grassSpacingSize = 0.015625f;

        [SerializeField] private GridObjectMovement gridObject;
        [SerializeField] private new Renderer     renderer;

        [SerializeField] private Texture2D[] textures;
        [SerializeField] private Color[]     tileColors;
        [SerializeField] private Color[]     grassColors;
        #endregion

        #region Accessors
        /// <summary>
        /// Index into textures and tileColors, set by Do_SetVariant.
        /// </summary>
        public int tileVariant
        {
            get;
            private set;
        }

        public Vector2Int gridPosition => gridObject.Get_Position();
        #endregion

        #region Event functions
        private void Start()
        {
            EnvironmentManager.onSeasonSet.AddListener(Do_SetSeason);
            // Apply the current season now, since the listener only sees later changes.
            Do_SetSeason(Singleton<EnvironmentManager>.Instance.season);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The season event is static, so without removal it would keep calling into this
            // destroyed tile.
            EnvironmentManager.onSeasonSet.RemoveListener(Do_SetSeason);
        }
        #endregion

        #region Setters
        public void Do_SetVariant(int variant)
        {
            tileVariant = variant;

            // renderer.material gives this renderer its own material copy, so these settings stay
            // on this tile only.
            Material mat = renderer.material;
            // variant must be a valid index into both textures and tileColors.
            mat.SetTexture("_Tile_Texture", textures[variant]);
            mat.SetColor("_Tile_Color", tileColors[variant]);
        }

        public void Do_SetPosition(Vector2Int gridPosition)
        {
            gridObject.Do_SetGridPosition(gridPosition);
        }

        public void Do_SetSeason(int season)
        {
            // Season is clamped to 0–3, so grassColors needs four entries, and out-of-range
            // seasons use the nearest end.
            renderer.material.SetColor("_Grass_Color", grassColors[Mathf.Clamp(season, 0, 3)]);
        }
        #endregion

        #region Getters
        /// <summary>
        /// tileData packs the cell's x and y with the variant in z.
        /// </summary>
        public void Do_SetTile(Vector3Int tileData)
        {
            Do_SetPosition(new Vector2Int(tileData.x, tileData.y));
            Do_SetVariant(tileData.z);
            Do_SetSeason(Singleton<EnvironmentManager>.Instance.season);
        }

        public void Do_SetGrassLayer(bool[,] tileMask, Vector2Int minPoint, Vector2Int maxpoint)
        {
            // Cells outside [minPoint, maxPoint) count as empty, except the cells at x 0 and -1
            // one row below minPoint, which count as filled.
            bool do_CheckNeighbor(Vector2Int position)
            {
                if (position.x < minPoint.x
                    || position.x >= maxpoint.x
                    || position.y < minPoint.y
                    || position.y >= maxpoint.y)
                {
                    if (position.y - minPoint.y == -1)
                    {
                        return position.x == 0 || position.x == -1;
                    }

                    return false;
                }

                // The mask is indexed relative to minPoint.
                return tileMask[position.x - minPoint.x, position.y - minPoint.y];
            }

            bool north = do_CheckNeighbor(gridPosition + Vector2Int.up);
            bool east = do_CheckNeighbor(gridPosition + Vector2Int.right);
            bool south = do_CheckNeighbor(gridPosition + Vector2Int.down);
            bool west = do_CheckNeighbor(gridPosition + Vector2Int.left);

            Do_SetGrassLayer(north, east, south, west);
        }

        /// <summary>
        /// Maps each of the 16 neighbour combinations to an atlas cell (column, row); e.g. tiles on
        /// all four sides pick (3, 3) and no neighbours pick (0, 3).
        /// </summary>
        public void Do_SetGrassLayer(bool north, bool east, bool south, bool west)
        {
            Vector2Int offset = new Vector2Int();

            if (north)
            {
                if (east)
                {
                    if (south)
                    {
                        if (west)
                        {
                            offset = new Vector2Int( 3,  3);
                        }
                        else
                        {
                            offset = new Vector2Int(3,  0);
                        }
                    }
                    else
                    {
                        if (west)
                        {
                            offset = new Vector2Int(2,  0);
                        }
                        else
                        {
                            offset = new Vector2Int(2,  1);
                        }
                    }
                }
                else
                {
                    if (south)
                    {
                        if (west)
                        {
                            offset = new Vector2Int(1,  0);
                        }
                        else
                        {
                            offset = new Vector2Int( 2,  3);
                        }
                    }
                    else
                    {
                        if (west)
                        {
                            offset = new Vector2Int( 1,  1);
                        }
                        else
                        {
                            offset = new Vector2Int(1,  2);
                        }
                    }
                }
            }
            else
            {
                if (east)
                {
                    if (south)
                    {
                        if (west)
                        {
                            offset = new Vector2Int(0,  0);
                        }
                        else
                        {
                            offset = new Vector2Int(3,  1);
                        }
                    }
                    else
                    {
                        if (west)
                        {
                            offset = new Vector2Int(1, 3);
                        }
                        else
                        {
                            offset = new Vector2Int(2,  2);
                        }
                    }
                }
                else
                {
                    if (south)
                    {
                        if (west)
                        {
                            offset = new Vector2Int(0,  1);
                        }
                        else
                        {
                            offset = new Vector2Int( 3,  2);
                        }
                    }
                    else
                    {
                        if (west)
                        {
                            offset = new Vector2Int(0,  2);
                        }
                        else
                        {
                            offset = new Vector2Int(0,  3);
                        }
                    }
                }
            }

            // Example: cell (2, 1) gives offset (0.5078125, 0.2578125).
            Vector2 newOffset = new Vector2(grassStart + 0.25f * offset.x, grassStart + 0.25f * offset.y);
            renderer.material.SetVector("_Grass_Offset", newOffset);
        }

        /// <summary>
        /// Linear scan over all tracked tiles, active or not; returns the first tile on that cell.
        /// </summary>
        public static bool Get_TileAtPosition(Vector2Int gridPosition, out Tile_Instance tile)
        {
            for (int i = 0; i < _instanceList.Count; i++)
            {
                if (_instanceList[i].gridPosition == gridPosition)
                {
                    tile = _instanceList[i];
                    return true;
                }
            }

            tile = null;
            return false;
        }

        public static bool[,] Get_TileMask(Grid grid)
        {
            return Get_TileMask(grid, out Vector2Int _, out Vector2Int _);
        }

        public static bool[,] Get_TileMask(Grid grid, out Vector2Int minPoint, out Vector2Int maxPoint)
        {
            grid.Get_GridInfo(out minPoint, out maxPoint);
            // maxPoint is exclusive: bounds (0,0) to (4,3) give a 4 by 3 mask.
            Vector2Int totalBounds = maxPoint - minPoint;
            bool[,] mask           = new bool[totalBounds.x, totalBounds.y];

            for (int i = 0; i < _instanceList.Count; i++)
            {
                // Inactive tiles leave their cell false.
                if (!_instanceList[i].gameObject.activeSelf)
                {
                    continue;
                }

                // Each active tile has to lie within [minPoint, maxPoint) for this index to fit
                // the mask.
                Vector2Int position = _instanceList[i].gridPosition - minPoint;
                mask[position.x, position.y] = true;
            }

            return mask;
        }

        /// <summary>
        /// When given null, creates a blocker over the grid and returns it through ref; then blocks
        /// the cell of each active tile not in toExclude, and always returns true.
        /// </summary>
        public static bool Get_BlockedMask(ref GridAreaBlocker blocker, params Tile_Instance[] toExclude)
        {
            if (blocker == null)
            {
                blocker = new GridAreaBlocker(Singleton<GridManager>.Instance.Grid, false);
            }

            for (int i = 0; i < _instanceList.Count; i++)
            {
                if (!_instanceList[i].gameObject.activeSelf || toExclude.Contains(_instanceList[i]))
                {
                    continue;
                }

                blocker.Do_BlockPoints(_instanceList[i].gridPosition);
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Recomputes the grass of every tracked tile, inactive ones included, from one mask built
        /// over the current grid.
        /// </summary>
        public static void Do_FixTileParts()
        {
            bool[,] tileMask = Get_TileMask(Singleton<GridManager>.Instance.Grid, out var minPoint, out var maxPoint);

            foreach (var tile in _instanceList)
            {
                tile.Do_SetGrassLayer(tileMask, minPoint, maxPoint);
            }
        }

        /// <summary>
        /// Refreshes the four neighbours of a changed cell through TileManager's lookup; they read
        /// the given mask, so it has to include the change for them to see it.
        /// </summary>
        public static void Do_FixNeighbours(Vector2Int gridPosition, bool[,] tileMask, Vector2Int minPoint, Vector2Int maxPoint)
        {
            void do_UpdateNeighbour(Vector2Int direction)
            {
                if (Singleton<TileManager>.Instance.Get_TileAtPosition(gridPosition + direction, out var tile))
                {
                    tile.Do_SetGrassLayer(tileMask, minPoint, maxPoint);
                }
            }

            do_UpdateNeighbour(Vector2Int.up);
            do_UpdateNeighbour(Vector2Int.right);
            do_UpdateNeighbour(Vector2Int.down);
            do_UpdateNeighbour(Vector2Int.left);
        }
    }
}
