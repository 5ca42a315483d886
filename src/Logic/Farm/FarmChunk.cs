/*
 * Holds one chunk's tiles, its fences and its unlocked flag, and saves and loads them. The
 * constructor creates a FarmTile only where the ChunkDefinition has a tile and leaves the other
 * slots null, which every loop here skips. A new chunk then needs SetDefaultContent to get its
 * plowed tiles and start items. FromJson and FromBinary build the same empty chunk and then
 * overwrite it with the saved tiles and fences. PlaceFence and RemoveFence raise the fence events,
 * while loading fills the fence array without raising them. Tick does nothing until Unlock has
 * been called or a saved unlocked flag has been read.
 */
using System;
using System.IO;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm
{
    /// <summary>
    /// One chunk of the farm: the tiles that its ChunkDefinition marks valid, the fences on them,
    /// and whether the farm has bought it. Only tiles that differ from plain empty grass are saved;
    /// the rest are rebuilt from the definition.
    /// </summary>
    public class FarmChunk
    {
        /// <summary>
        /// These JSON keys are shared by ToJson and FromJson, so changing one stops saves written
        /// with the old key from loading that field.
        /// </summary>
        private const string PROPERTY_POSITION = "position";
        private const string PROPERTY_ID = "id";
        private const string PROPERTY_UNLOCKED = "unlocked";
        private const string PROPERTY_TILES = "tiles";
        private const string PROPERTY_FENCES = "fences";

        private readonly ChunkDefinition definition;
        private readonly FarmData farmData;
        private readonly Int2 chunkPosition;
        /// <summary>
        /// A slot is null wherever the definition has no tile; GetTile, Tick, IsDefault and the
        /// save loops all treat null as no tile.
        /// </summary>
        private readonly FarmTile[,] tiles;
        private readonly FarmFence[,,] fences;
        /// <summary>
        /// False for a new chunk; only Unlock or a loaded save sets it.
        /// </summary>
        private bool isUnlocked;

        public FarmChunk(ChunkDefinition definition, FarmData farmData, Int2 chunkPosition)
        {
            this.definition = definition;
            this.farmData = farmData;
            this.chunkPosition = chunkPosition;
            tiles = new FarmTile[GameGlobals.ChunkSize.x, GameGlobals.ChunkSize.y];
            // Fences sit on tile edges: one slot more than the tiles along each axis.
            fences = new FarmFence[GameGlobals.ChunkSize.x + 1, GameGlobals.ChunkSize.y + 1, 2];
            // Each tile the definition marks gets its height from its tile definition; every other
            // slot stays null.
            for (int x = 0; x < GameGlobals.ChunkSize.x; x++)
            {
                for (int y = 0; y < GameGlobals.ChunkSize.y; y++)
                {
                    if (definition.HasTile(new Int2(x, y), out TileDefinition tileDefinition))
                    {
                        tiles[x, y] = new FarmTile(this, new Int2(x, y), tileDefinition.Height);
                    }
                }
            }
        }

        /// <summary>
        /// Raised by PlaceFence after the fence has been handed to SetFence; fences loaded from a
        /// save do not raise it.
        /// </summary>
        public event Action<FarmFence> OnFencePlaced;

        /// <summary>
        /// Raised by RemoveFence only when the given fence was the one stored in its slot.
        /// </summary>
        public event Action<FarmFence> OnFenceRemoved;

        public ChunkDefinition Definition => definition;

        public FarmData FarmData => farmData;

        public Int2 ChunkPosition => chunkPosition;

        /// <summary>
        /// The world position (x, z) of the chunk's corner.
        /// </summary>
        public Vector2 BaseChunkPosition => new Vector2(chunkPosition.x * GameGlobals.ChunkWorldSize.x, chunkPosition.y * GameGlobals.ChunkWorldSize.y);

        public FarmTile[,] Tiles => tiles;

        /// <summary>
        /// Indexed by tile x, tile y and FenceOrientation.
        /// </summary>
        public FarmFence[,,] Fences => fences;

        public bool IsUnlocked => isUnlocked;

        public void Unlock()
        {
            isUnlocked = true;
        }

        /// <summary>
        /// Returns null both outside the chunk and at positions where the definition has no tile.
        /// </summary>
        public FarmTile GetTile(Int2 tile)
        {
            return InChunk(tile) ? tiles[tile.x, tile.y] : null;
        }

        /// <summary>
        /// Accepts 0 to ChunkSize inclusive on each axis, matching the extra edge slot of the fence
        /// array; beyond that it returns null.
        /// </summary>
        public FarmFence GetFence(Int2 tile, FenceOrientation orientation)
        {
            return tile.x >= 0 && tile.y >= 0 && tile.x <= GameGlobals.ChunkSize.x && tile.y <= GameGlobals.ChunkSize.y ? fences[tile.x, tile.y, (int)orientation] : null;
        }

        /// <summary>
        /// Tells whether a chunk coordinate lies on the farm's grid of chunks; it is used to skip
        /// unlock markers that point off the farm.
        /// </summary>
        private static bool OnFarm(Int2 chunk)
        {
            return chunk.x >= 0 && chunk.y >= 0 && chunk.x < GameGlobals.FarmChunkSize.x && chunk.y < GameGlobals.FarmChunkSize.y;
        }

        /// <summary>
        /// Valid tile coordinates run from 0 to ChunkSize - 1; GetTile, SetFence and SetTile use
        /// this test.
        /// </summary>
        private static bool InChunk(Int2 tile)
        {
            return tile.x >= 0 && tile.y >= 0 && tile.x < GameGlobals.ChunkSize.x && tile.y < GameGlobals.ChunkSize.y;
        }

        /// <summary>
        /// The position inside its tile, from (0,0) to (1,1), of a world position; tile is the
        /// chunk tile that holds it.
        /// </summary>
        public Vector2 GetPosInCell(Vector3 worldPosition, out Int2 tile)
        {
            // Example, taking a tile size of 2 and a chunk corner at (0, 0): world (5, y, 3) gives
            // local (2.5, 1.5), tile (2, 1) and an in-cell position of (0.5, 0.5). World height is
            // ignored, and points left of or below the corner floor to negative tiles outside the
            // chunk.
            Vector2 local = (new Vector2(worldPosition.x, worldPosition.z) - BaseChunkPosition) / GameGlobals.TileSize;
            tile = new Int2(Mathf.FloorToInt(local.x), Mathf.FloorToInt(local.y));
            return new Vector2(local.x - tile.x, local.y - tile.y);
        }

        public void PlaceFence(FenceDefinition fenceDefinition, Int2 tile, FenceOrientation orientation, bool flip)
        {
            // The fence height comes from the chunk definition for that edge, not from the fence
            // definition.
            FarmFence fence = new FarmFence(this, tile, orientation, flip, definition.GetFenceHeight(tile, orientation), fenceDefinition);
            SetFence(fence);
            OnFencePlaced?.Invoke(fence);
        }

        public void RemoveFence(FarmFence fence)
        {
            // Only the fence currently stored in its slot is removed, so removing a fence that has
            // been replaced or already removed does nothing and raises no event.
            if (GetFence(fence.Tile, fence.Orientation) != fence)
            {
                return;
            }
            fences[fence.Tile.x, fence.Tile.y, (int)fence.Orientation] = null;
            OnFenceRemoved?.Invoke(fence);
        }

        private void SetFence(FarmFence fence)
        {
            // A null fence, or one whose tile lies outside 0 to ChunkSize - 1, is not stored.
            if (fence != null && InChunk(fence.Tile))
            {
                fences[fence.Tile.x, fence.Tile.y, (int)fence.Orientation] = fence;
            }
        }

        /// <summary>
        /// Gives a new chunk what its definition starts with: plowed tiles and start items.
        /// </summary>
        public void SetDefaultContent()
        {
            // Slots without a tile are null and skipped; a plowed tile can still receive its start
            // item if it is empty.
            foreach (FarmTile tile in tiles)
            {
                TileDefinition tileDefinition = tile == null ? null : definition.GetTileDefinition(tile.ChunkTile);
                if (tileDefinition == null)
                {
                    continue;
                }
                if (tileDefinition.Plow)
                {
                    tile.SetState(FarmTileState.Plow);
                }
                // A start item is skipped when its tile already holds something.
                if (tileDefinition.StartItem != null && tile.IsEmpty)
                {
                    PlaceStartItem(tile, tileDefinition.StartItem, tileDefinition.StartItemRotation);
                }
            }
        }

        /// <summary>
        /// Dispatches on the item's category and casts the item to the definition type that the
        /// category names. Crops, trees, flowers and roads become the tile's own contents. Animals,
        /// ponds and buildings are placed through FarmData by the tile's farm-wide id. Fences go
        /// into this chunk's fence array.
        /// </summary>
        private void PlaceStartItem(FarmTile tile, FarmItemDefinition item, int rotation)
        {
            switch (item.Category)
            {
                case ShopItemType.Crop:
                    tile.SetContent(new FarmCrop((CropDefinition)item, tile));
                    break;
                case ShopItemType.Tree:
                    tile.SetContent(new FarmTree((TreeDefinition)item, tile));
                    break;
                case ShopItemType.Flower:
                    tile.SetContent(new FarmFlower((FlowerDefinition)item, tile));
                    break;
                case ShopItemType.Road:
                    tile.SetContent(new FarmRoad((RoadDefinition)item, tile));
                    break;
                case ShopItemType.Animal:
                    farmData.PlaceAnimal((AnimalDefinition)item, tile.TileId, out _);
                    break;
                case ShopItemType.Pond:
                    farmData.PlacePond((PondDefinition)item, tile.TileId, out _);
                    break;
                case ShopItemType.Fence:
                    // Only the low bit of the rotation picks the orientation: rotation 0 or 2
                    // gives orientation 0, and rotation 1 or 3 gives orientation 1; the fence is
                    // never flipped.
                    PlaceFence((FenceDefinition)item, tile.ChunkTile, (FenceOrientation)(rotation & 1), false);
                    break;
                // When the neighbouring chunk is on the farm but GetChunk returns null, the test
                // is false, so the marker is placed like any other building through the default
                // case.
                case ShopItemType.InternalBuilding when ((InternalBuildingDefinition)item).InternalType == InternalBuildingTypes.UnlockChunk
                    && (!OnFarm(chunkPosition + InternalBuildingDefinition.InferChunkOffset(tile.ChunkTile))
                        || farmData.GetChunk(chunkPosition + InternalBuildingDefinition.InferChunkOffset(tile.ChunkTile))?.IsUnlocked == true):
                    // An unlock marker sits on the edge towards the chunk it unlocks; on the farm's
                    // own edge, or towards a chunk already unlocked, there is none.
                    break;
                default:
                    // Every category not handled above is placed as a building with a fresh
                    // building id from FarmData.
                    farmData.PlaceBuilding((BaseBuildingDefinition)item, tile.TileId, rotation, farmData.GetNextBuildingId(), out _);
                    break;
            }
        }

        /// <summary>
        /// Locked chunks stand still.
        /// </summary>
        public void Tick(uint ticksPassed)
        {
            if (!isUnlocked)
            {
                return;
            }
            foreach (FarmTile tile in tiles)
            {
                // Null slots are positions without a tile.
                tile?.Tick(ticksPassed);
            }
        }

        /// <summary>
        /// A tile counts as default, and is left out of saves, when it is missing or is empty with
        /// a grass floor; loading rebuilds such tiles from the definition.
        /// </summary>
        private static bool IsDefault(FarmTile tile)
        {
            return tile == null || (tile.IsEmpty && tile.Floor == FarmTileState.Grass);
        }

        /// <summary>
        /// Must use the same IsDefault test as the loop in ToBinary, because the count written
        /// there tells FromBinary how many tiles to read.
        /// </summary>
        private int CountSavedTiles()
        {
            int count = 0;
            foreach (FarmTile tile in tiles)
            {
                count += IsDefault(tile) ? 0 : 1;
            }
            return count;
        }

        /// <summary>
        /// Counts every slot of the fence array, edge slots included, exactly as the ToBinary loop
        /// writes them.
        /// </summary>
        private int CountFences()
        {
            int count = 0;
            foreach (FarmFence fence in fences)
            {
                count += fence == null ? 0 : 1;
            }
            return count;
        }

        /// <summary>
        /// Position, definition id, unlock, then the saved tiles and the fences: the order that
        /// FromJson reads.
        /// </summary>
        public void ToJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            writer.AddProperty(PROPERTY_POSITION, chunkPosition);
            writer.AddProperty(PROPERTY_ID, definition.Id);
            writer.AddProperty(PROPERTY_UNLOCKED, isUnlocked);
            writer.WritePropertyName(PROPERTY_TILES);
            writer.WriteStartArray();
            // Tiles are written in array order, first index outermost, and only the non-default
            // ones are written.
            foreach (FarmTile tile in tiles)
            {
                if (!IsDefault(tile))
                {
                    tile.ToJson(writer);
                }
            }
            writer.WriteEndArray();
            writer.WritePropertyName(PROPERTY_FENCES);
            writer.WriteStartArray();
            foreach (FarmFence fence in fences)
            {
                fence?.ToJson(writer);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Null when the chunk's definition is unknown.
        /// </summary>
        public static FarmChunk FromJson(FarmData farmData, JObject json)
        {
            // A missing id is read as the empty string and looked up like any other id.
            ChunkDefinition definition = ShopManager.GetChunk(json.GetAttribute(PROPERTY_ID, string.Empty));
            if (definition == null)
            {
                Debug.LogError("Unknown chunk: " + json.GetAttribute(PROPERTY_ID, string.Empty));
                return null;
            }
            FarmChunk chunk = new FarmChunk(definition, farmData, json.ParseInt2Attribute(PROPERTY_POSITION));
            // A save without the unlocked key loads as locked.
            chunk.isUnlocked = json.ParseBoolAttribute(PROPERTY_UNLOCKED, false);
            if (json.GetValue(PROPERTY_TILES) is JArray tileArray)
            {
                // Each saved tile replaces the default tile at its position.
                foreach (JObject tileJson in tileArray)
                {
                    chunk.SetTile(FarmTile.FromJson(chunk, tileJson));
                }
            }
            if (json.GetValue(PROPERTY_FENCES) is JArray fenceArray)
            {
                foreach (JObject fenceJson in fenceArray)
                {
                    // Saved fences go straight into the array through SetFence, so OnFencePlaced
                    // is not raised while loading.
                    chunk.SetFence(FarmFence.FromJson(chunk, fenceJson));
                }
            }
            return chunk;
        }

        /// <summary>
        /// A loaded tile is kept only where the definition created a tile; saved tiles at positions
        /// outside the definition are dropped.
        /// </summary>
        private void SetTile(FarmTile tile)
        {
            if (InChunk(tile.ChunkTile) && tiles[tile.ChunkTile.x, tile.ChunkTile.y] != null)
            {
                tiles[tile.ChunkTile.x, tile.ChunkTile.y] = tile;
            }
        }

        /// <summary>
        /// Same fields and order as ToJson; the counts come before the tiles and the fences.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            // The position is written in byte mode and must be read back in the same mode, as
            // FromBinary does.
            writer.WriteInt2(chunkPosition, BinaryHelper.Int2WriteMode.Byte);
            writer.Write(definition.Id);
            writer.Write(isUnlocked);
            // Both counts are written as 16-bit values ahead of their lists.
            writer.Write((short)CountSavedTiles());
            foreach (FarmTile tile in tiles)
            {
                if (!IsDefault(tile))
                {
                    tile.ToBinary(writer);
                }
            }
            writer.Write((short)CountFences());
            foreach (FarmFence fence in fences)
            {
                fence?.ToBinary(writer);
            }
        }

        public static FarmChunk FromBinary(FarmData farmData, BinaryReader reader)
        {
            Int2 position = reader.ReadInt2(BinaryHelper.Int2WriteMode.Byte);
            string id = reader.ReadString();
            ChunkDefinition definition = ShopManager.GetChunk(id);
            if (definition == null)
            {
                // An unknown id throws here, whereas FromJson logs and returns null; at this point
                // nothing after the id has been read.
                throw new Exception("FarmChunk.FromBinary: unknown chunk " + id);
            }
            FarmChunk chunk = new FarmChunk(definition, farmData, position);
            chunk.isUnlocked = reader.ReadBoolean();
            // A count of zero or less reads no tiles.
            for (int i = reader.ReadInt16(); i > 0; i--)
            {
                chunk.SetTile(FarmTile.FromBinary(chunk, reader));
            }
            for (int i = reader.ReadInt16(); i > 0; i--)
            {
                chunk.SetFence(FarmFence.FromBinary(chunk, reader));
            }
            return chunk;
        }
    }
}
