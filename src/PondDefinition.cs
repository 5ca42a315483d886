/*
 * Defines a pond asset: fishing interval, success chance, fish race, experience and the money paid
 * on a catch or a failure. Both payouts scale with the pond's level bonus and a caller-supplied
 * boost. Levels run up to 200 on the pond experience curve.
 */
using System;
using UnityEngine;
using Lorrevia;
using Logic.Mode;

[CreateAssetMenu(fileName = "PondDefinition", menuName = "Definitions/Farm/Pond")]
public class PondDefinition : HarvestItemDefinition
{
    [TimeUnits]
    public uint FishInterval;
    public uint HarvestXp;
    /// <summary>
    /// The Range attribute limits the value only in the inspector editor.
    /// </summary>
    [Range(1, 100)]
    public uint SuccessChance;
    public FishRaces Race;
    public FarmMoney HarvestMoney;
    public FarmMoney FailMoney;
    public float TilesPerFish = 1f;

    [Range(0, 1)]
    public float ScaleVariation = .05f;

    public FarmMoney GetHarvestMoney( uint cropLevel, float moneyBoost = 1.0f )
    {
        // The payout is base × (1 + level bonus) × boost. With a bonus of 0.1 and a boost of 2,
        // the base is multiplied by 2.2.
        return HarvestMoney * (( 1.0f + GameGlobals.PondLevelHarvestBonus(cropLevel) ) * moneyBoost);
    }

    public FarmMoney GetFailMoney(uint cropLevel, float moneyBoost = 1.0f)
    {
        // The failure payout uses the same scaling as a catch, applied to FailMoney.
        return FailMoney * ((1.0f + GameGlobals.PondLevelHarvestBonus(cropLevel)) * moneyBoost);
    }

    public override ShopItemType Category { get { return ShopItemType.Pond; } }
    public override uint ExperienceFunction(uint currentLevel) { return GameGlobals.PondExperienceFunction(currentLevel); }
    public override uint LevelCap { get { return 200; } }
}
