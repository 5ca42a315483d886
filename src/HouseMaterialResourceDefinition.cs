/*
 * Common base type for the room wall, floor and door resource assets.
 */
using UnityEngine;

public abstract class HouseMaterialResourceDefinition : ResourceDefinition
{
	
}
