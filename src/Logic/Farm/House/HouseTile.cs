/*
 * Models one tile of a house grid, which holds at most one HouseTileContents per layer in an array
 * indexed by HouseTileContentsLayers. The placement checks let a ceiling or floor item share a
 * tile with a mid item only when that mid item's definition allows it. A mid item fits only when
 * its own definition allows what already lies on the other two layers. SetContent and
 * ClearContents change a slot and raise OnChangeContents. HouseTileContents is the abstract base
 * for a layer's contents, tied to one furniture object; its static FromJson and FromBinary pick
 * the subclass from a stored type code, and return null for unknown types, missing furniture or
 * exceptions, which leaves that layer empty.
 */
using System;
using System.IO;
using Logic.Farm.House.Contents;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.House {
    public partial class HouseTile {
        private Int2 tile;
        private HouseData houseData;
        private HouseTileContents[] contents;
        private Vector3 basePosition;


        /// <summary>
        /// The base position is the tile's centre in house-local space: tile (2,3) gives (2.5, 0,
        /// 3.5) × House_TileSize, with Y fixed at 0.
        /// </summary>
        public HouseTile(HouseData houseData, Int2 tile) {
            this.houseData = houseData;
            this.tile = tile;
            this.contents = new HouseTileContents[(int)HouseTileContentsLayers.Count];

            Vector2 basePos = tile * GameConstants.House_TileSize +
                              new Vector2(0.5f, 0.5f) * GameConstants.House_TileSize;

            basePosition = new Vector3(basePos.x, 0, basePos.y);
        }

        public event Action<HouseTile, HouseTileContents> OnChangeContents;

        public Int2 Tile => tile;

        /// <summary>
        /// Orthogonal neighbours only: the coordinate differences sum to 1, while diagonals give 2
        /// and the same tile gives 0.
        /// </summary>
        public static bool IsAdjacent(HouseTile tile1, HouseTile tile2) {
            return (tile1.Tile - tile2.Tile).SumAbsCoords == 1;
        }

        public HouseData HouseData => houseData;

        public Vector3 BasePosition => basePosition;

        /// <summary>
        /// Adds the tile's local centre to the origin of the given house slot, so the same tile
        /// maps to a different world point for each slot.
        /// </summary>
        public Vector3 WorldPosition(int houseSlot) {
            return GameGlobals.House_BaseChunkPosition(houseSlot) + basePosition;
        }

        /// <summary>
        /// Returns the first filled layer in the order Mid, Ceiling, Floor, or null when all three
        /// are empty.
        /// </summary>
        public HouseTileContents ContentsAny {
            get {
                if (contents[(int)HouseTileContentsLayers.Mid] != null) {
                    return contents[(int)HouseTileContentsLayers.Mid];
                }

                if (contents[(int)HouseTileContentsLayers.Ceiling] != null) {
                    return contents[(int)HouseTileContentsLayers.Ceiling];
                }

                if (contents[(int)HouseTileContentsLayers.Floor] != null) {
                    return contents[(int)HouseTileContentsLayers.Floor];
                }

                return null;
            }
        }

        public HouseTileContents ContentsMid => contents[(int)HouseTileContentsLayers.Mid];

        public HouseTileContents GetContents(HouseTileContentsLayers layer) {
            return contents[(int)layer];
        }

        /// <summary>
        /// Null when the chunk definition has no entry for this tile; otherwise the room whose
        /// index the tile definition names.
        /// </summary>
        public HouseRoom Room {
            get {
                var tileDef = houseData.ChunkDefinition.GetTileDefinition(tile);
                if (tileDef == null) {
                    return null;
                }

                return houseData.GetRoom(tileDef.RoomIndex);
            }
        }

        public bool IsEmptyMid => contents[(int)HouseTileContentsLayers.Mid] == null;

        /// <summary>
        /// Checks the first three array slots by raw index, the same slots that ToBinary and
        /// FromBinary walk.
        /// </summary>
        public bool IsEmptyAny {
            get {
                for (int i = 0; i < 3; i++) {
                    if (contents[i] != null) {
                        return false;
                    }
                }

                return true;
            }
        }

        public bool IsLayerEmpty(HouseTileContentsLayers layer) {
            return contents[(int)layer] == null;
        }

        /// <summary>
        /// The layer comes from the content's definition. An occupied slot is logged but still
        /// overwritten, and listeners receive the new content.
        /// </summary>
        public void SetContent(HouseTileContents content) {
            var layer = content.Definition.Layer;
            if (contents[(int)layer] != null) {
                Debug.LogError("Setting content to a not empty tile!");
            }

            contents[(int)layer] = content;
            this.OnChangeContents?.Invoke(this, content);
        }

        /// <summary>
        /// Listeners are told only when something was removed, and they receive null as the
        /// content.
        /// </summary>
        public void ClearContents(HouseTileContentsLayers layer) {
            if (contents[(int)layer] != null) {
                contents[(int)layer] = null;
                this.OnChangeContents?.Invoke(this, null);
            }
        }

        /// <summary>
        /// The target layer must be empty. A Floor-layer item is refused under a mid item whose
        /// definition disallows carpet, and a new mid item with AllowCarpet false is refused when
        /// the Floor layer is filled.
        /// </summary>
        public bool CanPlaceFurniture(HouseFurnitureDefinition definition) {
            if (contents[(int)definition.Layer] != null) {
                return false;
            }

            switch (definition.Layer) {
                case HouseTileContentsLayers.Ceiling:
                    var mid = ContentsMid;
                    if (mid != null && !mid.Definition.AllowCeiling) {
                        return false;
                    }

                    break;
                case HouseTileContentsLayers.Floor:
                    var mid2 = ContentsMid;
                    if (mid2 != null && !mid2.Definition.AllowCarpet) {
                        return false;
                    }

                    break;
                case HouseTileContentsLayers.Mid:
                    if (!definition.AllowCarpet) {
                        var floor = GetContents(HouseTileContentsLayers.Floor);
                        if (floor != null)
                            return false;
                    }

                    if (!definition.AllowCeiling) {
                        var ceiling = GetContents(HouseTileContentsLayers.Ceiling);
                        if (ceiling != null)
                            return false;
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// Uses the same rules as CanPlaceFurniture, except when the slot already holds this same
        /// furniture. In that case it returns true at once without checking the other layers, so an
        /// item can be placed back over its own tile.
        /// </summary>
        public bool CanMoveFurniture(Logic.Farm.House.Furniture.BaseFurniture building) {
            var layer = building.Definition.Layer;
            if (contents[(int)layer] != null) {
                if (contents[(int)layer].BaseFurniture == building) {
                    return true;
                }

                return false;
            }
            
            switch (building.Definition.Layer) {
                case HouseTileContentsLayers.Ceiling:
                    var mid = ContentsMid;
                    if (mid != null && !mid.Definition.AllowCeiling) {
                        return false;
                    }

                    break;
                case HouseTileContentsLayers.Floor:
                    var mid2 = ContentsMid;
                    if (mid2 != null && !mid2.Definition.AllowCarpet) {
                        return false;
                    }

                    break;
                case HouseTileContentsLayers.Mid:
                    if (!building.Definition.AllowCarpet) {
                        var floor = GetContents(HouseTileContentsLayers.Floor);
                        if (floor != null)
                            return false;
                    }

                    if (!building.Definition.AllowCeiling) {
                        var ceiling = GetContents(HouseTileContentsLayers.Ceiling);
                        if (ceiling != null)
                            return false;
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// The Mid layer is stored under "contents" and the others under "floor" and "ceiling".
        /// FromJson reads the same keys, and an omitted key means an empty layer.
        /// </summary>
        public JObject ToJson() {
            var json = new JObject();

            JsonHelper.SetInt2Attribute(json, "tile", tile);

            if (contents[(int)HouseTileContentsLayers.Mid] != null) {
                json.Add("contents", contents[(int)HouseTileContentsLayers.Mid].ToJson());
            }

            if (contents[(int)HouseTileContentsLayers.Floor] != null) {
                json.Add("floor", contents[(int)HouseTileContentsLayers.Floor].ToJson());
            }

            if (contents[(int)HouseTileContentsLayers.Ceiling] != null) {
                json.Add("ceiling", contents[(int)HouseTileContentsLayers.Ceiling].ToJson());
            }

            return json;
        }

        public void ToJson(JsonTextWriter writer) {
            writer.WriteStartObject();

            JsonHelper.AddProperty(writer, "tile", tile);
            if (contents[(int)HouseTileContentsLayers.Mid] != null) {
                writer.WritePropertyName("contents");
                contents[(int)HouseTileContentsLayers.Mid].ToJson(writer);
            }

            if (contents[(int)HouseTileContentsLayers.Floor] != null) {
                writer.WritePropertyName("floor");
                contents[(int)HouseTileContentsLayers.Floor].ToJson(writer);
            }

            if (contents[(int)HouseTileContentsLayers.Ceiling] != null) {
                writer.WritePropertyName("ceiling");
                contents[(int)HouseTileContentsLayers.Ceiling].ToJson(writer);
            }

            writer.WriteEndObject();
        }


        /// <summary>
        /// Layout: the tile coordinates in BinaryHelper's Byte mode, then, for each of the three
        /// slots, a bool flag followed by that slot's contents when the flag is true. FromBinary
        /// must mirror this exactly, because nothing marks where a slot ends.
        /// </summary>
        public void ToBinary(BinaryWriter writer) {
            BinaryHelper.WriteInt2(writer, tile, BinaryHelper.Int2WriteMode.Byte);

            for (int i = 0; i < 3; i++) {
                if (contents[i] != null) {
                    writer.Write(true);
                    contents[i].ToBinary(writer);
                } else {
                    writer.Write(false);
                }
            }
        }

        public static HouseTile FromJson(HouseData houseData, JObject json) {
            Int2 tilePos = JsonHelper.ParseInt2Attribute(json, "tile");
            houseData.ChunkDefinition.HasTile(tilePos, out HouseTileDefinition _);
            HouseTile tile = new HouseTile(houseData, tilePos);

            JToken contentsToken = json.GetValue("contents");
            if (contentsToken != null) {
                // A null result marks a bad entry and leaves this layer empty, so the rest of the
                // tile still loads.
                var ct = HouseTileContents.FromJson(tile, contentsToken as JObject);
                if (ct != null) {
                    tile.contents[(int)HouseTileContentsLayers.Mid] = ct;
                }
            }

            JToken floorToken = json.GetValue("floor");
            if (floorToken != null) {
                var ct = HouseTileContents.FromJson(tile, floorToken as JObject);
                if (ct != null) {
                    tile.contents[(int)HouseTileContentsLayers.Floor] = ct;
                }
            }

            JToken ceilingToken = json.GetValue("ceiling");
            if (ceilingToken != null) {
                var ct = HouseTileContents.FromJson(tile, ceilingToken as JObject);
                if (ct != null) {
                    tile.contents[(int)HouseTileContentsLayers.Ceiling] = ct;
                }
            }

            return tile;
        }

        public static HouseTile FromBinary(HouseData houseData, BinaryReader reader) {
            Int2 tilePos = BinaryHelper.ReadInt2(reader, BinaryHelper.Int2WriteMode.Byte);
            HouseTile tile = new HouseTile(houseData, tilePos);

            for (int i = 0; i < 3; i++) {
                bool hasContents = reader.ReadBoolean();
                if (hasContents) {
                    // A null result from parsing the contents simply leaves this slot empty.
                    var ct = HouseTileContents.FromBinary(tile, reader);
                    tile.contents[i] = ct;
                }
            }

            return tile;
        }
    }


    /// <summary>
    /// Base for what a tile layer holds: a category code, the furniture it belongs to, and the tile
    /// it sits on.
    /// </summary>
    public abstract class HouseTileContents {
        private HouseTileContentsType category;
        protected Logic.Farm.House.Furniture.BaseFurniture baseFurniture;
        protected HouseTile houseTile;

        protected HouseTileContents(HouseTileContentsType category,
            Logic.Farm.House.Furniture.BaseFurniture baseFurniture, HouseTile farmTile) {
            this.category = category;
            this.baseFurniture = baseFurniture;
            this.houseTile = farmTile;
        }

        /// <summary>
        /// Leaves baseFurniture null. FromJson or FromBinary must set it before Definition or
        /// serialization is used, because those read it.
        /// </summary>
        public HouseTileContents(HouseTileContentsType type, HouseTile houseTile) {
            this.category = type;
            this.baseFurniture = null;
            this.houseTile = houseTile;
        }

        public HouseTileContentsType Category => category;

        public HouseFurnitureDefinition Definition => baseFurniture.Definition;

        public BaseFurniture BaseFurniture => baseFurniture;

        public HouseTile Tile => houseTile;

        /// <summary>
        /// Matches by furniture, not by tile, so contents on different tiles that point to one
        /// furniture count as the same item.
        /// </summary>
        public virtual bool IsSameItem(HouseTileContents item) {
            return item != null && item.baseFurniture == baseFurniture;
        }

        public virtual bool CanBeMoved => true;

        public virtual bool CanBeRecycled => true;

        /// <summary>
        /// A dry run: Work is called with performWork false, so it only tests whether the work is
        /// possible.
        /// </summary>
        public bool CanWork(PlayerScript player, WorkType workType, out FailedActionReason failReason) {
            return Work(player, false, workType, out failReason);
        }

        /// <summary>
        /// Subclasses override this; the base version refuses every work request.
        /// </summary>
        public virtual bool Work(PlayerScript player, bool performWork, WorkType workType,
            out FailedActionReason failReason) {
            Debug.LogWarning("Work not defined for this object");
            failReason = FailedActionReason.None;
            return false;
        }

        public virtual JObject ToJson() {
            JObject json = new JObject();
            json.Add("type", (int)category);
            json.Add("furniture_id", baseFurniture.Id);
            return json;
        }

        /// <summary>
        /// With writeObjectTags false, only the two properties are written, so a caller can put
        /// them inside an object it opened itself, next to its own fields.
        /// </summary>
        public virtual void ToJson(JsonTextWriter writer, bool writeObjectTags = true) {
            if (writeObjectTags) {
                writer.WriteStartObject();
            }

            JsonHelper.AddProperty(writer, "type", (int)category);
            JsonHelper.AddProperty(writer, "furniture_id", baseFurniture.Id);
            if (writeObjectTags) {
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// A missing furniture_id reads as 0 and is looked up like any other id. A false return
        /// makes the static FromJson discard the contents.
        /// </summary>
        protected virtual bool FromJson(JObject json) {
            uint furnitureId = JsonHelper.ParseUIntAttribute(json, "furniture_id", 0);
            baseFurniture = houseTile.HouseData.GetFurniture(furnitureId);
            if (baseFurniture == null) {
                Debug.LogError("Building not found!");
                return false; // this content is not valid
            }

            return true;
        }

        /// <summary>
        /// The category is narrowed to one byte, and the id must match the UInt32 that FromBinary
        /// reads back.
        /// </summary>
        public virtual void ToBinary(System.IO.BinaryWriter writer) {
            writer.Write((byte)this.category);
            writer.Write(baseFurniture.Id);
        }

        /// <summary>
        /// Unlike FromJson, a furniture id that is not found is not rejected here; the static
        /// FromBinary then drops the contents.
        /// </summary>
        protected virtual void FromBinary(BinaryReader reader) {
            uint furnitureId = reader.ReadUInt32();
            baseFurniture = houseTile.HouseData.GetFurniture(furnitureId);
        }

        /// <summary>
        /// An unknown type code leaves the result null without reading further. Any exception
        /// during parsing is logged and also yields null, so one bad entry cannot stop the loading.
        /// </summary>
        public static HouseTileContents FromJson(HouseTile tile, JObject json) {
            HouseTileContents retVal = null;
            try {
                var type = (HouseTileContentsType)JsonHelper.ParseIntAttribute(json, "type");
                switch (type) {
                    case HouseTileContentsType.Decoration:
                        retVal = new HouseDecorationTileContents(tile);
                        break;
                    case HouseTileContentsType.InternalBuilding:
                        retVal = new HouseInternalBuildingTileContents(tile);
                        break;
                    case HouseTileContentsType.Tool:
                        retVal = new HouseToolTileContents(tile);
                        break;
                }

                if (retVal != null) {
                    if (!retVal.FromJson(json)) {
                        retVal = null;
                    }
                }
            }
            catch (Exception e) {
                Debug.LogException(e);
                retVal = null;
            }

            return retVal;
        }

        public static HouseTileContents FromBinary(HouseTile tile, System.IO.BinaryReader reader) {
            HouseTileContents retVal = null;

            try {
                // This is the type byte that ToBinary writes first; the instance FromBinary then
                // reads the furniture id.
                var type = (HouseTileContentsType)reader.ReadByte();

                switch (type) {
                    case HouseTileContentsType.Decoration:
                        retVal = new HouseDecorationTileContents(tile);
                        break;
                    case HouseTileContentsType.InternalBuilding:
                        retVal = new HouseInternalBuildingTileContents(tile);
                        break;
                    case HouseTileContentsType.Tool:
                        retVal = new HouseToolTileContents(tile);
                        break;
                }

                if (retVal != null) {
                    retVal.FromBinary(reader);
                    if (retVal.baseFurniture == null) {
                        Debug.LogError("Building not found!");
                        retVal = null; // this content is not valid
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
                retVal = null;
            }

            return retVal;
        }
    }
}

public class HouseTileGroup : MonoBehaviour {
}
