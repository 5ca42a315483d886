/*
 * Resource for a room floor, holding its render material and its physics material.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "RoomFloorResource", menuName = "Definitions/House/Room Floor Resource" )]
public class HouseRoomFloorResourceDefinition : HouseMaterialResourceDefinition
{
	public Material FloorMaterial;
	public PhysicMaterial PhysicMaterial;
}
