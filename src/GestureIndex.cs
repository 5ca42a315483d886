/// <summary>
/// Four gesture slots numbered 0 to 3; Count is 4.
/// </summary>
public enum GestureIndex { One, Two, Three, Four, Count };
