/*
 * Decoration building whose Interaction kind decides three things: whether the decoration can be
 * interacted with, whether it counts as a gesture, and what permission interaction needs.
 */
using System.Collections.Generic;
using Logic;
using Logic.Farm;
using Logic.Mode;
using UnityEngine;

[CreateAssetMenu(fileName = "DecorationDefinition", menuName = "Definitions/Farm/Decoration")]
public class DecorationDefinition : BaseBuildingDefinition
{
	public enum DecorationInteractionTypes
	{
		None = 0,
		Sign = 1,
		Flag = 2,
		Ball = 3,
		Planter = 4,
		GestureSlotted = 5,
		Gesture = 6,
		GuestBook = 7,
		Trigger = 8,
		Count = 9
	}

	[Header("Decoration Properties")]
	public DecorationInteractionTypes Interaction;

	[Header("Gesture Properties")]
	public List<DecorationSlot> GestureSlots;

	public override ShopItemType Category
	{
		get
		{
			return ShopItemType.Decoration;
		}
	}

	public bool IsInteractable
	{
		get
		{
			return Interaction != DecorationInteractionTypes.None;
		}
	}

	/// <summary>
	/// Both gesture kinds count, slotted or not.
	/// </summary>
	public bool IsGesture
	{
		get
		{
			switch (Interaction)
			{
			case DecorationInteractionTypes.Gesture:
			case DecorationInteractionTypes.GestureSlotted:
				return true;
			default:
				return false;
			}
		}
	}

	/// <summary>
	/// Gesture, guest book and trigger decorations need no permission, the same as None. Sign,
	/// Flag, Ball, Planter and any other value require Build.
	/// </summary>
	public PlayerPermissions RequiredInteractionPermissions
	{
		get
		{
			switch (Interaction)
			{
			case DecorationInteractionTypes.None:
				return PlayerPermissions.None;
			case DecorationInteractionTypes.GestureSlotted:
			case DecorationInteractionTypes.Gesture:
			case DecorationInteractionTypes.GuestBook:
			case DecorationInteractionTypes.Trigger:
				return PlayerPermissions.None;
			default:
				return PlayerPermissions.Build;
			}
		}
	}
}
