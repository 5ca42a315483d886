/// <summary>
/// House item count tags, with None as 0, then Cooker 1 and Piano 2.
/// </summary>
public enum HouseItemCountTags { None, Cooker, Piano }
