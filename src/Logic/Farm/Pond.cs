/*
 * Groups adjacent pond tiles into one harvestable unit and turns a harvest into money, experience,
 * resources and quest progress for the farm. Each tile's PondContents keeps its own state. The
 * pond's Waiting or ReadyToHarvest state is derived from those tiles, either promoted by a single
 * tile or recomputed over all of them. Harvest first checks CanBeHarvested, then takes at most 15
 * ready tiles, rolls success for each with the pond's own seeded generator and reports the totals
 * to FarmData. Tiles move between ponds through AddTile, RemoveTile, Merge and Split, and only the
 * id, main tile and generator seed are saved.
 */
namespace Logic.Farm
{
    using JetBrains.Annotations;
    using Lorrevia.Utils;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Logic.Farm.Contents;

    public class Pond 
    {
        /// <summary>
        /// Scratch lists shared by every pond. Harvest clears both at its start, so the lists it
        /// passes to FarmData are refilled on the next Harvest of any pond.
        /// </summary>
        private static List<PondContents> tempHarvestedList = new List<PondContents>();
        private static List<FarmResource> tempResourceList = new List<FarmResource>();

        /// <summary>
        /// Cached summary of the tiles, kept current by the two UpdatePondState overloads: one can
        /// only promote it, the other recomputes it.
        /// </summary>
        private PondState state;
        /// <summary>
        /// Tiles in insertion order. Index 0 takes over as main tile when the main one is removed,
        /// and GetTileIndex reports positions in this list.
        /// </summary>
        private List<PondContents> tiles = new List<PondContents>();
        /// <summary>
        /// Tile id that stands for the whole pond in saves. RepositionTile follows it when that
        /// tile moves.
        /// </summary>
        protected FarmTileId mainTile;
        protected uint id;
        protected FarmData farmData;
        /// <summary>
        /// Per-pond generator for success rolls. Its current seed is what both save formats store.
        /// </summary>
        private FastRandom random;

        public Pond(FarmData farmData, PondDefinition definition, FarmTile farmTile, uint id)
        {
            this.farmData = farmData;
            this.mainTile = farmTile.TileId;
            this.id = id;

            // The first tile's contents are created, attached to the FarmTile and listed, so this
            // tile is also the main tile.
            PondContents contents = new PondContents(this, definition, farmTile);
            farmTile.SetContent(contents);
            tiles.Add(contents);

            // The seed comes from the farm's world ticks. A tick count of zero is replaced by a
            // random seed before the generator is built.
            uint seed = farmData.WorldTicks;
            if (seed == 0)
            {
                seed = GameMath.Random.NextUInt();
            }
            
            random = new FastRandom(seed);
            random.Randomize(20);
        }

        /// <summary>
        /// Data-only constructor used by loading and Split. No tile is added, and id, main tile and
        /// generator are filled in by the caller.
        /// </summary>
        public Pond(FarmData farmData)
        {
            this.farmData = farmData;
        }

        /// <summary>
        /// Only moves Waiting to ReadyToHarvest, so a ready pond is left as it is.
        /// </summary>
        public void SetReadyToHarvest()
        {
            if (state == PondState.Waiting)
            {
                state = PondState.ReadyToHarvest;
            }
        }

        public PondState State
        {
            get { return state; }
        }

        public int GetTileIndex(PondContents afc)
        {
            return tiles.IndexOf(afc);
        }
        
        public event Action<PlayerScript, bool> OnHarvest;
        public event Action<bool> OnUpdated;

