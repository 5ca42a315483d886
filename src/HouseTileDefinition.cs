/*
 * Serializable cell of a house chunk grid. It records whether the cell is usable, an optional
 * starting furniture piece with its rotation, and the cell's room index.
 */
using UnityEngine;

[System.Serializable]
public class HouseTileDefinition
{
	public bool IsValid;

	public HouseFurnitureDefinition StartItem;
	public int StartItemRotation;

	public int RoomIndex;

	public HouseTileDefinition( bool isValid, HouseFurnitureDefinition startItem, int startItemRotation, int roomIndex )
	{
		IsValid = isValid;
		StartItem = startItem;
		StartItemRotation = startItemRotation;
		RoomIndex = roomIndex;
	}
}
