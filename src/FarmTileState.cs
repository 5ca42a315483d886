/// <summary>
/// Logical tile states and separate view states; FarmTileViewState pins Pond to 6, so no view state
/// has the value 5.
/// </summary>
public enum FarmTileState { Grass, Plow, Gravel, Building, Animal, Pond, Flower, Count };

public enum FarmTileViewState { Grass, Plow, Gravel, LowGrass, Dirt, Pond = 6, PlowWet, GravelWet, Planter, PlanterWet, PlanterDeco, Sand, Moon, Count};
