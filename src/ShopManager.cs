/*
 * ShopManager indexes every shop definition in static collections that RefreshCollection fills, so
 * RefreshCollection must run before any lookup or list call returns anything. Load puts each
 * loaded definition into two lookups shared by all kinds (by FullId and by FullIdHash) and adds
 * the enabled ones to that kind's own list. Typed lookups cast the shared entry with as, so an id
 * of another kind gives null rather than throwing. Resource loads pass through LoadCached, which
 * keys a cache by path alone; RefreshCollection empties that cache as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every shop definition of the game, loaded from Resources: farm items, house items, house
/// materials, farm styles, recipes, flags and chunks, each kind from its own folder under Shop/.
/// The resources of a definition (prefabs, effects) are at Shop/_Resources/ and its FullId.
/// Lists hold the enabled items sorted by SortIndex; lookups by id or hash find disabled ones too.
/// </summary>
public static class ShopManager
{
    public const string SHOP_BASE = "Shop/";
    /// <summary>
    /// The trailing slash lets a FullId be appended directly: DEFAULT_CROP resolves to
    /// Shop/_Resources/CropBroccoli.
    /// </summary>
    public const string SHOP_RESOURCES_BASE = SHOP_BASE + "_Resources/";
    public const string FARM_ITEMS = SHOP_BASE + "Farm";
    public const string HOUSE_ITEMS = SHOP_BASE + "House";
    public const string HOUSE_MATERIALS = SHOP_BASE + "Materials";
    public const string FARM_STYLES = SHOP_BASE + "FarmStyle";
    public const string RECIPES = SHOP_BASE + "Recipes";
    public const string FLAGS = SHOP_BASE + "Flags";
    public const string CHUNKS = SHOP_BASE + "Chunk";
    /// <summary>
    /// Both defaults are FullIds, looked up through the shared index, so a disabled definition is
    /// still found.
    /// </summary>
    public const string DEFAULT_FARM_STYLE = "FarmStyleDefault";
    public const string DEFAULT_CROP = "CropBroccoli";

    /// <summary>
    /// Shared by every kind: a FullId loaded twice keeps the entry loaded last, so the Load order
    /// in RefreshCollection decides which kind wins.
    /// </summary>
    private static readonly Dictionary<string, ItemDefinition> items = new Dictionary<string, ItemDefinition>();
    /// <summary>
    /// Equal hashes overwrite each other, so the definition loaded last wins.
    /// </summary>
    private static readonly Dictionary<int, ItemDefinition> itemsByHash = new Dictionary<int, ItemDefinition>();
    private static readonly List<FarmItemDefinition> farmItems = new List<FarmItemDefinition>();
    private static readonly List<HouseItemDefinition> houseItems = new List<HouseItemDefinition>();
    private static readonly List<HouseRoomMaterialDefinition> houseMaterials = new List<HouseRoomMaterialDefinition>();
    private static readonly List<RecipeDefinition> recipes = new List<RecipeDefinition>();
    private static readonly List<FarmStyleDefinition> farmStyleList = new List<FarmStyleDefinition>();
    private static readonly List<FlagDefinition> flagList = new List<FlagDefinition>();
    /// <summary>
    /// Chunks are keyed by Id rather than FullId and never enter the shared indexes, so only
    /// GetChunk finds them.
    /// </summary>
    private static readonly Dictionary<string, ChunkDefinition> chunks = new Dictionary<string, ChunkDefinition>();
    /// <summary>
    /// Keyed by path alone, so the first type loaded at a path fixes what later typed requests for
    /// that path get.
    /// </summary>
    private static readonly Dictionary<string, UnityEngine.Object> resources = new Dictionary<string, UnityEngine.Object>();

    /// <summary>
    /// This is the live list, not a copy; RefreshCollection refills the same instance, so a held
    /// reference stays current.
    /// </summary>
    public static List<FarmStyleDefinition> FarmStyleList => farmStyleList;

    public static List<FlagDefinition> FlagList => flagList;

    public static void RefreshCollection()
    {
        // The lists are not cleared here because Load clears each one before filling it.
        items.Clear();
        itemsByHash.Clear();
        resources.Clear();
        chunks.Clear();
        Load(farmItems, FARM_ITEMS);
        Load(houseItems, HOUSE_ITEMS);
        Load(houseMaterials, HOUSE_MATERIALS);
        Load(recipes, RECIPES);
        Load(farmStyleList, FARM_STYLES);
        Load(flagList, FLAGS);
        foreach (ChunkDefinition chunk in Resources.LoadAll<ChunkDefinition>(CHUNKS))
        {
            chunks[chunk.Id] = chunk;
        }
        // The item count includes disabled definitions, since it counts the shared index.
        Debug.Log("Shop items loaded: " + items.Count + ", chunks: " + chunks.Count);
    }

    private static void Load<T>(List<T> list, string path) where T : ItemDefinition
    {
        list.Clear();
        foreach (T item in Resources.LoadAll<T>(path))
        {
            items[item.FullId] = item;
            itemsByHash[item.FullIdHash] = item;
            if (item.IsEnabled)
            {
                list.Add(item);
            }
        }
        // List.Sort is not stable, so items with equal SortIndex may come out in any order.
        list.Sort((a, b) => a.SortIndex.CompareTo(b.SortIndex));
    }

    #region Lookups

    public static ItemDefinition GetItem(string fullId)
    {
        // The null check is needed because Dictionary.TryGetValue throws on a null key.
        return fullId != null && items.TryGetValue(fullId, out ItemDefinition item) ? item : null;
    }

    private static ItemDefinition GetItemByHash(int hash)
    {
        return itemsByHash.TryGetValue(hash, out ItemDefinition item) ? item : null;
    }

    public static FarmItemDefinition GetFarmItem(string fullId)
    {
        return GetItem(fullId) as FarmItemDefinition;
    }

    public static T GetFarmItem<T>(string fullId) where T : FarmItemDefinition
    {
        return GetItem(fullId) as T;
    }

    public static FarmItemDefinition GetFarmItemByHash(int hash)
    {
        return GetItemByHash(hash) as FarmItemDefinition;
    }

    public static T GetFarmItemByHash<T>(int hash) where T : FarmItemDefinition
    {
        return GetItemByHash(hash) as T;
    }

    public static T GetHouseItem<T>(string fullId) where T : HouseItemDefinition
    {
        return GetItem(fullId) as T;
    }

    public static HouseItemDefinition GetHouseItemByHash(int hash)
    {
        return GetItemByHash(hash) as HouseItemDefinition;
    }

    public static T GetHouseItemByHash<T>(int hash) where T : HouseItemDefinition
    {
        return GetItemByHash(hash) as T;
    }

    public static T GetHouseMaterial<T>(string fullId) where T : HouseRoomMaterialDefinition
    {
        return GetItem(fullId) as T;
    }

    public static HouseRoomMaterialDefinition GetHouseMaterialByHash(int hash)
    {
        return GetItemByHash(hash) as HouseRoomMaterialDefinition;
    }

    public static T GetHouseMaterialByHash<T>(int hash) where T : HouseRoomMaterialDefinition
    {
        return GetItemByHash(hash) as T;
    }

    public static RecipeDefinition GetRecipe(string fullId)
    {
        return GetItem(fullId) as RecipeDefinition;
    }

    public static RecipeDefinition GetRecipeByHash(int hash)
    {
        return GetItemByHash(hash) as RecipeDefinition;
    }

    public static FarmStyleDefinition GetFarmStyle(string fullId)
    {
        return GetItem(fullId) as FarmStyleDefinition;
    }

    public static FarmStyleDefinition GetFarmStyleByHash(int hash)
    {
        return GetItemByHash(hash) as FarmStyleDefinition;
    }

    public static FlagDefinition GetFlag(string fullId)
    {
        return GetItem(fullId) as FlagDefinition;
    }

    public static FlagDefinition GetFlagByHash(int hash)
    {
        return GetItemByHash(hash) as FlagDefinition;
    }

    public static ChunkDefinition GetChunk(string id)
    {
        return id != null && chunks.TryGetValue(id, out ChunkDefinition chunk) ? chunk : null;
    }

    public static FarmStyleDefinition GetDefaultFarmStyle()
    {
        // Falls back to the enabled style with the lowest SortIndex, or null when none is enabled.
        return GetFarmStyle(DEFAULT_FARM_STYLE) ?? (farmStyleList.Count > 0 ? farmStyleList[0] : null);
    }

    public static CropDefinition GetDefaultCrop()
    {
        // Without the named crop, takes the first enabled Crop-category item that is a
        // CropDefinition; the cast of null stays null.
        return GetFarmItem<CropDefinition>(DEFAULT_CROP) ?? (CropDefinition)GetFarmItemList(ShopItemType.Crop).Find(i => i is CropDefinition);
    }

    public static RecipeDefinition GetDefaultRecipe(RecipeTypes recipeType)
    {
        // This is the first enabled recipe of that type in SortIndex order, or null.
        return recipes.Find(r => r.RecipeType == recipeType);
    }

    #endregion

    #region Lists

    public static List<FarmItemDefinition> GetFarmItemList(ShopItemType category)
    {
        // FindAll returns a new list, so callers may change it without touching farmItems.
        return farmItems.FindAll(i => i.Category == category);
    }

    public static ShopItemDefinition[] GetItemEnum(ShopItemType category)
    {
        // The array is really a FarmItemDefinition[]; array covariance makes storing any other
        // ShopItemDefinition in it throw ArrayTypeMismatchException.
        return GetFarmItemList(category).ToArray();
    }

    public static int GetItemCount(ShopItemType category)
    {
        return farmItems.FindAll(i => i.Category == category).Count;
    }

    public static HouseItemDefinition[] GetHouseItemEnum(HouseShopCategory category)
    {
        return houseItems.FindAll(i => i.ShopCategory == category).ToArray();
    }

    public static HouseItemDefinition[] GetHouseItemEnum(HouseItemType category)
    {
        return houseItems.FindAll(i => i.Category == category).ToArray();
    }

    public static int GetHouseItemCount(HouseShopCategory category)
    {
        return GetHouseItemEnum(category).Length;
    }

    public static HouseRoomMaterialDefinition[] GetHouseMaterialEnum(HouseMaterialType category)
    {
        return houseMaterials.FindAll(i => i.Category == category).ToArray();
    }

    public static int GetHouseMaterialCount(HouseMaterialType category)
    {
        return GetHouseMaterialEnum(category).Length;
    }

    public static RecipeDefinition[] GetRecipeEnum(RecipeTypes recipeType)
    {
        return recipes.FindAll(r => r.RecipeType == recipeType).ToArray();
    }

    /// <summary>
    /// Selects by runtime type rather than by Category, and keeps SortIndex order.
    /// </summary>
    public static List<HarvestItemDefinition> GetHarvestItems()
    {
        List<HarvestItemDefinition> result = new List<HarvestItemDefinition>();
        foreach (FarmItemDefinition item in farmItems)
        {
            if (item is HarvestItemDefinition harvestItem)
            {
                result.Add(harvestItem);
            }
        }
        return result;
    }

    /// <summary>
    /// The harvest items that the farm has unlocked and that suit a quest of this length.
    /// </summary>
    public static List<HarvestItemDefinition> GetQuestItems(Logic.Farm.FarmData farm, QuestLengths length)
    {
        // IsValidQuestItem is tested first, so IsUnlocked runs only for items that pass it.
        return GetHarvestItems().FindAll(i => GameGlobals.IsValidQuestItem(i, length) && farm.IsUnlocked(i) == UnlockState.Unlocked);
    }

    /// <summary>
    /// The seeds a planter can show: the crops.
    /// </summary>
    public static List<FarmItemDefinition> GetPlanterItems()
    {
        // Filters by Category only, so an item in the Crop category that is not a CropDefinition
        // is still included.
        return GetFarmItemList(ShopItemType.Crop);
    }

    #endregion

    #region Resources

    private static T LoadCached<T>(string path) where T : UnityEngine.Object
    {
        if (!resources.TryGetValue(path, out UnityEngine.Object resource))
        {
            // A failed load also stores null, so that path is not retried until RefreshCollection
            // clears the cache.
            resource = Resources.Load<T>(path);
            resources[path] = resource;
        }
        // Returns null when the cached object is not a T.
        return resource as T;
    }

    public static T GetResources<T>(ItemDefinition definition) where T : ResourceDefinition
    {
        // For a FullId of CropBroccoli this loads Shop/_Resources/CropBroccoli.
        return definition == null ? null : LoadCached<T>(SHOP_RESOURCES_BASE + definition.FullId);
    }

    public static ShopResourceDefinition GetResources(FarmItemDefinition definition)
    {
        return GetResources<ShopResourceDefinition>(definition);
    }

    public static HouseResourceDefinition GetResources(HouseItemDefinition definition)
    {
        return GetResources<HouseResourceDefinition>(definition);
    }

    public static HouseMaterialResourceDefinition GetResources(HouseRoomMaterialDefinition definition)
    {
        return GetResources<HouseMaterialResourceDefinition>(definition);
    }

    public static FlagResourceDefinition GetResources(FlagDefinition definition)
    {
        return GetResources<FlagResourceDefinition>(definition);
    }

    public static RecipeResourceDefinition GetResources(RecipeDefinition definition)
    {
        return GetResources<RecipeResourceDefinition>(definition);
    }

    public static GameObject GetPrefab(FarmItemDefinition definition)
    {
        return GetResources(definition)?.Prefab;
    }

    public static GameObject GetPrefab(HouseItemDefinition definition)
    {
        return GetResources(definition)?.Prefab;
    }

    public static Texture GetFarmStyleTexture(FarmStyleDefinition farmStyle)
    {
        // farmStyle must not be null, unlike GetResources. It shares the Shop/_Resources/ plus
        // FullId path and its cache entry.
        return LoadCached<Texture>(SHOP_RESOURCES_BASE + farmStyle.FullId);
    }

    public static GameObject GetChunkResource(ChunkDefinition chunk)
    {
        // ResourcePath is used as given, without SHOP_RESOURCES_BASE.
        return LoadCached<GameObject>(chunk.ResourcePath);
    }

    /// <summary>
    /// Loads the chunk views one a frame, so the farm opens without a pause.
    /// </summary>
    public static IEnumerator PreloadChunks()
    {
        // Iterates a copy, because a RefreshCollection during the frames in between would
        // otherwise break enumeration of the dictionary.
        foreach (ChunkDefinition chunk in new List<ChunkDefinition>(chunks.Values))
        {
            // Each view lands in the resource cache, so a later GetChunkResource does no load.
            GetChunkResource(chunk);
            yield return null;
        }
    }

    /// <summary>
    /// The asset bundle is always the one base bundle here, so only path and name count.
    /// </summary>
    public static GameObject LoadResourceGameObject(string bundle, string name, string path = "")
    {
        // The strings are joined without a separator: path "A/" and name "B" load "A/B", and the
        // default empty path loads name alone.
        return LoadCached<GameObject>(path + name);
    }

    /// <summary>
    /// Loads a customization item's resources from the folder its manager names, and keeps them
    /// in that manager's cache by FullId.
    /// </summary>
    public static T0 LoadResources<T0, T1>(T1 definition, Dictionary<string, T0> cache, Func<T1, bool, string> getPath) where T0 : ResourceDefinition where T1 : ItemDefinition
    {
        // The path is built from Id rather than FullId. Each call loads again and stores the
        // result, null included, ignoring both the given cache and ShopManager's own.
        T0 resource = Resources.Load<T0>(getPath(definition, true) + definition.Id);
        cache[definition.FullId] = resource;
        return resource;
    }

    #endregion
}
