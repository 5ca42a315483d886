/*
 * Holds the vehicle customization catalogue in static collections. RefreshCollection clears and
 * reloads the bodies, antennas and patterns into per-category lists, plus shared lookups by id and
 * by hash. It also reloads the colours, all through CharacterManager.LoadData from folders under
 * Vehicles/. Until RefreshCollection runs, every lookup returns null and every enumeration is
 * empty. GetResources keeps its own cache of resource definitions, keyed by FullId. It loads
 * missing entries through ShopManager, using GetPath to build folder names.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class VehicleManager
{
    //files
    public const string VEHICLES_BASE = "Vehicles/";
    public const string VEHICLES_RESOURCES_BASE = "Vehicles/_Resources/";
    public const string VEHICLE_BODY = "Bodies/";
    public const string VEHICLE_ANTENNA = "Antennas/";
    public const string VEHICLE_PATTERN = "Patterns/";
    public const string VEHICLES_COLOR = "Colors/";

    static Dictionary<string, ResourceDefinition> itemResources = new Dictionary<string, ResourceDefinition>();

    //collection
    private static Dictionary<string, VehicleItemDefinition> vehicleItemDictionary = new Dictionary<string, VehicleItemDefinition>();
    public static Dictionary<string, VehicleItemDefinition> VehicleItemDictionary { get { return vehicleItemDictionary; } }
    private static Dictionary<int, VehicleItemDefinition> vehicleItemHashDictionary = new Dictionary<int, VehicleItemDefinition>();
    private static List<VehicleBodyDefinition> vehicleBodiesList = new List<VehicleBodyDefinition>();
    private static List<VehicleAntennaDefinition> vehicleAntennasList = new List<VehicleAntennaDefinition>();
    private static List<VehiclePatternDefinition> vehiclePatternsList = new List<VehiclePatternDefinition>();
    public static List<ColorTintDefinition> ColorList = new List<ColorTintDefinition>();

    //Retrieve colors from ColorList
    public static ColorTintDefinition GetColor(int index)
    {
        // Out-of-range indexes snap to the ends: with 5 colours, 9 gives 4 and -2 gives 0. An
        // empty list has no valid index, so ColorList must be loaded first.
        index = Mathf.Clamp(index, 0, ColorList.Count - 1);
        return ColorList[index];
    }

    public static VehicleItemDefinition GetVehicleItem(string id)
    {
        VehicleItemDefinition definition = null;
        // A missing id leaves definition null, so null is returned. A null id makes TryGetValue
        // throw.
        VehicleItemDictionary.TryGetValue(id, out definition);
        return definition;
    }

    public static T GetVehicleItem<T>(string id) where T : VehicleItemDefinition
    {
        VehicleItemDefinition definition = null;
        VehicleItemDictionary.TryGetValue(id, out definition);
        // The as cast returns null both when the id is unknown and when the stored item is not a
        // T.
        return definition as T;
    }

    public static T GetVehicleItemByHash<T>(int hash) where T : VehicleItemDefinition
    {
        VehicleItemDefinition definition = null;
        vehicleItemHashDictionary.TryGetValue(hash, out definition);
        return definition as T;
    }

    public static T GetResources<T>(VehicleItemDefinition def) where T : ResourceDefinition
    {
        return GetResources(def) as T;
    }
    public static ResourceDefinition GetResources(VehicleItemDefinition def)
    {
        if (def == null) return null;
        ResourceDefinition result;
        if (!itemResources.TryGetValue(def.FullId, out result))
        {
            // On a cache miss, the load is handed to ShopManager.LoadResources together with this
            // cache and GetPath, which supplies the item's folder.
            result = ShopManager.LoadResources<ResourceDefinition, VehicleItemDefinition>(def, itemResources, GetPath);
        }
        return result;
    }

    //retrieve paths from ids
    public static string GetPath(VehicleItemDefinition def, bool resourcePath = false)
    {
        StringBuilder builder = new StringBuilder();
        // The prefix depends on resourcePath. For example, a Body item with resourcePath true
        // yields Vehicles/_Resources/Bodies/. A category outside the three listed gets only the
        // base folder.
        builder.Append(resourcePath ? VEHICLES_RESOURCES_BASE : VEHICLES_BASE);
        //if it has been called with an empty def
        if (def == null) return null;
        switch (def.Category)
        {
            case VehicleCustomizationCategory.Body:
                builder.Append(VEHICLE_BODY);
                break;
            case VehicleCustomizationCategory.Antenna:
                builder.Append(VEHICLE_ANTENNA);
                break;
            case VehicleCustomizationCategory.Pattern:
                builder.Append(VEHICLE_PATTERN);
                break;
        }
        return builder.ToString();
    }

    public static void RefreshCollection()
    {
        // Every item collection is cleared first, so a reload never keeps items from an earlier
        // load. The three category loads then share the id and hash dictionaries.
        vehicleItemDictionary.Clear();
        vehicleItemHashDictionary.Clear();
        vehicleBodiesList.Clear();
        vehicleAntennasList.Clear();
        vehiclePatternsList.Clear();

        //LOAD SHARED VEHICLES
        CharacterManager.LoadData(vehicleBodiesList, vehicleItemDictionary, vehicleItemHashDictionary, VEHICLES_BASE + VEHICLE_BODY);
        CharacterManager.LoadData(vehicleAntennasList, vehicleItemDictionary, vehicleItemHashDictionary, VEHICLES_BASE + VEHICLE_ANTENNA);
        CharacterManager.LoadData(vehiclePatternsList, vehicleItemDictionary, vehicleItemHashDictionary, VEHICLES_BASE + VEHICLE_PATTERN);

        // Colours go into their own list only, so they can't be found through the id or hash
        // lookups.
        ColorList.Clear();
        CharacterManager.LoadData(ColorList, VEHICLES_BASE + VEHICLES_COLOR);
    }

    public static T GetDefaultItem<T>(VehicleCustomizationCategory type, VehicleBodyDefinition currentBody = null) where T : VehicleItemDefinition
    {
        // The foreach casts each item to T, so T must match the category, or the first item of
        // another type throws InvalidCastException. Null is returned when no item is marked as
        // default.
        foreach (T i in GetItemEnum(type, currentBody))
        {
            if (i.IsDefault)
                return i;
        }
        return null;
    }

    /// <summary>
    /// Items are read from the lists while the result is enumerated, not when the method is called.
    /// currentBody affects only patterns, which are limited to those whose BodyId equals the body's
    /// CachedId. An unknown category yields nothing.
    /// </summary>
    public static IEnumerable<CustomizationItemDefinition> GetItemEnum(VehicleCustomizationCategory type, VehicleBodyDefinition currentBody = null)
    {
        switch (type)
        {
            case VehicleCustomizationCategory.Body:
                foreach (VehicleBodyDefinition i in vehicleBodiesList)
                {
                    yield return i;
                }
                break;
            case VehicleCustomizationCategory.Antenna:
                foreach (VehicleAntennaDefinition i in vehicleAntennasList)
                {
                    yield return i;
                }
                break;
            case VehicleCustomizationCategory.Pattern:
                foreach (VehiclePatternDefinition i in vehiclePatternsList)
                {
                    if (currentBody != null && i.BodyId != currentBody.CachedId) continue;
                    yield return i;
                }
                break;
        }
        yield break;
    }
}
