/// <summary>
/// House material slots: Wall, Floor and Door; Count is 3.
/// </summary>
public enum HouseMaterialType { Wall, Floor, Door, Count }
