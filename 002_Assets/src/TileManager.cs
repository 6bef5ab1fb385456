/*
 * Keeps the set of placed tiles, each with a grid position and a variant. Tiles are saved as
 * "x#y#variant" entries joined by "%". Loading and Do_SetTiles destroy the current tiles, group
 * entries by variant, instantiate one prefab per entry and then call Tile_Instance.Do_FixTileParts
 * once. A separate saved counter tracks tiles placed, variants are summed into appeal, and every
 * tile can be written into a GridMask.
 */
namespace SELTAVEL
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using MiriNor;
    using UnityEngine;

    public class TileManager : Singleton<TileManager>
    {
        #region Constants

        public const string dataKey = "tiles";

        #endregion


        #region Singleton References


		#endregion


		#region Public Methods

        /// <summary>
        /// A linear search that returns the first tile at the cell; gridTile is null when none is
        /// found.
        /// </summary>
        public bool Get_TileAtPosition(Vector2Int gridPosition, out Tile_Instance gridTile)
        {
            foreach (var t in this.tiles)
            {
                if (t.gridPosition != gridPosition)
                    continue;

                gridTile = t;
                return true;
            }

            gridTile = null;
            return false;
        }

        public int Get_TileCount()
            => this.tiles.Count;

        /// <summary>
        /// Returns the saved counter raised by Do_AddTilesPlaced, not the number of tiles present
        /// now.
        /// </summary>
        public int Get_TilesPlaced()
            => this.tilesPlaced.value;

        /// <summary>
        /// Counts the current tiles whose variant is at least minimumVariant.
        /// </summary>
        public int Get_TilesPlaced(int minimumVariant)
        {
            var c = 0;

            foreach (var tile in this.tiles)
            {
                if (tile.tileVariant >= minimumVariant)
                    c++;
            }

            return c;
        }

        /// <summary>
        /// The grid position goes into x and y, and the variant into z.
        /// </summary>
        public IEnumerable<Vector3Int> Get_Tiles()
        {
            var resultsSet = new HashSet<Vector3Int>();

            foreach (var i in this.tiles)
                resultsSet.Add(new Vector3Int(i.gridPosition.x, i.gridPosition.y, i.tileVariant));

            return resultsSet;
        }

        public int Get_Appeal()
        {
            var a = 0;
            foreach (var n in this.tiles)
                a += n.tileVariant;

            // Integer division happens before rounding, so the sum is truncated: variants summing
            // to 39 give 1, not 2.
            return Mathf.RoundToInt(a / 20);
        }

        public void Do_ReadData(SaveFile saveFile)
        {
            this.Do_DestroyTiles();

            ReadWriteUtility.Do_ReadData(dataKey, this, saveFile);

            var tileString = get_ReadTileString(this.tileString.value);
            var sortedTiles = get_SortedTiles(tileString);

            this.do_CreateTiles(sortedTiles);

            // Runs once after every tile exists, as Do_SetTiles and Do_SetDefaultTiles also do.
            Tile_Instance.Do_FixTileParts();

			// create roads off grid
			this.offgridRoad.Do_CreateRoad();
        }

        public void Do_WriteData(SaveFile saveFile)
        {
            var tiles = new List<Vector3Int>();

            foreach (var t in this.tiles)
                tiles.Add(new Vector3Int(t.gridPosition.x, t.gridPosition.y, t.tileVariant));

            // The tiles are encoded into tileString before the write call, so the save sees the
            // current set.
            this.tileString.value = TileManager.get_WriteTileString(tiles.ToArray());
            ReadWriteUtility.Do_WriteData(dataKey, this, saveFile);
        }

        public void Do_UpdateGridMask(GridMask gridMask)
        {
            foreach (var tile in this.tiles)
                gridMask.Do_AddTile(tile);
        }

        public void Do_AddTilesPlaced(int amount)
            => this.tilesPlaced.value += amount;

        /// <summary>
        /// Places variant 1 on every point of the default area; Do_AddTile skips cells that are
        /// already tiled.
        /// </summary>
        public void Do_SetDefaultTiles()
        {
            var grid = this.defaultTileArea.Get_GridArea();

			foreach (var p in grid.Get_GridPoints())
				this.Do_AddTile(1, p, out var tile);

            Tile_Instance.Do_FixTileParts();

			// hack patching fences in
            var pm = Singleton<Env_Path>.Instance;
            pm.On_TilesUpdated();
        }

        public void Do_DestroyTiles()
        {
            foreach (var t in this.tiles)
            {
                UnityEngine.Object.Destroy(t.gameObject);
            }

            // Unity's Destroy is deferred to the end of the frame, so the objects still exist
            // briefly after the set is cleared.
            this.tiles.Clear();
        }

        /// <summary>
        /// Refuses a second tile on an occupied cell, returning false with a null gridTile.
        /// </summary>
        public bool Do_AddTile(int tileType, Vector2Int gridPosition, out Tile_Instance gridTile)
        {
            if (this.Get_TileAtPosition(gridPosition, out var g))
            {
                gridTile = null;
                return false;
            }

            gridTile = Instantiate(this.prefab, transform);
            this.tiles.Add(gridTile);

            gridTile.Do_SetVariant(tileType);
            gridTile.Do_SetPosition(gridPosition);

            return true;
        }

        public void Do_SetTiles(IEnumerable<Vector3Int> tiles)
        {
            // Tiles are destroyed before the empty check, so passing null or an empty sequence
            // clears all tiles.
            this.Do_DestroyTiles();

            if (tiles == null || tiles.Count() == 0)
                return;

            var sortedTiles = get_SortedTiles(tiles);
            this.do_CreateTiles(sortedTiles);

            Tile_Instance.Do_FixTileParts();
        }

        public void Do_RemoveTile(Vector2Int gridPosition)
        {

            // Returning after the first removal avoids changing the set while the foreach is still
            // enumerating it.
            foreach (var tile in this.tiles)
            {
                if (tile.gridPosition != gridPosition)
                    continue;

                tiles.Remove(tile);
                Destroy(tile.gameObject);
                return;
            }
        }

        /// <summary>
        /// The tile's object is destroyed whether or not the set contained it.
        /// </summary>
        public void Do_RemoveTile(Tile_Instance tile)
        {
            this.tiles.Remove(tile);
            Destroy(tile.gameObject);
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Buckets entries by variant, so the list index equals z and empty lists fill the gaps.
        /// For example, variants 0 and 2 give three lists with an empty middle one. z must be
        /// non-negative because it is used as an index.
        /// </summary>
        private IEnumerable<List<Vector3Int>> get_SortedTiles(IEnumerable<Vector3Int> tiles)
        {
            var sortedTiles = new List<List<Vector3Int>>();

            foreach (var t in tiles)
            {
                while (sortedTiles.Count <= t.z)
                    sortedTiles.Add(new List<Vector3Int>());

                sortedTiles[t.z].Add(t);
            }

            return sortedTiles;
        }

        /// <summary>
        /// Creates tiles layer by layer from the lowest variant upward, skipping null or empty
        /// layers.
        /// </summary>
        private void do_CreateTiles(IEnumerable<List<Vector3Int>> sortedTiles)
        {
            var layerCount = sortedTiles.Count();

            foreach (var layer in sortedTiles)
            {
                if (layer == null || layer.Count == 0)
                {
                    layerCount--;
                    continue;
                }

                foreach (var tile in layer)
                {
                    var t = UnityEngine.Object.Instantiate(this.prefab, transform);
                    t.Do_SetTile(tile);
                    tiles.Add(t);
                }
            }
        }

        #endregion


        #region Static

        /// <summary>
        /// Joins entries as "x#y#z" separated by "%": (1,2,3),(4,5,0) becomes "1#2#3%4#5#0". Null
        /// or empty input gives an empty string.
        /// </summary>
        public static string get_WriteTileString(IEnumerable<Vector3Int> tiles)
        {
            if (tiles == null || tiles.Count() == 0)
                return string.Empty;

            var c = tiles.Count();
            var tileString = string.Empty;

            for (var i = 0; i < c; i++)
            {
                var t = tiles.ElementAt(i);
                tileString += string.Join('#', t.x, t.y, t.z);

                if (i == c - 1)
                    break;
                else
                    tileString += "%";
            }

            return tileString;
        }

        /// <summary>
        /// Reverses get_WriteTileString. An entry needs exactly three integer parts; anything else
        /// is logged and skipped.
        /// </summary>
        private static IEnumerable<Vector3Int> get_ReadTileString(string tileString)
        {
            if (string.IsNullOrWhiteSpace(tileString))
                return new Vector3Int[] { };

            var tileList = new List<Vector3Int>();
            var tileStrings = tileString.Split('%');

            foreach (var ts in tileStrings)
            {
                var s = ts.Split('#');

                if (s.Length != 3)
                {
                    Debug.LogError(ts);
                    continue;
                }

                var a = int.TryParse(s[0], out var v0);
                var b = int.TryParse(s[1], out var v1);
                var c = int.TryParse(s[2], out var v2);

                if (!(a && b && c))
                {
                    Debug.LogError(ts);
                    continue;
                }

                var tile = new Vector3Int(v0, v1, v2);
                tileList.Add(tile);
            }

            return tileList;
        }

        #endregion

        #region Inspector Fields

        [SerializeField] private Tile_Instance prefab;
        [SerializeField] private Env_Path offgridRoad;
        [SerializeField] private Env_Road road;
        [SerializeField] private GridAreaTransform defaultTileArea;

        #endregion


        #region Private Variables

        /// <summary>
        /// Saved under "tiles_placed", separately from the tile string.
        /// </summary>
        private SavableInt tilesPlaced = new SavableInt("tiles_placed");
        private SavableString tileString = new SavableString("tiles_string", "");
		/// <summary>
		/// The iteration order of a HashSet is not guaranteed, which affects the order used by
		/// lookups and the save string.
		/// </summary>
		private HashSet<Tile_Instance> tiles = new HashSet<Tile_Instance>();

		#endregion
	}
}
