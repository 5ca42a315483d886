/// <summary>
/// Avatar customization categories numbered 0 to 5; trailing Count holds 6.
/// </summary>
public enum AvatarCustomizationCategory { Body, Head, Hair, Glasses, Backpack, Emote, Count };
