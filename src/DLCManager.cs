/*
 * Keeps DLC definition assets and a static, sorted list of the enabled ones, used for lookups.
 * Each DLC asset builds a "DLC"-prefixed id and its hash when Unity enables it. RefreshCollection
 * clears the list and reloads it from Resources under "DLC/", so lookups return nothing until it
 * has run. Lookups match by enum value, by DlcId text or by prefixed FullId, and textures load by
 * asset name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DLC", menuName = "Definitions/DLC")]
public class DLC : ItemDefinition
{
    private string cachedId;
    private int cachedHash;

    public GameDLCs Dlc;
    public string DlcId;

    public override string FullId { get { return cachedId; } }
    public override int FullIdHash { get { return cachedHash; } }

    private void OnEnable()
    {
        // FullId is "DLC" plus Id, so Id "Winter" gives "DLCWinter". GetDLC(string) compares
        // against this prefixed form, not the raw Id.
        cachedId = "DLC" + Id;
        cachedHash = cachedId.GetHashCode();
    }

}

public static class DLCManager
{
    public const string DLC_BASE = "DLC/";
    public const string DLC_TEXTURES = DLC_BASE + "Textures/";

    private static List<DLC> dlcList = new List<DLC>();
    public static List<DLC> DLCList { get { return dlcList; } }

    /// <summary>
    /// Matches on DlcId rather than FullId and returns the first hit in SortIndex order. With no
    /// match, or before RefreshCollection has filled the list, the result is GameDLCs.None.
    /// </summary>
    public static GameDLCs ParseDLC(string text)
    {
        foreach (var item in dlcList)
        {
            if (item.DlcId == text)
                return item.Dlc;
        }

        return GameDLCs.None;
    }

    public static DLC GetDLC(GameDLCs dlc)
    {
        int count = dlcList.Count;
        for (int i = 0; i < count; i++)
        {
            var item = dlcList[i];

            if (item.Dlc == dlc)
                return item;
        }

        return null;
    }

    public static DLC GetDLC(string id)
    {
        int count = dlcList.Count;
        for (int i = 0; i < count; i++)
        {
            var item = dlcList[i];

            if (item.FullId == id)
                return item;
        }

        return null;
    }

    public static Texture GetTexture(DLC def)
    {
        if (def == null)
            return null;

        // The path comes from the asset's object name, so an asset named "Pack1" loads
        // "DLC/Textures/Pack1".
        string path = DLC_TEXTURES + def.name;

        Texture texture = Resources.Load<Texture>(path);
        if (texture == null)
        {
            Debug.Log("DLC Texture not found: " + path);
        }

        return texture;
    }
    
    public static void RefreshCollection()
    {
        // Clearing first stops repeated refreshes from adding duplicate entries.
        dlcList.Clear();
        LoadItems();
    }

    private static void LoadItems()
    {
        string path = DLC_BASE;
        var newItems = Resources.LoadAll<DLC>(path);
        foreach (DLC item in newItems)
        {
            if (!item.IsEnabled)
                continue;

            dlcList.Add(item);
        }

        // List.Sort is not stable, so DLCs with equal SortIndex may come out in any order.
        dlcList.Sort(delegate (DLC x, DLC y)
        {
            return x.SortIndex.CompareTo(y.SortIndex);
        });
    }
}
