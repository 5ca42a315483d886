/// <summary>
/// Defines the stat identifiers as string constants whose values are capitalized words joined by
/// underscores, e.g. Items_Harvested, unlike the lowercase award ids. They cover counters such as
/// quests, items and per-source harvests, currencies earned, distance walked, tiles plowed,
/// placements, interactions, jumps, quick travels and gold nuggets. Because they are const, the
/// strings are embedded wherever they are used, so only the values act as identifiers.
/// </summary>
public static class GameStatIds
{
    public const string QuestsCompleted = "Quests_Completed";
    public const string ItemsHarvested = "Items_Harvested";
    public const string TractorTiles = "Tractor_Tiles";
    public const string CoinsEarned = "Coins_Earned";
    public const string DiamondsEarned = "Diamonds_Earned";
    public const string MedalsEarned = "Medals_Earned";
    public const string DistanceWalked = "Distance_Walked";
    public const string TilesPlowed = "Tiles_Plowed";
    public const string DecorationsPlaced = "Decorations_Placed";
    public const string HouseDecorationsPlaced = "House_Decorations_Placed";
    public const string PlacedItems = "Placed_Items";
    public const string AnimalsFed = "Animals_Fed";
    public const string CropsWatered = "Crops_Watered";
    public const string AnimalsHarvested = "Animals_Harvested";
    public const string TreesHarvested = "Trees_Harvested";
    public const string FishHarvested = "Fish_Harvested";
    public const string CropsHarvested = "Crops_Harvested";
    public const string FlowersHarvested = "Flowers_Harvested";
    public const string BuildingInteractions = "Building_Interactions";
    public const string FencesJumped = "Fences_Jumped";
    public const string QuickTravels = "Quick_Travels";
    public const string GoldNuggetsFound = "Gold_Nuggets_Found";
}
