/// <summary>
/// Recipe categories numbered 0 to 5; Count is 6.
/// </summary>
public enum RecipeTypes { Food, Workbench, Songs, Paintings, Clothes, Books, Count }
