/*
 * Defines a house appliance that can optionally allow quarter-turn rotation. Its cached id is its
 * plain Id, with no category prefix.
 */
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

[CreateAssetMenu( fileName = "HouseApplianceDefinition", menuName = "Definitions/House/Appliance" )]
public class HouseApplianceDefinition : HouseItemDefinition
{
	public bool AllowQuarterRotation = false;

	public override HouseItemType Category => HouseItemType.Appliance;

	protected override void OnEnable()
	{
		cachedId = Id;
		cachedHash = cachedId.GetHashCode();
	}
}
