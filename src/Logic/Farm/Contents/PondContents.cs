/*
 * One tile of a pond; several tiles share one Pond object, which holds the shared harvest state.
 * Each tile counts ticks up to its definition's FishInterval, then marks itself ready and tells
 * the pond, and Harvested starts the count again. Work routes harvesting through the Pond's state
 * and checks, and recycling through removal from the pond and a tile reset. Loading looks the pond
 * up by id in FarmData and registers the tile with AddTile, so that pond must already exist; the
 * ready state is not saved but rebuilt from the waited ticks.
 */
using System;
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logic.Farm.Contents
{
    public class PondContents : FarmTileContents
    {
        public enum PondContentsState
        {
            Waiting = 0,
            ReadyToHarvest = 1,
        }

        protected Pond pond;
        private uint waitedTime;
        private PondContentsState state;
        
        public event Action<bool> OnMainTileChanged;
        public void MainTileChanged(bool isMainTile)
        {
			OnMainTileChanged?.Invoke(isMainTile);
        }

        public event Action<Pond, Pond> OnPondChanged;

        public PondContents(Pond pond, PondDefinition definition, FarmTile farmTile) : base(FarmTileContentsType.Pond, farmTile, definition)
        {
            this.pond = pond;
        }

        public PondContents(FarmTile farmTile) : base(FarmTileContentsType.Pond, farmTile, null)
        {
        }

        public Pond Pond => pond;

        public uint WaitedTime => waitedTime;
        /// <summary>
        /// Tick keeps waitedTime at or below FishInterval; an interval of 600 with 450 waited
        /// leaves 150.
        /// </summary>
        public uint RemainingTime => Definition.FishInterval - waitedTime;

        public void SetWaitedTime(uint waitedTime)
        {
            this.waitedTime = waitedTime;
        }

        /// <summary>
        /// Same example: 450 of 600 gives 0.75.
        /// </summary>
        public float WaitProgress => (float) waitedTime / Definition.FishInterval;

        public FarmMoney HarvestMoney(PlayerScript player)
        {
            return Definition.GetHarvestMoney(Level, farmTile.FarmData.GetMoneyMultiplier(FarmBoostCategories.Pond) * (player != null ? player.FarmMoneyBoost : 1.0f));
        }

        public PondContentsState State => state;

        public int PondTileIndex => pond.GetTileIndex(this);

        /// <summary>
        /// Cast on each access from the base's shopItemDefinition; null if that is not a
        /// PondDefinition.
        /// </summary>
        public PondDefinition Definition => shopItemDefinition as PondDefinition;
        public uint Level => Tile.FarmData.GetItemLevel(Definition);
        public float LevelProgress => Tile.FarmData.GetItemLevelProgress(Definition);
        
		// Vehicle Base

		public override bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle)
        {
            // For recycling only tiles of the very same Pond instance count; other cases use the
            // base rule.
            if (forRecycle)
            {
                if (otherTile.Category != FarmTileContentsType.Pond) return false;
                PondContents otherPond = (PondContents)otherTile;
                if (otherPond.Pond != pond) return false;
                return true;
            }
            
            return base.IsVehicleCompatible(otherTile, false);
        }

        public override bool CanBeMoved => true;

        public override void Reposition(FarmTileId oldTile, FarmTileId newTile)
        {
            if (pond != null)
				pond.RepositionTile(this, oldTile, newTile);
        }

        /// <summary>
        /// OnPondChanged fires with the old and new pond even when they are the same.
        /// </summary>
        public void SetPond(Pond pond)
        {
            Pond oldPond = this.pond;
            this.pond = pond;
			
			OnPondChanged?.Invoke(oldPond, pond);
        }

        // FarmTileContents

        public override void Tick(uint ticksPassed)
        {
			// A ready tile stops counting until Harvested resets it, so SetReadyToHarvest is
			// called once per fill.
			if (state == PondContentsState.ReadyToHarvest)
				return;
				
			// Clamped at FishInterval: interval 600, waited 550 and 100 ticks passed give 600,
			// which flips the state.
			waitedTime = Math.Min(waitedTime + ticksPassed, Definition.FishInterval);
			if (waitedTime == Definition.FishInterval) {
				state = PondContentsState.ReadyToHarvest;
				pond.SetReadyToHarvest();
			}
        }

		/// <summary>
		/// Only this tile is reset; the pond itself is not told here.
		/// </summary>
		public void Harvested()
        {
            waitedTime = 0;
            state = PondContentsState.Waiting;
        }

        public void Randomize()
        {
            // The starting point is drawn from between 2/3 and 4/5 of the interval: for 600, Next
            // gets 400 and 480.
            waitedTime = (uint) GameMath.Random.Next((int)(Definition.FishInterval * 2u / 3u), (int)(Definition.FishInterval * 4u) / 5);
        }

        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason,
            int rotation = -1)
        {
            failReason = FailedActionReason.None;

            switch (workType)
            {
                case WorkType.Harvest:
                {
                    // The check uses the pond's state, not this tile's; when the pond is not ready
                    // this returns false with failReason left as None.
                    if (pond.State == Farm.Pond.PondState.ReadyToHarvest)
                    {
	                    if (!pond.CanBeHarvested(player, out failReason))
		                    return false;

                        if (performWork)
                        {
                            // The harvest runs on the pond, with this tile passed as the one
                            // worked.
                            pond.Harvest(player, this, out failReason);
                        }

                        return true;
                    }

                    return false;
                }
                
                case WorkType.Recycle:
                {
                    if (performWork)
                    {
                        // The tile leaves the pond before it is cleared to grass; the recycle
                        // value still comes from Definition, read through shopItemDefinition.
                        pond.RemoveTile(this, true);

                        FarmMoney recycleMoney = farmTile.FarmData.GetRecycleMoney(Definition);
                        farmTile.FarmData.EarnMoney(recycleMoney, player);

                        farmTile.ClearContents();
                        farmTile.SetGrass();

                        farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, 0, recycleMoney);
                    }

                    failReason = FailedActionReason.None;
                    return true;
                }

                default:
                    return false;
            }
        }

        /// <summary>
        /// A move removes this tile from its pond, places a fresh pond tile at the destination
        /// through PlacePond, then copies state and waited ticks onto it.
        /// </summary>
        public override void Moved(FarmTile from, FarmTile to)
        {
            pond.RemoveTile(this, true);
            // Count is checked after removal, so the pond data is updated only when more than one
            // tile is left.
            if (pond.Tiles.Count > 1)
            {
                pond.Data.PondUpdated(pond);
            }

            from.ClearContents();
            from.SetGrass();

            if (to.FarmData.PlacePond(Definition, to.TileId, out FailedActionReason _))
            {
                // The cast relies on PlacePond having just put PondContents on the target tile.
                PondContents pondContents = (PondContents) to.Contents;
                pondContents.state = state;
                pondContents.waitedTime = waitedTime;
                pondContents.Pond.MovedTileIn(pondContents);
            }
        }
        
        #region Save JSON

        public override JObject ToJson()
        {
			JObject json = base.ToJson();
            // Saves the pond id, waited ticks and definition id; state is left out because loading
            // derives it.
            json.Add("building_id", pond.Id);
            json.Add("time", waitedTime);
            json.Add("id", shopItemDefinition.FullId);
            return json;
        }

        public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true)
        {
            if (writeObjectTags)
				writer.WriteStartObject();

			base.ToJson(writer, false);
			JsonHelper.AddProperty(writer, "building_id", pond.Id);
			JsonHelper.AddProperty(writer, "time", waitedTime);
			JsonHelper.AddProperty(writer, "id", shopItemDefinition.FullId);

			if (writeObjectTags)
				writer.WriteEndObject();
		}

        protected override bool FromJson(JObject json)
        {
			if (!base.FromJson(json)) return false;
			uint pondId = JsonHelper.ParseUIntAttribute(json, "building_id");
			waitedTime = JsonHelper.ParseUIntAttribute(json, "time");

			pond = farmTile.FarmData.GetPond(pondId);
			if (pond == null) {
                UnityEngine.Debug.LogError("Pond with Id " + pondId + " not found! - Farm has " + farmTile.FarmData.Ponds.Count + " ponds");
				return false;
			}

			// For saves at version 17 or below the id attribute is not read; the definition comes
			// from FarmData's upgrade table, keyed by pond id.
			if (farmTile.FarmData.VersionBeingLoaded <= 17)
			{
				UpgradeFromVersion17();
			} 
			else
			{
				string definitionId = JsonHelper.GetAttribute(json, "id", string.Empty);
				shopItemDefinition = ShopManager.GetFarmItem<PondDefinition>(definitionId);
				if (shopItemDefinition == null)
				{
					UnityEngine.Debug.LogError("Pond definition not found! " + definitionId);
					return false;
				}
			}
			
			// Waited ticks at or past FishInterval make the tile ready, for example 600 of 600.
			state = waitedTime >= Definition.FishInterval ? PondContentsState.ReadyToHarvest : PondContentsState.Waiting;
			
			pond.AddTile(this);
            return true;
        }
        
        private void UpgradeFromVersion17()
        {
            shopItemDefinition = farmTile.FarmData.Upgrade_V17_PondDefinitions_Get(pond.Id);
        }

        #endregion

        #region Save Binary / Network

        public override void ToBinary(System.IO.BinaryWriter writer)
        {
            base.ToBinary(writer);
            // Layout after the base data: pond id, definition id hash, waited ticks; FromBinary
            // reads them in the same order.
            writer.Write(pond.Id);
            writer.Write(shopItemDefinition.FullIdHash);
            writer.Write(waitedTime);
        }
        
        protected override void FromBinary(System.IO.BinaryReader reader)
        {
            base.FromBinary(reader);
            uint pondId = reader.ReadUInt32();
            int definitionId = reader.ReadInt32();

            pond = farmTile.FarmData.GetPond(pondId);
			shopItemDefinition = ShopManager.GetFarmItemByHash<PondDefinition>(definitionId);
            // Read whether or not the pond was found, so the stream stays aligned; without a pond,
            // state is not recomputed and the tile is not added.
            waitedTime = reader.ReadUInt32();

            if (pond != null)
            {
                state = waitedTime >= Definition.FishInterval ? PondContentsState.ReadyToHarvest : PondContentsState.Waiting;
                pond.AddTile(this);
            }
        }
        #endregion
    }
}
