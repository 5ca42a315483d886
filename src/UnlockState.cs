/// <summary>
/// Unlock states with Unlocked as 0, followed by five locked reasons numbered 1 to 5.
/// </summary>
public enum UnlockState { Unlocked, Locked_ItemLevel, Locked_Level, Locked_DLC, Locked_Event, Locked_Secret };
