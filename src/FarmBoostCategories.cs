/// <summary>
/// Boost categories by kind of farm content; Count is 5, the number before it.
/// </summary>
public enum FarmBoostCategories { Crop, Tree, Animal, Pond, Flower, Count };
