/*
 * Tile contents for an internal building in the house. It forwards work requests to its
 * HouseInternalBuilding and reports that the contents cannot be moved or recycled. The typed
 * reference comes from the constructor or, after loading, from casting the furniture the base
 * class restored.
 */
using Logic.Farm.House.Furniture;
using System.IO;

namespace Logic.Farm.House.Contents
{
    /// <summary>
    /// Holds contents of a tile in the house grid for internal buildings
    /// </summary>
    internal class HouseInternalBuildingTileContents : HouseTileContents
    {
        /// <summary>
        /// Holds the HouseInternalBuilding despite its name. It is null until set by the first
        /// constructor or by loading, and stays null if the restored furniture is another type.
        /// </summary>
        HouseInternalBuilding decoration;
        public HouseInternalBuildingTileContents(HouseInternalBuilding decoration, HouseTile farmTile) : base(HouseTileContentsType.InternalBuilding, decoration, farmTile)
        {
            this.decoration = decoration;
        }

        public HouseInternalBuildingTileContents(HouseTile farmTile) : base(HouseTileContentsType.InternalBuilding, farmTile)
        {
        }

        public HouseInternalBuilding Decoration
        {
            get
            {
                return decoration;
            }
        }

        /// <summary>
        /// Overrides the base answer with false for every internal building tile; CanBeRecycled
        /// below does the same.
        /// </summary>
        public override bool CanBeMoved
        {
            get
            {
                return false;
            }
        }

        public override bool CanBeRecycled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Forwards to the building, so the reference must be set before this is called.
        /// </summary>
        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
        {
            return decoration.Work(player, performWork, workType, out failReason);
        }

        protected override bool FromJson(Newtonsoft.Json.Linq.JObject json)
        {
            if (!base.FromJson(json))
            {
                return false;
            }

            decoration = baseFurniture as HouseInternalBuilding;
            return true;
        }

        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);
            decoration = baseFurniture as HouseInternalBuilding;
        }
    }
}
