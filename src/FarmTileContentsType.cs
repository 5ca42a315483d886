/// <summary>
/// Kinds of content a farm tile can hold; Count is 10, the number listed.
/// </summary>
public enum FarmTileContentsType { Crop, Tree, Animal, Pond, Building, House, Decoration, Road, InternalBuilding, Flower, Count };
