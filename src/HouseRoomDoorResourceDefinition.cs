/*
 * Resource for a room door, holding prefabs for the door and for its exit.
 */
using UnityEngine;


[CreateAssetMenu( fileName = "RoomDoorResource", menuName = "Definitions/House/Room Door Resource" )]
public class HouseRoomDoorResourceDefinition : HouseMaterialResourceDefinition
{
	public GameObject DoorExitPrefab;
	public GameObject DoorPrefab;
	
}
