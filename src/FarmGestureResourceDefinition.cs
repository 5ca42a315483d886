/*
 * Exposes the serialized Emotes list through IGestureResourceDefinition by an explicit
 * implementation that returns the same list.
 */
using System.Collections.Generic;
using Logic;
using Logic.Farm;
using UnityEngine;

[CreateAssetMenu(fileName = "ShopResource", menuName = "Definitions/Farm/GestureResource")]
public class FarmGestureResourceDefinition : ShopResourceDefinition, IGestureResourceDefinition
{
	public List<ResourceEmoteDefinition> Emotes;

	List<ResourceEmoteDefinition> IGestureResourceDefinition.Emotes
	{
		get
		{
			return Emotes;
		}
	}
}
