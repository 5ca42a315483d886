/*
 * House resource that carries a list of emotes and exposes that same list through
 * IGestureResourceDefinition.
 */
using System.Collections.Generic;
using Logic.Farm;
using UnityEngine;

[CreateAssetMenu( fileName = "ShopResource", menuName = "Definitions/House/GestureResource" )]
public class HouseGestureResourceDefinition : HouseResourceDefinition, IGestureResourceDefinition
{
	public List<ResourceEmoteDefinition> Emotes;

	/// <summary>
	/// Explicit implementation so the interface reads the serialized Emotes field.
	/// </summary>
	List<ResourceEmoteDefinition> IGestureResourceDefinition.Emotes { get { return Emotes; } }
}
