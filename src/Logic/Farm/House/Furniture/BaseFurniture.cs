/*
 * Base for furniture placed in a house grid. It stores the definition, top-left tile, rotation, id
 * and owning HouseData, and derives a local center position from size and rotation. Subclasses
 * supply CreateTile to produce the contents for a house tile. Furniture is saved as JSON or
 * binary. The static FromJson and FromBinary read the category first, build the matching subclass
 * with the data-only constructor and let it fill its fields, returning null for unknown categories
 * or definitions. Reposition and Removed raise OnMoved and OnRemoved.
 */
using System;
using System.IO;
using Logic.Farm.House.Contents;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.House.Furniture
{
    /// <summary>
    /// Basic furniture class
    /// </summary>
    public abstract partial class BaseFurniture
    {
        protected HouseFurnitureDefinition definition;
        protected Int2 topLeftTile;
        protected int rotation;
        protected uint id;
        protected HouseData houseData;
        /// <summary>
        /// Center in house-local coordinates, with tile x mapped to x and tile y to z. UpdateCenter
        /// recomputes it whenever the tile, rotation or definition changes.
        /// </summary>
        protected Vector3 basePosition;

        public event Action<BaseFurniture> OnMoved;
        public event Action<BaseFurniture> OnRemoved;

        public HouseFurnitureDefinition Definition
        {
            get
            {
                return definition;
            }
        }

        public Int2 TopLeftTile
        {
            get
            {
                return topLeftTile;
            }
        }

        public HouseRoom Room
        {
            get
            {
                // The room is taken from the anchor tile only; a missing tile definition there
                // gives a null room.
                var tile = houseData.ChunkDefinition.GetTileDefinition(topLeftTile);
                if (tile == null)
                {
                    return null;
                }

                return houseData.GetRoom(tile.RoomIndex);
            }
        }

        public int Rotation
        {
            get
            {
                return rotation;
            }
        }

        public Vector3 BasePosition
        {
            get
            {
                return basePosition;
            }
        }

        /// <summary>
        /// Adds the chunk offset of the given house slot to the local center.
        /// </summary>
        public Vector3 WorldPosition(int houseSlot)
        {
            return basePosition + GameGlobals.House_BaseChunkPosition(houseSlot);
        }

        public uint Id
        {
            get
            {
                return id;
            }
        }

        public HouseData HouseData
        {
            get
            {
                return houseData;
            }
        }

        /// <summary>
        /// UpdateCenter needs definition, rotation and topLeftTile, so those are assigned before it
        /// runs.
        /// </summary>
        public BaseFurniture(HouseData houseData, HouseFurnitureDefinition definition, Int2 topLeftTile, int rotation, uint id)
        {
            this.houseData = houseData;
            this.definition = definition;
            this.rotation = rotation;
            this.topLeftTile = topLeftTile;

            UpdateCenter();
            
            this.id = id;
        }

        /// <summary>
        /// Loading constructor: definition and position stay unset until FromJson or FromBinary
        /// succeeds.
        /// </summary>
        public BaseFurniture(HouseData houseData)
        {
            this.houseData = houseData;
        }

        /// <summary>
        /// Creates a tile for this furniture on the provided house tile
        /// </summary>
        public abstract HouseTileContents CreateTile(HouseTile tile);
        
        /// <summary>
        /// Checks if a given tile is inside this furniture's bounds
        /// </summary>
        public bool InsideArea(Int2 tile)
        {
            // These locals shadow the fields. The field this.topLeftTile is the anchor, and the
            // locals receive the rotated bounds.
            Int2 topLeftTile;
            Int2 bottomRightTile;
            HouseData.GetFurnitureBounds(definition, this.topLeftTile, rotation, out topLeftTile, out bottomRightTile);
            return GameMath.Between(topLeftTile.x, bottomRightTile.x, tile.x) && GameMath.Between(topLeftTile.y, bottomRightTile.y, tile.y);
        }

        /// <summary>
        /// Called to update any time based logic
        /// </summary>
        public virtual void Tick(uint ticksPassed)
        {

        }

        /// <summary>
        /// Moves an existing piece of furniture to another location
        /// </summary>
        public void Reposition(HouseTile topLeftTile, int rotation)
        {
            // Takes the tile's grid coordinate. The center is recomputed before OnMoved fires, so
            // listeners see the new position.
            this.rotation = rotation;
            this.topLeftTile = topLeftTile.Tile;

            UpdateCenter();

            if (OnMoved != null)
            {
                OnMoved(this);
            }
        }

        /// <summary>
        /// Calculates the world position vector from the given tile position and rotation
        /// </summary>
        void UpdateCenter()
        {
            // Odd rotations swap width and height; for example, Size (2,3) at rotation 1 gives
            // xSize 3 and ySize 2.
            int xSize = rotation % 2 == 0 ? definition.Size.x : definition.Size.y;
            int ySize = rotation % 2 == 0 ? definition.Size.y : definition.Size.x;

            int xModRotation = xSize;
            int yModRotation = ySize;
            
            // For rotations 1 and 2 the x offset becomes 2 - xSize, and for 2 and 3 the y offset
            // becomes 2 - ySize. Example with Size (2,3) and top-left (4,5): rotation 0 gives
            // center (5, 6.5); rotation 1 gives offsets -1 and 2, so (3.5, 6); rotation 2 gives
            // offsets 0 and -1, so (4, 4.5).
            if (rotation == 1 || rotation == 2)
            {
                xModRotation = 1 - (xModRotation - 1);
            }

            if (rotation == 2 || rotation == 3)
            {
                yModRotation = 1 - (yModRotation - 1);
            }

            Vector2 position = new Vector2((topLeftTile.x + xModRotation * 0.5f) * 1f, (topLeftTile.y + yModRotation * 0.5f) * 1f);
            basePosition = new Vector3(position.x, 0f, position.y);
        }

        #region Json

        /// <summary>
        /// JSON record holding the category as an int, building_id, tile, rotation and the
        /// definition's FullId under "id"; the static and instance FromJson read the same keys.
        /// </summary>
        public virtual JObject ToJson()
        {
            JObject jObject = new JObject();
            jObject.Add("category", (int)definition.Category);
            jObject.Add("building_id", (int)id);
            jObject.SetInt2Attribute("tile", topLeftTile);
            jObject.Add("rotation", rotation);
            jObject.Add("id", definition.FullId);

            return jObject;
        }

        /// <summary>
        /// With writeObjectTags false, the properties go into whatever object the writer currently
        /// has open.
        /// </summary>
        public virtual void ToJson(JsonTextWriter writer, bool writeObjectTags = true)
        {
            if (writeObjectTags)
            {
                writer.WriteStartObject();
            }

            writer.AddProperty("category", (int)definition.Category);
            writer.AddProperty("building_id", (int)id);
            writer.AddProperty("tile", topLeftTile);
            writer.AddProperty("rotation", rotation);
            writer.AddProperty("id", definition.FullId);

            if (writeObjectTags)
            {
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Reads the fields common to every category, then looks up the definition by FullId. If no
        /// definition is found, it logs and returns false with the position not computed. The
        /// category key is read by the static FromJson, not here.
        /// </summary>
        public virtual bool FromJson(JObject json)
        {
            id = json.ParseUIntAttribute("building_id");
            topLeftTile = json.ParseInt2Attribute("tile");
            rotation = json.ParseIntAttribute("rotation");
        
            string definitionId = json.GetAttribute("id", string.Empty);

            definition = ShopManager.GetHouseItem<HouseFurnitureDefinition>(definitionId);
            if (definition == null)
            {
                Debug.LogError("Building definition not found! " + definitionId);
                return false;
            }

            UpdateCenter();
            
            return true;
        }

        public void Removed()
        {
            if (OnRemoved != null)
            {
                OnRemoved(this);
            }
        }

        /// <summary>
        /// Binary layout, read back in the same order: category byte, uint id, top-left tile in
        /// byte mode, rotation byte, then the definition's FullIdHash in place of its id string.
        /// </summary>
        public virtual void ToBinary(BinaryWriter writer)
        {
            writer.Write((byte)definition.Category);
            writer.Write(id);
            writer.WriteInt2(topLeftTile, BinaryHelper.Int2WriteMode.Byte);
            writer.Write((byte)rotation);
            writer.Write(definition.FullIdHash);
        }
        
        /// <summary>
        /// The category byte has already been read by the static FromBinary. An unknown hash leaves
        /// definition null, and the position is then not computed.
        /// </summary>
        public virtual void FromBinary(BinaryReader reader)
        {
            id = reader.ReadUInt32();
            topLeftTile = reader.ReadInt2(BinaryHelper.Int2WriteMode.Byte);
            rotation = reader.ReadByte();
            
            int definitionHash = reader.ReadInt32();
            definition = ShopManager.GetHouseItemByHash<HouseFurnitureDefinition>(definitionHash);
            if (definition == null)
            {
                Debug.LogError("Building definition not found! " + definitionHash);
                return;
            }

            UpdateCenter();
        }

        public static BaseFurniture FromJson(HouseData data, JObject json)
        {
            // The category selects the subclass; a category without a case returns null before the
            // rest of the record is read.
            HouseItemType type = (HouseItemType)json.ParseIntAttribute("category");

            BaseFurniture far = null;
            switch (type)
            {
                case HouseItemType.Decoration: far = new HouseDecoration(data); break;
                case HouseItemType.InternalBuilding: far = new HouseInternalBuilding(data); break;
                case HouseItemType.Tools: far = new HouseTool(data); break;
            }

            if (far == null)
            {
                return null;
            }

            if (!far.FromJson(json))
            {
                return null;
            }

            return far;
        }

        public static BaseFurniture FromBinary(HouseData data, BinaryReader reader)
        {
            // Only the category byte is read here; the instance FromBinary consumes the rest. An
            // unknown category returns null with the stream left just after that byte.
            HouseItemType type = (HouseItemType)reader.ReadByte();

            BaseFurniture far = null;
            switch (type)
            {
                case HouseItemType.Decoration: far = new HouseDecoration(data); break;
                case HouseItemType.InternalBuilding: far = new HouseInternalBuilding(data); break;
                case HouseItemType.Tools: far = new HouseTool(data); break;
            }

            if (far == null)
            {
                return null;
            }

            far.FromBinary(reader);

            // Turns a failed definition lookup into a null result for the caller.
            if (far.Definition == null)
            {
                return null;
            }

            return far;
        }
        #endregion
    }
}
