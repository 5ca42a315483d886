/*
 * Base for house shop items, holding a count limit, a count tag, a house category and a shop tab.
 * OnEnable caches the plain Id and its hash, with no category prefix.
 */
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;


/// <summary>
/// Represents the data related to a farm (shop) item
/// </summary>
public abstract class HouseItemDefinition : ShopItemDefinition
{
	[Header( "House Item Properties" )]
	public uint ItemCountLimit = 0;
	
	[Tooltip("When !=0, items with the same tag as treated towards the same limit")]
	public HouseItemCountTags ItemCountTag;

	public abstract HouseItemType Category { get; }

	public HouseShopCategory ShopCategory = HouseShopCategory.Decoration;

	protected override void OnEnable()
	{
		cachedId = Id;
		cachedHash = cachedId.GetHashCode();
	}
}
