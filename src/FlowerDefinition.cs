/*
 * Defines a flower crop: its growth and water limits, its base harvest money and XP, and how
 * watering and crop level scale the payout. Money and XP both pay a fixed 40% share, plus the
 * other 60% in proportion to wateredPoints over MaxGrowth.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu( fileName = "FlowerDefinition", menuName = "Definitions/Farm/Flower" )]
public class FlowerDefinition : HarvestItemDefinition
{
	[Header( "Flower Properties" )][TimeUnits]
	public uint MaxGrowth;


	public FarmMoney HarvestMoney;
	public uint HarvestXp;


	[TimeUnits]
	public uint MaxWaterLevel;

	public override ShopItemType Category => ShopItemType.Flower;

	public FarmMoney GetHarvestMoney( uint wateredPoints, uint cropLevel, float moneyBoost = 1.0f )
	{
		// GameGlobals gives a bonus fraction for the crop level. Adding 1 turns it into a
		// multiplier, which is then combined with moneyBoost.
		float flowerLevelBonus = 1 + GameGlobals.FlowerLevelHarvestBonus( cropLevel );

		float finalBonus = flowerLevelBonus * moneyBoost;

		FarmMoney minAmount = HarvestMoney * 0.4f;
		FarmMoney reminderAmount = HarvestMoney - minAmount;
		FarmMoney normalAmount = minAmount + (reminderAmount * ( (float) wateredPoints / (float) MaxGrowth ));

		return normalAmount * finalBonus;
	}

	public uint GetHarvestXp( uint wateredPoints )
	{
		uint minAmount = (uint)Mathf.RoundToInt( HarvestXp * 0.4f );
		uint reminderAmount = HarvestXp - minAmount;
		// For example, HarvestXp 10 gives a minimum of 4 and a remainder of 6. With 5 of 10 growth
		// points watered, the result is 4 + round(3) = 7. wateredPoints is not capped, so values
		// above MaxGrowth give more than HarvestXp.
		uint normalAmount = minAmount + (uint)Mathf.RoundToInt( reminderAmount * ( (float) wateredPoints / (float) MaxGrowth ) );

		return normalAmount;
	}

	public override uint ExperienceFunction( uint currentLevel ) => GameGlobals.FlowerExperienceFunction( currentLevel );

	public override uint LevelCap => 200;

	protected override void OnEnable()
	{
		base.OnEnable();
	}
}
