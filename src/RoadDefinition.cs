/*
 * Defines a road asset: speed boost, the floor view under it, whether it links to neighbouring
 * roads and whether it may sit on slopes.
 */
using System;
using UnityEngine;
using Lorrevia;
using Logic.Mode;

[Serializable]
[CreateAssetMenu(fileName = "RoadDefinition", menuName = "Definitions/Farm/Road")]
public class RoadDefinition : FarmItemDefinition
{

	public bool SpeedUp = true;
	public FarmTileViewState FloorType = FarmTileViewState.LowGrass;
	public bool ConnectToOtherRoads = true;

	public bool AllowSlope = true;

	public override ShopItemType Category { get { return ShopItemType.Road; } }
}