        /// <summary>
        /// Money preview without side effects. It sums the harvest money of up to 15 ready tiles
        /// (the same cap Harvest uses), using the pond boost times the player's money boost, or 1.0
        /// without a player. No dice are rolled and no state changes. With 20 ready tiles the sum
        /// stops after the 15th.
        /// </summary>
        public FarmMoney HarvestMoney(PlayerScript player)
        {
            FarmMoney money = new FarmMoney(0, 0, 0, 0);
            int harvested = 0;
            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].State == PondContents.PondContentsState.ReadyToHarvest)
                {
                    money += tiles[i].Definition.GetHarvestMoney(tiles[i].Level, farmData.GetMoneyMultiplier(FarmBoostCategories.Pond)*(player != null ? player.FarmMoneyBoost : 1.0f));
                    harvested++;

                    if (harvested >= 15)
                    {
                        break;
                    }
                }
            }
            return money;
        }

        public FarmTileId MainTile
        {
            get { return mainTile; }
        }

        public List<PondContents> Tiles
        {
            get { return tiles; }
        }

        public uint Id
        {
            get { return id; }
        }

        public FarmData Data
        {
            get { return farmData; }
        }

        /// <summary>
        /// Only the main tile id is tracked here, so a move matters only when it starts from the
        /// main tile.
        /// </summary>
        public void RepositionTile(PondContents contents, FarmTileId from, FarmTileId to)
        {
            if (mainTile == from)
            {
                mainTile = to;
            }
        }

        /// <summary>
        /// Creates contents for a newly placed tile and notifies listeners with false. Unlike the
        /// other AddTile overload, it does not re-evaluate the pond state.
        /// </summary>
        public void AddTile(PondDefinition def, FarmTile ft)
        {
            PondContents contents = new PondContents(this, def, ft);
            tiles.Add(contents);
            ft.SetContent(contents);
            
            if (OnUpdated != null)
            {
                OnUpdated(false);
            }
        }

        /// <summary>
        /// Remove a tile from the pond
        /// </summary>
        public void RemoveTile(PondContents afc, bool updateAdjacency = true)
        {
            tiles.Remove(afc);

            // Removing the last tile hands the pond to FarmData.RemovePond and raises no
            // OnUpdated. Otherwise a new main tile is chosen if needed, adjacency is rechecked
            // when asked, and listeners receive the updateAdjacency flag.
            if (tiles.Count == 0)
            {
                farmData.RemovePond(this);
            }
            else
            {
                if (afc.Tile.TileId == mainTile)
                {
                    // The oldest remaining tile becomes main, and its contents are told so.
                    mainTile = tiles[0].Tile.TileId;
                    tiles[0].MainTileChanged(true);
                }

                if (updateAdjacency)
                {
                    farmData.CheckPondAdjacency(this);
                }

                if (OnUpdated != null)
                {
                    OnUpdated(updateAdjacency);
                }
            }

            // Runs in both branches. With no tiles left, the state falls back to Waiting.
            UpdatePondState();
        }

        /// <summary>
        /// Attaches contents that already exist, as Split does. The state can only be promoted
        /// here.
        /// </summary>
        public void AddTile(PondContents afc)
        {
            tiles.Add(afc);
            UpdatePondState(afc);
        }

        /// <summary>
        /// With a player, the pond state alone decides. Without one, at least one ready tile must
        /// be allowed without a player. Otherwise the result is PondNotReady even though the pond
        /// state is ReadyToHarvest.
        /// </summary>
        public bool CanBeHarvested([CanBeNull] PlayerScript player, out FailedActionReason failReason)
        {
            if (state == PondState.ReadyToHarvest)
            {
                if (player == null)
                {
                    for (int i = 0; i < tiles.Count; i++)
                    {
                        if (tiles[i].State == PondContents.PondContentsState.ReadyToHarvest)
                        {
                            if (!farmData.ItemMustBeHarvestedByPlayer(tiles[i].Definition))
                            {
                                failReason = FailedActionReason.None;
                                return true;
                            }
                        }
                    }

                    failReason = FailedActionReason.PondNotReady;
                    return false;
                }

                failReason = FailedActionReason.None;
                return true;
            }

            failReason = FailedActionReason.PondNotReady;
            return false;
        }

        public bool Harvest(PlayerScript player, PondContents contents, out FailedActionReason failReason)
        {
            if (!CanBeHarvested(player, out failReason))
            {
                return false;
            }

            tempHarvestedList.Clear();
            tempResourceList.Clear();
            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].State == PondContents.PondContentsState.ReadyToHarvest)
                {
                    // Player-only items are skipped when no player harvests, which matches the
                    // check in CanBeHarvested.
                    if (player == null && farmData.ItemMustBeHarvestedByPlayer(tiles[i].Definition))
                    {
                        continue;
                    }

                    // Each picked tile is marked harvested before its roll, so a failed roll still
                    // uses the tile up.
                    tiles[i].Harvested();
                    tempHarvestedList.Add(tiles[i]);

                    // At most 15 tiles per call. PendingHarvests counts calls in batches of this
                    // same size.
                    if (tempHarvestedList.Count >= 15)
                    {
                        break;
                    }
                }
            }

            FarmMoney money = new FarmMoney(0, 0, 0, 0);
            uint xp = 0;
            // Without a player, no effort is earned, resources are not multiplied and only the
            // pond boost applies.
            int resourceMultiplier = 1;
            float boost = farmData.GetMoneyMultiplier(FarmBoostCategories.Pond);
            
            if (player != null)
            {
                player.EarnEffort(1);
                resourceMultiplier = player.FarmResourceBoost;
                boost *= player.FarmMoneyBoost;
            }
            
            bool superHarvest = false;
            for (int i = 0; i < tempHarvestedList.Count; i++)
            {
                var toHarvest = tempHarvestedList[i];
                PondDefinition definition = toHarvest.Definition;
                // The farm-wide level for the definition drives both the money and the super
                // harvest chance.
                uint level = farmData.GetItemLevel(definition);

                // SuccessChance is a percentage: 80 becomes a 0.8 chance on the pond's generator.
                if (random.RollDice(definition.SuccessChance*0.01f))
                {
                    FarmMoney itemMoney = definition.GetHarvestMoney(level, boost);
                    money += itemMoney;

                    FarmResource hj = definition.Resource*resourceMultiplier;

                    // The super harvest roll uses the farm's shared generator, so the pond's own
                    // generator is not advanced by it.
                    bool itemIsSuperHarvest = farmData.FarmRandom.RollDice(GameGlobals.PondSuperHarvestChance(level));
                    if (itemIsSuperHarvest)
                    {
                        superHarvest = true;
                        // The super harvest resource is added to the list before the item's own
                        // resource.
                        FarmResource.AddToList(tempResourceList, GameGlobals.SuperHarvestResource);
                    }
                    FarmResource.AddToList(tempResourceList, hj);

                    if (itemIsSuperHarvest)
                    {
                        farmData.SuperHarvestPerformed(player);
                    }

                    // Only successful items advance quests. Failed items still pay fail money and
                    // still count toward ItemHarvested and harvest experience.
                    farmData.CheckQuestProgress(player, (HarvestItemDefinition) definition, 1);
                }
                else
                {
                    FarmMoney itemMoney = definition.GetFailMoney(level, boost);
                    money += itemMoney;
                }

                farmData.ItemHarvested(definition, player, 1);
                xp += definition.HarvestXp;
            }

            // The value EarnXp returns, not the raw sum, is what ActionPerformed reports.
            xp = farmData.EarnXp(xp, player, true);
            farmData.EarnMoney(money, player);

            if (tempResourceList.Count > 0)
            {
                farmData.EarnResources(tempResourceList, player, false);
            }

            // Feedback is placed at the player, or, without one, at the tile of the contents the
            // harvest started from, at that tile's height.
            UnityEngine.Vector3 pos;
            if(player != null)
            {
                pos = player.transform.position;
            }
            else
            {
                pos = GameGlobals.GetTilePosition(contents.Tile.TileId, farmData.GetTileHeight(contents.Tile.TileId));
            }
            farmData.ActionPerformed(pos, xp, money, tempResourceList, false);

            // The count passed here includes tiles whose roll failed.
            farmData.PondHarvested(this, player, tempHarvestedList.Count);

            if (OnHarvest != null)
            {
                OnHarvest(player, superHarvest);
            }

            // Full recompute, so the pond returns to Waiting once no ready tile is left.
            UpdatePondState();
            
            return true;
        }

        /// <summary>
        /// Promotion only: a ready pond stays ready, and a Waiting pond becomes ready when this one
        /// tile is ready.
        /// </summary>
        private void UpdatePondState(PondContents pc)
        {
            if (state == PondState.ReadyToHarvest)
            {
                return;
            }

            if (pc.State == PondContents.PondContentsState.ReadyToHarvest)
            {
                state = PondState.ReadyToHarvest;
            }
        }

        /// <summary>
        /// Waiting unless any tile is ready. This is the only path that can lower the state.
        /// </summary>
        private void UpdatePondState()
        {
            state = PondState.Waiting;
            for (int i = 0; i < tiles.Count; i++)
            {
                PondContents pc = tiles[i];
                if (pc.State == PondContents.PondContentsState.ReadyToHarvest)
                {
                    state = PondState.ReadyToHarvest;
                    break;
                }
            }
        }

        public uint PendingHarvests
        {
            get
            {
                uint count = 0;
                for (int i = 0; i < tiles.Count; i++)
                {
                    PondContents pc = tiles[i];
                    if (pc.State == PondContents.PondContentsState.ReadyToHarvest)
                    {
                        count++;
                    }
                }

                // Rounds up in batches of 15: 0 ready tiles gives 0, 15 gives 1, 16 gives 2, and
                // 31 gives 3.
                return (count + 15u - 1u)/15u;
            }
        }

        /// <summary>
        /// Appends every tile of otherField after this pond's tiles and points each one at this
        /// pond. The other pond's main tile is told it is no longer main, while this pond keeps its
        /// own main tile. otherField's list itself is not emptied here.
        /// </summary>
        public void Merge(Pond otherField)
        {
            int before = tiles.Count;

            tiles.AddRange(otherField.tiles);

            foreach (PondContents t in otherField.tiles)
            {
                if (t.Tile.TileId == otherField.mainTile)
                {
                    t.MainTileChanged(false);
                }

                t.SetPond(this);
            }

            UpdatePondState();

            if (OnUpdated != null)
            {
                OnUpdated(false);
            }
        }

        /// <summary>
        /// Called when a tile moves into this pond, and can only promote the state.
        /// </summary>
        public void MovedTileIn(PondContents pc)
        {
            UpdatePondState(pc);
        }

        /// <summary>
        /// Moves the listed tiles into a new pond with the given id. The first listed tile becomes
        /// the new pond's main tile. If this pond's main tile is among the moved ones, it is
        /// demoted unless it is that first tile, and this pond's first remaining tile becomes main.
        /// That indexing needs at least one tile left behind.
        /// </summary>
        public Pond Split(List<PondContents> tiles, uint id)
        {
            Pond newPond = new Pond(farmData);
            newPond.id = id;
            newPond.mainTile = tiles[0].Tile.TileId;
            // The new generator starts from this pond's current seed, and each generator is then
            // advanced by its own Randomize call.
            newPond.random = new FastRandom(random.CurrentSeed);
            newPond.random.Randomize(20);
            random.Randomize(1);

            PondContents mainTile = null;
            bool hasMainTile = false;
            foreach (PondContents t in tiles)
            {
                if (t.Tile.TileId == this.mainTile)
                {
                    mainTile = t;
                    hasMainTile = true;
                }

                this.tiles.Remove(t);
                t.SetPond(newPond);
                newPond.AddTile(t);
            }

            if (hasMainTile)
            {
                if (newPond.mainTile != mainTile.Tile.TileId)
                {
                    mainTile.MainTileChanged(false);
                    tiles[0].MainTileChanged(true);
                }

                this.mainTile = this.tiles[0].Tile.TileId;
                this.tiles[0].MainTileChanged(true);
            }
            else
            {
                // When this pond's main tile stays, only the new pond's first tile needs marking
                // as main.
                tiles[0].MainTileChanged(true);
            }

            // Both states are recomputed, because the moves above could only promote the new pond
            // and never lowered this one.
            newPond.UpdatePondState();
            UpdatePondState();

            // Only this pond raises OnUpdated, with true.
            if (OnUpdated != null)
            {
                OnUpdated(true);
            }

            return newPond;
        }

        /// <summary>
        /// Both JSON writers emit the same three fields. The seed is written as a string and read
        /// back as a long by FromJson.
        /// </summary>
        public JObject ToJson()
        {
            JObject json = new JObject();
            json.Add("building_id", (int) id);
            mainTile.ToJson(json, "tile");
            json.Add("random_seed", random.CurrentSeed.ToString());
            return json;
        }

        public void ToJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            JsonHelper.AddProperty(writer, "building_id", (int) id);
            mainTile.ToJson(writer, "tile");
            JsonHelper.AddProperty(writer, "random_seed", random.CurrentSeed.ToString());
            writer.WriteEndObject();
        }

        /// <summary>
        /// The order id, main tile, seed must match FromBinary.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            writer.Write(id);
            BinaryHelper.WriteTileId(writer, mainTile);
            writer.Write(random.CurrentSeed);
        }

        public void FromJson(JObject json)
        {
            id = json.ParseUIntAttribute("building_id", 0);
            mainTile = FarmTileId.FromJson(json, "tile");

            // Upgrades run from the higher threshold down. A version 13 save runs the version 17
            // step and then the version 13 step, while saves from 18 to 120 skip both.
            if (farmData.VersionBeingLoaded <= 17)
            {
                UpgradeFromVersion17(json);
            }

            if (farmData.VersionBeingLoaded <= 13)
            {
                UpgradeFromVersion13(json);
            }

            // A missing random_seed reads as 0, which the version 120 step replaces for saves up
            // to that version.
            random = new FastRandom(json.ParseLongAttribute("random_seed", 0));

            if (farmData.VersionBeingLoaded <= 120)
            {
                UpgradeFromVersion120();
            }
        }

        /// <summary>
        /// The pond definition id read from the pond's JSON is handed to FarmData keyed by pond id.
        /// An unknown id is logged and skipped.
        /// </summary>
        private void UpgradeFromVersion17(JObject json)
        {
            string pondId = json.GetAttribute("id", string.Empty);
            PondDefinition pond = ShopManager.GetFarmItem<PondDefinition>(pondId);
            if (pond == null)
            {
                UnityEngine.Debug.LogError("Pond definition not found! " + pondId);
                return;
            }

            farmData.Upgrade_V17_PondDefinitions_Set(id, pond);
        }

        /// <summary>
        /// The stored waited time is handed to FarmData, and a missing value reads as 0.
        /// </summary>
        private void UpgradeFromVersion13(JObject json)
        {
            uint time = json.ParseUIntAttribute("time", 0);
            farmData.Upgrade_V13_PondWaitedTime_Set(id, time);
        }

        private void UpgradeFromVersion120()
        {
            // Only a zero seed is replaced, with a random one.
            if (random.CurrentSeed == 0)
            {
                random.Reinitialise((long) GameMath.Random.NextUInt());
            }
        }

        /// <summary>
        /// The binary path runs no version upgrades and keeps the stored seed as read.
        /// </summary>
        public void FromBinary(BinaryReader reader)
        {
            id = reader.ReadUInt32();
            mainTile = BinaryHelper.ReadTileId(reader);
            random = new FastRandom(reader.ReadInt64());
        }

        /// <summary>
        /// Both factories start from the data-only constructor, so the pond begins with no tiles
        /// and the Waiting state.
        /// </summary>
        public static Pond FromJson(FarmData farmData, JObject json)
        {
            Pond pen = new Pond(farmData);
            pen.FromJson(json);
            return pen;
        }

        public static Pond FromBinary(FarmData farmData, BinaryReader reader)
        {
            Pond pen = new Pond(farmData);
            pen.FromBinary(reader);
            return pen;
        }

        public enum PondState
        {
            Waiting, ReadyToHarvest
        }
    }
}
