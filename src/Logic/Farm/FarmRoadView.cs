namespace Logic.Farm
{
    /// <summary>
    /// Picks the road piece for a tile from the sides that join a road of the same kind.
    /// Pieces: 0 alone, 1 end (joined at the top), 2 straight (top and bottom), 3 corner (top and
    /// right), 4 T (all but left), 5 cross; rotation is the clockwise quarter turns of the piece.
    /// </summary>
    static class FarmRoadView
    {
        private static readonly int[] pieceMasks = { 0, 1, 5, 3, 7, 15 };

        public static int GetTileIndex(bool top, bool right, bool bottom, bool left, out int rotation)
        {
            int mask = (top ? 1 : 0) | (right ? 2 : 0) | (bottom ? 4 : 0) | (left ? 8 : 0);
            for (int piece = 0; piece < pieceMasks.Length; piece++)
            {
                for (rotation = 0; rotation < 4; rotation++)
                {
                    int turned = ((pieceMasks[piece] << rotation) | (pieceMasks[piece] >> (4 - rotation))) & 15;
                    if (turned == mask)
                    {
                        return piece;
                    }
                }
            }
            rotation = 0;
            return 0;
        }

        /// <summary>
        /// True when the tile beyond that border holds a road of the same definition.
        /// </summary>
        public static bool IsSameRoad(Contents.FarmRoad road, Border border, out Contents.FarmRoad other)
        {
            FarmTile tile = road.Tile.FarmData.GetTile(road.Tile.TileId + border.GetBorderOffset());
            other = tile?.Contents as Contents.FarmRoad;
            return other != null && other.Definition == road.Definition;
        }
    }
}
