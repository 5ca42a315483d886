/*
 * Holds the game's shared tuning values and the formulas built on them: Unity layer indices, farm
 * and chunk geometry, chunk unlocking and pricing, experience curves, quest selection, sizing and
 * rewards, weather picks, tile-to-world positions and exchange rates. The static constructor fills
 * one experience table per category by running ExperienceFunction with that category's parameter
 * constants. The per-category lookup methods read those tables and clamp any level at or past the
 * category cap to the last entry. Init resolves the layer fields by name and must run before any
 * code reads them. Several quest formulas use constants named for movement speed or hard mode as
 * multipliers, so editing one of those also changes quest sizes and rewards.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;

public static class GameGlobals {
    public static readonly string GAME_VERSION = "v126";
    public const int DATA_VERSION = 126;
    public const int NETWORK_VERSION = 126;

    /// <summary>
    /// Unity layer indices filled by Init. Until it runs each holds 0, the index of Unity's
    /// built-in Default layer, so reads made before Init point at Default without any error.
    /// </summary>
    public static int LayerDefault;

    public static int LayerPreview;
    public static int LayerCharacter;
    public static int LayerCharacterJumping;
    public static int LayerWater;
    public static int LayerFence;
    public static int LayerPlayerSpecific0;
    public static int LayerUI3D0;

    public const float PlayerHeight = 1.2f;
    public const int MaxMergeSize = 1000;
    public const float PlayerSpeedWalk = 3f;
    public const float PlayerSpeedSprint = 5f;
    public const float PlayerSpeedHouseWalk = 1.5f;
    public const float PlayerSpeedHouseSprint = 3f;
    public const float PlayerSpeedBoostOnRoad = 1.4f;
    public const float PlayerSpeedVehicle = 4f;
    public const uint TicksPerMonth = 2592000;
    public const uint TicksPerDay = 86400U;
    public const uint TicksPerHour = 3600;
    public const uint TicksPerMinute = 60;
    public const int MaxPlayerCount = 16;
    public const int MaxSplitScreenSlots = 4;
    public const int INVISIBLE_SESSION_OFFSET = 1000;
    public const float MinMouseSensitivity = 0.1f;
    public const float DefaultMouseSensitivity = 4f;
    public const float MaxMouseSensitivity = 12f;

    public const float MinGamepadSensitivity = 68.75494f;
    public const float MaxGamepadSensitivity = 257.83102f;

    public const int Ping_Good = 75;
    public const int Ping_Medium = 200;
    public const float MaxMouseSpeed = 315.1268f;
    public const float MaxMouseSpeedSprint = 128.91551f;
    public const float SwitchVehicleDuration = 0.5f;
    public const float HouseTransitionDuration = 0.5f;
    public const float HardModeExperienceFactor = 1.25f;
    public const float HardModeMoneyMultiplier = .8f;
    public const float DecorationGestureBeginStaticTime = .16666667f;
    public const float DecorationGestureEndStaticTime = .3f;
    public const float JumpFenceDuration = 0.44799998f;
    public const float JumpFenceThreshold = 0.3f;
    public const float JumpFenceSpeed = 2f;
    public const float JumpFenceDuration_Vehicle = 0.7168f;
    public const float JumpFenceSpeed_Vehicle = 1.8f;

    /// <summary>
    /// Looks each layer up by its name in the project's layer settings. Unity's NameToLayer returns
    /// -1 for a name that does not exist, so renaming a layer in the project without updating the
    /// string here leaves the field at -1.
    /// </summary>
    public static void Init() {
        LayerPreview = LayerMask.NameToLayer("Preview");
        LayerDefault = LayerMask.NameToLayer("Default");
        LayerCharacter = LayerMask.NameToLayer("Character");
        LayerCharacterJumping = LayerMask.NameToLayer("CharacterJumping");
        LayerWater = LayerMask.NameToLayer("Water");
        LayerFence = LayerMask.NameToLayer("Fence");
        LayerUI3D0 = LayerMask.NameToLayer("UI 3D - Player 0");
        LayerPlayerSpecific0 = LayerMask.NameToLayer("Player Specific - Player 0");
    }

    /// <summary>
    /// Cycles through four colors by index modulo 4, so indices 0, 4, 8 and 12 share the blue one
    /// and index 5 gets the same color as index 1. A negative index yields a negative remainder
    /// that matches no case and falls to the default blue.
    /// </summary>
    public static Color GetPlayerColor(int index) {
        switch (index % 4) {
            case 1: return new Color(0.896f, 0.2084f, 0.097f);
            case 2: return new Color(0.01f, 0.7075f, 0.1158f);
            case 3: return new Color(0.933f, 0.419f, 0.8745f);
            case 0:
            default: return new Color(0.182f, 0.466f, 1f);
        }
    }


    /// <summary>
    /// 40 * 20 tiles (80 * 40 meters)
    /// </summary>
    public static readonly Int2 ChunkSize = new Int2(40, 20);
    /// <summary>
    /// Static readonly initializers run in textual order, so ChunkSize must stay declared above
    /// this field and the others derived from it, or they would read a default Int2. With 40 × 20
    /// this is 800 tiles.
    /// </summary>
    public static readonly int ChunkValidArea = ChunkSize.x * ChunkSize.y;
    /// <summary>
    /// Each tile spans 2 world units, and the literal 2 here matches TileSize, giving 80 × 40 units
    /// per chunk. GetTilePosition uses this as the stride between chunk origins.
    /// </summary>
    public static readonly Vector2 ChunkWorldSize = new Vector2(ChunkSize.x * 2, ChunkSize.y * 2);

    public static readonly Int2 FarmChunkSize = new Int2(5, 5);
    public static readonly Int2 FarmTotalTiles = ChunkSize * FarmChunkSize;
    /// <summary>
    /// 5 chunks × 40 tiles × 2 units by 5 × 20 × 2, so the whole farm covers 400 × 200 world units.
    /// </summary>
    public static readonly Vector2 FarmWorldSize =
        new Vector2(FarmChunkSize.x * ChunkSize.x * 2, FarmChunkSize.y * ChunkSize.y * 2);

    /// <summary>
    /// Integer division of 5 / 2 gives chunk (2, 2), the middle of the 5 × 5 grid.
    /// </summary>
    public static readonly Int2 InitialChunk = new Int2(FarmChunkSize.x / 2, FarmChunkSize.y / 2);
    /// <summary>
    /// Kept as the literal 25, the product of FarmChunkSize's 5 × 5. ChunkPrice and
    /// FuelDepot_MinFuelCharge read it, so changing it changes chunk prices and the fuel value.
    /// AllowedChunks and ChunkUnlockLevel compute their cap from FarmChunkSize instead.
    /// </summary>
    public const uint FarmChunkCount = 25;

    public const uint MaxNumberOfFeedsPerAnimalRefill = 12;
    public const uint AnimalFeederMultiplier = 2;
    public const float Flower_MinHarvestMoneyFactor = 0.4f;
    public const float Flower_MinHarvestXpFactor = 0.4f;
    public const uint MaxNumberOfHarvestsPerPond = 15;
    /// <summary>
    /// Unsigned constant arithmetic: 86400 × 23 / 24 = 82800 ticks, one hour short of a day.
    /// Multiplying before dividing keeps the result exact.
    /// </summary>
    public const uint AbandonQuestInterval = TicksPerDay * 23 / 24;

    public const int MoveItemQueueSize = 50;
    public const float RecycleLongPressTime = 0.4f;
    public static readonly Vector2 SpawnPointPositionOffset = new Vector2(0, 0.5f);
    public static readonly Vector2 SpawnPointPositionSize = new Vector2(2, 1);
    public const float SpawnPointPositionRotation = Mathf.PI / 8f;

    public const float House_SelectedTile_ForwardDistance = 0.3f;
    public const float TileSize = 2f;
    public const float HouseTileSize = 1f;
    public static readonly Vector3 House_BaseChunkPosition_0 = new Vector3(2000, 0, 2000);
    /// <summary>
    /// The x coordinate starts at InitialFarmCoins, whose value 2000 puts slot 0 on
    /// House_BaseChunkPosition_0, and steps 500 units per slot: slot 1 is at x 2500 and slot 3 at x
    /// 3500. Changing InitialFarmCoins moves every house position as well.
    /// </summary>
    public static Vector3 House_BaseChunkPosition(int houseSlot) {
        return new Vector3(GameGlobals.InitialFarmCoins + houseSlot * 500, 0, 2000);
    }

    public const int InitialFarmCoins = 2000;
    public const int InitialFarmBills = 10;
    public const int InitialFarmMedals = 0;
    public const int InitialFarmTickets = 0;
    public const int MinResourceStorage = 20;
    public static uint FuelDepot_MinFuelCharge = FarmChunkCount;
    public const int GuestBookTextCount = 20;
    public static readonly Int2 VehicleToolSize = new Int2(3, 3);

    public const uint EffortPerTile = 2;
    public const float EffortMoneyBoost = 1.2f;
    /// <summary>
    /// Tied to EffortPerTile, so changing the effort per tile also changes this boost.
    /// </summary>
    public const uint EffortXpBoost = EffortPerTile;
    public const int EffortResourceBoost = 2;

    public const float WaterFlower_EffortThreshold = 0.1f;
    public const float WaterCrop_EffortThreshold = 0.1f;

    /// <summary>
    /// Gives one chunk at levels 1–3, then one more every three levels: level 4 allows 2, level 7
    /// allows 3, and level 73 reaches the cap of 25 (1 + 72 / 3). Integer division drops the
    /// remainder, so levels 70–72 all allow 24.
    /// </summary>
    public static uint AllowedChunks(uint expLevel) {
        return (uint)Math.Min(FarmChunkSize.x * FarmChunkSize.y, 1 + ((expLevel - 1) / 3));
    }
    /// <summary>
    /// Inverse of AllowedChunks: with n chunks unlocked, the next one opens at level 1 + 3n. For
    /// example, 1 unlocked gives level 4, matching AllowedChunks(4) = 2. Returns 0 once all 25 are
    /// unlocked.
    /// </summary>
    public static uint ChunkUnlockLevel(uint unlockedChunks) {
        if (unlockedChunks >= FarmChunkSize.x * FarmChunkSize.y)
            return 0;
        return (uint)(1 + unlockedChunks * 3);
    }
    /// <summary>
    /// Price grows with the square of the index and goes in the second money component: index 3
    /// costs 3 × 3 × 25 = 225, index 10 costs 2500, and index 0 costs nothing.
    /// </summary>
    public static FarmMoney ChunkPrice(uint chunkIndex) {
        return new FarmMoney(0, chunkIndex * chunkIndex * FarmChunkCount, 0, 0);
    }

    /// <summary>
    /// Adds 10 per level above 1, capped at 99 steps: level 1 gives 100, level 10 gives 190, and
    /// any level from 100 up gives 1090. Math.Min mixes int and uint here, so it runs on long
    /// before the cast back.
    /// </summary>
    public static uint VehicleFuelCapacity(uint playerLevel) {
        return 100 + (uint)Math.Min(99, playerLevel - 1) * 10;
    }

    /// <summary>
    /// Precomputed experience tables indexed by level. Each length must be at least the matching
    /// cap in the Energy region (200, or 100 for players), because the lookups read index cap − 1
    /// for any level at or past the cap.
    /// </summary>
    private static uint[] farmXpValues = new uint[200];
    private static uint[] playerXpValues = new uint[100];
    private static uint[] cropXpValues = new uint[200];
    private static uint[] treeXpValues = new uint[200];
    private static uint[] animalXpValues = new uint[200];
    private static uint[] pondXpValues = new uint[200];
    private static uint[] flowerXpValues = new uint[200];
    private static uint[] recipeXpValues = new uint[200];

    /// <summary>
    /// Runs once before the class is first used, after the static field initializers have created
    /// the arrays. Index 0 of each table gets the category's fixed value directly instead of going
    /// through ExperienceFunction.
    /// </summary>
    static GameGlobals() {
        farmXpValues[0] = FarmExperience_FixedValue;
        playerXpValues[0] = PlayerExperience_FixedValue;
        cropXpValues[0] = CropExperience_FixedValue;
        treeXpValues[0] = TreeExperience_FixedValue;
        animalXpValues[0] = AnimalExperience_FixedValue;
        pondXpValues[0] = PondExperience_FixedValue;
        flowerXpValues[0] = FlowerExperience_FixedValue;
        recipeXpValues[0] = RecipeExperience_FixedValue;

        // Fills levels 1–199 for every table except the player table. The i < 100 check keeps that
        // table within its length of 100, so it gets levels 1–99.
        for (uint i = 1; i < 200; i++) {
            if (i < 200)
                farmXpValues[i] = ExperienceFunction(i, FarmExperience_AdditionalValue, FarmExperience_FixedValue, FarmExperience_Multiplier, FarmExperience_Power, FarmExperience_Divisor);
            if (i < 100)
                playerXpValues[i] = ExperienceFunction(i, PlayerExperience_AdditionalValue, PlayerExperience_FixedValue, PlayerExperience_Multiplier, PlayerExperience_Power, PlayerExperience_Divisor);
            if (i < 200)
                cropXpValues[i] = ExperienceFunction(i, CropExperience_AdditionalValue, CropExperience_FixedValue, CropExperience_Multiplier, CropExperience_Power, CropExperience_Divisor);
            if (i < 200)
                treeXpValues[i] = ExperienceFunction(i, TreeExperience_AdditionalValue, TreeExperience_FixedValue, TreeExperience_Multiplier, TreeExperience_Power, TreeExperience_Divisor);
            if (i < 200)
                animalXpValues[i] = ExperienceFunction(i, AnimalExperience_AdditionalValue, AnimalExperience_FixedValue, AnimalExperience_Multiplier, AnimalExperience_Power, AnimalExperience_Divisor);
            if (i < 200)
                pondXpValues[i] = ExperienceFunction(i, PondExperience_AdditionalValue, PondExperience_FixedValue, PondExperience_Multiplier, PondExperience_Power, PondExperience_Divisor);
            if (i < 200)
                flowerXpValues[i] = ExperienceFunction(i, FlowerExperience_AdditionalValue, FlowerExperience_FixedValue, FlowerExperience_Multiplier, FlowerExperience_Power, FlowerExperience_Divisor);
            if (i < 200)
                recipeXpValues[i] = ExperienceFunction(i, RecipeExperience_AdditionalValue, RecipeExperience_FixedValue, RecipeExperience_Multiplier, RecipeExperience_Power, RecipeExperience_Divisor);
        }
        for (uint i = 100; i < 200; i++) {
            farmXpValues[i] = ExperienceFunction(i, FarmExperience_AdditionalValue, FarmExperience_FixedValue, FarmExperience_Multiplier, FarmExperience_Power, FarmExperience_Divisor);
        }
    }

    #region Experience
    /// <summary>
    /// Five parameters per category feed ExperienceFunction. The additional value is added once,
    /// the fixed value scales the curve, the multiplier and power shape how fast it rises with
    /// level, and the divisor sets the step the result is rounded down to. Only flowers have a
    /// nonzero additional value.
    /// </summary>
    const uint FarmExperience_AdditionalValue = 0;
    const uint FarmExperience_FixedValue = 200;
    const uint FarmExperience_Divisor = 50;
    const float FarmExperience_Multiplier = 0.40f;
    const float FarmExperience_Power = 2.125f;
    const uint PlayerExperience_AdditionalValue = 0;
    const uint PlayerExperience_FixedValue = 250;
    const uint PlayerExperience_Divisor = 50;
    const float PlayerExperience_Multiplier = 0.42f;
    const float PlayerExperience_Power = 2.125f;
    const uint CropExperience_AdditionalValue = 0;
    const uint CropExperience_FixedValue = 8;
    const uint CropExperience_Divisor = 2;
    const float CropExperience_Multiplier = 0.53f;
    const float CropExperience_Power = 1.1f;
    const uint TreeExperience_AdditionalValue = 0;
    const uint TreeExperience_FixedValue = 3;
    const uint TreeExperience_Divisor = 2;
    const float TreeExperience_Multiplier = 0.9f;
    const float TreeExperience_Power = 1.1f;
    const uint AnimalExperience_AdditionalValue = 0;
    const uint AnimalExperience_FixedValue = 3;
    const uint AnimalExperience_Divisor = 2;
    const float AnimalExperience_Multiplier = 0.6f;
    const float AnimalExperience_Power = 1.1f;
    const uint PondExperience_AdditionalValue = 0;
    const uint PondExperience_FixedValue = 3;
    const uint PondExperience_Divisor = 2;
    const float PondExperience_Multiplier = 1.13f;
    const float PondExperience_Power = 1.1f;
    const uint FlowerExperience_AdditionalValue = 2;
    const uint FlowerExperience_FixedValue = 3;
    const uint FlowerExperience_Divisor = 2;
    const float FlowerExperience_Multiplier = 0.53f;
    const float FlowerExperience_Power = 1.1f;
    const uint RecipeExperience_AdditionalValue = 0;
    const uint RecipeExperience_FixedValue = 1;
    const uint RecipeExperience_Divisor = 1;
    const float RecipeExperience_Multiplier = 0.4f;
    const float RecipeExperience_Power = 0.5f;

    /// <summary>
    /// Computes additional + fixed × (1 + (level × multiplier)^power) and floors it. It then
    /// integer-divides and multiplies by the divisor, so the result drops to a multiple of the
    /// divisor; the outer RoundToInt only ever sees a whole number. For farm level 10: 10 × 0.4 =
    /// 4, 4^2.125 ≈ 19.03, 200 × 20.03 ≈ 4005.4, floored to 4005, 4005 / 50 = 80, × 50 = 4000.
    /// </summary>
    private static uint ExperienceFunction(uint currentLevel, uint additionalValue, uint fixedValue, float multiplier, float power, uint divisor) {
        uint xpValue = (uint)Mathf.RoundToInt(
            Mathf.FloorToInt((float)additionalValue + fixedValue * (1 + Mathf.Pow(currentLevel * multiplier, power))) / divisor
            ) * divisor;
        return xpValue;
    }

    #endregion

    #region Energy
    /// <summary>
    /// Level caps used by the experience lookups. A level at or above its cap reads the table's
    /// last entry, so no cap may exceed its table's length.
    /// </summary>
    public const uint FarmLevelCap = 200;
    public const uint PlayerLevelCap = 100;
    public const uint CropLevelCap = 200;
    public const uint TreeLevelCap = 200;
    public const uint AnimalLevelCap = 200;
    public const uint PondLevelCap = 200;
    public const uint FlowerLevelCap = 200;
    public const uint RecipeLevelCap = 200;

    /// <summary>
    /// Grows by 12 per level from 600, using MaxNumberOfFeedsPerAnimalRefill as the step: level 10
    /// gives 720 and level 100 gives 1800.
    /// </summary>
    public static uint MaxEffort(uint level) {
        return 600 + level * MaxNumberOfFeedsPerAnimalRefill;
    }
    #endregion

    #region Experience Functions
    public static readonly FarmResource SuperHarvestResource = new FarmResource(FarmResourceType.GoldNugget, 1);
    public const int MaxQuestItems = 3;
    public const int FarmBoostLevelCap = 100;
    public const float CropWitherChance = 0.50f;
    public const uint MinGatherTime = 7 * GameGlobals.TicksPerDay;
    public const float GatherTimeFactor = 5;
    public const int WitheredGatherFactor = 3;
    public const int WateredPlantGrowthBenefit = 2;

    public static readonly FarmMoney PlowPrice = new FarmMoney(10, 0, 0, 0);
    public static readonly FarmMoney RecyclePlowedMoney = new FarmMoney(5, 0, 0, 0);
    public const uint Event_VisitorCropCountFactor = 2;
    public const uint PlowXp = 1;
    public const int Crop_NumberOfWatersRequired = 8;

    public const int SeasonPeriod = 1020;
    public const float SeasonWeatherEffectChance = 0.25f;
    public const int HeatWaterExtraCost = 3;
    public const int FarmhandBuildingMaxTicks = 10;
    public const int FarmhandWorkRadius = 6;
    public const float FarmhandMinWaterLevel = 0.15f;

    public static readonly FarmMoney DailyReward = new FarmMoney(1000, 5, 0, 0);
    public const uint FarmhandAdvancePayments = 4;
    public const uint ExtraStorageLevelCap = 100;
    public const uint ExtraStoragePerLevel = 50;

    /// <summary>
    /// Reads the farm table but clamps at PlayerLevelCap, so every level from 99 up returns the
    /// level 99 entry. FarmExperienceFunction clamps at 199 instead.
    /// </summary>
    public static uint FarmExperienceFunction_Old(uint currentLevel) {
        if (currentLevel < PlayerLevelCap)
            return farmXpValues[currentLevel];
        return farmXpValues[PlayerLevelCap - 1];
    }
    /// <summary>
    /// Table lookup for levels below the cap; every level from 200 up returns the level 199 entry.
    /// The sibling methods below follow the same pattern, each with its own table and cap.
    /// </summary>
    public static uint FarmExperienceFunction(uint currentLevel) {
        if (currentLevel < FarmLevelCap)
            return farmXpValues[currentLevel];
        return farmXpValues[FarmLevelCap-1];
    }
    public static uint PlayerExperienceFunction(uint currentLevel) {
        if (currentLevel < PlayerLevelCap)
            return playerXpValues[currentLevel];
        return playerXpValues[PlayerLevelCap - 1];
    }
    public static uint CropExperienceFunction(uint currentLevel) {
        if (currentLevel < CropLevelCap)
            return cropXpValues[currentLevel];
        return cropXpValues[CropLevelCap-1];
    }
    public static uint TreeExperienceFunction(uint currentLevel) {
        if (currentLevel < TreeLevelCap)
            return treeXpValues[currentLevel];
        return treeXpValues[TreeLevelCap-1];
    }
    public static uint AnimalExperienceFunction(uint currentLevel) {
        if (currentLevel < AnimalLevelCap)
            return animalXpValues[currentLevel];
        return animalXpValues[AnimalLevelCap-1];
    }
    public static uint PondExperienceFunction(uint currentLevel) {
        if (currentLevel < PondLevelCap)
            return pondXpValues[currentLevel];
        return pondXpValues[PondLevelCap - 1];
    }
    public static uint FlowerExperienceFunction(uint currentLevel) {
        if (currentLevel < FlowerLevelCap)
            return flowerXpValues[currentLevel];
        return flowerXpValues[FlowerLevelCap-1];
    }
    public static uint RecipeExperienceFunction(uint currentLevel) {
        if (currentLevel < RecipeLevelCap)
            return recipeXpValues[currentLevel];
        return recipeXpValues[RecipeLevelCap-1];
    }
    /// <summary>
    /// Adds 1.5 percentage points per level above 1: level 1 gives 0 and level 11 gives 0.15. The
    /// subtraction is unsigned, so the level must be at least 1. The other categories below use the
    /// same formula.
    /// </summary>
    public static float CropLevelHarvestBonus(uint currentLevel) {
        return (currentLevel - 1) * .015f;
    }
    public static float TreeLevelHarvestBonus(uint currentLevel) {
        return (currentLevel - 1) * .015f;
    }
    public static float AnimalLevelHarvestBonus(uint currentLevel) {
        return (currentLevel - 1) * .015f;
    }
    public static float PondLevelHarvestBonus(uint currentLevel) {
        return (currentLevel - 1) * .015f;
    }
    public static float FlowerLevelHarvestBonus(uint currentLevel) {
        return (currentLevel - 1) * .015f;
    }
    /// <summary>
    /// A base chance scaled by 1 + level / 50, so it doubles at level 50 and triples at level 100:
    /// for crops that is 0.001, then 0.002, then 0.003. Only the base differs between categories.
    /// </summary>
    public static float CropSuperHarvestChance(uint currentLevel) {
        return .001f * (1 + currentLevel / 50f);
    }
    public static float TreeSuperHarvestChance(uint currentLevel) {
        return .0014f * (1 + currentLevel / 50f);
    }
    public static float AnimalSuperHarvestChance(uint currentLevel) {
        return .002f * (1 + currentLevel / 50f);
    }
    public static float PondSuperHarvestChance(uint currentLevel) {
        return .0012f * (1 + currentLevel / 50f);
    }
    public static float FlowerSuperHarvestChance(uint currentLevel) {
        return .002f * (1 + currentLevel / 50f);
    }
    #endregion

    #region Quest
    /// <summary>
    /// Levels up to 5 get one quest, 6–10 get two, 11–20 get three, and above 20 get four.
    /// </summary>
    public static int QuestCount(uint farmLevel) {
        if (farmLevel > 20)
            return 4;
        if (farmLevel > 10)
            return 3;
        if (farmLevel > 5)
            return 2;
        return 1;
    }

    /// <summary>
    /// Rejects items flagged as unable to appear on quests, then applies the per-category duration
    /// rule for the requested length. Categories other than the five listed are never valid.
    /// </summary>
    public static bool IsValidQuestItem(HarvestItemDefinition item, QuestLengths questLength) {
        if (!item.CanAppearOnQuests) {
            return false;
        }
        switch (item.Category) {
            // The explicit casts expect each item's runtime type to match its Category; a mismatch
            // throws InvalidCastException here.
            case ShopItemType.Crop: return IsValidQuestItem((CropDefinition)item, questLength);
            case ShopItemType.Tree: return IsValidQuestItem((TreeDefinition)item, questLength);
            case ShopItemType.Animal: return IsValidQuestItem((AnimalDefinition)item, questLength);
            case ShopItemType.Flower: return IsValidQuestItem((FlowerDefinition)item, questLength);
            case ShopItemType.Pond: return IsValidQuestItem((PondDefinition)item, questLength);
            default: return false;
        }
    }
    /// <summary>
    /// Caps grow time by length: very short ≤ 90 minutes (5400 ticks), short ≤ 4 h, medium ≤ 24 h,
    /// while long only demands at least 1 h. The ranges overlap, so a 2-hour crop qualifies for
    /// short, medium and long. A length not listed falls through to true.
    /// </summary>
    private static bool IsValidQuestItem(CropDefinition crop, QuestLengths questLength) {
        switch (questLength) {
            case QuestLengths.VeryShort: if (crop.GrowTime > 90 * TicksPerMinute) return false; break;
            case QuestLengths.Short: if (crop.GrowTime > 4 * TicksPerHour) return false; break;
            case QuestLengths.Medium: if (crop.GrowTime > 24 * TicksPerHour) return false; break;
            case QuestLengths.Long: if (crop.GrowTime < 1 * TicksPerHour) return false; break;
        }
        return true;
    }
    /// <summary>
    /// Counts the tree's harvest seasons: very short needs 3 or more, short needs 2 or more, medium
    /// accepts any, and long accepts at most 2.
    /// </summary>
    private static bool IsValidQuestItem(TreeDefinition tree, QuestLengths questLength) {
        switch (questLength) {
            case QuestLengths.VeryShort: if (SeasonsHelper.NumberOfSeasons(tree.HarvestSeasons) <= 2) return false; break;
            case QuestLengths.Short: if (SeasonsHelper.NumberOfSeasons(tree.HarvestSeasons) <= 1) return false; break;
            case QuestLengths.Medium: break;
            case QuestLengths.Long: if (SeasonsHelper.NumberOfSeasons(tree.HarvestSeasons) >= 3) return false; break;
        }
        return true;
    }
    /// <summary>
    /// Fish interval rules: very short ≤ 1800 ticks (half an hour), short ≤ 3600, medium any, long
    /// ≥ 1800. An interval of exactly 1800 fits both very short and long.
    /// </summary>
    private static bool IsValidQuestItem(PondDefinition crop, QuestLengths questLength) {
        switch (questLength) {
            case QuestLengths.VeryShort: if (crop.FishInterval > GameGlobals.TicksPerHour / 2) return false; break;
            case QuestLengths.Short: if (crop.FishInterval > GameGlobals.TicksPerHour) return false; break;
            case QuestLengths.Medium: break;
            case QuestLengths.Long: if (crop.FishInterval < GameGlobals.TicksPerHour / 2) return false; break;
        }
        return true;
    }
    /// <summary>
    /// Harvest interval rules: very short ≤ 2 h (7200 ticks), short ≤ 3 h, medium any, long ≥ 1 h.
    /// </summary>
    private static bool IsValidQuestItem(AnimalDefinition animal, QuestLengths questLength) {
        switch (questLength) {
            case QuestLengths.VeryShort: if (animal.HarvestInterval > 2 * TicksPerHour) return false; break;
            case QuestLengths.Short: if (animal.HarvestInterval > 3 * TicksPerHour) return false; break;
            case QuestLengths.Medium: break;
            case QuestLengths.Long: if (animal.HarvestInterval < 1 * TicksPerHour) return false; break;
        }
        return true;
    }
    /// <summary>
    /// Growth time rules: very short ≤ 2 h, short ≤ 3 h, medium ≤ 24 h. Long is the only range
    /// bounded on both sides, from 2 h to 48 h inclusive.
    /// </summary>
    private static bool IsValidQuestItem(FlowerDefinition crop, QuestLengths questLength) {
        switch (questLength) {
            case QuestLengths.VeryShort: if (crop.MaxGrowth > 2 * TicksPerHour) return false; break;
            case QuestLengths.Short: if (crop.MaxGrowth > 3 * TicksPerHour) return false; break;
            case QuestLengths.Medium: if (crop.MaxGrowth > 24 * TicksPerHour) return false; break;
            case QuestLengths.Long:
                if (crop.MaxGrowth < 2 * TicksPerHour) return false;
                if (crop.MaxGrowth > 48 * TicksPerHour) return false;
                break;
        }
        return true;
    }

    /// <summary>
    /// Builds a base amount from a level curve and scales it by a random factor, category traits,
    /// items per quest and quest length. It then rounds to a multiple of 10, at least 10. Example:
    /// a 2-hour, four-season crop with MinLevel 0 at farm level 20, randomAdjustment 0.5, two items
    /// and a short quest gives 40 × (1 + 1^1.1) = 80, × 1.0 random = 80, × 1.25 season factor =
    /// 100, unchanged by items and length, so 100.
    /// </summary>
    public static uint QuestItemCount(FarmItemDefinition item, QuestLengths length, uint farmLevel, float randomAdjustment, int itemsInQuest) {
        // Levels above 100 count as 100, so the curve on the next line stops growing there.
        farmLevel = (uint)Math.Min(farmLevel, 100);
        float totalValue = 40f * (1f + Mathf.Pow((farmLevel - item.MinLevel) * 0.05f, 1.1f));
        // Unity's Lerp clamps randomAdjustment to 0–1, giving a factor from 0.8 (the value of
        // HardModeMoneyMultiplier) to 1.2.
        totalValue *= Mathf.Lerp(HardModeMoneyMultiplier, 1.2f, randomAdjustment);
        switch (item.Category) {
            // Animals are halved, then fast harvesters under 2700 ticks get × 1.25
            // (HardModeExperienceFactor's value) and slow ones over 5400 get × 0.75. In every case
            // here, the as-cast gives null if the type does not match the category, and the
            // property read then throws.
            case ShopItemType.Animal:
                var animal = item as AnimalDefinition;
                totalValue *= 0.5f;
                if (animal.HarvestInterval < 2700) {
                    totalValue *= HardModeExperienceFactor;
                } else if (animal.HarvestInterval > 5400) {
                    totalValue *= 0.75f;
                }
                break;
            // Crops that take over a day get × 0.4 and those under an hour get × 1.35, then the
            // season factor applies.
            case ShopItemType.Crop:
                var crop = item as CropDefinition;
                if (crop.GrowTime > TicksPerDay)
                    totalValue *= 0.4f;
                else if (crop.GrowTime < TicksPerHour)
                    totalValue *= 1.35f;
                int numberOfSeasons = SeasonsHelper.NumberOfSeasons(crop.PlantSeasons);
                // InverseLerp maps 4 seasons to 0 and 1 season to 1, and the Lerp runs from 1.25
                // to 0.6 (the values of HardModeExperienceFactor and AnimalExperience_Multiplier).
                // So 4 seasons give × 1.25, 3 about × 1.03, 2 about × 0.82 and 1 gives × 0.6.
                float seasonalFactor = Mathf.Lerp(HardModeExperienceFactor, AnimalExperience_Multiplier, Mathf.InverseLerp(4, 1, numberOfSeasons));
                totalValue *= seasonalFactor;
                break;
            case ShopItemType.Tree:
                var tree = item as TreeDefinition;
                // Trees use the same season factor as crops, then × 0.65.
                numberOfSeasons = SeasonsHelper.NumberOfSeasons(tree.HarvestSeasons);
                seasonalFactor = Mathf.Lerp(HardModeExperienceFactor, AnimalExperience_Multiplier, Mathf.InverseLerp(4, 1, numberOfSeasons));
                totalValue *= seasonalFactor;
                totalValue *= 0.65f;
                break;
            case ShopItemType.Pond:
                var pond = item as PondDefinition;
                // Ponds start at × 0.4. Intervals under 1800 ticks get × 1.2 and those over 3600
                // get × 0.75. Success chances below 40 get × 0.75 and those above 50 get × 1.1;
                // the two pairs are checked independently.
                totalValue *= 0.4f;
                if (pond.FishInterval < GameGlobals.TicksPerHour / 2)
                    totalValue *= 1.2f;
                else if (pond.FishInterval > GameGlobals.TicksPerHour)
                    totalValue *= .75f;
                if (pond.SuccessChance < 40)
                    totalValue *= .75f;
                else if (pond.SuccessChance > 50)
                    totalValue *= 1.1f;
                break;
            case ShopItemType.Flower:
                var flower = item as FlowerDefinition;
                // Flowers always take × 0.6, then one growth-time band applies: over a day × 0.3,
                // over 6 h another × 0.6, over 3 h × 0.8. Flowers of 3 h or less stay as they are.
                totalValue *= AnimalExperience_Multiplier;
                if (flower.MaxGrowth > TicksPerDay)
                    totalValue *= 0.30f;
                else if (flower.MaxGrowth > 6 * TicksPerHour)
                    totalValue *= AnimalExperience_Multiplier;
                else if (flower.MaxGrowth > 3 * TicksPerHour)
                    totalValue *= HardModeMoneyMultiplier;
                break;
        }
        // One-item quests ask for × 1.5 (PlayerSpeedHouseWalk's value), two items stay as they
        // are, and three get × 0.55. Any other count is unchanged.
        switch (itemsInQuest) {
            case 1:
                totalValue *= PlayerSpeedHouseWalk;
                break;
            case 2:
                break;
            case 3:
                totalValue *= 0.55f;
                break;
        }
        // Very short halves the amount, short keeps it, medium gives × 1.2, and long gives × 1.4
        // (PlayerSpeedBoostOnRoad's value).
        switch (length) {
            case QuestLengths.VeryShort: totalValue *= 0.5f; break;
            case QuestLengths.Short: break;
            case QuestLengths.Medium: totalValue *= 1.2f; break;
            case QuestLengths.Long: totalValue *= PlayerSpeedBoostOnRoad; break;
        }
        // Rounds to the nearest 10 with a floor of 10: 100 stays 100, 84 becomes 80, and anything
        // up to 5 becomes 10. Mathf.RoundToInt rounds exact halves to even, so 25 becomes 20.
        return (uint)(Math.Max(1, Mathf.RoundToInt(totalValue / 10f)) * 10);
    }

    /// <summary>
    /// Level tiers set a medal multiplier and the share of FarmExperienceFunction(farmLevel) paid
    /// out: below 5 gives 1 and 0.2, below 10 gives 1.2 and 0.06, below 20 gives 1.6 and 0.04,
    /// below 50 gives 2 and 0.02, below 90 gives 3 and 0.01, and from 90 up it is 3 and 0.005.
    /// </summary>
    public static void QuestReward(uint farmLevel, QuestLengths length, out FarmMoney money, out uint experience) {
        float bonusFactor, rewardFactorVariance;
        if (farmLevel < 5) {
            rewardFactorVariance = 0.2f;
            bonusFactor = 1f;
        } else if (farmLevel < 10) {
            bonusFactor = 1.2f;
            rewardFactorVariance = 0.06f;
        } else if (farmLevel < 20) {
            bonusFactor = 1.6f;
            rewardFactorVariance = 0.04f;
        } else if (farmLevel < 50) {
            rewardFactorVariance = 0.02f;
            bonusFactor = 2f;
        } else if (farmLevel < 90) {
            rewardFactorVariance = 0.01f;
            bonusFactor = 3f;
        } else {
            rewardFactorVariance = 0.005f;
            bonusFactor = 3f;
        }
        money = new FarmMoney();
        // Quest length sets the medal base at 1, 2, 3 or 5 times the multiplier, rounded. It also
        // scales the share by × 0.25, unchanged, × 1.2 or × 1.4. At level 5, very short gives
        // RoundToInt(1.2) = 1 medal and long gives 6.
        switch (length) {
            case QuestLengths.VeryShort:
                rewardFactorVariance *= .25f;
                money.Set(MoneyTypes.Medals, Mathf.RoundToInt(1f * bonusFactor));
                break;
            case QuestLengths.Short:
                money.Set(MoneyTypes.Medals, Mathf.RoundToInt(2f * bonusFactor));
                break;
            case QuestLengths.Medium:
                rewardFactorVariance *= 1.2f;
                money.Set(MoneyTypes.Medals, Mathf.RoundToInt(3f * bonusFactor));
                break;
            case QuestLengths.Long:
                rewardFactorVariance *= PlayerSpeedBoostOnRoad;
                money.Set(MoneyTypes.Medals, Mathf.RoundToInt(5f * bonusFactor));
                break;
        }
        // Rounds the paid-out experience to a multiple of 5. For level 10 and a short quest:
        // FarmExperienceFunction(10) = 4000, × 0.04 = 160, / 5 = 32, × 5 = 160 experience, along
        // with RoundToInt(2 × 1.6) = 3 medals.
        experience = (uint)(Mathf.RoundToInt((int)FarmExperienceFunction(farmLevel) * rewardFactorVariance / 5) * 5);
    }

    /// <summary>
    /// The exponent itself grows with level (1.05 × level^0.2235), and results are multiples of
    /// 10000. At level 1, 0.5^1.05 ≈ 0.483, × 10 rounds to 5, giving 50000. At level 2 the base is
    /// 1, so any exponent gives 1, × 10 = 10, × 10000 = 100000. Math.Round rounds halves to even.
    /// </summary>
    public static long FarmBoostQuestAmount(uint currentLevel) {
        double power = 1.05 * Math.Pow(currentLevel, 0.2235);
        double basicRequirements = Math.Pow(currentLevel * 0.5, power);
        return (long)(Math.Round(10.0 * basicRequirements)) * 10 * 1000;
    }
    /// <summary>
    /// Picks one of 15 resource types from randValue % 15, each with a multiplier on the base
    /// amount: for example cheese 0.25, fruit and vegetables 2, and flowers 1.5 from
    /// PlayerSpeedHouseWalk. The amount is 5 × (level / 2)^1.2 × multiplier, rounded, then × 4.
    /// Level 10 gives 5 × 5^1.2 ≈ 34.49, rounded to 34, so 136, or 276 for vegetables.
    /// </summary>
    public static FarmResource FarmBoostQuestResource(uint currentLevel, int randValue) {
        FarmResource resource = new FarmResource();
        float bonus = 1;
        // A negative randValue yields a negative remainder, which matches no case, so Type keeps
        // its default and the multiplier stays 1.
        switch (randValue % 15) {
            case 0: resource.Type = FarmResourceType.Cereal; break;
            case 1: resource.Type = FarmResourceType.Cheese; bonus = .25f; break;
            case 2: resource.Type = FarmResourceType.Egg; break;
            case 3: resource.Type = FarmResourceType.Fish; break;
            case 4: resource.Type = FarmResourceType.Flower; bonus = PlayerSpeedHouseWalk; break;
            case 5: resource.Type = FarmResourceType.Fruit; bonus = 2; break;
            case 6: resource.Type = FarmResourceType.Grape; bonus = .6f; break;
            case 7: resource.Type = FarmResourceType.Hair; bonus = .8f; break;
            case 8: resource.Type = FarmResourceType.Honey; bonus = .35f; break;
            case 9: resource.Type = FarmResourceType.Jam; bonus = .2f; break;
            case 10: resource.Type = FarmResourceType.Milk; bonus = .9f; break;
            case 11: resource.Type = FarmResourceType.Mushroom; break;
            case 12: resource.Type = FarmResourceType.Nuts; break;
            case 13: resource.Type = FarmResourceType.Vegetable; bonus = 2; break;
            case 14: resource.Type = FarmResourceType.Spice; bonus = .35f; break;
        }
        double numberOfResources = Math.Pow(currentLevel * 0.5, 1.2);
        resource.Amount = (long)(Math.Round(5.0 * numberOfResources * bonus)) * 2 * 2;
        return resource;
    }

    /// <summary>
    /// Linear in level up to 100: level 10 gives 10000 and 50 in the first two money components.
    /// Any level above 100 pays the level-100 amounts, 100000 and 500.
    /// </summary>
    public static FarmMoney LevelUpReward(uint level) {
        level = (uint)Math.Min(level, 100);
        return new FarmMoney(level * 1000, level * 5, 0, 0);
    }

    #endregion

    #region Weather

    /// <summary>
    /// Spring and fall always rain. Summer rains when random % 8 is 1 and otherwise brings heat,
    /// and winter rains when random % 8 is 0 and otherwise snows. Unlisted seasons give None.
    /// </summary>
    public static WeatherEffects SeasonWeatherEffect(Season season, uint random) {
        switch (season) {
            case Season.Spring: return WeatherEffects.Rain;
            case Season.Summer: if (random % 8 == 1) return WeatherEffects.Rain; return WeatherEffects.Heat;
            case Season.Fall: return WeatherEffects.Rain;
            case Season.Winter: if (random % 8 == 0) return WeatherEffects.Rain; return WeatherEffects.Snow;
        }
        return WeatherEffects.None;
    }

    #endregion

    #region World Position
    /// <summary>
    /// Asks CharacterAnimator for the interaction animation that matches the work, the item and the
    /// vehicle state. It returns that animation's interaction time and passes its duration out. The
    /// overload below does the same for house items, without the vehicle flag.
    /// </summary>
    public static float WorkDuration(WorkType workType, FarmItemDefinition def, bool usingVehicle, out float animationDuration) {
        var anim = CharacterAnimator.GetInteractionAnimation(workType, def, usingVehicle);
        return CharacterAnimator.GetInteractionTime(anim, out animationDuration);
    }
    public static float WorkDuration(WorkType workType, HouseItemDefinition def, out float animationDuration) {
        var anim = CharacterAnimator.GetInteractionAnimation(workType, def);
        return CharacterAnimator.GetInteractionTime(anim, out animationDuration);
    }

    /// <summary>
    /// The chunk origin is chunk × (80, 40) world units; adding 2 units per tile and 1 more unit
    /// reaches the tile's center. The 2D y becomes world z and height becomes y, so chunk (2, 2),
    /// tile (0, 0) lands at (161, height, 81).
    /// </summary>
    public static Vector3 GetTilePosition(Int2 chunk, Int2 tile, float height) {
        Vector2 pos = new Vector2(ChunkWorldSize.x * chunk.x, ChunkWorldSize.y * chunk.y) + tile * TileSize + new Vector2(0.5f, 0.5f) * TileSize;
        return new Vector3(pos.x, height, pos.y);
    }

    /// <summary>
    /// Uses the same centering for house tiles of 1 unit each, at height 0: tile (3, 4) gives (3.5,
    /// 0, 4.5). No house base position is added here.
    /// </summary>
    public static Vector3 House_GetTilePosition(Int2 tile) {
        Vector2 pos = tile * HouseTileSize + new Vector2(0.5f, 0.5f) * HouseTileSize;
        return new Vector3(pos.x, 0, pos.y);
    }

    /// <summary>
    /// No chunk offset is added. The result matches the chunk overload when WorldTile equals chunk
    /// × ChunkSize + tile, since 80 = 2 × 40 and 40 = 2 × 20.
    /// </summary>
    public static Vector3 GetTilePosition(FarmTileId tileId, float height) {
        Vector2 pos = tileId.WorldTile * TileSize + new Vector2(0.5f, 0.5f) * TileSize;
        return new Vector3(pos.x, height, pos.y);
    }

    #endregion

    /// <summary>
    /// Compounds the factor once per counted item: factor 1.1 with 3 items gives × 1.331, and 0
    /// items returns the base price times 1.
    /// </summary>
    public static FarmMoney GetVariablePrice(FarmMoney basePrice, float factor, int itemCount) {
        return basePrice * Mathf.Pow(factor, itemCount);
    }
    /// <summary>
    /// Medals is the only case that sets inverseRate. Every other branch, including unlisted types
    /// that return 1, leaves it false.
    /// </summary>
    public static int GetGoldNuggetExchangeRate(MoneyTypes moneyType, out bool inverseRate) {
        inverseRate = false;
        switch (moneyType) {
            case MoneyTypes.Bills: return 10;
            case MoneyTypes.Coins: return 10 * 1000;
            case MoneyTypes.Medals: inverseRate = true; return 10;
            case MoneyTypes.Tickets: return 2;
        }
        return 1;
    }
    /// <summary>
    /// Cheese and jam share a rate of 1, and any type not listed also returns 1.
    /// </summary>
    public static int GetGoldNuggetExchangeRate(FarmResourceType resourceType) {
        switch (resourceType) {
            case FarmResourceType.Fruit: return 20;
            case FarmResourceType.Vegetable: return 40;
            case FarmResourceType.Cereal: return 50;
            case FarmResourceType.Nuts: return 25;

            case FarmResourceType.Cheese:
            case FarmResourceType.Jam: return 1;

            case FarmResourceType.Milk: return 20;
            case FarmResourceType.Fish: return 20;
            case FarmResourceType.Egg: return 10;
            case FarmResourceType.Honey: return 2;

            case FarmResourceType.Mushroom: return 25;
            case FarmResourceType.Flower: return 25;
            case FarmResourceType.Grape: return 25;
            case FarmResourceType.Hair: return 25;
            case FarmResourceType.Spice: return 15;
        }
        return 1;
    }

    /// <summary>
    /// Adds 2% per level: level 10 gives 1.2 and level 100 gives 3.0.
    /// </summary>
    public static float GetFarmBoostFactor(uint level) {
        return 1 + (float)level * .02f;
    }

    public static uint ExtraStorage(uint level) {
        return level * ExtraStoragePerLevel;
    }
    /// <summary>
    /// Follows the shape of FarmBoostQuestAmount but with a much flatter exponent (1.01 ×
    /// level^0.035) and a step of ExtraStoragePerLevel. Level 1 gives 0.5^1.01 ≈ 0.497, × 10 rounds
    /// to 5, × 50 = 250; level 2 gives 10 × 50 = 500.
    /// </summary>
    public static long ExtraStorageQuestAmount(uint currentLevel) {
        double power = 1.01 * Math.Pow(currentLevel, 0.035);
        double basicRequirements = Math.Pow(currentLevel * 0.5, power);
        return (long)(Math.Round(10.0 * basicRequirements)) * ExtraStoragePerLevel;
    }
    /// <summary>
    /// Uses the same resource choice, multipliers and amount formula as FarmBoostQuestResource,
    /// including Type keeping its default for a negative randValue. The two are separate copies, so
    /// editing one does not change the other.
    /// </summary>
    public static FarmResource ExtraStorageQuestResource(uint currentLevel, int randValue) {
        FarmResource resource = new FarmResource();
        float bonus = 1;
        switch (randValue % 15) {
            case 0: resource.Type = FarmResourceType.Cereal; break;
            case 1: resource.Type = FarmResourceType.Cheese; bonus = .25f; break;
            case 2: resource.Type = FarmResourceType.Egg; break;
            case 3: resource.Type = FarmResourceType.Fish; break;
            case 4: resource.Type = FarmResourceType.Flower; bonus = PlayerSpeedHouseWalk; break;
            case 5: resource.Type = FarmResourceType.Fruit; bonus = 2; break;
            case 6: resource.Type = FarmResourceType.Grape; bonus = .6f; break;
            case 7: resource.Type = FarmResourceType.Hair; bonus = .8f; break;
            case 8: resource.Type = FarmResourceType.Honey; bonus = .35f; break;
            case 9: resource.Type = FarmResourceType.Jam; bonus = .2f; break;
            case 10: resource.Type = FarmResourceType.Milk; bonus = .9f; break;
            case 11: resource.Type = FarmResourceType.Mushroom; break;
            case 12: resource.Type = FarmResourceType.Nuts; break;
            case 13: resource.Type = FarmResourceType.Vegetable; bonus = 2; break;
            case 14: resource.Type = FarmResourceType.Spice; bonus = .35f; break;
        }
        double numberOfResources = Math.Pow(currentLevel * 0.5, 1.2);
        resource.Amount = (long)(Math.Round(5.0 * numberOfResources * bonus)) * 2 * 2;
        return resource;
    }

    /// <summary>
    /// SaveBackupInterval, 600, is ten times SaveInterval, in the same unit.
    /// </summary>
    public const float SaveInterval = 60f;
    public const float SaveBackupInterval = 10f * 60;
    public const float CheatPenaltyMoney = 0.5f;
    public const int CheatPenaltyLevels = 5;
    public const int CheatPenaltyAllowedTimeHours = 24;
}
