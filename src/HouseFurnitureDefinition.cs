/*
 * Base for placeable house furniture. It adds a contents layer, wall and corner needs, a tile size
 * and ceiling and carpet allowances, plus a factory that builds the runtime furniture object for a
 * definition.
 */
using Lorrevia.Utils;
using UnityEngine;

public abstract class HouseFurnitureDefinition : HouseItemDefinition
{
	public HouseTileContentsLayers Layer;

	public bool RequiresWall;
	public bool RequiresCorner;

	[Header( "Furniture Properties" )]
	public Int2 Size = new Int2( 1, 1 );
	public bool AllowCeiling = true;
	public bool AllowCarpet = true;

	/// <summary>
	/// Chooses the runtime class from the definition's Category and casts with as. A category
	/// without a case, such as Appliance, logs an error and returns null, so callers must handle
	/// null.
	/// </summary>
	public static Logic.Farm.House.Furniture.BaseFurniture CreateFurniture( Logic.Farm.House.HouseData houseData, HouseItemDefinition definition, Int2 topLeftTile, int rotation, uint buildingId )
	{

		switch( definition.Category )
		{
			case HouseItemType.Decoration:
				return new Logic.Farm.House.Furniture.HouseDecoration( houseData, definition as HouseDecorationDefinition, topLeftTile, rotation, buildingId );
			case HouseItemType.InternalBuilding:
				return new Logic.Farm.House.Furniture.HouseInternalBuilding( houseData, definition as HouseInternalBuildingDefinition, topLeftTile, rotation, buildingId );
			case HouseItemType.Tools:
				return new Logic.Farm.House.Furniture.HouseTool( houseData, definition as HouseToolDefinition, topLeftTile, rotation, buildingId );
		}

		Debug.LogError( "CreateFurniture not coded for category: " + definition.Category );
		return null;
	}
}
