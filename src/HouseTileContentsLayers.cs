/// <summary>
/// Three house tile layers: Mid 0, Floor 1 and Ceiling 2; Count is 3.
/// </summary>
public enum HouseTileContentsLayers { Mid, Floor, Ceiling, Count }
