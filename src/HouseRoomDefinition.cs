/*
 * Serializable room entry holding the room's index and its default wall, door and floor materials,
 * which the constructor sets together.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;

[System.Serializable]
public class HouseRoomDefinition
{
	public int Index;
	public HouseRoomWallDefinition DefaultWallDecoration;
	public HouseRoomDoorDefinition DefaultDoorDecoration;
	public HouseRoomFloorDefinition DefaultFloorDecoration;

	public HouseRoomDefinition( HouseRoomWallDefinition defaultWall, HouseRoomDoorDefinition defaultDoor, HouseRoomFloorDefinition defaultFloor, int index )
	{
		DefaultWallDecoration = defaultWall;
		DefaultDoorDecoration = defaultDoor;
		DefaultFloorDecoration = defaultFloor;
		Index = index;
	}
}
