/*
 * Empty base type for resource assets.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Resource", menuName = "Definitions/Resource")]
public class ResourceDefinition : ScriptableObject
{
}
