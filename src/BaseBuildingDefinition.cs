/*
 * Abstract base for building-like asset definitions. It adds a tile footprint and a floor look,
 * plus a factory that turns a definition into the matching runtime building object.
 */
using UnityEngine;

using Logic.Farm;
using Logic.Farm.Buildings;

using Lorrevia.Utils;

public abstract class BaseBuildingDefinition : FarmItemDefinition
{
    [Header("Building Properties")]
    public Int2 Size = new Int2(1, 1);
    public FarmTileViewState FloorType = FarmTileViewState.LowGrass;

    public static BaseBuilding CreateBuilding(FarmData farmData, BaseBuildingDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint buildingId)
    {
        // Dispatches on Category, not on the C# type, and casts with as, so Category must agree
        // with the definition's concrete class.
        switch (definition.Category)
        {
            case ShopItemType.Building:
                return new Building(farmData, definition as BuildingDefinition, topLeftTile, floorHeight, rotation, buildingId);

            case ShopItemType.Decoration:
                return new Decoration(farmData, definition as DecorationDefinition, topLeftTile, floorHeight, rotation, buildingId);

            case ShopItemType.InternalBuilding:
                return new InternalBuilding(farmData, definition as InternalBuildingDefinition, topLeftTile, floorHeight, rotation, buildingId);

            case ShopItemType.House:
                return new HouseBuilding(farmData, definition as HouseDefinition, topLeftTile, floorHeight, rotation, buildingId);

            // Any other category is logged as an error and yields null, so callers must handle a
            // null building.
            default:
                Debug.LogError("CreateBuilding not coded for category: " + definition.Category);
                break;
        }

        return null;
    }
}
