/*
 * Tile contents for a house tool. It forwards work requests to its HouseTool, whose typed
 * reference comes from the constructor or, after loading, from casting the furniture the base
 * class restored.
 */
using Logic.Farm.House.Furniture;
using System.IO;

namespace Logic.Farm.House.Contents
{
    /// <summary>
    /// Holds contents of a tile in the house grid for tools
    /// </summary>
    internal class HouseToolTileContents : HouseTileContents
    {
        /// <summary>
        /// Null until set by the first constructor or by FromJson/FromBinary, and null if the
        /// restored furniture is not a HouseTool.
        /// </summary>
        HouseTool tool;
        public HouseToolTileContents(HouseTool tool, HouseTile farmTile) : base(HouseTileContentsType.Tool, tool, farmTile)
        {
            this.tool = tool;
        }

        /// <summary>
        /// Loading constructor: Work must not be called until FromJson or FromBinary has set the
        /// tool.
        /// </summary>
        public HouseToolTileContents(HouseTile farmTile) : base(HouseTileContentsType.Tool, farmTile)
        {
        }

        public HouseTool Tool
        {
            get
            {
                return tool;
            }
        }

        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
        {
            return tool.Work(player, performWork, workType, out failReason);
        }

        protected override bool FromJson(Newtonsoft.Json.Linq.JObject json)
        {
            if (!base.FromJson(json))
            {
                return false;
            }

            tool = baseFurniture as HouseTool;
            return true;
        }

        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);
            tool = baseFurniture as HouseTool;
        }
    }
}
