/*
 * Bit flags for single permitted actions with preset combinations, plus a coarser permission level
 * enum.
 */
using System;

[Flags]
public enum SpecificPermissionActions
{
    None = 0x0000,
    PlowGravel = 0x0001,
    PlantQuestCrops = 0x0002,
    PlantCrops = 0x0004,
    Water = 0x0008,
    HarvestCrop = 0x0010,
    HarvestTree = 0x0020,
    FeedAnimals = 0x0040,
    HarvestAnimals = 0x0080,
    HarvestPond = 0x0100,
    HarvestFlower = 0x0200,
    HarvestBuildings = 0x0400,
    UseShops = 0x0800,

    /// <summary>
    /// Default is 0x07B9, which is every flag except PlantQuestCrops, PlantCrops, FeedAnimals and
    /// UseShops.
    /// </summary>
    Default = PlowGravel | Water | HarvestCrop | HarvestTree |
                HarvestAnimals | HarvestPond | HarvestFlower | HarvestBuildings,

    /// <summary>
    /// OpenShopWindow is 0x0006, made of the two planting bits.
    /// </summary>
    OpenShopWindow = PlantQuestCrops | PlantCrops
}

public enum PlayerPermissions { None, Harvest, Custom, Quests, Plant, Build, Full }
