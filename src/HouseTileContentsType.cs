/// <summary>
/// Kinds of content a house tile can hold; Count is 3, after Tool at 2.
/// </summary>
public enum HouseTileContentsType
{ Decoration, InternalBuilding, Tool, Count }
