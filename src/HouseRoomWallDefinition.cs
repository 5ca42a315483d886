/*
 * Room wall material; it puts the Wall category into its cached id.
 */
using UnityEngine;

[CreateAssetMenu( menuName = "Definitions/House/Room Wall Definition" )]
public class HouseRoomWallDefinition : HouseRoomMaterialDefinition
{
	public override HouseMaterialType Category => HouseMaterialType.Wall;
}
