/// <summary>
/// Defines the award identifiers as string constants whose values are lowercase snake_case ids; the
/// string value, not the field name, is the identifier. Changing a value therefore changes the id,
/// while renaming a field does not. Because they are const, the values are embedded in the code
/// that uses them. ChickenCategory is the one exception: it holds the AnimalRaces value Chicken
/// rather than an id, and it sits beside the chicken-field award. Entries marked as absent from the
/// new platform are still ordinary constants that any caller can use.
/// </summary>
public static class GameAwardIds
{
    // new platform names
    public const string ReachFarmLevel5 = "farm_level_5";
    public const string ReachFarmLevel10 = "farm_level_10";
    public const string ReachFarmLevel20 = "farm_level_20";
    public const string ReachFarmLevel40 = "farm_level_40";

    public const string ReachPlayerLevel5 = "player_level_5";
    public const string ReachPlayerLevel10 = "player_level_10";

    public const string ReachCropLevel10 = "crop_level_10";
    public const string ReachTreeLevel10 = "tree_level_10";
    public const string Complete10Quests = "complete_10_quests";
    public const string VisitFarm = "visit_farm";
    public const string FillVisitBoost = "fill_visit_boost";
    public const string BuyAnimal = "buy_animal";
    public const string BuyTree = "buy_tree";
    public const string BuyFlower = "buy_flower";
    public const string BuyCrop = "buy_crop";
    public const string BuyFish = "buy_fish";
    public const string BuySign = "buy_sign";
    public const string BuildPOI = "build_poi";
    public const string BuildSprinkler = "build_sprinkler";
    public const string BuildFeeder = "build_feeder";
    public const string BuildShop = "build_shop";
    public const string CompleteTutorial = "complete_tutorial";
    public const string Build100ChickenField = "build_100_chicken_field";
    public const AnimalRaces ChickenCategory = AnimalRaces.Chicken;
    public const string DecorationGesture = "decoration_gesture";
    public const string Harvest10000Items = "harvest_10000_items";
    public const string UnlockChunk = "unlock_chunk";
    public const string UnlockAllChunks = "unlock_all_chunks";       // NOT IN NEW PLATFORM
    public const string BuildFuelPump = "build_fuel_pump";
    public const string CompleteQuest = "complete_quest";
    public const string CustomizeAvatar = "customize_avatar";
    public const string CustomizeTractor = "customize_tractor";
    public const string Join3AnimalFields = "join_3_animal_fields";   // NOT IN NEW PLATFORM
    public const string BigFishCatch = "big_fish_catch";
    public const string UseTractor = "use_tractor";     // NOT IN NEW PLATFORM
    public const string EarnCoins = "earn_coins";
    public const string EarnDiamonds = "earn_diamonds";
    public const string EarnMedals = "earn_medals";
    public const string WalkDistance = "walk_distance";
    public const string EnterOldFarm = "enter_old_farm";
    public const string PlowTiles = "plow_tiles";
    public const string EnterPhotoMode = "enter_photo_mode";
    public const string PlaceDecorations = "place_decorations";
    public const string EnterHouse = "enter_house";
    public const string FinishRecipe = "finish_recipe";
    public const string PlaceHouseDecorations = "place_house_decorations";
    public const string BoostBuildingToLevel10 = "boost_building_10";
    public const string UsePawnShop = "use_pawn_shop";          // NOT IN NEW PLATFORM
    public const string BuildFarmhand = "build_farmhand";
    public const string BuildFarmhandsUnion = "build_farmhands_union";  // NOT IN NEW PLATFORM
    public const string SignGuestbook= "sign_guestbook";
    public const string Raise20ItemsToLevel30 = "raise_20_items_to_level_30";
    public const string FinishSeasonalEvent = "finish_seasonal_event";
    public const string FindGoldNuggets = "find_gold_nuggets";      // NOT IN NEW PLATFORM
    public const string Have20000Storage = "have_20000_storage";
    public const string Harvest3DaysFlower = "harvest_3days_flower";
    public const string WhistlePet = "whistle_pet";                 // NOT IN NEW PLATFORM
}
