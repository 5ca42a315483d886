/// <summary>
/// Matches FarmTileContentsType up to Decoration (6); Fence at 7 shifts Road onward up by one, so
/// Count is 11.
/// </summary>
public enum ShopItemType { Crop, Tree, Animal, Pond, Building, House, Decoration, Fence, Road, InternalBuilding, Flower, Count };
