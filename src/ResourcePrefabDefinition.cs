/*
 * Adds a single prefab to a resource asset.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Resources (Prefab)")]
public class ResourcePrefabDefinition : ResourceDefinition
{
    public GameObject Prefab;
}
