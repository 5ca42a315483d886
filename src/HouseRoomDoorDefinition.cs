/*
 * Room door material; it puts the Door category into its cached id.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/House/Room Door Definition")]
public class HouseRoomDoorDefinition : HouseRoomMaterialDefinition
{
	public override HouseMaterialType Category => HouseMaterialType.Door;
}
