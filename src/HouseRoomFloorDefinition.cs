/*
 * Room floor material; it puts the Floor category into its cached id.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/House/Room Floor Definition")]
public class HouseRoomFloorDefinition : HouseRoomMaterialDefinition
{
	public override HouseMaterialType Category => HouseMaterialType.Floor;
}
