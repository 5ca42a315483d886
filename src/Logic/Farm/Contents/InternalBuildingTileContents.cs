/*
 * Tile contents for an internal building that forwards work to it, does nothing on tick, can never
 * be recycled and can be moved only when it is a spawn point.
 */
using Logic.Farm.Buildings;

namespace Logic.Farm.Contents
{
	internal class InternalBuildingTileContents : BaseBuildingTileContents
	{
		public InternalBuildingTileContents(InternalBuilding decoration, FarmTile farmTile) : base(FarmTileContentsType.InternalBuilding, decoration, farmTile)
		{
		}

		public InternalBuildingTileContents(FarmTile farmTile) : base(FarmTileContentsType.InternalBuilding, farmTile)
		{
		}
		
		/// <summary>
		/// Cast from baseBuilding on each access rather than stored.
		/// </summary>
		public InternalBuilding Building => baseBuilding as InternalBuilding;
		public override bool CanBeMoved => Building.InternalType == InternalBuildingTypes.SpawnPoint;
		public override bool CanBeRecycled => false;
		
		public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason,
			int rotation = -1)
		{
			return Building.Work(player, performWork, workType, out failReason);
		}

		public override void Tick(uint ticksPassed)
		{
		}
	}
}
