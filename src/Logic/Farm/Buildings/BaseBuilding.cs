/*
 * Models a building placed on the farm grid: it holds a definition, an anchor tile, a rotation and
 * an id, and derives a world-space center from them. The static factories read the category first,
 * build the matching subclass with only FarmData set, then let the instance read its remaining
 * fields. The JSON and binary writers emit fields in the order the readers expect. Reposition and
 * Removed raise events after state changes so listeners can follow the building. Subclasses supply
 * CreateTile and may override Tick and the serializers.
 */
using Lorrevia.Utils;
using Newtonsoft.Json;
using UnityEngine;
using System.IO;
using Newtonsoft.Json.Linq;
using System;
using Logic.Farm.Contents;
namespace Logic.Farm.Buildings{


    public abstract partial class BaseBuilding
    {
          protected BaseBuildingDefinition definition;
          protected FarmTileId topLeftTile;
          protected int rotation;
          protected uint id;
          protected FarmData farmData;
          protected Vector3 worldPosition;
          public event Action<BaseBuilding> OnMoved;
          public event Action<BaseBuilding> OnRemoved;
         public BaseBuildingDefinition Definition
        {
            get
            {
                return this.definition;
            }
        }
           public FarmTileId TopLeftTile
        {
            get
            {
                return this.topLeftTile;
            }
        }
         public int Rotation
        {
            get
            {
                return this.rotation;
            }
        }
        public Vector3 WorldPosition
        {
            get
            {
                return this.worldPosition;
            }
        }
          public uint Id
        {
            get
            {
                return this.id;
            }
        }
         public FarmData FarmData
        {
            get
            {
                return this.farmData;
            }
        }
          /// <summary>
          /// GetBuildingBounds gives the footprint for the current rotation, so a rotated building
          /// is tested against its rotated area; the tile is inside only when both its X and its Y
          /// pass GameMath.Between against those bounds.
          /// </summary>
          public bool InsideArea(FarmTileId tileId)
        {
            FarmTileId topLeft;
            FarmTileId bottomRight;
            FarmData.GetBuildingBounds(this.definition, this.topLeftTile, this.rotation, out topLeft, out bottomRight);
            return GameMath.Between(topLeft._TileX, bottomRight._TileX, tileId._TileX) && GameMath.Between(topLeft._TileY, bottomRight._TileY, tileId._TileY);
        }
        
        public abstract BaseBuildingTileContents CreateTile(FarmTile tile);
        public virtual void Tick(uint ticksPassed)
        {
            
        }
         /// <summary>
         /// Rotation and tile are stored before UpdateCenter because it reads both, and OnMoved
         /// fires last so handlers see the new position.
         /// </summary>
         public virtual void Reposition(FarmTile topLeftTile, int rotation)
        {
            this.rotation = rotation;
            this.topLeftTile = topLeftTile.TileId;
            this.UpdateCenter(topLeftTile.FloorHeight);

            if(OnMoved != null)
            {
                this.OnMoved(this);
            }
        }
        /// <summary>
        /// For odd rotations the X and Y sizes swap. The flips set an offset to 2 - size, which
        /// mirrors it around the anchor tile. For a 3x2 definition: rotation 0 gives (x+1.5, y+1);
        /// rotation 1 swaps to 2x3, and sX becomes 0, giving (x+0, y+1.5); rotation 2 gives sX = -1
        /// and sY = 0, so (x-0.5, y+0).
        /// </summary>
        private void UpdateCenter(float floorHeight)
        {
            int sizeX = this.rotation % 2 == 0 ? this.definition.Size.x : this.definition.Size.y;
            int sizeY = this.rotation % 2 == 0 ? this.definition.Size.y : this.definition.Size.x;
            int sX = sizeX;
            int sY = sizeY;

            if(this.rotation == 1 || this.rotation == 2)
            {
                sX = 1 - (sX - 1);
            }
            if(this.rotation == 2 || this.rotation == 3)
            {
                sY = 1 - (sY - 1);
            }

            // Tile coordinates plus half the offset give the center in tile units, and TILE_OFFSET
            // scales that to world units.
            Vector2 pos = new Vector2((this.topLeftTile._TileX + sX * 0.5f) * FarmData.TILE_OFFSET, 
                                      (this.topLeftTile._TileY + sY * 0.5f) * FarmData.TILE_OFFSET);

            // Grid Y maps to world Z. The floor height supplies world Y.
            this.worldPosition = new Vector3(pos.x, floorHeight, pos.y);
        }

