/*
 * Adds a group object to a road's shop resource.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RoadResource", menuName = "Definitions/Farm/RoadResource")]
public class RoadResourceDefinition : ShopResourceDefinition
{
    public GameObject Group;
}
