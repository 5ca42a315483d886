/// <summary>
/// Session property keys numbered 0 to 6: Version, Level, PublicPermissions, three money slots and
/// Season.
/// </summary>
public enum SessionProperties
{
    Version,
    Level,
    PublicPermissions,
    Money1,
    Money2,
    Money3,
    Season
}
