/*
 * Resource for a room wall, holding its wall material and its ceiling material.
 */
using UnityEngine;


[CreateAssetMenu( fileName = "RoomWallResource", menuName = "Definitions/House/Room Wall Resource" )]
public class HouseRoomWallResourceDefinition : HouseMaterialResourceDefinition
{
	public Material WallMaterial;
	public Material CeilingMaterial;
}
