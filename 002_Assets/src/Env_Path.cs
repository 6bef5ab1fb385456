/*
 * Lays a road of tiles once over a configured grid area. Each tile gets a fixed variant, the
 * current month as its season and grass-layer flags that depend on its place in the area. The
 * tiles in the top row are remembered, so On_TilesUpdated can refresh their flags from whatever
 * TileManager holds in the row above the road.
 */
using MiriNor;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public class Env_Path : Singleton<Env_Path>
    {
        private const int pathLength = 17;
        private const int tileVariant = 1;

        [SerializeField]
        private Tile_Instance tilePrefab;
        [SerializeField]
        private GridAreaTransform pathArea;

        private List<Tile_Instance> topTiles = new List<Tile_Instance>();

        private HashSet<Tile_Instance> tiles = new HashSet<Tile_Instance>();

        private bool hasBuiltRoad;

        public void Do_CreateRoad()
        {
            // The hasBuiltRoad guard makes repeat calls return early, so tiles are never
            // duplicated.
            if (hasBuiltRoad) return;

            int season = Singleton<TimeManager>.Instance.CurrentDate.month;

            GridArea area = pathArea.Get_GridArea();

            // The four flags are north, east, south and west. Tiles are parented to this object
            // and named after their grid position.
            Tile_Instance do_Create(Vector2Int position, bool north, bool east, bool south, bool west)
            {
                Tile_Instance tile = Instantiate(tilePrefab, transform);
                tile.name = position.ToString();

                tile.Do_SetPosition(position);
                tile.Do_SetVariant(tileVariant);
                tile.Do_SetGrassLayer(north, east, south, west);
                tile.Do_SetIgnoreTrackInstances(true);
                tile.Do_SetSeason(season);

                tiles.Add(tile);
                return tile;
            }

            Vector2Int space = area.position;

            // Each column fills every row except the last with north set. East is set unless the
            // column is the last, west unless it is the first, and south unless the row is the
            // bottom. For example, a 3x4 area creates 12 tiles, 3 of which go into topTiles.
            for (int x = 0; x < area.size.x; x++)
            {
                space.y = area.position.y;
                for (int y = 0; y < area.size.y - 1; y++)
                {
                    do_Create(space, true, x < area.size.x - 1, y > 0, x > 0);
                    space.y += 1;
                }

                // The top tile of each column clears north here; On_TilesUpdated sets it straight
                // after.
                topTiles.Add(do_Create(space, false, x < area.size.x - 1, true, x > 0));
                space.x += 1;
            }

            On_TilesUpdated();

            hasBuiltRoad = true;
        }
        /// <summary>
        /// For each top tile, north is true only when Get_TileAtPosition reports a tile one row
        /// above. East, south and west repeat the build rules by index, so this method relies on
        /// topTiles being stored in column order.
        /// </summary>
        public void On_TilesUpdated()
        {
            for (int i = 0; i < topTiles.Count; i++)
            {
                var newPos = topTiles[i].gridPosition;
                newPos.y += 1;

                topTiles[i].Do_SetGrassLayer(Singleton<TileManager>.Instance.Get_TileAtPosition(newPos, out _),
                    i < topTiles.Count - 1, true, i > 0);
            }
        }

        private void OnDrawGizmosSelected()
        {
            pathArea?.Do_DrawGizmos();
        }
    }
}
