/// <summary>
/// Eight neighbour directions, clockwise from Top, numbered 0 to 7.
/// </summary>
public enum NeighbourTilePosition { Top, TopRight, Right, BottomRight, Bottom, BottomLeft, Left, TopLeft };
