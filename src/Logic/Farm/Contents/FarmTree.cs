/*
 * A tree on a farm tile that switches between ReadyToGather and WaitingSeason by whether the
 * latest ticked season falls in its harvest seasons. Tick sets that state from
 * FarmData.TickSeasons. Work is the entry point: with performWork false it only checks, otherwise
 * it harvests or recycles. Harvest pays experience, money and resources through FarmData, may add
 * a super-harvest bonus, then returns to WaitingSeason and raises OnHarvest. State and definition
 * id are saved as JSON or binary, and the loaders resolve the definition through ShopManager.
 */
using System.Collections.Generic;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logic.Farm.Contents
{
    public class FarmTree : FarmTileContents
    {
        public enum TreeState
        {
            ReadyToGather,
			WaitingSeason,
        }

        private TreeDefinition definition;
        private TreeState state = TreeState.WaitingSeason;
        public event System.Action<TreeState> OnStateChange;
        public event System.Action<bool> OnHarvest;

        /// <summary>
        /// Leaves definition null; for objects built this way only FromJson and FromBinary below
        /// assign it.
        /// </summary>
        public FarmTree(FarmTile farmTile) : base(FarmTileContentsType.Tree, farmTile, null)
        {
        }
        
        public FarmTree(TreeDefinition definition, FarmTile farmTile) : base(FarmTileContentsType.Tree, farmTile, definition)
        {
            this.definition = definition;
            State = TreeState.WaitingSeason;
        }

        public TreeState State
        {
            get => state;
            // Listeners are told only on a real change, so Tick can assign the same state every
            // time without repeating events.
            protected set
            {
                TreeState previousState = state;
                state = value;
                if (state != previousState)
					OnStateChange?.Invoke(state);
            }
        }

        public TreeDefinition Definition => definition;

        public FarmMoney HarvestMoney(PlayerScript player)
        {
            // The multiplier is the farm's tree boost times the player's money boost, or times 1.0
            // with no player; a tree boost of 1.5 and a player boost of 2 give 3.0.
            return definition.GetHarvestMoney(farmTile.FarmData.GetItemLevel(definition), farmTile.FarmData.GetMoneyMultiplier(FarmBoostCategories.Tree) * (player != null ? player.FarmMoneyBoost : 1.0f));
        }

        public uint Level => farmTile.FarmData.GetItemLevel(definition);
        public float LevelProgress => farmTile.FarmData.GetItemLevelProgress(definition);
		public override bool CanBeMoved => true;
        
        public uint TimeUntilNextFruit
        {
			get
			{
                FarmData farmData = farmTile.FarmData;
				// Starts with the ticks left in the current season. With 100 left, a next season
				// outside HarvestSeasons and the one after it inside, the loop adds 1020 once and
				// the result is 1120.
				uint timeUntilNextFruit = farmData.NextSeasonChange - farmData.WorldTicks;
                Season tickSeasonToCheck = SeasonsHelper.NextSeason(farmData.CurrentSeason);

                // Season is tested as flags, and the walk stops either at the first harvest season
                // or on arriving back at the current season.
                while ((tickSeasonToCheck & definition.HarvestSeasons) == 0 && tickSeasonToCheck != farmData.CurrentSeason)
                {
					timeUntilNextFruit += 1020u;
					tickSeasonToCheck = SeasonsHelper.NextSeason(tickSeasonToCheck);
				}

				return timeUntilNextFruit;
			}
		}

		public override void Tick(uint ticksPassed)
        {
            // With fewer than two TickSeasons entries the state is left as it was.
            if (farmTile.FarmData.TickSeasons.Count <= 1) return;
            
            // Only the last entry decides; earlier entries in the list are not looked at.
            if ((farmTile.FarmData.TickSeasons[farmTile.FarmData.TickSeasons.Count - 1].Season & definition.HarvestSeasons) != 0)
				State = TreeState.ReadyToGather;
			else
				State = TreeState.WaitingSeason;
		}

        public void Harvest(PlayerScript player)
        {
            // Nothing happens unless ready; the must-be-harvested-by-player rule is checked in
            // Work, not here.
            if (State == TreeState.ReadyToGather) {
                uint earnedXp = farmTile.FarmData.EarnXp(definition.HarvestXp, player, true);
                
                farmTile.FarmData.ItemHarvested(definition, player, 1);
                
                // Without a player the resource is paid once; with one it is multiplied by
                // FarmResourceBoost.
                int compensation = 1;
                if (player != null)
                {
                    player.EarnEffort();
                    compensation = player.FarmResourceBoost;
                }
                
                FarmMoney harvestMoney = HarvestMoney(player);
                farmTile.FarmData.EarnMoney(harvestMoney, player);
                harvestedResources.Clear();
                harvestedResources.Add(definition.Resource * compensation);
                bool superHarvest = farmTile.FarmData.FarmRandom.RollDice(GameGlobals.TreeSuperHarvestChance(Level));
                if (superHarvest)
                    FarmResource.AddToList(harvestedResources, GameGlobals.SuperHarvestResource);
                farmTile.FarmData.EarnResources(harvestedResources, player, false);
                farmTile.FarmData.CheckQuestProgress(player, definition, 1);
                farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, earnedXp, harvestMoney, harvestedResources);
                
                // State is reset before SuperHarvestPerformed and OnHarvest run, so their handlers
                // already see WaitingSeason.
                State = TreeState.WaitingSeason;
                
                if (superHarvest)
                    farmTile.FarmData.SuperHarvestPerformed(player);
                
                OnHarvest?.Invoke(superHarvest);
            }
        }
        
        /// <summary>
        /// One static list reused by every FarmTree harvest and cleared at the start of each, so
        /// one harvest's entries are not counted in the next; capacity 2 fits the base resource
        /// plus the optional super-harvest resource.
        /// </summary>
        private static readonly List<FarmResource> harvestedResources = new List<FarmResource>(2);

        /// <summary>
        /// Harvest is refused with no reason set when there is no player and the item must be
        /// harvested by one; recycling succeeds in any state.
        /// </summary>
        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1)
        {
            failReason = FailedActionReason.None;

            switch (workType)
            {
                case WorkType.Harvest:
                {
                    if (State == TreeState.ReadyToGather) {
                        if (player == null && farmTile.FarmData.ItemMustBeHarvestedByPlayer(definition))
                            return false;
                        if (performWork)
                            Harvest(player);
                        return true;
                    }

                    failReason = FailedActionReason.TreeNotReady;
                    break;
                }
                
                case WorkType.Recycle:
                {
                    if (performWork)
                    {
                        // The tile is cleared first; the recycle value still comes from this
                        // object's definition field.
                        farmTile.ClearContents();
                        farmTile.SetGrass();
						
						FarmMoney recycleMoney = farmTile.FarmData.GetRecycleMoney(definition);
                        farmTile.Chunk.FarmData.EarnMoney(recycleMoney, player);
                        farmTile.Chunk.FarmData.ActionPerformed(farmTile.WorldPosition, 0, recycleMoney);
                    }
                    return true;
                }
                default:
                    return false;
            }

            return false;
        }

        public override bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle)
        {
            if (otherTile.Category != FarmTileContentsType.Tree) return false;
            if (forRecycle) return true;
            // The cast relies on the category check above; moving trees together requires the same
            // state, recycling does not.
            if (state != ((FarmTree) otherTile).state) return false;

            return true;
        }

        public override JObject ToJson()
        {
            JObject json = base.ToJson();
            json.Add("state", (int)state);
            json.Add("id", definition.FullId);
            return json;
        }

        /// <summary>
        /// With writeObjectTags false the properties go into an object the caller has already
        /// opened; the base is always called without its own tags.
        /// </summary>
        public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true)
        {
			if (writeObjectTags)
				writer.WriteStartObject();

			base.ToJson(writer, false);
			JsonHelper.AddProperty(writer, "state", (int)state);
			JsonHelper.AddProperty(writer, "id", definition.FullId);

			if (writeObjectTags)
				writer.WriteEndObject();
		}

        protected override bool FromJson(JObject json)
        {
            if (!base.FromJson(json))
                return false;
            
            // A missing state reads as 0, which is ReadyToGather, the first enum member.
            State = (TreeState)JsonHelper.ParseIntAttribute(json, "state", 0);

            string definitionId = JsonHelper.GetAttribute(json, "id", string.Empty);
            shopItemDefinition = definition = ShopManager.GetFarmItem<TreeDefinition>(definitionId);
            if (definition == null)
            {
                UnityEngine.Debug.LogError("Tree definition not found! " + definitionId);
                return false;
            }

            return true;
        }

        public override void ToBinary(System.IO.BinaryWriter writer)
        {
            base.ToBinary(writer);
            // Layout after the base data: definition id hash, then state as one byte; FromBinary
            // reads in this order.
            writer.Write(definition.FullIdHash);
            writer.Write((byte)state);
        }

        protected override void FromBinary(System.IO.BinaryReader reader)
        {
            base.FromBinary(reader);
            int definitionId = reader.ReadInt32();
            shopItemDefinition = definition = ShopManager.GetFarmItemByHash<TreeDefinition>(definitionId);
            // An unknown hash is only logged; reading goes on so the state byte is still consumed.
            if (definition == null)
            {
                UnityEngine.Debug.LogError("Tree definition not found! " + definitionId);
            }
            State = (TreeState)(byte)reader.ReadByte();
        }

    }
}
