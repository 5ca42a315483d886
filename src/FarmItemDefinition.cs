using UnityEngine;


/// <summary>
/// Represents the data related to a farm (shop) item
/// </summary>
public abstract class FarmItemDefinition : ShopItemDefinition
{
	/// <summary>
	/// Zero is left undefined by the code here; the limit is read elsewhere.
	/// </summary>
	public uint ItemCountLimit;
	
	[Tooltip("When !=0, items with the same tag as treated towards the same limit")]
	public ItemCountTags ItemCountTag;

	public bool VariablePrice = false;
	public float VariablePriceItemCountFactor = 1;

	public abstract ShopItemType Category { get; }

    protected override void OnEnable()
    {
		// Prefixing with the category keeps ids from different categories from colliding, e.g.
		// Fence "Wood" becomes "FenceWood".
		cachedId = Category + Id;
		cachedHash = cachedId.GetHashCode();
	}
}
