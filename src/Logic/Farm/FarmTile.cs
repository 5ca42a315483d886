/*
 * Models one tile of a farm chunk: its grid and world position, floor state, optional contents and
 * irrigation flag. Changes to contents and state raise events. A state change also notifies the
 * eight surrounding tiles, found through the farm data, so neighbours can react. Plowing,
 * planting, placing, recycling and vehicle checks are answered from state and contents. Tiles are
 * saved to JSON or a compact binary form and rebuilt with the chunk definition supplying the
 * height.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;
// JSON
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Logic.Farm.Contents;
using Logic.Farm.Buildings;
using System.Runtime.CompilerServices;
using System.IO;

namespace Logic.Farm
{
    public partial class FarmTile
    {
        public static bool IsAdjacent(FarmTile tile1, FarmTile tile2)
        {
            Int2 diff = tile1.TileId - tile2.TileId;
            if (diff.SumAbsCoords == 1)
                return true;
            return false;
        }

        /// <summary>
        /// Global switch: while true, StateChanged returns at once for every tile, so no state
        /// events or neighbour notifications fire.
        /// </summary>
        public static bool SupressStateChanges = false;

        #region Members
        // position
        private Int2 tile;                               /// Position in chunk tile coordinates (0..chunkWidth, 0..chunkHeight)
        /// <summary>
        /// A farm-wide id built from the chunk position and the in-chunk tile; Reposition rebuilds
        /// it when the chunk moves.
        /// </summary>
        private FarmTileId farmTileId;
        private FarmData farmData;

        // Render
        private FarmTileState tileState;
        private FarmTileContents contents;
        private bool irrigated;

        private FarmChunk chunk;
        /// <summary>
        /// The y component holds the floor height given at construction, and Reposition keeps it.
        /// </summary>
        private Vector3 worldPosition;
        #endregion Members

        #region Events

        public event System.Action<FarmTile, FarmTileContents> OnChangeContents;
        public event System.Action<FarmTile> OnChangeState;
        public event System.Action<FarmTile> OnNeighbourChangedState;

        #endregion Events

        /// <summary>
        /// Each tile spans 2 world units, and the centre is the chunk base plus tile * 2 plus 1 on
        /// each axis. Example: tile (3, 0) with base (10, 20) gives x = 17, z = 21.
        /// </summary>
        public FarmTile(FarmChunk chunk, Int2 tile, float height)
        {
            this.chunk = chunk;

            this.tile = tile;
            this.farmData = chunk.FarmData;

            this.farmTileId = new FarmTileId(chunk.ChunkPosition, tile);

            Vector2 tilePosition = chunk.BaseChunkPosition + tile * 2 + new Vector2(0.5f, 0.5f) * 2;
            this.worldPosition = new Vector3(tilePosition.x, height, tilePosition.y);
        }

        #region Properties
        public Int2 ChunkTile
        {
            get { return tile; }
        }

        public FarmTileId TileId
        {
            get { return farmTileId; }
        }

        /// <summary>
        /// Rebuilds the id and horizontal position from the chunk's current position, keeping the
        /// height. It then passes the old and new ids to the contents, whose base implementation
        /// does nothing.
        /// </summary>
        public void Reposition()
        {
            FarmTileId old = farmTileId;

            farmTileId = new FarmTileId(chunk.ChunkPosition, tile);

            Vector2 tilePosition = chunk.BaseChunkPosition + tile * 2 + new Vector2(0.5f, 0.5f) * 2;
            this.worldPosition = new Vector3(tilePosition.x, this.worldPosition.y, tilePosition.y);

            if (contents != null)
            {
                contents.Reposition(old, farmTileId);
            }
        }

        public FarmData FarmData
        {
            get { return farmData; }
        }

        public Vector3 WorldPosition
        {
            get { return worldPosition; }
        }

        public float FloorHeight
        {
            get { return worldPosition.y; }
        }

        public FarmTileState Floor
        {
            get { return tileState; }
        }

        public FarmTileContents Contents
        {
            get { return contents; }
        }

        public bool Irrigated
        {
            get { return irrigated; }
        }

        public bool IsEmpty
        {
            get { return (contents == null); }
        }

        public bool IsGrass
        {
            get { return tileState == FarmTileState.Grass; }
        }

        /// <summary>
        /// Empty here means no contents and a grass floor, so an empty plowed or gravel tile still
        /// fails with LandNotEmpty.
        /// </summary>
        public bool CheckEmpty(out FailedActionReason failReason)
        {
            failReason = FailedActionReason.None;
            if (IsEmpty && (tileState == FarmTileState.Grass))
                return true;

            failReason = FailedActionReason.LandNotEmpty;
            return false;
        }

        public FarmChunk Chunk { 
            get
            {
                return this.chunk;
            }
        }

        #endregion Properties

        #region Operations

        /// <summary>
        /// When the tile already has contents, this logs but still overwrites them. After the
        /// event, the floor state follows the category: a crop makes the tile plowed, and any
        /// unlisted category becomes Building. Null contents leave the state as it was, but
        /// StateChanged still runs.
        /// </summary>
        public void SetContent(FarmTileContents content)
        {
            if (this.contents != null)
                Debug.LogError("Setting content to a not empty tile!");

            this.contents = content;
            if(OnChangeContents != null)
            {
                OnChangeContents(this, contents);
            }

            // if a crop or animal planted, always clear state
            if (contents != null)
            {
                switch (contents.Category)
                {
                    case FarmTileContentsType.Crop:
                        tileState = FarmTileState.Plow;
                        break;
                    case FarmTileContentsType.Animal:
                        this.tileState = FarmTileState.Animal;
                        break;
                    case FarmTileContentsType.Pond:
                        this.tileState = FarmTileState.Pond;
                        break;
                    case FarmTileContentsType.Flower:
                        this.tileState = FarmTileState.Flower;
                        break;
                    default:
                        tileState = FarmTileState.Building;
                        break;
                }
            }

            this.StateChanged();
        }

        /// <summary>
        /// Called only from a neighbour's StateChanged, passing that neighbour.
        /// </summary>
        void InvokeNeighbourChangedState(FarmTile neighbour)
        {
            if (OnNeighbourChangedState != null)
            {
                OnNeighbourChangedState(neighbour);
            }
        }

        /// <summary>
        /// Raises OnChangeContents only when something was actually removed. The floor state is
        /// untouched, so callers such as Plow and FarmTileContents.Moved set it themselves.
        /// </summary>
        public void ClearContents()
        {
            if(contents != null)
            {
                contents = null;
                if(OnChangeContents != null)
                {
                    OnChangeContents(this, null);
                }
            }
        }

        /// <summary>
        /// Unlike SetState, SetGravel and SetGrass call StateChanged even when the state does not
        /// change.
        /// </summary>
        public void SetGravel()
        {
            this.tileState = FarmTileState.Gravel;
            this.StateChanged();
        }

        public void SetState(FarmTileState state)
        {
            if(this.tileState != state)
            {
                this.tileState = state;
                StateChanged();
            }
        }

        /// <summary>
        /// Recomputes irrigation through the farm data, whereas SetIrrigated can only turn it on.
        /// </summary>
        public void CheckIrrigation()
        {
            irrigated = chunk.FarmData.CheckTileIrrigation(farmTileId);
        }

        public void SetIrrigated()
        {
            this.irrigated = true;
        }

        public void SetGrass()
        {
            this.tileState = FarmTileState.Grass;
            this.StateChanged();
        }

        public void Plow()
        {
            ClearContents();
            this.tileState = FarmTileState.Plow;
            this.StateChanged();
        }

        /// <summary>
        /// Fires this tile's OnChangeState, then walks the 3x3 block around the tile, skipping the
        /// centre, so up to eight neighbours including diagonals are told. Lookups that return null
        /// are skipped. Pass false to notify only this tile.
        /// </summary>
        public void StateChanged(bool invokeNeighbours = true)
        {
            if (SupressStateChanges)
                return;

            if(OnChangeState != null)
            {
                OnChangeState(this);
            }

            if(invokeNeighbours)
            {
                FarmData farmData = chunk.FarmData;
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        if (i == 0 && j == 0)
                            continue;

                        FarmTile other = farmData.GetTile(this.TileId + new Int2(i, j));
                        if (other != null)
                        {
                            other.InvokeNeighbourChangedState(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only grass and gravel floors can be plowed; contents are not checked here.
        /// </summary>
        public bool CanPlow()
        {
            switch (this.tileState)
            {
                case FarmTileState.Grass:
                case FarmTileState.Gravel:
                    return true;
            }
            return false;
        }

        // Client
        public void Recycle(PlayerScript player)
        {
            // Does nothing on a tile with contents. A plowed tile pays RecyclePlowedMoney to the
            // player and records the action at its position; every empty tile then becomes grass.
            if (this.Contents != null)
                return;
            if (this.tileState == FarmTileState.Plow)
            {
                chunk.FarmData.EarnMoney(GameGlobals.RecyclePlowedMoney, player);
                chunk.FarmData.ActionPerformed(this.WorldPosition, 0, GameGlobals.RecyclePlowedMoney, null);
            }
            this.tileState = FarmTileState.Grass;
            this.StateChanged();
        }

        public bool CanRecycle()
        {
            // Empty tiles can be recycled from any floor except grass, which is what recycling
            // produces; the default branch accepts any other state.
            if (this.Contents != null)
                return false;
            switch (this.tileState)
            {
                case FarmTileState.Plow:
                case FarmTileState.Gravel:
                    return true;
                case FarmTileState.Grass:
                    return false;
                default:
                    return true;
            }
        }

        /// Checks of a building can be moved on this tiles, or placed if empty
        public bool CanPlaceBuilding
        {
            get
            {
                // Check buildinggs
                if (contents != null)
                    return false;
                // Check tile an water
                if (this.tileState != FarmTileState.Grass)
                    return false;
                return true;
            }
        }

        /// Checks of a building can be moved on this tiles, or placed if empty
        public bool CanMoveBuilding(BaseBuilding building)
        {
            // Check buildinggs
            if (contents != null)
            {
                // A tile held by the very building being moved counts as free, so a move may
                // overlap that building's current footprint; any other contents block it.
                BaseBuildingTileContents baseBuilding = contents as BaseBuildingTileContents;
                if (baseBuilding != null && baseBuilding.BaseBuilding == building)
                    return true;
                return false;
            }

            // Check tile an water
            if (this.tileState != FarmTileState.Grass)
                return false;

            return true;
        }

        // Client
        public bool CanPlant(out FailedActionReason failReason)
        {
            if (this.contents != null)
            {
                failReason = FailedActionReason.LandNotEmpty;
                return false;
            }

            // Set before the check and left in place on success, so failReason is only meaningful
            // when false is returned.
            failReason = FailedActionReason.LandNotPlowed;
            if (this.tileState == FarmTileState.Plow)
                return true;
            return false;
        }

        /// <summary>
        /// Two tiles match when both are empty with the same floor state, or when both have
        /// contents and this tile's contents accept the other's. A null tile, or one empty and one
        /// filled, never matches.
        /// </summary>
        public bool IsVehicleCompatible(FarmTile otherTile, bool forRecycle)
        {
            if (otherTile == null)
                return false;

            // both empty, or both have content
            if ((this.contents != null) != (otherTile.contents != null))
                return false;

            if (this.contents == null)
            {
                if (this.tileState == otherTile.tileState)
                    return true;
                else
                    return false;
            }
            return this.contents.IsVehicleCompatible(otherTile.contents, forRecycle);
        }

        /// <summary>
        /// Only contents are advanced; the floor has no time-based behaviour here.
        /// </summary>
        public void Tick(uint ticksPassed)
        {
            if (contents != null)
            {
                contents.Tick(ticksPassed);
            }
        }

        #endregion Operations

        #region Serialization


        /// <summary>
        /// Writes the tile, the state and any contents. World position and irrigation are not
        /// stored; loading rebuilds the position from the chunk.
        /// </summary>
        public JObject ToJson()
        {
            JObject json = new JObject();
            json.SetInt2Attribute("tile", this.tile);
            json.Add("state", (int)tileState);
            if (contents != null)
            {
                json.Add("contents", contents.ToJson());
            }
            return json;
        }

        /// <summary>
        /// Streaming form of the same JSON; the contents open and close their own object.
        /// </summary>
        public void ToJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            writer.AddProperty("tile", this.tile);
            writer.AddProperty("state", (int)tileState);
            if (contents != null)
            {
                writer.WritePropertyName("contents");
                this.contents.ToJson(writer, true);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Layout: tile coordinates in byte mode, the state as one byte, a bool flag, then the
        /// contents when the flag is set. FromBinary reads back in exactly this order.
        /// </summary>
        public void ToBinary(System.IO.BinaryWriter writer)
        {
            writer.WriteInt2(tile, BinaryHelper.Int2WriteMode.Byte);
            writer.Write((byte)tileState);
            writer.Write(contents != null);
            if (contents != null)
            {
                contents.ToBinary(writer);
            }
        }

        /// <summary>
        /// The chunk definition supplies the height, and tileDef.Height is used without checking
        /// what HasTile returned. A missing state defaults to Grass. Contents that fail to load
        /// leave an empty grass tile.
        /// </summary>
        public static FarmTile FromJson(FarmChunk chunk, JObject json)
        {
            // Get position
            Int2 pos = json.ParseInt2Attribute("tile");

            TileDefinition tileDef;
            chunk.Definition.HasTile(pos, out tileDef);

            FarmTile newTile = new FarmTile(chunk, pos, tileDef.Height);

            // Get floor type
            newTile.tileState = (FarmTileState)json.ParseIntAttribute("state", (int)FarmTileState.Grass);

            JProperty cont = json.Property("contents");
            if (cont != null)
            {
                FarmTileContents contents = FarmTileContents.FromJson(newTile, cont.Value as JObject);

                if (contents != null)
                {
                    newTile.contents = contents;
                }
                else
                {
                    newTile.tileState = FarmTileState.Grass;
                }
            }

            return newTile;
        }

        /// <summary>
        /// Throws when the chunk, its definition or the tile definition is null. If contents are
        /// flagged but come back null, the tile is left empty and set to grass, overriding the
        /// state byte just read.
        /// </summary>
        public static FarmTile FromBinary(FarmChunk chunk, System.IO.BinaryReader reader)
        {
            if (chunk == null)
            {
                throw new Exception("FarmTile.FromBinary: Chunk is null!");
            }
            if (chunk.Definition == null)
            {
                throw new Exception("FarmTile.FromBinary: Chunk Definition is null!");
            }
            // Get position
            Int2 pos = reader.ReadInt2(BinaryHelper.Int2WriteMode.Byte);

            TileDefinition tileDef;
            chunk.Definition.HasTile(pos, out tileDef);

            if (tileDef == null)
            {
                throw new Exception("FarmTile.FromBinary: Tile Definition is null!");
            }

            FarmTile newTile = new FarmTile(chunk, pos, tileDef.Height);

            // Get floor type
            newTile.tileState = (FarmTileState)reader.ReadByte();

            bool hasContent = reader.ReadBoolean();
            if (hasContent)
            {
                FarmTileContents contents = FarmTileContents.FromBinary(newTile, reader);

                if (contents != null)
                {
                    newTile.contents = contents;
                }
                else
                {
                    newTile.tileState = FarmTileState.Grass;
                }
            }

            return newTile;
        }
        #endregion Serialization
    }
}
