/*
 * Defines furniture that acts as an internal building, such as a door, filed under the
 * InternalBuilding category.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "HouseInternalBuildingDefinition", menuName = "Definitions/House/InternalBuilding" )]
public class HouseInternalBuildingDefinition : HouseFurnitureDefinition
{
	public enum HouseInternalBuildingType
	{
		None,
		Door
	}

	public HouseInternalBuildingType InternalBuildingType;

	public override HouseItemType Category => HouseItemType.InternalBuilding;
}
