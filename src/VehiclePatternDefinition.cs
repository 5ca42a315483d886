/*
 * Vehicle pattern item in the Pattern category, linked to a body through BodyId.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Vehicle/Pattern Definition")]
public class VehiclePatternDefinition : VehicleItemDefinition
{
    public string BodyId;
    public override VehicleCustomizationCategory Category { get { return VehicleCustomizationCategory.Pattern; } }
}