        /// <summary>
        /// The key names must match those read by FromJson and by the static factory, which reads
        /// "category".
        /// </summary>
        public virtual JObject ToJson()
        {
            JObject json = new JObject();
            json.Add("category", (int)this.definition.Category);
            json.Add("building_id", (int)this.id);
            this.topLeftTile.ToJson(json, "tile");
            json.Add("rotation", this.rotation);
            json.Add("id", this.definition.FullId);
            return json;
        }
        /// <summary>
        /// When writeObjectTags is false, only the properties are written, so the caller must
        /// already have opened an object and must close it, which lets an override add its own
        /// properties to the same object.
        /// </summary>
        public virtual void ToJson(JsonTextWriter writer, bool writeObjectTags = true)
        {
            if (writeObjectTags)
            {
                writer.WriteStartObject();
            }
            JsonHelper.AddProperty(writer, "category", (int)this.definition.Category);
            JsonHelper.AddProperty(writer, "building_id", (int)this.id);
            this.topLeftTile.ToJson(writer, "tile");
            JsonHelper.AddProperty(writer, "rotation", this.rotation);
            JsonHelper.AddProperty(writer, "id", this.definition.FullId);
            if (writeObjectTags)
            {
                writer.WriteEndObject();
            }
        }
        /// <summary>
        /// Record layout: category byte, id, tile, rotation as a byte, then the definition hash.
        /// The static FromBinary consumes the category byte, and the instance FromBinary reads the
        /// rest in this order.
        /// </summary>
        public virtual void ToBinary(BinaryWriter writer)
        {
            writer.Write((byte)this.definition.Category);
            writer.Write(this.id);
            BinaryHelper.WriteTileId(writer, this.topLeftTile);
            writer.Write((byte)this.rotation);
            writer.Write(this.definition.FullIdHash);
        }
        /// <summary>
        /// Absent fields fall back to 0 or an empty id. Returning false for an unknown definition
        /// makes the static FromJson return null. worldPosition is not set here, so the public
        /// UpdateCenter is needed afterwards.
        /// </summary>
        public virtual bool FromJson(JObject json)
        {
            this.id = JsonHelper.ParseUIntAttribute(json, "building_id", 0u);
            this.topLeftTile = FarmTileId.FromJson(json, "tile");
            this.rotation = JsonHelper.ParseIntAttribute(json, "rotation", 0);
            string id = JsonHelper.GetAttribute(json, "id", string.Empty);
            this.definition = ShopManager.GetFarmItem<BaseBuildingDefinition>(id);

            if(this.definition == null)
            {
                Debug.LogError("Building definition not found! " + id);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Takes the floor height from the farm's tile definition at the anchor tile. If no
        /// definition exists, it logs and leaves worldPosition unchanged.
        /// </summary>
        public void UpdateCenter()
        {
            TileDefinition def;
            if(!this.farmData.HasTileDefinition(this.topLeftTile, out def))
            {
                Debug.LogError("Invalid tile for BaseBuilding!" + this.topLeftTile.Chunk + this.topLeftTile.ChunkTile);
                return;
            }
            this.UpdateCenter(def.Height);
        }
        /// <summary>
        /// Only raises OnRemoved; overrides that add cleanup should still call this so listeners
        /// are told.
        /// </summary>
        public virtual void Removed()
        {
            if(this.OnRemoved != null)
            {
                this.OnRemoved(this);
            }
            
        }
       /// <summary>
       /// Reads the fields in the order ToBinary writes them after the category byte.
       /// </summary>
       public virtual void FromBinary(BinaryReader reader)
        {
            this.id = reader.ReadUInt32();
            this.topLeftTile = BinaryHelper.ReadTileId(reader);
            this.rotation = reader.ReadByte();
            int fullIdHash = reader.ReadInt32();
            // Unlike FromJson, a missing definition is only logged here; the static FromBinary
            // then discards the building.
            this.definition = ShopManager.GetFarmItemByHash<BaseBuildingDefinition>(fullIdHash);
            if(this.definition == null)
            {
                Debug.LogError("Building definition not found! " + fullIdHash);
            }
        }
        /// <summary>
        /// UpdateCenter depends on definition, rotation and topLeftTile, so they are assigned
        /// before it is called.
        /// </summary>
        public BaseBuilding(FarmData farmData, BaseBuildingDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint id)
        {
            this.farmData = farmData;
            this.definition = definition;
            this.rotation = rotation;
            this.topLeftTile = topLeftTile;

            this.UpdateCenter(floorHeight);

            this.id = id;
        }
        /// <summary>
        /// Used by the factories. Every other field stays at its default until FromJson or
        /// FromBinary fills it.
        /// </summary>
        public BaseBuilding(FarmData farmData)
        {
            this.farmData = farmData;
        }
        /// <summary>
        /// A missing "category" becomes 0. A value matching none of the four cases, or a failed
        /// instance parse, returns null.
        /// </summary>
        public static BaseBuilding FromJson(FarmData data, JObject json)
        {
            ShopItemType type = (ShopItemType)JsonHelper.ParseIntAttribute(json, "category", 0);
            BaseBuilding building = null;
            switch (type)
            {
                case ShopItemType.Building:
                    building = new Building(data);
                    break;
                case ShopItemType.Decoration:
                    building = new Decoration(data);
                    break;
                case ShopItemType.InternalBuilding:
                    building = new InternalBuilding(data);
                    break;
                case ShopItemType.House:
                    building = new HouseBuilding(data);
                    break;
            }
            if (building == null)
            {
                return null;
            }
            if (!building.FromJson(json))
            {
                return null;
            }
            return building;

        }
        public static BaseBuilding FromBinary(FarmData data, BinaryReader reader)
        {
            // The category byte is read here, before the instance's FromBinary. For an unmatched
            // category, nothing past this byte is read.
            ShopItemType type = (ShopItemType)reader.ReadByte();

            BaseBuilding building = null;
            switch (type)
            {
                case ShopItemType.Building:
                    building = new Building(data);
                    break;
                case ShopItemType.Decoration:
                    building = new Decoration(data);
                    break;
                case ShopItemType.InternalBuilding:
                    building = new InternalBuilding(data);
                    break;
                case ShopItemType.House:
                    building = new HouseBuilding(data);
                    break;
            }
            if(building == null)
            {
                return null;
            }
            building.FromBinary(reader);
            if(building.Definition == null)
            {
                return null;
            }

            return building;
        }
    }
}
