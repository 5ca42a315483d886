/// <summary>
/// Sizes shared by the house interior code.
/// </summary>
public static class GameConstants
{
    public const float House_TileSize = GameGlobals.HouseTileSize;
}
