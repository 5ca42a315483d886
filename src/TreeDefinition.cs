/*
 * Defines a tree asset: harvest money and experience, the seasons it can be harvested in, and the
 * floor view under it. Levels run up to 200 on the tree experience curve.
 */
using UnityEngine;
using Lorrevia;
using Logic.Mode;

[CreateAssetMenu(fileName = "TreeDefinition", menuName = "Definitions/Farm/Tree")]
public class TreeDefinition : HarvestItemDefinition
{
	public FarmMoney HarvestMoney;
	public uint HarvestXp;
    
    [Season]
    public Season HarvestSeasons = Season.Any;

	public FarmTileViewState FloorType = FarmTileViewState.LowGrass;

    public FarmMoney GetHarvestMoney( uint cropLevel, float moneyBoost = 1.0f )
    {
        // The payout is HarvestMoney × (1 + tree level bonus) × boost. With a bonus of 0.5 and a
        // boost of 1, it is 1.5 times the base.
        return HarvestMoney * (( 1.0f + GameGlobals.TreeLevelHarvestBonus(cropLevel) ) * moneyBoost);
    }

    public override ShopItemType Category { get { return ShopItemType.Tree; } }
    public override uint ExperienceFunction(uint currentLevel) { return GameGlobals.TreeExperienceFunction(currentLevel); }
    public override uint LevelCap { get { return 200; } }
}
