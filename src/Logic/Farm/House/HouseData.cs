/*
 * Keeps the inside of one house: a grid of tiles created where the HouseChunkDefinition has one,
 * the rooms, the furniture list, and the id counter that furniture and appliances both draw from.
 * A placement goes from a world position to the tile under it, then to the top-left tile that
 * centres the footprint, then to GetFurnitureBounds, and CanPlace checks every tile inside those
 * bounds. AddFurniture and RemoveFurniture keep the list, the tile contents and the two events in
 * step. Work routes placing, appliance recycling and all other work, and money, XP and permissions
 * go through FarmData. A new house gets its rooms and start furniture in the constructor, while
 * FromJson and FromBinary skip those defaults and read rooms, furniture and tiles back from the
 * save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Logic.Farm.Buildings;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.House
{
    /// <summary>
    /// Like ActionPerformedHandler, with the house where the action happened as the first argument.
    /// </summary>
    public delegate void HouseActionPerformedHandler(HouseData houseData, Vector3 worldPosition, uint xp, FarmMoney money, List<FarmResource> resources, bool decreaseResources);

    /// <summary>
    /// The inside of a house building: the tiles and rooms of its HouseChunkDefinition and the
    /// furniture placed on them. A piece of furniture covers the tiles of its rotated footprint on
    /// its own layer. Saved as rooms, then furniture, then the tiles that hold something, because
    /// tile contents point at furniture by id.
    /// </summary>
    public class HouseData
    {
        /// <summary>
        /// The building whose definition supplies the house layout and whose FarmData handles
        /// money, XP and permissions.
        /// </summary>
        private readonly HouseBuilding building;
        /// <summary>
        /// A slot is null where the definition has no tile; lookups go through GetTile, which also
        /// returns null for those slots.
        /// </summary>
        private readonly HouseTile[,] tiles;
        private readonly List<HouseRoom> rooms = new List<HouseRoom>();
        private readonly List<BaseFurniture> furniture = new List<BaseFurniture>();
        /// <summary>
        /// Starts at 1 and only counts up. PlaceFurniture and appliance placement both take ids
        /// from it, and it is saved as next_id so a loaded house keeps handing out new ids.
        /// </summary>
        private uint nextFurnitureId = 1;

        public HouseData(HouseBuilding building) : this(building, true)
        {
        }

        /// <summary>
        /// With withDefaults false the constructor adds no rooms and no start furniture; FromJson
        /// and FromBinary use this form and fill both from the save.
        /// </summary>
        private HouseData(HouseBuilding building, bool withDefaults)
        {
            this.building = building;
            HouseChunkDefinition chunk = ChunkDefinition;
            tiles = new HouseTile[chunk.Size.x, chunk.Size.y];
            for (int x = 0; x < chunk.Size.x; x++)
            {
                for (int y = 0; y < chunk.Size.y; y++)
                {
                    if (chunk.HasTile(new Int2(x, y)))
                    {
                        tiles[x, y] = new HouseTile(this, new Int2(x, y));
                    }
                }
            }
            if (!withDefaults)
            {
                return;
            }
            // Room i gets index i in the definition's order, and GetRoom finds rooms by their list
            // position.
            for (int i = 0; i < chunk.Rooms.Length; i++)
            {
                rooms.Add(new HouseRoom(this, i, chunk.Rooms[i]));
            }
            // Start furniture is placed in array order, first index outermost. A start item whose
            // footprint fails CanPlace, for example by reaching outside the house or onto an
            // earlier piece's tiles, is skipped. No handler can be subscribed to OnFurnitureAdded
            // yet inside the constructor.
            foreach (HouseTile tile in tiles)
            {
                HouseTileDefinition definition = tile == null ? null : chunk.GetTileDefinition(tile.Tile);
                if (definition?.StartItem != null && CanPlace(definition.StartItem, tile.Tile, definition.StartItemRotation, null))
                {
                    PlaceFurniture(definition.StartItem, tile.Tile, definition.StartItemRotation);
                }
            }
        }

        public event Action<BaseFurniture> OnFurnitureAdded;

        public event Action<BaseFurniture> OnFurnitureRemoved;

        public HouseBuilding Building => building;

        public FarmData FarmData => building.FarmData;

        public HouseChunkDefinition ChunkDefinition => building.Definition.Chunk;

        public IEnumerable<BaseFurniture> Furniture => furniture;

        #region Lookups

        /// <summary>
        /// Returns null outside the grid and where the house has no tile.
        /// </summary>
        public HouseTile GetTile(Int2 tile)
        {
            return tile.x >= 0 && tile.y >= 0 && tile.x < tiles.GetLength(0) && tile.y < tiles.GetLength(1) ? tiles[tile.x, tile.y] : null;
        }

        /// <summary>
        /// The index is the position in the rooms list; an index out of range gives null.
        /// </summary>
        public HouseRoom GetRoom(int roomIndex)
        {
            return roomIndex >= 0 && roomIndex < rooms.Count ? rooms[roomIndex] : null;
        }

        /// <summary>
        /// A linear search by id that returns null when no piece has the id; appliances are not in
        /// this list.
        /// </summary>
        public BaseFurniture GetFurniture(uint id)
        {
            return furniture.Find(f => f.Id == id);
        }

        /// <summary>
        /// The house tile under a world position, for the house shown in this slot.
        /// </summary>
        public static Int2 GetPosToTile(Vector3 worldPosition, int houseSlot)
        {
            // Height is ignored and x and z are floored, so a point just below the house base on
            // either axis gives tile -1, for which GetTile returns null.
            Vector3 local = (worldPosition - GameGlobals.House_BaseChunkPosition(houseSlot)) / GameConstants.House_TileSize;
            return new Int2(Mathf.FloorToInt(local.x), Mathf.FloorToInt(local.z));
        }

        /// <summary>
        /// The footprint from the top-left tile: odd rotations swap the size, rotations 1 and 2
        /// grow towards -x, rotations 2 and 3 towards -y (as BaseFurniture centres it).
        /// </summary>
        public static void GetFurnitureBounds(HouseFurnitureDefinition definition, Int2 topLeftTile, int rotation, out Int2 min, out Int2 max)
        {
            // Example with a 3 by 2 definition at top-left tile (5, 5): rotation 0 covers (5, 5)
            // to (7, 6); rotation 1 swaps the size to 2 by 3 and grows towards -x, covering (4, 5)
            // to (5, 7); rotation 2 covers (3, 4) to (5, 5). For any other value the rotation only
            // swaps the size by its parity, and the footprint grows towards +x and +y.
            int xSize = rotation % 2 == 0 ? definition.Size.x : definition.Size.y;
            int ySize = rotation % 2 == 0 ? definition.Size.y : definition.Size.x;
            int x2 = rotation == 1 || rotation == 2 ? topLeftTile.x - xSize + 1 : topLeftTile.x + xSize - 1;
            int y2 = rotation == 2 || rotation == 3 ? topLeftTile.y - ySize + 1 : topLeftTile.y + ySize - 1;
            min = new Int2(Math.Min(topLeftTile.x, x2), Math.Min(topLeftTile.y, y2));
            max = new Int2(Math.Max(topLeftTile.x, x2), Math.Max(topLeftTile.y, y2));
        }

        /// <summary>
        /// The top-left tile that puts the footprint's middle on the tile under the position.
        /// </summary>
        public Int2 GetFurniturePlacementTile(HouseFurnitureDefinition definition, Vector3 worldPosition, int rotation, int houseSlot)
        {
            Int2 center = GetPosToTile(worldPosition, houseSlot);
            // Half sizes round down, so on an even side the extra tile falls on the growing side.
            // A 3 by 2 piece at rotation 0 centred on (5, 5) starts at (4, 5) and covers (4, 5) to
            // (6, 6).
            int xHalf = ((rotation % 2 == 0 ? definition.Size.x : definition.Size.y) - 1) / 2;
            int yHalf = ((rotation % 2 == 0 ? definition.Size.y : definition.Size.x) - 1) / 2;
            // For rotations that grow towards -x or -y the start moves the other way, mirroring
            // GetFurnitureBounds so the footprint stays around the centre tile.
            int x = rotation == 1 || rotation == 2 ? center.x + xHalf : center.x - xHalf;
            int y = rotation == 2 || rotation == 3 ? center.y + yHalf : center.y - yHalf;
            return new Int2(x, y);
        }

        /// <summary>
        /// Counts placed furniture plus appliances on surfaces that share a count group with the
        /// definition; empty appliance slots are null and skipped.
        /// </summary>
        public int CheckItemCount(HouseItemDefinition definition)
        {
            int count = 0;
            foreach (BaseFurniture piece in furniture)
            {
                count += SameCountGroup(piece.Definition, definition) ? 1 : 0;
                if (piece is HouseDecoration decoration && decoration.ApplianceSlots != null)
                {
                    foreach (HouseAppliance appliance in decoration.ApplianceSlots)
                    {
                        count += appliance != null && SameCountGroup(appliance.Definition, definition) ? 1 : 0;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// The group comes from b: if b has a count tag, any item with the same tag matches; if
        /// not, only the same definition matches.
        /// </summary>
        private static bool SameCountGroup(HouseItemDefinition a, HouseItemDefinition b)
        {
            return b.ItemCountTag != HouseItemCountTags.None ? a.ItemCountTag == b.ItemCountTag : a == b;
        }

        /// <summary>
        /// What recycling the whole inside pays: each piece of furniture and each appliance.
        /// </summary>
        public FarmMoney GetRecycleMoney()
        {
            // Starts from zero, so a house with no furniture pays nothing.
            FarmMoney money = FarmMoney.zero;
            foreach (BaseFurniture piece in furniture)
            {
                money += FarmData.GetRecycleMoney(piece.Definition);
                if (piece is HouseDecoration decoration && decoration.ApplianceSlots != null)
                {
                    foreach (HouseAppliance appliance in decoration.ApplianceSlots)
                    {
                        money += appliance == null ? FarmMoney.zero : FarmData.GetRecycleMoney(appliance.Definition);
                    }
                }
            }
            return money;
        }

        #endregion

        #region Placing

        /// <summary>
        /// Every tile of the footprint must be in the house and free on the furniture's layer
        /// (moving piece aside).
        /// </summary>
        private bool CanPlace(HouseFurnitureDefinition definition, Int2 topLeftTile, int rotation, BaseFurniture moving)
        {
            // The bounds may reach outside the grid; GetTile then returns null and the placement
            // fails.
            GetFurnitureBounds(definition, topLeftTile, rotation, out Int2 min, out Int2 max);
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    HouseTile tile = GetTile(new Int2(x, y));
                    // A move checks each tile against the moving piece, and a new placement checks
                    // each tile against the definition.
                    if (tile == null || !(moving != null ? tile.CanMoveFurniture(moving) : tile.CanPlaceFurniture(definition)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool CanPlaceFurniture(HouseFurnitureDefinition definition, Vector3 worldPosition, int rotation, int houseSlot, out HouseTile tile, out FailedActionReason failReason)
        {
            // The returned tile is the computed top-left tile, not the tile under the position; it
            // is null when that start lies outside the house, which gives NoTile.
            tile = GetTile(GetFurniturePlacementTile(definition, worldPosition, rotation, houseSlot));
            return CheckPlace(definition, tile, rotation, null, out failReason);
        }

        public bool CanMoveFurniture(BaseFurniture piece, Vector3 worldPosition, int rotation, int houseSlot, out HouseTile toTile, out FailedActionReason failReason)
        {
            toTile = GetTile(GetFurniturePlacementTile(piece.Definition, worldPosition, rotation, houseSlot));
            return CheckPlace(piece.Definition, toTile, rotation, piece, out failReason);
        }

        /// <summary>
        /// A null definition or a null tile gives NoTile; Place reaches the null-definition case
        /// when the item is not a furniture definition. Otherwise a failed CanPlace gives
        /// NotEnoughSpace.
        /// </summary>
        private bool CheckPlace(HouseFurnitureDefinition definition, HouseTile tile, int rotation, BaseFurniture moving, out FailedActionReason failReason)
        {
            if (definition == null || tile == null)
            {
                failReason = FailedActionReason.NoTile;
                return false;
            }
            failReason = CanPlace(definition, tile.Tile, rotation, moving) ? FailedActionReason.None : FailedActionReason.NotEnoughSpace;
            return failReason == FailedActionReason.None;
        }

        /// <summary>
        /// An appliance moves to the free slot nearest the position on the surface under the
        /// given tile.
        /// </summary>
        public bool CanMoveAppliance(PlayerScript player, HouseAppliance appliance, Int2 tile, Vector3 localPosition, out int newSlotIndex, out FailedActionReason failReason)
        {
            newSlotIndex = -1;
            // Permissions are checked first, and their failure reason is passed on unchanged.
            if (!FarmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
            {
                return false;
            }
            // Only the contents of the mid layer are examined; a missing tile, an empty mid layer,
            // or a decoration that is not a surface all give TileEmpty.
            HouseDecoration surface = GetTile(tile)?.ContentsMid?.BaseFurniture as HouseDecoration;
            if (surface == null || !surface.Definition.IsSurface)
            {
                failReason = FailedActionReason.TileEmpty;
                return false;
            }
            // A result of -1 means the surface has no free slot, which gives NotEnoughSpace.
            newSlotIndex = surface.GetClosestFreeApplianceSlot(localPosition);
            failReason = newSlotIndex < 0 ? FailedActionReason.NotEnoughSpace : FailedActionReason.None;
            return newSlotIndex >= 0;
        }

        private void PlaceFurniture(HouseFurnitureDefinition definition, Int2 topLeftTile, int rotation)
        {
            // Takes the current id and advances the counter before the piece is created.
            AddFurniture(HouseFurnitureDefinition.CreateFurniture(this, definition, topLeftTile, rotation, nextFurnitureId++));
        }

        /// <summary>
        /// The list entry and the tile contents are in place before OnFurnitureAdded fires.
        /// </summary>
        private void AddFurniture(BaseFurniture piece)
        {
            furniture.Add(piece);
            SetTiles(piece, true);
            OnFurnitureAdded?.Invoke(piece);
        }

        private void SetTiles(BaseFurniture piece, bool set)
        {
            // Uses the piece's stored top-left tile and rotation, so clearing covers the same
            // tiles as setting only while those values are unchanged.
            GetFurnitureBounds(piece.Definition, piece.TopLeftTile, piece.Rotation, out Int2 min, out Int2 max);
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    HouseTile tile = GetTile(new Int2(x, y));
                    if (tile == null)
                    {
                        continue;
                    }
                    if (set)
                    {
                        tile.SetContent(piece.CreateTile(tile));
                    }
                    else if (tile.GetContents(piece.Definition.Layer)?.BaseFurniture == piece)
                    {
                        // Clearing touches only tiles whose content on the piece's layer belongs
                        // to this piece, so a tile another piece has taken over on that layer is
                        // left alone.
                        tile.ClearContents(piece.Definition.Layer);
                    }
                }
            }
        }

        public void RemoveFurniture(BaseFurniture piece)
        {
            // A piece not in the list is ignored, so a second removal of the same piece does
            // nothing.
            if (!furniture.Remove(piece))
            {
                return;
            }
            // The tiles are cleared first, then the piece is told it was removed, then
            // OnFurnitureRemoved fires.
            SetTiles(piece, false);
            piece.Removed();
            OnFurnitureRemoved?.Invoke(piece);
        }

        #endregion

        #region Work

        /// <summary>
        /// Place buys the item (furniture at the tile with this rotation; an appliance on the
        /// surface there, rotation packing slot and turns); Recycle with a slot (rotation) removes
        /// that appliance; other work goes to the tile's contents.
        /// </summary>
        public bool Work(PlayerScript player, bool performWork, HouseTile tile, WorkType workType, out FailedActionReason failReason, HouseItemDefinition def = null, int rotation = -1)
        {
            if (tile == null)
            {
                failReason = FailedActionReason.NoTile;
                return false;
            }
            switch (workType)
            {
                case WorkType.Place:
                    return Place(player, performWork, tile, def, rotation, out failReason);
                case WorkType.Recycle:
                    // When recycling, rotation carries a slot index. A recycle with no slot, or
                    // with an empty slot, falls through to the tile's contents like any other
                    // work.
                    if (rotation >= 0 && tile.ContentsMid?.BaseFurniture is HouseDecoration decoration && decoration.GetAppliance(rotation) != null)
                    {
                        return RecycleAppliance(player, performWork, decoration.GetAppliance(rotation), out failReason);
                    }
                    break;
            }
            // The contents of any layer take the remaining work; a tile with nothing on it gives
            // TileEmpty.
            HouseTileContents contents = tile.ContentsAny;
            if (contents == null)
            {
                failReason = FailedActionReason.TileEmpty;
                return false;
            }
            return contents.Work(player, performWork, workType, out failReason);
        }

        private bool Place(PlayerScript player, bool performWork, HouseTile tile, HouseItemDefinition def, int rotation, out FailedActionReason failReason)
        {
            FarmMoney price = default(FarmMoney);
            failReason = FailedActionReason.NoTile;
            // A null definition fails with NoTile before CanBuy runs; otherwise CanBuy sets both
            // the price and the fail reason.
            if (def == null || !FarmData.CanBuy(player, def, this, out price, out failReason))
            {
                return false;
            }
            HouseDecoration surface = null;
            int slot = 0;
            int turns = 0;
            // An appliance needs a free slot on the decoration in the tile's mid layer. Any other
            // definition goes through CheckPlace, and one that is not a furniture definition fails
            // there with NoTile.
            if (def is HouseApplianceDefinition)
            {
                surface = tile.ContentsMid?.BaseFurniture as HouseDecoration;
                // A negative rotation is treated as 0; DecodeApplianceSlot unpacks the slot index
                // and the turns from that one number.
                slot = ApplianceHelper.DecodeApplianceSlot(Math.Max(rotation, 0), out turns);
                if (surface == null || !surface.IsSlotFree(slot))
                {
                    failReason = FailedActionReason.NotEnoughSpace;
                    return false;
                }
            }
            else if (!CheckPlace(def as HouseFurnitureDefinition, tile, Math.Max(rotation, 0), null, out failReason))
            {
                return false;
            }
            // When performWork is false the call stops after the purchase and space checks, and
            // nothing changes.
            if (!performWork)
            {
                return true;
            }
            // Placement, payment, XP and the report all happen under one lock on FarmData, in that
            // order.
            lock (FarmData)
            {
                if (surface != null)
                {
                    surface.PlaceAppliance((HouseApplianceDefinition)def, slot, turns, nextFurnitureId++);
                }
                else
                {
                    PlaceFurniture((HouseFurnitureDefinition)def, tile.Tile, Math.Max(rotation, 0));
                }
                FarmData.TryBuy(price, player);
                uint xp = FarmData.EarnXp(def.BuyXp, player, false);
                // The report carries the XP actually earned and the negated price as the money
                // change.
                FarmData.HouseActionPerformed(this, tile.BasePosition, xp, -price);
            }
            return true;
        }

        private bool RecycleAppliance(PlayerScript player, bool performWork, HouseAppliance appliance, out FailedActionReason failReason)
        {
            // Recycling an appliance checks full permissions only.
            if (!FarmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
            {
                return false;
            }
            if (performWork)
            {
                // The payout is FarmData's recycle value for the appliance's definition, and the
                // report gives no XP.
                FarmMoney money = FarmData.GetRecycleMoney(appliance.Definition);
                FarmData.EarnMoney(money, player);
                // The appliance is taken off its decoration before its own Removed runs.
                appliance.Decoration.RemoveAppliance(appliance);
                appliance.Removed();
                FarmData.HouseActionPerformed(this, appliance.WorldPosition, 0, money);
            }
            return true;
        }

        public void Tick(uint ticksPassed)
        {
            // Only pieces in the furniture list are ticked here.
            foreach (BaseFurniture piece in furniture)
            {
                piece.Tick(ticksPassed);
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Yields the tiles with something on any layer; only these tiles are saved.
        /// </summary>
        private IEnumerable<HouseTile> UsedTiles()
        {
            foreach (HouseTile tile in tiles)
            {
                if (tile != null && !tile.IsEmptyAny)
                {
                    yield return tile;
                }
            }
        }

        public JObject ToJson()
        {
            JObject json = new JObject();
            // Uses the same keys and order as the streaming ToJson below, which FromJson reads.
            json.Add("next_id", nextFurnitureId);
            JArray roomArray = new JArray();
            rooms.ForEach(r => roomArray.Add(r.ToJson()));
            json.Add("rooms", roomArray);
            JArray furnitureArray = new JArray();
            furniture.ForEach(f => furnitureArray.Add(f.ToJson()));
            json.Add("furniture", furnitureArray);
            JArray tileArray = new JArray();
            foreach (HouseTile tile in UsedTiles())
            {
                tileArray.Add(tile.ToJson());
            }
            json.Add("tiles", tileArray);
            return json;
        }

        /// <summary>
        /// Writes the same object as ToJson() under the given property name without building a
        /// JObject first.
        /// </summary>
        public void ToJson(JsonTextWriter writer, string propertyName)
        {
            writer.WritePropertyName(propertyName);
            writer.WriteStartObject();
            writer.AddProperty("next_id", nextFurnitureId);
            writer.WritePropertyName("rooms");
            writer.WriteStartArray();
            rooms.ForEach(r => r.ToJson(writer));
            writer.WriteEndArray();
            writer.WritePropertyName("furniture");
            writer.WriteStartArray();
            furniture.ForEach(f => f.ToJson(writer));
            writer.WriteEndArray();
            writer.WritePropertyName("tiles");
            writer.WriteStartArray();
            foreach (HouseTile tile in UsedTiles())
            {
                tile.ToJson(writer);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        public static HouseData FromJson(HouseBuilding building, JObject json)
        {
            // Built without defaults, so the house holds only what the save contains.
            HouseData data = new HouseData(building, false);
            // A missing next_id falls back to 1.
            data.nextFurnitureId = json.ParseUIntAttribute("next_id", 1u);
            // Any missing array is read as empty.
            foreach (JToken room in json.GetValue("rooms") as JArray ?? new JArray())
            {
                data.rooms.Add(HouseRoom.FromJson(data, (JObject)room));
            }
            // Rooms are sorted by their saved RoomIndex so that GetRoom's list position matches
            // each room's index.
            data.rooms.Sort((a, b) => a.RoomIndex.CompareTo(b.RoomIndex));
            foreach (JToken piece in json.GetValue("furniture") as JArray ?? new JArray())
            {
                // A piece that loads as null is left out. Loaded pieces are added to the list
                // without SetTiles or OnFurnitureAdded, and the saved tiles below replace the
                // grid's tiles.
                BaseFurniture loaded = BaseFurniture.FromJson(data, (JObject)piece);
                if (loaded != null)
                {
                    data.furniture.Add(loaded);
                }
            }
            foreach (JToken tile in json.GetValue("tiles") as JArray ?? new JArray())
            {
                data.SetTile(HouseTile.FromJson(data, (JObject)tile));
            }
            return data;
        }

        /// <summary>
        /// A loaded tile is kept only where the grid already has a tile.
        /// </summary>
        private void SetTile(HouseTile tile)
        {
            if (GetTile(tile.Tile) != null)
            {
                tiles[tile.Tile.x, tile.Tile.y] = tile;
            }
        }

        /// <summary>
        /// The same parts as ToJson, each list after its count.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            writer.Write(nextFurnitureId);
            // The room count is written as one byte, so it holds 0 to 255; the furniture and tile
            // counts are 16-bit.
            writer.Write((byte)rooms.Count);
            rooms.ForEach(r => r.ToBinary(writer));
            writer.Write((short)furniture.Count);
            furniture.ForEach(f => f.ToBinary(writer));
            // The used tiles are collected into a list first so their count can be written before
            // the tiles themselves.
            List<HouseTile> used = new List<HouseTile>(UsedTiles());
            writer.Write((short)used.Count);
            used.ForEach(t => t.ToBinary(writer));
        }

        public static HouseData FromBinary(HouseBuilding building, BinaryReader reader)
        {
            HouseData data = new HouseData(building, false);
            data.nextFurnitureId = reader.ReadUInt32();
            for (int i = 0, count = reader.ReadByte(); i < count; i++)
            {
                // In binary, each room takes its index from its position in the stream, whereas
                // FromJson reads the index from the data and then sorts.
                data.rooms.Add(HouseRoom.FromBinary(data, i, reader));
            }
            // A count of zero or less reads nothing.
            for (int i = reader.ReadInt16(); i > 0; i--)
            {
                BaseFurniture loaded = BaseFurniture.FromBinary(data, reader);
                if (loaded != null)
                {
                    data.furniture.Add(loaded);
                }
            }
            for (int i = reader.ReadInt16(); i > 0; i--)
            {
                data.SetTile(HouseTile.FromBinary(data, reader));
            }
            return data;
        }

        #endregion
    }
}
