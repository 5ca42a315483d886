/// <summary>
/// Four sides in clockwise order from Top, with values 0 to 3.
/// </summary>
public enum Border { Top, Right, Bottom, Left };
