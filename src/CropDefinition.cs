/*
 * Crop item settings, with a harvest payout that scales with crop level and a water cap derived
 * from grow time.
 */
using System;
using Logic;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.Utils;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "CropDefinition", menuName = "Definitions/Farm/Crop")]
public class CropDefinition : HarvestItemDefinition
{
	[Header("Crop Properties")]
	[Season]
	public Season PlantSeasons;

	[TimeUnits]
	public uint GrowTime;

	public uint HarvestXp;

	public FarmMoney HarvestMoney;

	private uint maxWaterLevel;

	[Range(0.5f, 1f)]
	public float ScaleAsDecoration = 1f;

	/// <summary>
	/// Interpolates each money type from the planting cost (Price plus PlowPrice) toward
	/// HarvestMoney by the factor (1 + level bonus) * bonusMultiplier, then rounds. Example: cost
	/// 10, harvest 30 and factor 1.5 give 10 + 20 * 1.5 = 40, while factor 1 gives exactly 30.
	/// Types without a positive HarvestMoney stay 0.
	/// </summary>
	public FarmMoney GetHarvestMoney(uint cropLevel, float bonusMultiplier = 1f)
	{
		FarmMoney result = default(FarmMoney);
		float num = (1f + GameGlobals.CropLevelHarvestBonus(cropLevel)) * bonusMultiplier;
		FarmMoney farmMoney = Price + GameGlobals.PlowPrice;
		for (MoneyTypes moneyTypes = MoneyTypes.Coins; moneyTypes < MoneyTypes.Count; moneyTypes++)
		{
			long num2 = farmMoney.Get(moneyTypes);
			long num3 = HarvestMoney.Get(moneyTypes);
			if (num3 > 0)
			{
				result.Set(moneyTypes, (long)Math.Round((double)((float)num2 + (float)(num3 - num2) * num)));
			}
		}
		return result;
	}

	public uint MaxWaterLevel
	{
		get
		{
			return maxWaterLevel;
		}
	}

	public override ShopItemType Category
	{
		get
		{
			return ShopItemType.Crop;
		}
	}

	public override uint ExperienceFunction(uint currentLevel)
	{
		return GameGlobals.CropExperienceFunction(currentLevel);
	}

	public override uint LevelCap
	{
		get
		{
			return 200u;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Integer division: a GrowTime of 100 gives a MaxWaterLevel of 12. The value is recomputed
		// each time the asset is enabled.
		maxWaterLevel = GrowTime / 8u;
	}
}
