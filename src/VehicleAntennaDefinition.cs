/*
 * Vehicle antenna item, reporting the Antenna category.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Vehicle/Antenna Definition")]
public class VehicleAntennaDefinition : VehicleItemDefinition
{
    public override VehicleCustomizationCategory Category { get { return VehicleCustomizationCategory.Antenna; } }
}
