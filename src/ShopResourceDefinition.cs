/*
 * Adds a preview prefab and normal and super harvest effect prefabs to a shop resource.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShopResource", menuName = "Definitions/Farm/ShopResource")]
public class ShopResourceDefinition : ResourcePrefabDefinition
{
    public GameObject PreviewPrefab;

	[Header("Extra Parameters")]
	
	public GameObject HarvestFxPrefab;
    public GameObject SuperHarvestFxPrefab;
}
