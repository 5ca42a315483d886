/// <summary>
/// Pet customization parts; Count is 3, and All follows it as 4.
/// </summary>
public enum PetCustomizationCategory { Pet, Collar, Tag, Count, All };
