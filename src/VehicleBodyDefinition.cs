/*
 * Vehicle body item, reporting the Body category.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Vehicle/Body Definition")]
public class VehicleBodyDefinition : VehicleItemDefinition
{
    public override VehicleCustomizationCategory Category { get { return VehicleCustomizationCategory.Body; } }
}
