/*
 * Static registry of pet bodies, collars and tags. RefreshCollection loads each category through
 * CharacterManager.LoadData into its own list and into shared id and hash dictionaries that the
 * lookup methods read. GetResources caches loaded resource definitions by each item's FullId and
 * loads misses through ShopManager, with GetPath building the folder. The eye and collar palettes
 * come from CharacterManager and VehicleManager. Item lookups return null until RefreshCollection
 * has run.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class PetManager
{
	// path declarations
	public const string PETS_BASE = "Pets/";
	public const string PETS_RESOURCES_BASE = PETS_BASE + "_Resources/";

	// paths from base
	public const string PET_BODY = "Pet/";
	public const string PET_COLLAR = "Collars/";
	public const string PET_TAG = "CollarTags/";

	public static Dictionary<string, PetItemDefinition> PetItemDictionary { get { return petItemDictionary; } }

	private static Dictionary<string, ResourceDefinition> itemResources = new Dictionary<string, ResourceDefinition>();
	private static Dictionary<string, PetItemDefinition> petItemDictionary = new Dictionary<string, PetItemDefinition>();
	private static Dictionary<int, PetItemDefinition> petItemHashDictionary = new Dictionary<int, PetItemDefinition>();

	public static List<ColorTintDefinition> EyesColorList { get { return CharacterManager.EyesColorList; } }
	public static List<ColorTintDefinition> CollarColorList { get { return VehicleManager.ColorList; } }

	private static List<PetBodyDefinition> petBodiesList = new List<PetBodyDefinition>();
	private static List<PetCollarDefinition> petCollarsList = new List<PetCollarDefinition>();
	private static List<PetTagDefinition> petTagsList = new List<PetTagDefinition>();

	public static ColorTintDefinition GetCollarColor(int index) {
		// Out-of-range indices snap to the nearest entry: with 10 colors, -1 gives 0 and 12 gives
		// 9.
		index = Mathf.Clamp (index, 0, CollarColorList.Count - 1);

		return CollarColorList [index];
	}

	public static ColorTintDefinition GetEyeColor(int index) {
		index = Mathf.Clamp(index, 0, EyesColorList.Count - 1);

		return EyesColorList[index];
	}

	public static PetItemDefinition GetPetItem(string id) {
		PetItemDefinition itemDef = null;
		// A missing id gives null; the generic versions also give null when the item is not of
		// type T.
		petItemDictionary.TryGetValue(id, out itemDef);

		return itemDef;
	}

	public static T GetPetItem<T>(string id) where T : PetItemDefinition
	{
		PetItemDefinition itemDef = null;
		petItemDictionary.TryGetValue(id, out itemDef);

		return itemDef as T;
	}

	public static T GetPetItemByHash<T>(int hash) where T : PetItemDefinition
	{
		PetItemDefinition itemDef = null;
		petItemHashDictionary.TryGetValue(hash, out itemDef);

		return itemDef as T;
	}

	public static T GetResources<T>(PetItemDefinition def) where T : ResourceDefinition
	{
		return GetResources(def) as T;
	}

	public static ResourceDefinition GetResources(PetItemDefinition def) {
		if (def == null) {
			return null;
		}

		ResourceDefinition resDef;

		// On a cache miss the loader gets the cache and GetPath, so it can find the resources
		// under the item's category folder.
		if (!itemResources.TryGetValue (def.FullId, out resDef)) {
			resDef = ShopManager.LoadResources<ResourceDefinition, PetItemDefinition>(def, itemResources, GetPath);
		}

		return resDef;
	}

	public static string GetPath (PetItemDefinition def, bool resourcePath = false) {
		StringBuilder path = new StringBuilder();

		// resourcePath picks "Pets/_Resources/" over "Pets/", so a collar gives
		// "Pets/_Resources/Collars/" or "Pets/Collars/".
		path.Append(resourcePath ? PETS_RESOURCES_BASE : PETS_BASE);

		if (def == null) {
			return null;
		}

		// switch on items
		switch(def.Category)
		{
			case PetCustomizationCategory.Pet:
				path.Append(PET_BODY);
				break;
			case PetCustomizationCategory.Collar:
				path.Append(PET_COLLAR);
				break;
			case PetCustomizationCategory.Tag:
				path.Append(PET_TAG);
				break;
		}

		return path.ToString();
	}

	public static void RefreshCollection() {
		// All lists and dictionaries are emptied before reloading, while itemResources keeps the
		// resources loaded earlier.
		petItemDictionary.Clear ();
		petItemHashDictionary.Clear ();

		petBodiesList.Clear ();
		petCollarsList.Clear ();
		petTagsList.Clear ();

		CharacterManager.LoadData<PetBodyDefinition, PetItemDefinition>(petBodiesList, petItemDictionary, petItemHashDictionary, PetManager.PETS_BASE + PetManager.PET_BODY);
		CharacterManager.LoadData<PetCollarDefinition, PetItemDefinition>(petCollarsList, petItemDictionary, petItemHashDictionary, PetManager.PETS_BASE + PetManager.PET_COLLAR);
		CharacterManager.LoadData<PetTagDefinition, PetItemDefinition>(petTagsList, petItemDictionary, petItemHashDictionary, PetManager.PETS_BASE + PetManager.PET_TAG);
	}

	public static T GetDefaultItem<T>(PetCustomizationCategory type) where T : PetItemDefinition {
		foreach(var itemDef in GetItemEnum(type)) {
			// The first default in list order wins; the cast throws if T does not match the
			// category's item type.
			T shopItemDef = (T)itemDef;

			if (shopItemDef.IsDefault) {
				return shopItemDef;
			}
		}

		// not found
		return null;
	}

	public static IEnumerable<CustomizationItemDefinition> GetItemEnum(PetCustomizationCategory type) {
		// Enumeration is lazy and walks the live lists; All and unknown categories yield nothing.
		switch (type)
		{
			case PetCustomizationCategory.Pet:
				foreach (var itemDef in petBodiesList)
				{
					yield return itemDef;
				}
				break;
			case PetCustomizationCategory.Collar:
				foreach (var itemDef in petCollarsList)
				{
					yield return itemDef;
				}
				break;
			case PetCustomizationCategory.Tag:
				foreach (var itemDef in petTagsList)
				{
					yield return itemDef;
				}
				break;
			case PetCustomizationCategory.All:
				default:
					break;
		}
	}
}
