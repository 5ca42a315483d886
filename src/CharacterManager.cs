/*
 * Keeps a catalogue of character customization definitions (bodies, heads, hair, glasses,
 * backpacks, emotes, colour tints and farmhand bodies) that are loaded from Unity Resources
 * folders under "Characters/". RefreshCollection must run before any lookup, because it clears and
 * refills the lists and dictionaries that every getter reads. Each category list holds only
 * enabled definitions, sorted by SortIndex, while the string and hash dictionaries also hold
 * disabled ones. GetResources resolves each definition's asset data through
 * ShopManager.LoadResources and hands it the matching GetPath overload as the path builder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Logic;
using UnityEngine;
using Lorrevia.Utils;
using Lorrevia.GameUtils;

public static class CharacterManager
{
    /// <summary>
    /// Returns the live private dictionary rather than a copy, so anything a caller adds or removes
    /// changes later lookups.
    /// </summary>
    public static Dictionary<string, CharacterItemDefinition> CharacterItemDictionary { get { return characterItemDictionary; } }
    public static Dictionary<string, FarmhandBodyDefinition> FarmhandBodyDictionary { get { return farmhandBodyDictionary; } }

    /// <summary>
    /// Folder paths are built by concatenation, for example CHARACTERS_BASE + CHARACTER_BODY gives
    /// "Characters/Bodies/". The _Resources variant is used when GetPath is called with
    /// resourcePath true.
    /// </summary>
    public const string CHARACTERS_BASE = "Characters/";
    public const string CHARACTERS_RESOURCES_BASE = "Characters/_Resources/";
    public const string CHARACTER_BODY = "Bodies/";
    public const string CHARACTER_HEAD = "Heads/";
    public const string CHARACTER_HAIR = "Hairstyles/";
    public const string CHARACTER_GLASSES = "Glasses/";
    public const string CHARACTER_BACKPACK = "Backpacks/";
    public const string CHARACTER_COLOR = "Tints/";
    public const string CHARACTER_EMOTE = "Emotes/";
    public const string CHARACTER_FARMHAND_BODY = "FarmhandBodies/";
    public const string CHARACTER_SKINCOLOR = "TintSkin/";
    public const string CHARACTER_EYESCOLOR = "TintEyes/";
    public const string CHARACTER_HAIRCOLOR = "TintHair/";

    /// <summary>
    /// One dictionary is shared by all six item categories and keyed by FullId. Because LoadData
    /// uses Add, a FullId that repeats across categories throws during RefreshCollection.
    /// </summary>
    private static Dictionary<string, CharacterItemDefinition> characterItemDictionary = new Dictionary<string, CharacterItemDefinition>();
    /// <summary>
    /// The same items keyed by FullIdHash. Two definitions with an equal hash also make Add throw.
    /// </summary>
    private static Dictionary<int, CharacterItemDefinition> characterItemHashDictionary = new Dictionary<int, CharacterItemDefinition>();
    private static Dictionary<string, FarmhandBodyDefinition> farmhandBodyDictionary = new Dictionary<string, FarmhandBodyDefinition>();
    private static Dictionary<int, FarmhandBodyDefinition> farmhandBodyHashDictionary = new Dictionary<int, FarmhandBodyDefinition>();
    /// <summary>
    /// Looked up by FullId in GetResources and passed to ShopManager.LoadResources when the lookup
    /// misses. RefreshCollection does not clear it.
    /// </summary>
    private static Dictionary<string, ResourceDefinition> itemResources = new Dictionary<string, ResourceDefinition>();

    /// <summary>
    /// Each per-category list holds only enabled definitions in ascending SortIndex order, and
    /// GetItemEnum walks them in that order.
    /// </summary>
    private static List<CharacterBodyDefinition> bodiesList = new List<CharacterBodyDefinition>();
    private static List<CharacterHeadDefinition> headsList = new List<CharacterHeadDefinition>();
    private static List<CharacterHairDefinition> hairList = new List<CharacterHairDefinition>();
    private static List<CharacterHeadDecoDefinition> glassesList = new List<CharacterHeadDecoDefinition>();
    private static List<CharacterBackpackDefinition> backpackList = new List<CharacterBackpackDefinition>();
    public static List<ColorTintDefinition> SkinColorList = new List<ColorTintDefinition>();
    public static List<ColorTintDefinition> EyesColorList = new List<ColorTintDefinition>();
    public static List<ColorTintDefinition> HairColorList = new List<ColorTintDefinition>();
    public static List<FarmhandBodyDefinition> FarmhandBodyList = new List<FarmhandBodyDefinition>();
    
    /// <summary>
    /// Besides GetItemEnum, this list also feeds GetDefaultEmote, so its sort order decides which
    /// emote a given default index picks.
    /// </summary>
    public static List<CharacterEmoteDefinition> emoteList = new List<CharacterEmoteDefinition>();


    /// <summary>
    /// Returns null when the id is unknown. A null id makes Dictionary.TryGetValue throw
    /// ArgumentNullException.
    /// </summary>
    public static CharacterItemDefinition GetCharacterItem(string id)
    {
        CharacterItemDefinition data = null;
        characterItemDictionary.TryGetValue(id, out data);

        return data;
    }
    /// <summary>
    /// The `as T` cast also returns null when the id exists but belongs to a different definition
    /// subtype.
    /// </summary>
    public static T GetCharacterItem<T>(string id) where T : CharacterItemDefinition
    {
        CharacterItemDefinition data = null;
        characterItemDictionary.TryGetValue(id, out data);
        
        return data as T;
    }

    /// <summary>
    /// Looks up by FullIdHash instead of FullId, with the same null-on-miss and null-on-wrong-type
    /// results.
    /// </summary>
    public static T GetCharacterItemByHash<T>(int hash) where T : CharacterItemDefinition
    {
        CharacterItemDefinition data = null;
        characterItemHashDictionary.TryGetValue(hash, out data);

        return data as T;
    }

    public static FarmhandBodyDefinition GetFarmhandBody(string id)
    {
        FarmhandBodyDefinition data = null;
        farmhandBodyDictionary.TryGetValue(id, out data);

        return data;
    }
    public static FarmhandBodyDefinition GetFarmhandBodyByHash(int hash)
    {
        FarmhandBodyDefinition data = null;
        farmhandBodyHashDictionary.TryGetValue(hash, out data);

        return data;
    }

    /// <summary>
    /// Returns null when the loaded resource is not a T.
    /// </summary>
    public static T GetResources<T>(ItemDefinition def) where T : ResourceDefinition
    {
        return GetResources(def) as T;
    }

    /// <summary>
    /// Checks the FullId cache first. On a miss it dispatches on the runtime type so that the right
    /// GetPath overload is passed to LoadResources. Any other ItemDefinition subtype returns null,
    /// because TryGetValue has already set resourceData to null.
    /// </summary>
    public static ResourceDefinition GetResources(ItemDefinition def)
    {
        if (def == null)
            return null;

        ResourceDefinition resourceData;

        if (!itemResources.TryGetValue(def.FullId, out resourceData))
        {
            if (def is CharacterItemDefinition)
                resourceData = ShopManager.LoadResources<ResourceDefinition, CharacterItemDefinition>((CharacterItemDefinition)def, itemResources, GetPath);
            else if (def is ColorTintDefinition)
                resourceData = ShopManager.LoadResources<ResourceDefinition, ColorTintDefinition>((ColorTintDefinition)def, itemResources, GetPath);
        }

        return resourceData;
    }

    /// <summary>
    /// Picks the _Resources root when resourcePath is true and the plain root otherwise.
    /// </summary>
    public static void AppendBasePath(StringBuilder sb, bool resourcePath = false)
    {
        sb.Append(resourcePath ? CHARACTERS_RESOURCES_BASE : CHARACTERS_BASE);
    }

    /// <summary>
    /// Returns null both for a null definition and when its resource is missing or is not a
    /// ResourcePrefabDefinition.
    /// </summary>
    public static GameObject GetPrefab(CharacterItemDefinition def)
    {
        if (def == null)
            return null;

        var resourcePrefab = CharacterManager.GetResources<ResourcePrefabDefinition>(def);
        if (resourcePrefab == null)
            return null;

        return resourcePrefab.Prefab;
    }

     /// <summary>
     /// The definition is not read, so every tint resolves to the same folder: "Characters/Tints/",
     /// or "Characters/_Resources/Tints/" when resourcePath is true.
     /// </summary>
     public static string GetPath(ColorTintDefinition def, bool resourcePath = false)
    {
        StringBuilder sb = new StringBuilder();
        AppendBasePath(sb, resourcePath);

        sb.Append(CHARACTER_COLOR);
        return sb.ToString();
    }

    /// <summary>
    /// A null definition returns null even though the base path has already been appended.
    /// </summary>
    public static string GetPath(CharacterEmoteDefinition def, bool resourcePath = false)
    {
        StringBuilder sb = new StringBuilder();
        AppendBasePath(sb, resourcePath);

        if (def == null)
            return null;

        sb.Append(CHARACTER_EMOTE);
        return sb.ToString();
    }

    /// <summary>
    /// Adds the category folder to the base path. For example, a Hair item with resourcePath true
    /// gives "Characters/_Resources/Hairstyles/". A category that no case matches gives only the
    /// base path.
    /// </summary>
    public static string GetPath(CharacterItemDefinition def, bool resourcePath = false)
    {
        StringBuilder sb = new StringBuilder();
        AppendBasePath(sb, resourcePath);

        if (def == null)
            return null;

        switch (def.Category)
        {
            case AvatarCustomizationCategory.Body: sb.Append(CHARACTER_BODY); break;
            case AvatarCustomizationCategory.Head: sb.Append(CHARACTER_HEAD); break;
            case AvatarCustomizationCategory.Hair: sb.Append(CHARACTER_HAIR); break;
            case AvatarCustomizationCategory.Glasses: sb.Append(CHARACTER_GLASSES); break;
            case AvatarCustomizationCategory.Backpack: sb.Append(CHARACTER_BACKPACK); break;
            case AvatarCustomizationCategory.Emote: sb.Append(CHARACTER_EMOTE); break;
        }

        return sb.ToString();
    }

    /// <summary>
    /// All dictionaries and lists are cleared before reloading, so that the Add calls in LoadData
    /// do not throw on entries left from a previous refresh.
    /// </summary>
    public static void RefreshCollection()
    {
        characterItemDictionary.Clear();
        characterItemHashDictionary.Clear();
        farmhandBodyDictionary.Clear();
        farmhandBodyHashDictionary.Clear();

        bodiesList.Clear();
        headsList.Clear();
        hairList.Clear();
        glassesList.Clear();
        backpackList.Clear();
        emoteList.Clear();

        // Every category fills the same two shared dictionaries, so ids must stay unique across
        // these six folders. The log that follows counts disabled items too.
        LoadData(bodiesList, characterItemDictionary, characterItemHashDictionary, CHARACTERS_BASE + CHARACTER_BODY);
        LoadData(headsList, characterItemDictionary, characterItemHashDictionary, CHARACTERS_BASE + CHARACTER_HEAD);
        LoadData(hairList, characterItemDictionary, characterItemHashDictionary, CHARACTERS_BASE + CHARACTER_HAIR);
        LoadData(glassesList, characterItemDictionary, characterItemHashDictionary, CHARACTERS_BASE + CHARACTER_GLASSES);
        LoadData(backpackList, characterItemDictionary, characterItemHashDictionary, CHARACTERS_BASE + CHARACTER_BACKPACK);
        LoadData(emoteList, characterItemDictionary, characterItemHashDictionary, CHARACTERS_BASE + CHARACTER_EMOTE);

        Debug.Log("Character items loaded: " + characterItemDictionary.Values.Count);
            
        SkinColorList.Clear();
        HairColorList.Clear();
        EyesColorList.Clear();
        FarmhandBodyList.Clear();

        // Tints go into lists only, with no dictionary, so GetCharacterItem and the hash lookups
        // never return them.
        LoadData(SkinColorList, CHARACTERS_BASE + CHARACTER_SKINCOLOR);
        LoadData(HairColorList, CHARACTERS_BASE + CHARACTER_HAIRCOLOR);
        LoadData(EyesColorList, CHARACTERS_BASE + CHARACTER_EYESCOLOR);
        LoadData(FarmhandBodyList, farmhandBodyDictionary, farmhandBodyHashDictionary, CHARACTERS_BASE + CHARACTER_FARMHAND_BODY);
    }

    /// <summary>
    /// Keeps only enabled definitions and then sorts them by SortIndex. Nothing is cleared here, so
    /// the caller must empty the list first.
    /// </summary>
    public static void LoadData<T>(List<T> list, string path) where T : ItemDefinition
    {
        T[] definitions = Resources.LoadAll<T>(path);
        foreach (T def in definitions)
        {
            if (!def.IsEnabled)
                continue;

            list.Add(def);
        }

        list.Sort(CompareItems<T>);
    }
    /// <summary>
    /// The constraint T : U lets a list of a concrete subtype fill dictionaries typed to its base
    /// class. Disabled definitions are still added to both dictionaries and are only left out of
    /// the list. A repeated FullId or hash throws and stops the rest of the load.
    /// </summary>
    public static void LoadData<T, U>(List<T> list, Dictionary<string, U> dict, Dictionary<int, U> dictHash, string path) where T : U
                                                                                                                         where U : ItemDefinition
    {
        T[] definitions = Resources.LoadAll<T>(path);
        foreach (T def in definitions)
        {
            dict.Add(def.FullId, def);
            dictHash.Add(def.FullIdHash, def);

            if (!def.IsEnabled)
                continue;

            list.Add(def);
        }

        list.Sort(CompareItems<T>);
    }
    /// <summary>
    /// Orders items by ascending SortIndex. List.Sort is not stable, so items with equal SortIndex
    /// can end up in any order.
    /// </summary>
    public static int CompareItems<T>(T itemA, T itemB) where T : ItemDefinition
    {
        return itemA.SortIndex.CompareTo(itemB.SortIndex);
    }
    /// <summary>
    /// The index counts only emotes marked IsDefault, in list order. For example, with emoteList [A
    /// default, B, C default], index 1 returns C and index 2 returns null.
    /// </summary>
    public static CharacterEmoteDefinition GetDefaultEmote(int index)
    {
        int idx = 0;

        foreach (CharacterEmoteDefinition emote in emoteList)
        {
            if (!emote.IsDefault)
                continue;

            if (idx == index)
                return emote;

            idx++;
        }

        return null;
    }
    /// <summary>
    /// Returns the first IsDefault item, in SortIndex order, among the items GetItemEnum yields for
    /// this category and body type. The (T) cast throws InvalidCastException if T does not match
    /// that category's definition type.
    /// </summary>
    public static T GetDefaultItem<T>(AvatarCustomizationCategory type, BodyTypes currentBodyType = BodyTypes.Male) where T : CharacterItemDefinition
    {
        foreach (CustomizationItemDefinition item in GetItemEnum(type, currentBodyType))
        {
            T def = (T)item;
            if (def.IsDefault)
                return def;
        }

        return null;
    }
    /// <summary>
    /// Searches only FarmhandBodyList, which holds enabled farmhand bodies in SortIndex order, and
    /// returns the first default one or null.
    /// </summary>
    public static T GetDefaultItem<T>() where T : FarmhandBodyDefinition
    {
        foreach (FarmhandBodyDefinition item in FarmhandBodyList)
        {
            T def = (T)item;
            if (def.IsDefault)
                return def;
        }
        return null;
    }
    /// <summary>
    /// This is an iterator, so the lists are read when the result is enumerated, not when the
    /// method is called. Body, head and hair items must match the body type exactly. Glasses also
    /// pass when RequiresBodyType is false. Backpacks and emotes are not filtered, and any other
    /// category yields nothing.
    /// </summary>
    public static IEnumerable<CustomizationItemDefinition> GetItemEnum(AvatarCustomizationCategory type, BodyTypes currentBodyType)
    {
        switch (type)
        {
            case AvatarCustomizationCategory.Body:
                foreach (CharacterBodyDefinition def in bodiesList)
                {
                    if (def.BodyType == currentBodyType)
                        yield return def;
                }
                break;
            case AvatarCustomizationCategory.Head:
                foreach (CharacterHeadDefinition def in headsList)
                {
                    if (def.BodyType == currentBodyType)
                        yield return def;
                }
                break;
            case AvatarCustomizationCategory.Hair:
                foreach (CharacterHairDefinition def in hairList)
                {
                    if (def.BodyType == currentBodyType)
                        yield return def;
                }
                break;
            case AvatarCustomizationCategory.Glasses:
                foreach (CharacterHeadDecoDefinition def in glassesList)
                {
                    if (def.RequiresBodyType == false || def.BodyType == currentBodyType)
                        yield return def;
                }
                break;
            case AvatarCustomizationCategory.Backpack:
                foreach (CharacterBackpackDefinition def in backpackList)
                {
                    yield return def;
                }
                break;
            case AvatarCustomizationCategory.Emote:
                foreach (CharacterEmoteDefinition def in emoteList)
                {
                    yield return def;
                }
                break;
        }
    }
    /// <summary>
    /// Only the Body category yields items; any other value gives an empty sequence.
    /// </summary>
    public static IEnumerable<CustomizationItemDefinition> GetFarmhandItemEnum(FarmhandCustomizationCategory type)
    {
        switch (type)
        {
            case FarmhandCustomizationCategory.Body:
                foreach (FarmhandBodyDefinition def in FarmhandBodyList)
                {
                    yield return def;
                }
                break;
        }
    }
}
