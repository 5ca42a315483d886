/*
 * Asset for a placeable building whose behaviour is chosen by a single interaction kind. Several
 * numeric fields are reused with different meanings per interaction: FuelCapacity also serves as
 * feeder capacity, storage capacity and boost category, exposed through named read-only
 * properties.
 */
using System.Collections.Generic;

using UnityEngine;

using Logic.Farm;


[CreateAssetMenuAttribute(fileName = "BuildingDefinition", menuName = "Definitions/Farm/Building")]
public class BuildingDefinition : BaseBuildingDefinition
{
    public enum BuildingInteractions
    {
        None,
        SellResources,
        PurchaseResources,
        PeriodicHarvest,
        RefillFuel,
        ExchangeResources,
        Teleport,
        Feeder,
        ExchangeCurrency,
        Farmhand,
        SellGold,
        Storage,
        BoostIncome,
        PayFarmhands,
        ExtraStorage,
        Recycler,
        /// <summary>
        /// Count follows the real interactions, so new values belong before it.
        /// </summary>
        Count,
    }

    public BuildingInteractions Interaction;

    [TooltipAttribute("Also Storage Capacity on Storage buildings, and Boost category on BoostIncome ones")]
    public uint FuelCapacity;
    public float FuelRefillRate;
    public uint InteractionXp;
    [TimeUnits()]
    public uint InteractionInterval;

    public List<FarmResource> Storage = new List<FarmResource>();

    public List<FarmResource> ResourceVariation = new List<FarmResource>();

    public FarmMoney InteractionMoney = new FarmMoney(1, 0, 0, 0);

    public FarmMoney InteractionMoney2 = new FarmMoney(1, 0, 0, 0);

    /// <summary>
    /// Only ExtraStorage and BoostIncome buildings count as important.
    /// </summary>
    public bool IsImportantBuilding => Interaction == BuildingInteractions.ExtraStorage ||
                                       Interaction == BuildingInteractions.BoostIncome;

    public uint FeederCapacity => FuelCapacity;
    public uint StorageCapacity => FuelCapacity;

    /// <summary>
    /// Casts the raw number, so on BoostIncome buildings FuelCapacity must hold a valid
    /// FarmBoostCategories value.
    /// </summary>
    public FarmBoostCategories FarmBoostCategory => (FarmBoostCategories)FuelCapacity;

    public override ShopItemType Category => ShopItemType.Building;
}
