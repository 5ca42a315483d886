/*
 * Adds a preview prefab, plus per-stage prefabs and work effects, to a recipe resource.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RecipeResource", menuName = "Definitions/Farm/RecipeResource")]
public class RecipeResourceDefinition : ResourceDefinition
{
    public GameObject PreviewPrefab;
    public GameObject[] PrefabStages;
    public WorkEffectDefinition[] WorkEffectStages;
}
