/*
 * Asset describing a farm animal: its feeding and harvest timing, XP and money rewards, race, and
 * how it is placed and scaled. GetHarvestMoney combines the feed cost per harvest with the harvest
 * payout and scales only the margin above that cost by a level and boost multiplier.
 */
using System;

using UnityEngine;

using Lorrevia.Utils;

[CreateAssetMenu(fileName = "AnimalDefinition", menuName = "Definitions/Farm/Animal")]
public class AnimalDefinition : HarvestItemDefinition
{
    [TimeUnits]
    public uint FoodCapacity;
    [TimeUnits]
    public uint HarvestInterval;
    public uint HarvestXp;
    public uint FeedXp;
    public AnimalRaces Race;

    public FarmMoney HarvestMoney;
    public FarmMoney FeedMoney;
    public FarmResource FeederResource;

    public float TilesPerAnimal = 1f;

    [Range(0f, 1f)]
    public float ScaleVariation = 0.05f;
    public bool UseDirtTile = true;

    public FarmMoney GetHarvestMoney(uint cropLevel, float moneyBoost = 1f)
    {
        var averageFeedCost = new FarmMoney();
        // Feed cost is prorated to one harvest by the ratio HarvestInterval / FoodCapacity.
        FarmMoney feedWithInterval = FeedMoney * ((float)HarvestInterval / (float)FoodCapacity);
        float levelBonus = (1f + GameGlobals.AnimalLevelHarvestBonus(cropLevel)) * moneyBoost;
        for (MoneyTypes t = MoneyTypes.Coins; t < MoneyTypes.Count; ++t)
        {
            long feedMoney = feedWithInterval.Get(t);
            long harvestMoney = HarvestMoney.Get(t);

            // Money types with no harvest payout are left unset in the result, even if feeding
            // costs them.
            if (harvestMoney > 0)
                averageFeedCost.Set(t, (long)Math.Round(feedMoney + (harvestMoney - feedMoney) * levelBonus));
        }

        return averageFeedCost;
    }

    public override ShopItemType Category => ShopItemType.Animal;

    public override uint ExperienceFunction(uint currentLevel)
    {
        return GameGlobals.AnimalExperienceFunction(currentLevel);
    }

    public override uint LevelCap => 200;
}
