/*
 * Furniture with no state beyond its base. Its serialization overrides only defer to the base, and
 * it supplies internal-building contents for its tiles.
 */
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Logic.Farm.House.Furniture
{
    class HouseInternalBuilding : BaseFurniture
    {
        public HouseInternalBuilding(HouseData data, HouseInternalBuildingDefinition definition, Int2 topLeftTile, int rotation, uint id) 
            : base(data, definition, topLeftTile, rotation, id)
        {
        }

        public HouseInternalBuilding(HouseData farmData)
            : base(farmData)
        {
        }

        public HouseInternalBuildingDefinition Definition 
        { 
            get
            {
                // This is null if the stored definition is of another type.
                return this.definition as HouseInternalBuildingDefinition;
            }
        }

        /// <summary>
        /// Recycling reports success here with no side effects, unlike HouseDecoration, which pays
        /// out and removes itself. Every other work type returns false.
        /// </summary>
        public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
        {
            switch (workType)
            {
                case WorkType.Recycle:
                    failReason = FailedActionReason.None;
                    return true;
            }
            failReason = FailedActionReason.None;
            return false;
        }

        public override void ToBinary(BinaryWriter writer)
        {
            base.ToBinary(writer);
        }

        public override bool FromJson(JObject json)
        {
            if (!base.FromJson(json))
            {
                return false;
            }

            return true;
        }

        public override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);
        }

        public override HouseTileContents CreateTile(HouseTile tile)
        {
            return new Contents.HouseInternalBuildingTileContents(this, tile);
        }
    }
}
