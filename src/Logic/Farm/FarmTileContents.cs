/*
 * Base class for whatever occupies a farm tile. It holds the category, the owning tile and an
 * optional shop item definition, and gives defaults for moving, repositioning, recycling, vehicle
 * matching and work. Loading goes through the static FromJson and FromBinary. They read the
 * category, build the matching subclass bound to the tile and let it read its own fields. An error
 * or unknown category yields null, which FarmTile turns into an empty grass tile.
 */
using Logic.Farm.Contents;
using Lorrevia.Utils;
using System;
using System.IO;
using UnityEngine;
// JSON
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Logic.Farm
{
    public abstract class FarmTileContents
    {
        private FarmTileContentsType category;
        protected FarmItemDefinition shopItemDefinition;
        protected FarmTile farmTile;

        protected FarmTileContents(FarmTileContentsType category, FarmTile farmTile, FarmItemDefinition shopItemDefinition = null)
        {
            this.category = category;
            this.farmTile = farmTile;
            this.shopItemDefinition = shopItemDefinition;
        }

        #region Properties

        public FarmTileContentsType Category
        {
            get { return category; }
        }
        
        public virtual FarmItemDefinition ShopItemDefinition
        {
            get { return shopItemDefinition; }
        }

        public FarmTile Tile
        {
            get { return farmTile; }
        }

        public virtual void Reposition(FarmTileId oldTile, FarmTileId newTile)
        {

        }

        public virtual bool CanBeRecycled
        {
            get { return true; }
        }
        /// <summary>
        /// Rebinds to the destination, then moves the source tile's contents there through
        /// SetContent, which sets the destination state and raises events. Finally it clears the
        /// source and makes it grass. It moves from.Contents, so it is meant to be called on the
        /// contents currently on from.
        /// </summary>
        public virtual void Moved(FarmTile from, FarmTile to)
        {
            farmTile = to;
            to.SetContent(from.Contents);
            from.ClearContents();
            from.SetGrass();
        }

        public abstract bool CanBeMoved { get; }
        /// <summary>
        /// Decided from the category alone through ShopItemTypeHelper.
        /// </summary>
        public bool IsBaseBuilding { get { return ShopItemTypeHelper.IsBuilding(category); } }
        #endregion Properties

        #region Operations

        /// <summary>
        /// The base contents are never vehicle compatible, so FarmTile.IsVehicleCompatible is false
        /// for contents that do not override this.
        /// </summary>
        public virtual bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle)
        {
            return false;
        }

        /// <summary>
        /// Runs Work with performWork false, so the answer and failReason come from the same code
        /// path as the real action.
        /// </summary>
        public bool CanWork(PlayerScript player, WorkType workType, out FailedActionReason failReason, int rotation = -1)
        {
            return Work(player, false, workType, out failReason, rotation);
        }

        /// <summary>
        /// The base version logs a warning and returns false with reason None, so unsupported work
        /// fails without a specific reason.
        /// </summary>
        public virtual bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1)
        {
            // Default works on nothing
            Debug.LogWarning("Work not defined for this object");
            failReason = FailedActionReason.None;
            return false;
        }

        public abstract void Tick(uint ticksPassed);
        #endregion Operations

        #region Serialization
        #region Json
        public virtual JObject ToJson()
        {
            JObject json = new JObject();

            // The type key written here is what the static FromJson dispatches on.
            json.Add("type", (int)category);

            return json;
        }

        /// <summary>
        /// With writeObjectTags false, only the type property is written, into an object the caller
        /// has already opened.
        /// </summary>
        public virtual void ToJson(JsonTextWriter writer, bool writeObjectTags = true)
        {
            if (writeObjectTags)
                writer.WriteStartObject();

            writer.AddProperty("type", (int)category);

            if (writeObjectTags)
                writer.WriteEndObject();
        }
        #endregion Json

        #region Binary

        public virtual void ToBinary(System.IO.BinaryWriter writer)
        {
            // The category byte is read first by the static FromBinary to choose the subclass.
            writer.Write((byte)category);
        }

        #endregion Binary

        /// <summary>
        /// Returning false makes the static FromJson discard the contents.
        /// </summary>
        protected virtual bool FromJson(JObject json)
        {
            return true;
        }

        protected virtual void FromBinary(System.IO.BinaryReader reader)
        {
        }

        /// <summary>
        /// A missing type falls back to Count, which logs and returns null, and a type with no case
        /// leaves contents null. Any exception while parsing is logged and also yields null.
        /// </summary>
        public static FarmTileContents FromJson(FarmTile tile, JObject json)
        {
            FarmTileContents contents = null;
            try
            {
                // Get type of content
                FarmTileContentsType type = (FarmTileContentsType)json.ParseIntAttribute("type", (int)FarmTileContentsType.Count);
                switch (type)
                {
                    case FarmTileContentsType.Crop:
                        contents = new FarmCrop(tile);
                        break;
                    case FarmTileContentsType.Building:
                        contents = new BuildingTileContents(tile);
                        break;
                    case FarmTileContentsType.Decoration:
                        contents = new DecorationTileContents(tile);
                        break;
                    case FarmTileContentsType.InternalBuilding:
                        contents = new InternalBuildingTileContents(tile);
                        break;
                    case FarmTileContentsType.Tree:
                        contents = new FarmTree(tile);
                        break;
                    case FarmTileContentsType.Animal:
                        contents = new AnimalFieldContents(tile);
                        break;
                    case FarmTileContentsType.Pond:
                        contents = new PondContents(tile);
                        break;
                    case FarmTileContentsType.Road:
                        contents = new FarmRoad(tile);
                        break;
                    case FarmTileContentsType.Flower:
                        contents = new FarmFlower(tile);
                        break;
                    case FarmTileContentsType.House:
                        contents = new HouseBuildingTileContents(tile);
                        break;
                    case FarmTileContentsType.Count:
                        Debug.LogError("FarmTileContents.FromJson - type not found!");
                        return null;
                }
                if (contents != null)
                {
                    if (contents.FromJson(json) == false)
                    {
                        contents = null;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                contents = null;
            }
            return contents;
        }

        /// <summary>
        /// Same dispatch as FromJson, but the category byte has no fallback: an unlisted value
        /// returns null without a log.
        /// </summary>
        public static FarmTileContents FromBinary(FarmTile tile, System.IO.BinaryReader reader)
        {
            // Get type of content
            FarmTileContents contents = null;

            try
            {
                FarmTileContentsType type = (FarmTileContentsType)reader.ReadByte();
                switch (type)
                {
                    case FarmTileContentsType.Crop:
                        contents = new FarmCrop(tile);
                        break;
                    case FarmTileContentsType.Building:
                        contents = new BuildingTileContents(tile);
                        break;
                    case FarmTileContentsType.Decoration:
                        contents = new DecorationTileContents(tile);
                        break;
                    case FarmTileContentsType.InternalBuilding:
                        contents = new InternalBuildingTileContents(tile);
                        break;
                    case FarmTileContentsType.Tree:
                        contents = new FarmTree(tile);
                        break;
                    case FarmTileContentsType.Animal:
                        contents = new AnimalFieldContents(tile);
                        break;
                    case FarmTileContentsType.Pond:
                        contents = new PondContents(tile);
                        break;
                    case FarmTileContentsType.Road:
                        contents = new FarmRoad(tile);
                        break;
                    case FarmTileContentsType.Flower:
                        contents = new FarmFlower(tile);
                        break;
                    case FarmTileContentsType.House:
                        contents = new HouseBuildingTileContents(tile);
                        break;
                }
                if (contents != null)
                    contents.FromBinary(reader);
                // Building contents whose BaseBuilding is still null after reading are dropped
                // with an error, so the tile loads as empty grass.
                if (contents is BaseBuildingTileContents buildingContents && buildingContents.BaseBuilding == null)
                {
                    Debug.LogError("Building not found!");
                    contents = null;
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
                contents = null;
            }
            return contents;
        }
        #endregion Serialization
    }
}
