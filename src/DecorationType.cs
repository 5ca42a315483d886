/// <summary>
/// Three decoration kinds, numbered Simple 0, Border 1 and Conected 2.
/// </summary>
public enum DecorationType { Simple, Border, Conected }
