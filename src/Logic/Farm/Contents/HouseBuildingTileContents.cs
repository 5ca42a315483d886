/*
 * Tile contents for a house building: work goes straight to the HouseBuilding, and there is no
 * per-tick behaviour. The typed house reference comes from the constructor or, after loading, from
 * the base's baseBuilding.
 */
using System.IO;
using Logic.Farm.Buildings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logic.Farm.Contents
{
	internal class HouseBuildingTileContents : BaseBuildingTileContents
	{
		private HouseBuilding house;
		
		public HouseBuildingTileContents(HouseBuilding decoration, FarmTile farmTile) : base(FarmTileContentsType.House, decoration, farmTile)
		{
			house = decoration;
		}

		public HouseBuildingTileContents(FarmTile farmTile) : base(FarmTileContentsType.House, farmTile)
		{
		}
		
		public HouseBuilding House => house;

		public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason,
			int rotation = -1)
		{
			// The rotation argument is not passed on; failReason comes from the house.
			return house.Work(player, performWork, workType, out failReason);
		}

		public override void Tick(uint ticksPassed)
		{
		}

		#region Save JSON

		protected override bool FromJson(JObject json)
		{
			if (!base.FromJson(json))
				return false;
			// Re-derived after the base load, since the tile-only constructor leaves house unset;
			// null if the loaded building is not a HouseBuilding.
			house = baseBuilding as HouseBuilding;
			return true;
		}

		#endregion
		
		#region Save Binary - Network
		
		protected override void FromBinary(BinaryReader reader)
		{
			base.FromBinary(reader);
			house = baseBuilding as HouseBuilding;
		}

		#endregion
	}
}
