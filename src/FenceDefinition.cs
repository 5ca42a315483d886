/*
 * Defines a fence shop item with flags for irrigation, jumping and road separation, filed under
 * the Fence category.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FenceDefinition", menuName = "Definitions/Farm/Fence")]
public class FenceDefinition : FarmItemDefinition
	{
		public bool IsIrrigation;

		public bool AllowJump = true;

		public bool SeparateRoads = true;

		public override ShopItemType Category => ShopItemType.Fence;
	}
