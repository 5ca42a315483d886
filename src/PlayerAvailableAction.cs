/// <summary>
/// Actions offered to the player; every entry except NoAction, Shop and Interact is followed by its
/// Denied form, one higher (Plow 2, PlowDenied 3). Count is 33.
/// </summary>
public enum PlayerAvailableAction
{
    NoAction, Shop, Plow, PlowDenied, Water, WaterDenied, Feed, FeedDenied, BuyShopItem, BuyShopItemDenied,
    Harvest, HarvestDenied, Fish, FishDenied, SellResources, SellResourcesDenied, BuyResources,
    BuyResourcesDenied, Refuel, RefuelDenied, ImproveWonder, ImproveWonderDenied, Move, MoveDenied,
    BuyChunk, BuyChunkDenied, Teleport, TeleportDenied, Interact, AdvanceJob, AdvanceJobDenied,
    Recycle, RecycleDenied, Count
};
