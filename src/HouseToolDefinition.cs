/*
 * Defines a house tool furniture piece by recipe type, with an optional gesture slot. It always
 * reports itself as interactable.
 */
using Logic.Farm;
using UnityEngine;

[CreateAssetMenu( fileName = "HouseToolDefinition", menuName = "Definitions/House/Tool" )]
public class HouseToolDefinition : HouseFurnitureDefinition
{
	[Header( "Tool Properties" )]
	public RecipeTypes ToolType;

	public bool IsSlotted;

	public DecorationSlot GestureSlot;

	public override HouseItemType Category => HouseItemType.Tools;

	public bool IsInteractable => true;
}
