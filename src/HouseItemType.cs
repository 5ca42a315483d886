/// <summary>
/// House item kinds numbered 0 to 3; Count is 4.
/// </summary>
public enum HouseItemType { Tools, Decoration, InternalBuilding, Appliance, Count };
