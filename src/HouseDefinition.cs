/*
 * Defines a house building: its interior chunk, its exit offset and a construction schedule of
 * steps with price, XP and interval.
 */
using Logic.Farm;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "HouseDefinition", menuName = "Definitions/Farm/House")]
[System.Serializable]
public class HouseDefinition : BaseBuildingDefinition
{
	[Header( "House Properties" )]
	public HouseChunkDefinition Chunk;

	public FarmMoney ConstructionStepBasePrice;
	public Vector2 ExitOffset;

	public uint ConstructionStepBaseXp;
	[TimeUnits]
	public uint ConstructionStepInterval;
	public uint ConstructionSteps;

	/// <summary>
	/// Every step costs the base price and gives the base XP, whatever step count is passed.
	/// </summary>
	public FarmMoney ConstructionStepPrice( uint completedSteps )
	{
		return ConstructionStepBasePrice; 
	}

	public uint ConstructionStepXp( uint completedSteps )
	{
		return ConstructionStepBaseXp; 
	}

	public override ShopItemType Category => ShopItemType.House;
}
