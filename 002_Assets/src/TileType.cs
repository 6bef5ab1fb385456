namespace SELTAVEL
{
    /// <summary>Tile variants, as GridTilePlacer's brush index: 0 removes a tile, 1 is the plain path, 2 and up are the fancy tiles.</summary>
    public static class TileType
    {
        /// <summary>
        /// Lowest fancy brush index; higher fancy indices have no named constant.
        /// </summary>
        public const int Fancy = 2;
    }
}
