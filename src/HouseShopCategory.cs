/// <summary>
/// House shop categories numbered 0 to 8; Count is 9.
/// </summary>
public enum HouseShopCategory { Tools, Furniture, Storage, Appliances, Decoration, Accessories, Walls, Floors, Doors, Count }
