/*
 * Tile contents for a house decoration. It forwards work requests to its HouseDecoration, whose
 * typed reference comes from the constructor or, after loading, from casting the furniture the
 * base class restored.
 */
using Logic.Farm.House.Furniture;
using System.IO;

namespace Logic.Farm.House.Contents
{
    /// <summary>
    /// Holds contents of a tile in the house grid for decorations
    /// </summary>
    internal class HouseDecorationTileContents : HouseTileContents
    {
        /// <summary>
        /// Null until set by the first constructor or by FromJson/FromBinary. The as cast also
        /// leaves it null when the restored furniture is not a HouseDecoration.
        /// </summary>
        HouseDecoration decoration;
        public HouseDecorationTileContents(HouseDecoration decoration, HouseTile farmTile) : base(HouseTileContentsType.Decoration, decoration, farmTile)
        {
            this.decoration = decoration;
        }

        public HouseDecorationTileContents(HouseTile farmTile) : base(HouseTileContentsType.Decoration, farmTile)
        {
        }

        public HouseDecoration Decoration
        {
            get
            {
                return decoration;
            }
        }

        /// <summary>
        /// Forwards to the decoration, so that reference must be set before this is called.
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

            decoration = baseFurniture as HouseDecoration;
            return true;
        }

        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);
            decoration = baseFurniture as HouseDecoration;
        }
    }
}
