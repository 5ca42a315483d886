/// <summary>
/// Play modes: Local as 0, Private as 1 and Public as 2.
/// </summary>
public enum PlayMode { Local, Private, Public };
