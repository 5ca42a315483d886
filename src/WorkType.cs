/// <summary>
/// Work kinds numbered from Plow 0 to MassRecycle 9.
/// </summary>
public enum WorkType { Plow, Place, Refill, Harvest, Recycle, Move, MoveFence, MoveAppliance, Recipe, MassRecycle  };
