/// <summary>
/// Resource kinds with Unused first at 0, so the others start at 1; Count is 17.
/// </summary>
public enum FarmResourceType { Unused, Fruit, Vegetable, Grape, Flower, Cereal, Nuts,
                                Milk, Egg, Fish, Honey, Hair, Cheese, Jam, Mushroom, GoldNugget, Spice, Count };
