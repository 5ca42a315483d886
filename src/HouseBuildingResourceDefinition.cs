/*
 * Resource for a house under construction; it picks a prefab for each completed build step.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "HouseBuildingResource", menuName = "Definitions/Farm/HouseBuildingResource" )]
public class HouseBuildingResourceDefinition : ShopResourceDefinition
{
	public GameObject[] ConstructionPrefabs;

	public GameObject GetConstructionPrefab( uint completedSteps )
	{
		// Steps past the end reuse the last prefab. With 3 prefabs, 5 completed steps return index
		// 2.
		if( completedSteps >= ConstructionPrefabs.Length )
		{
			return ConstructionPrefabs[ConstructionPrefabs.Length - 1];
		}
		else
		{
			return ConstructionPrefabs[completedSteps];
		}
	}
}
