/// <summary>
/// Fence direction, with Horizontal as 0 and Vertical as 1.
/// </summary>
public enum FenceOrientation { Horizontal, Vertical};
