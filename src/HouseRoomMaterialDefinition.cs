/*
 * Base for room materials whose cached id is the category name plus Id, so a wall and a floor that
 * share a name still get different ids.
 */
using Lorrevia.Utils;
using UnityEngine;

public abstract class HouseRoomMaterialDefinition : ShopItemDefinition
{
	public abstract HouseMaterialType Category { get; }

	protected override void OnEnable()
	{
		cachedId = Category + Id;
		cachedHash = cachedId.GetHashCode();
	}
}
