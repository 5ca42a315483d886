/*
 * Represents a fence on a tile edge inside a farm chunk, holding its tile, orientation, flip flag
 * and definition, and works out world positions from the chunk's base position. Recycling removes
 * the fence from the farm data, pays out the definition's recycle money, reports the action and
 * then raises OnRecycle. The JSON and binary forms store only the tile, orientation, flip and
 * definition id or id hash. Height is recomputed from the chunk definition on load, and loading
 * returns null when the definition cannot be found.
 */
using System;
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm
{
    public partial class FarmFence
    {
        private Int2 tile;
        private bool flip;
        private FenceOrientation orientation;

        private FenceDefinition definition;

        private FarmChunk chunk;
        /// <summary>
        /// The y value is the height given at construction, and Reposition keeps it.
        /// </summary>
        private Vector3 worldPosition;

        private FarmFenceView view;

        public FarmFence(FarmChunk chunk, Int2 tile, FenceOrientation orientation, bool flipped, float height, FenceDefinition definition)
        {
            this.chunk = chunk;
            this.tile = tile;
            this.orientation = orientation;
            this.flip = flipped;
            this.definition = definition;

            // The tile is scaled by 2 and (1, 1) is added on top of the chunk base. Example: base
            // (0, 0) and tile (3, 1) give (7, 3), so the position is (7, height, 3).
            Vector2 pos = chunk.BaseChunkPosition + tile * 2f + new Vector2(0.5f, 0.5f) * 2f;
            worldPosition = new Vector3(pos.x, height, pos.y);
        }

        /// <summary>
        /// Recycle raises this last, after the farm data has removed the fence and paid out.
        /// </summary>
        public event Action<FarmFence> OnRecycle;

        public Int2 Tile => tile;
        public bool Flip => flip;

        public FarmTileId TileId => new FarmTileId(chunk.ChunkPosition, tile);
        /// <summary>
        /// One step to Int2.Left for a vertical fence and one step to Int2.Down otherwise.
        /// </summary>
        public FarmTileId OtherTileId => TileId + (orientation == FenceOrientation.Vertical ? Int2.Left : Int2.Down);
            
        public FenceOrientation Orientation => orientation;

        public FenceDefinition Definition => definition;

        public Vector3 WorldPosition => worldPosition;

        public Vector3 ModelWorldPosition
        {
            get
            {
                // Moves one unit along -x for vertical fences and along -z for any other
                // orientation.
                Vector3 offset = new Vector3();
                if (orientation == FenceOrientation.Vertical)
                {
                    offset.x = -1f;
                }
                else
                {
                    offset.z = -1f;
                }

                return worldPosition + offset;
            }
        }

        public FarmChunk Chunk => chunk;

        public FarmFenceView View
        {
            get { return view; }
            set { view = value; }
        }

        /// <summary>
        /// Uses the same position formula as the constructor but keeps the existing height instead
        /// of taking a new one.
        /// </summary>
        public void Reposition(FarmChunk chunk, Int2 tile)
        {
            this.chunk = chunk;
            this.tile = tile;
            Vector2 pos = chunk.BaseChunkPosition + tile * 2f + new Vector2(0.5f, 0.5f) * 2f;
            worldPosition = new Vector3(pos.x, worldPosition.y, pos.y);
        }

        public void Recycle(PlayerScript player)
        {
            // The fence is removed before the payout, and the amount comes from the definition
            // through the farm data, not from anything stored on the fence.
            chunk.FarmData.RemoveFence(this);

            FarmMoney money = chunk.FarmData.GetRecycleMoney(Definition);
            chunk.FarmData.EarnMoney(money, player);

            chunk.FarmData.ActionPerformed(WorldPosition, 0, money, null);

            OnRecycle?.Invoke(this);
        }

        /// <summary>
        /// Height is not saved; FromJson gets it again from the chunk definition for the tile and
        /// orientation.
        /// </summary>
        public JObject ToJson()
        {
            JObject json = new JObject();

            json.SetInt2Attribute("tile", tile);
            json.Add("orientation", (int)orientation);
            json.SetBoolAttribute("flip", flip);
            json.Add("id", definition.FullId);

            return json;
        }

        public void ToJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();

            writer.AddProperty("tile", tile);
            writer.AddProperty("orientation", (int)orientation);
            writer.AddProperty("flip", flip);
            writer.AddProperty("id", definition.FullId);

            writer.WriteEndObject();
        }

        public static FarmFence FromJson(FarmChunk chunk, JObject json)
        {
            Int2 tile = json.ParseInt2Attribute("tile");
            bool flip = json.ParseBoolAttribute("flip", false);
            FenceOrientation orientation = (FenceOrientation)json.ParseIntAttribute("orientation", 0);

            float height = chunk.Definition.GetFenceHeight(tile, orientation);
            FenceDefinition fDef = ShopManager.GetFarmItem<FenceDefinition>(json.GetAttribute("id", string.Empty));
            // An unknown id logs a warning and no fence is built.
            if (fDef == null)
            {
                Debug.LogWarning("Could not find definition for fence: " + json.GetAttribute("id", string.Empty));
                return null;
            }
            FarmFence data = new FarmFence(chunk, tile, orientation, flip, height, fDef);

            return data;
        }

        public void ToBinary(BinaryWriter writer)
        {
            // The tile is written in byte mode, then the orientation, the flip flag and the 32-bit
            // definition hash; FromBinary reads them in this order.
            writer.WriteInt2(tile, BinaryHelper.Int2WriteMode.Byte);
            writer.Write((byte)orientation);
            writer.Write(flip);
            writer.Write(definition.FullIdHash);
        }

        public static FarmFence FromBinary(FarmChunk chunk, BinaryReader reader)
        {
            Int2 tile = reader.ReadInt2(BinaryHelper.Int2WriteMode.Byte);
            FenceOrientation orientation = (FenceOrientation)reader.ReadByte();
            bool flip = reader.ReadBoolean();
            float height = chunk.Definition.GetFenceHeight(tile, orientation);

            int defHash = reader.ReadInt32();
            FenceDefinition fDef = ShopManager.GetFarmItemByHash<FenceDefinition>(defHash);
            // An unmatched hash logs a warning and returns null, so callers get no fence for that
            // entry.
            if (fDef == null)
            {
                Debug.LogWarning("Could not find definition for fence: " + defHash);
                return null;
            }

            FarmFence data = new FarmFence(chunk, tile, orientation, flip, height, fDef);

            return data;
        }
    }
}
