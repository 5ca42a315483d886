/*
 * Defines a house decoration: how the player interacts with it, whether it is a surface, and its
 * slots for appliances and gestures.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu( fileName = "HouseDecorationDefinition", menuName = "Definitions/House/Decoration" )]
public class HouseDecorationDefinition : HouseFurnitureDefinition
{
	[Header( "Decoration Properties" )]
	public HouseDecorationInteractionTypes Interaction = HouseDecorationInteractionTypes.None;

	public bool IsSurface;

	public ApplianceSlot[] ApplianceSlots;

	[Header( "Gesture Properties" )]
	public List<Logic.Farm.DecorationSlot> GestureSlots;

	public override HouseItemType Category => HouseItemType.Decoration;

	public bool IsInteractable => Interaction != HouseDecorationInteractionTypes.None;

	/// <summary>
	/// Both gesture kinds count as gestures. Trigger is interactable but not a gesture, and None is
	/// neither.
	/// </summary>
	public bool IsGesture
	{
		get
		{
			switch( Interaction )
			{
				case HouseDecorationInteractionTypes.GestureSlotted:
				case HouseDecorationInteractionTypes.Gesture:
					return true;
				default:
					return false;
			}
		}
	}

	public enum HouseDecorationInteractionTypes
	{
		None,
		GestureSlotted,
		Gesture,
		Trigger,
		Count
	}

	/// <summary>
	/// Each appliance slot stores a rotation limited to 0–360 in the inspector and a position
	/// offset.
	/// </summary>
	[System.Serializable]
	public class ApplianceSlot
	{
		[Range( 0, 360 )]
		public float Rotation;
		public Vector3 PositionOffset;
	}
}
