/// <summary>
/// Reasons an attempted action is refused, with None (0) for no failure; the rest name blocking
/// conditions such as money, season, level, space, readiness or permission.
/// </summary>
public enum FailedActionReason
{
    None, NoTile, TileNotEmpty, NotEnoughMoney, NotEnoughResources, IncorrectSeason, XpLevelNeeded,
    ItemLevelNeeded, NotEnoughSpace, LandNotPlowed, LandNotEmpty, TreeNotReady, AnimalHasEnoughFood, 
    VehicleNotAvailable, BuildingNotReady, ToolNotReady, StorageIsFull, PondNotReady, AnimalNotReady,
    FuelTankIsFull, FuelTankIsEmpty, ChunkUnlocked, ChunkLocked, TileNotMovable, TileEmpty, NotPermitted,
    NotReady, TooManyItems, MaterialAlreadySet, CantOpenUI
}
