/*
 * Tracks a field of adjacent farm tiles holding animals, with one food store for each species that
 * all of that species' tiles share. Tiles move between the flat tiles list and their species'
 * Tiles list through AddTile, RemoveTile, Split and Merge, and each of these recomputes tileCount.
 * Tick drains each species' food through its tiles and rations it when stock is short. Refill buys
 * up to 12 feed loads into Food. Feeder refills walk the tiles round-robin from
 * lastFeederTileIndex and add up to two loads per tile into ExtraFood. The whole state saves to
 * and loads from JSON or binary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Logic.Farm
{
    public class AnimalField
    {
        /// <summary>
        /// Food state for one AnimalDefinition within a field. Capacity grows with the number of
        /// that species' tiles in Tiles. ExtraFood is the feeder stock and is used up before Food.
        /// </summary>
        public class FieldRaceData
        {
            public FieldRaceData(AnimalDefinition animal)
            {
                Definition = animal;
                Food = 0;
                ExtraFood = 0;
            }

            /// <summary>
            /// Per-tile capacity times tile count, e.g. FoodCapacity 10 with 3 tiles gives 30. A
            /// species with no tiles has capacity 0.
            /// </summary>
            public uint MaxFood => Definition.FoodCapacity * (uint) Tiles.Count;

            /// <summary>
            /// Returns 0 instead of letting the uint subtraction wrap when Food is above MaxFood.
            /// </summary>
            public uint RemainingFoodCapacity
            {
                get
                {
                    var capacity = MaxFood;
                    var actFood = this.Food;
                    if ( actFood > capacity )
                        return 0;
                    return capacity - actFood;
                }
            }

            /// <summary>
            /// Including ExtraFood, the result can reach 3, since ExtraFood may be up to twice
            /// MaxFood.
            /// </summary>
            public float FillProgress(bool includeExtraFood)
            {
                return (float) (includeExtraFood ? FoodAvailable : this.Food) / MaxFood;
            }

            public uint FoodAvailable => Food + ExtraFood;

            public uint MaxExtraFood => MaxFood * 2;

            /// <summary>
            /// Counts whole feeder loads that still fit. For example, with FoodCapacity 10 and 2
            /// tiles, MaxExtraFood is 40; with ExtraFood at 15 this gives (40-15)/10 = 2.
            /// </summary>
            public uint AvailableFeederLoads
            {
                get
                {
                    if ( this.ExtraFood > MaxExtraFood )
                        return 0;

                    return (MaxExtraFood - ExtraFood) / this.Definition.FoodCapacity;
                }
            }

            /// <summary>
            /// Takes from ExtraFood first and then from Food, each clamped at zero. For example,
            /// ExtraFood 3 and Food 10 consuming 5 leaves 0 and 8. Any demand beyond the total is
            /// dropped.
            /// </summary>
            public void ConsumeFood(uint food)
            {
                if ( this.ExtraFood > 0 )
                {
                    var extraConsumption = Math.Min(this.ExtraFood, food);
                    this.ExtraFood -= extraConsumption;
                    food -= extraConsumption;
                }

                this.Food -= Math.Min(this.Food, food);
            }

            /// <summary>
            /// Clamps the feeder stock to MaxExtraFood after the tile count has changed the cap.
            /// </summary>
            public void UpdateExtraFood()
            {
                ExtraFood = Math.Min( ExtraFood, 2*MaxFood);
            }

            /// <summary>
            /// Adds whole loads with no clamp here; GetFeederPrice limits uses to
            /// AvailableFeederLoads beforehand.
            /// </summary>
            public void FeederRefill(uint uses)
            {
                ExtraFood += uses * Definition.FoodCapacity;
            }

            public AnimalDefinition Definition;
            public uint Food;
            public uint ExtraFood;

            public List<AnimalFieldContents> Tiles = new List<AnimalFieldContents>();

            public JObject ToJson()
            {
                JObject result = new JObject();
                result.Add("id", Definition.FullId);
                result.Add("food", Food);
                result.Add("extraFood", ExtraFood);
                return result;
            }

            public void ToJson(JsonTextWriter writer)
            {
                writer.WriteStartObject();
                writer.AddProperty("id", Definition.FullId);
                writer.AddProperty("food", Food);
                writer.AddProperty("extraFood", ExtraFood);
                writer.WriteEndObject();
            }

            /// <summary>
            /// Write order must match FromBinary: definition hash, Food, ExtraFood.
            /// </summary>
            public void ToBinary( BinaryWriter writer)
            {
                writer.Write(Definition.FullIdHash);
                writer.Write(Food);
                writer.Write(ExtraFood);
            }

            /// <summary>
            /// Returns null for an unknown animal id, and AnimalField.FromJson skips such entries.
            /// </summary>
            public static FieldRaceData FromJson(JObject json)
            {
                var animalId = json.GetAttribute("id", string.Empty);
                var food = json.ParseUIntAttribute("food", 0);
                var extraFood = json.ParseUIntAttribute("extraFood", 0);

                var animalDef = ShopManager.GetFarmItem<AnimalDefinition>(animalId);
                if ( animalDef == null )
                    return null;
                return new FieldRaceData(animalDef) {Food = food, ExtraFood = extraFood,};
            }

            public static FieldRaceData FromBinary(BinaryReader reader)
            {
                // Every field of the record is read even when the hash lookup fails, so the reader
                // stays positioned at the next record.
                var crc = reader.ReadInt32();
                var animalDef = ShopManager.GetFarmItemByHash<AnimalDefinition>(crc);
                if (animalDef == null)
                {
                    Debug.LogError("Animal definition not found! " + crc);
                }

                var food = reader.ReadUInt32();
                var extraFood = reader.ReadUInt32();

                return new FieldRaceData(animalDef) {Food = food, ExtraFood = extraFood,};
            }
        }


        /// <summary>
        /// Sum of all species tile counts, recomputed by updateTileCount after any change to tile
        /// membership.
        /// </summary>
        private int tileCount = 1;
        /// <summary>
        /// Index into tiles where the next feeder round-robin pass starts. It is saved so that
        /// rotation carries on across loads.
        /// </summary>
        private int lastFeederTileIndex = 0;

        private List<FieldRaceData> races = new List<FieldRaceData>();
        /// <summary>
        /// Each AnimalFieldContents sits both here and in its species' Tiles list, and the two must
        /// be kept in step.
        /// </summary>
        private List<AnimalFieldContents> tiles = new List<AnimalFieldContents>();
        protected FarmTileId mainTile;
        public List<FieldRaceData> Races => races;

        public int TileCount => tileCount;

        protected void updateTileCount()
        {
            tileCount = 0;
            foreach ( var raceData in races )
            {
                tileCount += raceData.Tiles.Count;
            }
        }

        /// <summary>
        /// Dry run that only prices a feeder refill. Passing no results list and discarding the end
        /// index leaves the field unchanged.
        /// </summary>
        public bool GetFeederRefillPrice(uint feedTiles, out FarmMoney price, out FarmResource? resourcesUsed,
            out uint feedXp, out FailedActionReason failReason)
        {
            int li;
            return GetFeederPrice(feedTiles, out price, out resourcesUsed, out feedXp, out li, null, out failReason);
        }

        /// <summary>
        /// Per-species tally used while pricing a feeder pass. It is a struct, so a changed copy
        /// has to be written back into the dictionary.
        /// </summary>
        struct FeederDistribution
        {
            public AnimalDefinition Definition;
            public uint AvailableFeeds;
            public uint UsedFeeds;

            public FeederDistribution(AnimalDefinition def, uint availableFeeds)
            {
                AvailableFeeds = availableFeeds;
                Definition = def;
                UsedFeeds = 0;
            }

            public uint RemainingFeeds
            {
                get
                {
                    if ( AvailableFeeds < UsedFeeds )
                        return 0;
                    return AvailableFeeds - UsedFeeds;
                }
            }
        }

        /// <summary>
        /// Static scratch buffers shared by every field and cleared at the start of each use, so
        /// pricing must not overlap.
        /// </summary>
        private static Dictionary<AnimalDefinition, FeederDistribution> tempFeederDistributionDict = new Dictionary<AnimalDefinition, FeederDistribution>(4);
        private static List<FeederDistribution> tempFeederDistributionList = new List<FeederDistribution>(4);

        /// <summary>
        /// Visits up to feedTiles tiles round-robin from lastFeederTileIndex. Each visited tile
        /// whose species still has feeder room adds up to two loads, cutting back to one or none
        /// when cumulative money or resources run short.
        /// </summary>
        private bool GetFeederPrice(uint feedTiles, out FarmMoney price, out FarmResource? resourcesUsed,
            out uint feedXp, out int lastIndex, List<FeederDistribution> results, out FailedActionReason failReason)
        {
            price = new FarmMoney();
            feedXp = 0;
            // No more tiles can be fed than the field holds.
            feedTiles = System.Math.Min(feedTiles, (uint) tiles.Count);
            tempFeederDistributionDict.Clear();
            bool ret = false;
            lastIndex = lastFeederTileIndex;
            failReason = FailedActionReason.None;
            // Type Count marks that no resource type has been chosen yet; the first tile priced
            // sets it.
            var totalResources = new FarmResource(FarmResourceType.Count, 0);

            if (feedTiles > 0)
            {
                int tries = 0;
                int loops = 0;
                // Stays as the reason if every visited species is already full.
                failReason = FailedActionReason.AnimalHasEnoughFood;

                do
                {
                    FarmResource resource;
                    // With 5 tiles and lastFeederTileIndex 3, successive loops visit 3, 4, 0, 1,
                    // 2.
                    int index = (lastFeederTileIndex + loops) % tiles.Count;


                    var def = tiles[index].Definition;
                    var raceData = GetRace(def);

                    FeederDistribution distrib;
                    // One record per species, created on first visit with that species' free
                    // feeder loads as its budget.
                    bool found = tempFeederDistributionDict.TryGetValue(def, out distrib);
                    if (!found)
                    {   //create the distribution record
                        distrib = new FeederDistribution(def, raceData.AvailableFeederLoads);
                        tempFeederDistributionDict[def] = distrib;
                    }

                    if ( distrib.RemainingFeeds > 0)
                    {
                        // A tile uses up one of the requested slots as soon as its species has
                        // room, even if it can then afford no loads.
                        --feedTiles;
                        resource = def.FeederResource;
                        if ( totalResources.Type == FarmResourceType.Count )
                            totalResources.Type = resource.Type;

                        FarmMoney accMoney;
                        FarmResource accResource;
                        uint usesToTest = System.Math.Min(distrib.RemainingFeeds, 2);

                        while ( usesToTest > 0 )
                        {
                            // Money is tested cumulatively, including what earlier tiles in this
                            // pass have already priced.
                            accMoney = price + def.FeedMoney*usesToTest;
                            if ( !farmData.CanPay(accMoney, out var payFailReason) )
                            {
                                --usesToTest;
                                failReason = FailedActionReason.NotEnoughMoney;
                                continue;
                            }

                            // Each tile costs half its resource amount per load, rounded up and
                            // added per tile. For example, Amount 3 with 2 loads adds (6+1)/2 = 3,
                            // and with 1 load adds (3+1)/2 = 2.
                            accResource =
                                new FarmResource(totalResources.Type,
                                    (totalResources.Amount + (resource.Amount*usesToTest + 1)/2));

                            if ( !farmData.HasResources(accResource, out payFailReason) )
                            {
                                --usesToTest;
                                failReason = FailedActionReason.NotEnoughResources;
                                continue;
                            }

                            break;
                        }

                        if ( usesToTest > 0 )
                        {
                            price = price + def.FeedMoney*usesToTest;
                            totalResources.Amount = (totalResources.Amount + (resource.Amount*usesToTest + 1)/2);
                            // XP is counted once per tile fed, not per load.
                            feedXp += def.FeedXp;
                            distrib.UsedFeeds += usesToTest;
                            tempFeederDistributionDict[def] = distrib;
                            ret = true;
                        }
                    }

                    ++tries;
                    ++loops;
                } while ( feedTiles > 0 && tries < tiles.Count );

                // The next pass starts just after the last visited tile.
                lastIndex = (lastFeederTileIndex + loops) % tiles.Count;
            }
            else
            {
                // This branch is reached when no tiles are asked for or the field is empty.
                failReason = FailedActionReason.BuildingNotReady;
            }


            if ( totalResources.Type != FarmResourceType.Count )
            {
                resourcesUsed = totalResources;
            }
            else
            {
                resourcesUsed = null;
            }

            if ( results != null )
            {
                // Every species visited is reported, including those with UsedFeeds 0.
                foreach ( var result in tempFeederDistributionDict )
                {
                    results.Add(result.Value);
                }
            }

            // On failure the first tile's one-load price goes out for display, and failReason
            // keeps the last shortage recorded.
            if ( !ret )
            {
                //always return a price to show in the ui.
                if ( tiles.Count >0)
                {
                    price = tiles[0].Definition.FeedMoney;
                    resourcesUsed = tiles[0].Definition.FeederResource;
                }
                
                
                return false;
            }

            failReason = FailedActionReason.None;
            return ret;
        }

        /// <summary>
        /// Only a successful pricing moves the round-robin index and adds the priced loads to each
        /// species' ExtraFood.
        /// </summary>
        public bool FeederRefill(uint feederCapacity, out FailedActionReason failReason)
        {
            tempFeederDistributionList.Clear();
            FarmMoney price;
            uint feedXp;
            int newUseIndex;
            FarmResource? resourcesUsed;
            if ( !GetFeederPrice(feederCapacity, out price, out resourcesUsed, out feedXp, out newUseIndex,
                tempFeederDistributionList, out failReason) )
                return false;

            lastFeederTileIndex = newUseIndex;
            foreach ( var result in tempFeederDistributionList )
            {
                var raceData = GetRace(result.Definition);
                if ( raceData == null )
                    continue;
                raceData.FeederRefill(result.UsedFeeds);
            }

            return true;
        }


        /// <summary>
        /// Finds a species by reference equality on its definition with a linear scan. It can
        /// optionally append a new empty record.
        /// </summary>
        private FieldRaceData GetRace(AnimalDefinition ad, bool createIfNotFound = false)
        {
            foreach ( var raceData in this.races )
            {
                if ( raceData.Definition == ad )
                {
                    return raceData;
                }
            }

            if ( createIfNotFound )
            {
                var ret = new FieldRaceData(ad);
                races.Add(ret);
                return ret;
            }

            return null;
        }

        public float FillProgress(AnimalDefinition definition, bool includeExtraFood = true)
        {
            var race = GetRace(definition);
            if ( race == null )
            {
                return 0f;
            }

            return race.FillProgress(includeExtraFood);
        }
      

   
        /// <summary>
        /// True when any species has no food at all; a field with no species reports false.
        /// </summary>
        public bool FoodEmpty
        {
            get
            {
                for ( int i = 0; i < races.Count; i++ )
                {
                    if ( races[i].FoodAvailable <= 0 )
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Raised after Refill has done its work.
        /// </summary>
        public event Action OnRefill;

        protected FarmData farmData;
        public FarmData Data { get { return this.farmData; } }

        public AnimalField(FarmData farmData, AnimalDefinition definition, FarmTile farmTile, uint id)
        {
            this.farmData = farmData;
            this.mainTile = farmTile.TileId;
            this.id = id;

            AddTile(definition, farmTile);
        }

        /// <summary>
        /// Builds an empty field for loading; its tiles are attached afterwards.
        /// </summary>
        public AnimalField(FarmData farmData)
        {
            this.farmData = farmData;
        }

        protected uint id;

        public uint Id => id;

        /// <summary>
        /// Wraps a farm tile in new animal contents, registers it with both lists and the farm
        /// tile, and then re-clamps feeder stock.
        /// </summary>
        public void AddTile(AnimalDefinition definition, FarmTile ft)
        {
            var afc = new AnimalFieldContents(this, definition, ft);

            var raceData = GetRace(definition, true);
            raceData.Tiles.Add(afc);

            tiles.Add(afc);

            ft.SetContent(afc);
            UpdateExtraFood();
            updateTileCount();
        }

        public FarmTileId MainTile
        {
            get { return mainTile; }
        }


        /// <summary>
        /// Starts each species at half of its capacity.
        /// </summary>
        public void Randomize()
        {
            foreach ( var raceData in races )
            {
                raceData.Food = raceData.MaxFood / 2;
            }
        }

        private void UpdateExtraFood()
        {
            foreach ( var raceData in races )
            {
                raceData.UpdateExtraFood();
            }
        }

        /// <summary>
        /// Counts the loads each species needs to fill up, then rounds up to batches of 12, the
        /// per-action limit in Refill. For example, 13 loads give (13+11)/12 = 2.
        /// </summary>
        public uint PendingFeeds
        {
            get
            {
                uint ret = 0;
                for ( int i = 0; i < races.Count; i++ )
                {
                    var r = races[i];
                    var rem = r.RemainingFoodCapacity;
                    var needed = rem / r.Definition.FoodCapacity;
                    ret += needed;
                }

                return (ret + 12U - 1U)/12U;
            }
        }

        /// <summary>
        /// The index is within the tile's own species list, not within the whole field.
        /// </summary>
        public int GetTileIndex(AnimalFieldContents afc)
        {
            var raceData = GetRace(afc.Definition);
            return raceData.Tiles.IndexOf(afc);
        }

        /// <summary>
        /// Feeder stock is re-clamped to the smaller capacity. If the field is now empty, it is
        /// removed from the farm. Otherwise the main tile moves to the first remaining tile, an
        /// empty species record is dropped or its Food is clamped, and adjacency can be rechecked
        /// unless the caller defers it.
        /// </summary>
        public void RemoveTile(AnimalFieldContents afc, bool updateAdjacency = true)
        {
            tiles.Remove(afc);

            var raceData = GetRace(afc.Definition);
            raceData.Tiles.Remove(afc);
            UpdateExtraFood();

            if ( tiles.Count == 0 )
            {
                farmData.RemoveAnimal(this);
            }
            else
            {
                if ( afc.Tile.TileId == mainTile )
                {
                    mainTile = tiles[0].Tile.TileId;
                    tiles[0].MainTileChanged(true);
                }


                if ( raceData.Tiles.Count <= 0 )
                {
                    races.Remove(raceData);
                }
                else
                {
                    raceData.Food = System.Math.Min(raceData.Food, raceData.MaxFood);
                }

                if ( updateAdjacency )
                {
                    farmData.CheckAnimalFieldAdjacency(this);
                }
            }

            updateTileCount();
        }

        public List<AnimalFieldContents> Tiles => tiles;

        /// <summary>
        /// Moves the given tiles into a new field with the given id and splits each shared species'
        /// food in proportion to tile counts. The parameter tiles hides the field of the same name,
        /// so tiles[0] means the first moved tile and this.tiles means the remaining ones.
        /// </summary>
        public AnimalField Split(List<AnimalFieldContents> tiles, uint id)
        {
            var newAnimalField = new AnimalField(farmData);
            newAnimalField.id = id;
            newAnimalField.mainTile = tiles[0].Tile.TileId;
            AnimalFieldContents mainAnimalContents = null;
            bool containsMain = false;
            for ( int i = 0; i < tiles.Count; i++ )
            {
                var ct = tiles[i];
                var raceData = GetRace(ct.Definition);
                if ( ct.Tile.TileId == mainTile )
                {
                    mainAnimalContents = ct;
                    containsMain = true;
                }

                this.tiles.Remove(ct);
                raceData.Tiles.Remove(ct);
                newAnimalField.AddTile(ct);
                ct.SetField(newAnimalField);
            }

            UpdateExtraFood();
            newAnimalField.UpdateExtraFood();

            // If the main tile moved, the new field's first tile takes over as its main tile and
            // this field falls back to its first remaining tile.
            if ( containsMain )
            {
                if ( newAnimalField.mainTile != mainAnimalContents.Tile.TileId )
                {
                    mainAnimalContents.MainTileChanged(false);
                    tiles[0].MainTileChanged(true);
                }

                mainTile = this.tiles[0].Tile.TileId;
                this.tiles[0].MainTileChanged(true);
            }
            else
            {
                tiles[0].MainTileChanged(true);
            }


            for ( int i = 0; i < races.Count; i++ )
            {
                var raceData = races[i];
                var newRace = newAnimalField.GetRace(raceData.Definition);
                if ( newRace == null )
                    continue;

                // Tiles have already been moved, so raceData.Tiles.Count is the number that
                // stayed. For example, Food 90 with 2 staying and 1 moving gives the new field
                // 90*1/3 = 30 and leaves 60 here. Integer division rounds in this field's favour.
                var nf = (uint) (raceData.Food*newRace.Tiles.Count)/(uint) (raceData.Tiles.Count + newRace.Tiles.Count);
                var ne = (uint) (raceData.ExtraFood*newRace.Tiles.Count)/
                         (uint) (raceData.Tiles.Count + newRace.Tiles.Count);

                newRace.Food = nf;
                raceData.Food -= nf;

                newRace.ExtraFood = ne;
                raceData.ExtraFood -= ne;

                if ( raceData.Tiles.Count == 0 )
                {
                    // Decrementing i keeps the next species from being skipped after a removal.
                    races.RemoveAt(i--);
                }
            }

            return newAnimalField;
        }

        /// <summary>
        /// Registers existing contents without touching the farm tile or feeder stock, and returns
        /// their index in tiles.
        /// </summary>
        public int AddTile(AnimalFieldContents afc)
        {
            var idx = tiles.Count;
            tiles.Add(afc);

            var raceData = GetRace(afc.Definition, true);
            raceData.Tiles.Add(afc);
            updateTileCount();
            return idx;
        }

        static int CompareItemsByRemainingTime(AnimalFieldContents afc1, AnimalFieldContents afc2)
        {
            return afc1.RemainingTime.CompareTo(afc2.RemainingTime);
        }

        /// <summary>
        /// Each species is ticked on its own against its own food store.
        /// </summary>
        public virtual void Tick(uint ticksPassed)
        {
            for ( int i = 0; i < races.Count; i++ )
            {
                this.TickRace(races[i], ticksPassed);
            }
        }

        /// <summary>
        /// For multi-tick steps, demand is estimated as the ticks each growing animal still needs.
        /// For example, with 10 ticks and remaining times 4, 10 and 20, demand is 4+10+10 = 24.
        /// When stock falls short, tiles are served soonest-finishing first, each offered an equal
        /// share of what is left among the tiles not yet served, so unspent shares carry over to
        /// later tiles. Otherwise tiles are served in list order, each offered everything still
        /// available.
        /// </summary>
        private void TickRace(FieldRaceData frd, uint ticksPassed)
        {
            if ( ticksPassed > 1 )
            {
                uint neededTicks = 0;
                for ( int i = 0; i < frd.Tiles.Count; ++i )
                {
                    if ( frd.Tiles[i].State == AnimalFieldContents.AnimalState.Growing )
                    {
                        neededTicks += System.Math.Min(ticksPassed, frd.Tiles[i].RemainingTime);
                    }
                }

                if ( frd.FoodAvailable < neededTicks )
                {
                    var sortedTiles = new List<AnimalFieldContents>(frd.Tiles);
                    sortedTiles.Sort(CompareItemsByRemainingTime);

                    for ( int i = 0; i < sortedTiles.Count; ++i )
                    {
                        uint foodAvailablePerAnimal = frd.FoodAvailable/(uint) (sortedTiles.Count - i);

                        var food = sortedTiles[i].ConsumeFood(ticksPassed, foodAvailablePerAnimal);
                        frd.ConsumeFood(food);
                    }

                    return;
                }
            }

            for ( int i = 0; i < frd.Tiles.Count; i++ )
            {
                if ( frd.FoodAvailable == 0 )
                    break;
                var food = frd.Tiles[i].ConsumeFood(ticksPassed, frd.FoodAvailable);
                frd.ConsumeFood(food);
            }
        }

        /// <summary>
        /// Succeeds when some species has room for at least one full load and the farm can pay for
        /// one load. If not, failReason holds the reason from the last species checked.
        /// </summary>
        public bool CanBeFilled(out FailedActionReason failReason)
        {
            failReason = FailedActionReason.AnimalHasEnoughFood;
            for ( int i = 0; i < races.Count; i++ )
            {
                var raceData = races[i];
                if ( raceData.Food > raceData.MaxFood - raceData.Definition.FoodCapacity )
                {
                    failReason = FailedActionReason.AnimalHasEnoughFood;
                    continue;
                }

                if ( !farmData.CanPay(raceData.Definition.FeedMoney, out failReason) )
                {
                    continue;
                }

                failReason = FailedActionReason.None;
                return true;
            }

            return false;
        }

        /// <summary>
        /// With performWork false this only checks. Otherwise it buys loads for each species in
        /// order, up to 12 in total, each species limited by its free room and by what the farm can
        /// afford. Money, XP and food are applied, and one effort point goes to the player.
        /// </summary>
        public bool Refill(AnimalFieldContents contents, PlayerScript player, bool performWork,
            out FailedActionReason failReason)
        {
            if ( !CanBeFilled(out failReason) )
                return false;

            if ( performWork )
            {
                uint totalFilled = 0;
                FarmMoney totalMoney = new FarmMoney(0, 0, 0, 0);
                uint xpToBeEarned = 0;
                for ( int i = 0; i < races.Count; i++ )
                {
                    var raceData = races[i];
                    var rem = raceData.RemainingFoodCapacity;
                    //the field is cherry-picking tiles.
                    if ( player == null && farmData.ItemMustBeHarvestedByPlayer(raceData.Definition) )
                        continue;

                    uint filled = System.Math.Min(12U - totalFilled,
                        rem/raceData.Definition.FoodCapacity);
                    filled = System.Math.Min(filled, farmData.HowManyCanPay(raceData.Definition.FeedMoney));
                    if ( filled == 0 )
                        continue;

                    totalFilled += filled;
                    farmData.TryBuy(raceData.Definition.FeedMoney*filled, player);
                    xpToBeEarned += farmData.EarnXp(raceData.Definition.FeedXp*filled, player, false);
                    raceData.Food += raceData.Definition.FoodCapacity*filled;
                    totalMoney += raceData.Definition.FeedMoney*filled;
                }

                if ( player != null )
                {
                    player.EarnEffort(1);
                }

                // The money total is negated here so that it reports as a cost.
                farmData.ActionPerformed(contents.Tile.WorldPosition, xpToBeEarned, -totalMoney);

                if ( OnRefill != null )
                    OnRefill();
            }

            return true;
        }

        /// <summary>
        /// Takes over the other field's tiles and food. The other field's main tile is unmarked,
        /// and this field keeps its own main tile. ExtraFood is re-clamped to the combined
        /// capacity.
        /// </summary>
        public void Merge(AnimalField otherField)
        {
            this.tiles.AddRange(otherField.tiles);
            foreach ( var tile in otherField.tiles )
            {
                var raceData = this.GetRace(tile.Definition, true);
                raceData.Tiles.Add(tile);

                if ( tile.Tile.TileId == otherField.mainTile )
                {
                    tile.MainTileChanged(false);
                }

                tile.SetField(this);
            }

            for ( int i = 0; i < otherField.races.Count; i++ )
            {
                var otherRaceData = otherField.races[i];
                var thisRaceData = this.GetRace(otherRaceData.Definition);
                thisRaceData.Food += otherRaceData.Food;
                thisRaceData.ExtraFood += otherRaceData.ExtraFood;
            }

            UpdateExtraFood();
            updateTileCount();
        }

        /// <summary>
        /// Only the main tile id follows the move; the contents themselves are not touched.
        /// </summary>
        public void RepositionTile(AnimalFieldContents contents, FarmTileId from, FarmTileId to)
        {
            if ( mainTile == from )
                mainTile = to;
        }

        public JObject ToJson()
        {
            JObject result = new JObject();
            result.Add("building_id", (int) id);
            mainTile.ToJson(result, "tile");
            JArray animals = new JArray();
            foreach ( var raceData in races )
            {
                animals.Add(raceData.ToJson());
            }

            result.Add("races", animals);
            result.Add("lastfeedertileindex", lastFeederTileIndex);
            return result;
        }

        public void ToJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            writer.AddProperty("building_id", (int) id);
            mainTile.ToJson(writer, "tile");
            writer.WritePropertyName("races");
            writer.WriteStartArray();
            foreach ( var raceData in races )
            {
                raceData.ToJson(writer);
            }

            writer.WriteEndArray();
            writer.AddProperty("lastfeedertileindex", lastFeederTileIndex);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Saves from version 16 or older hold a single species at the top level; later ones hold a
        /// races array.
        /// </summary>
        public void FromJson(JObject json)
        {
            id = json.ParseUIntAttribute("building_id", 0);
            mainTile = FarmTileId.FromJson(json, "tile");
            if ( farmData.VersionBeingLoaded <= 16 )
                UpgradeFromVersion16(json);
            else
            {
                var animals = json.GetValue("races") as JArray;
                for ( int i = 0; i < animals.Count; i++ )
                {
                    var race = FieldRaceData.FromJson(animals[i] as JObject);
                    if ( race != null )
                        races.Add(race);
                }
            }

            this.lastFeederTileIndex = json.ParseIntAttribute("lastfeedertileindex", 0);
            updateTileCount();
        }

        /// <summary>
        /// Builds the only species record from top-level id and food, with ExtraFood starting at 0.
        /// </summary>
        private void UpgradeFromVersion16(JObject json)
        {
            var id = json.GetAttribute("id", string.Empty);
            var animalDef = ShopManager.GetFarmItem<AnimalDefinition>(id);
            if ( animalDef == null )
            {
                Debug.LogError("Animal definition not found! " + id);
            }

            var food = json.ParseUIntAttribute("food", 0);
            var frd = new FieldRaceData(animalDef);
            frd.Food = food;
            races.Add(frd);
        }

        /// <summary>
        /// The species count is written as a byte and the feeder index as a ushort, and FromBinary
        /// reads them back with the same widths and in the same order.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            writer.Write(id);
            BinaryHelper.WriteTileId(writer, mainTile);
            writer.Write((byte) races.Count);
            foreach ( var raceData in races )
            {
                raceData.ToBinary(writer);
            }

            writer.Write((ushort) lastFeederTileIndex);
        }

        public void FromBinary(BinaryReader reader)
        {
            id = reader.ReadUInt32();
            mainTile = BinaryHelper.ReadTileId(reader);
            var count = reader.ReadByte();
            for ( int i = 0; i < count; i++ )
            {
                var race = FieldRaceData.FromBinary(reader);
                races.Add(race);
            }

            lastFeederTileIndex = reader.ReadUInt16();

            updateTileCount();
        }

        /// <summary>
        /// Creates an empty field and fills it from the saved object.
        /// </summary>
        public static AnimalField FromJson(FarmData farmData, JObject json)
        {
            var animalField = new AnimalField(farmData);
            animalField.FromJson(json);
            return animalField;
        }

        public static AnimalField FromBinary(FarmData farmData, BinaryReader reader)
        {
            var animalField = new AnimalField(farmData);
            animalField.FromBinary(reader);
            return animalField;
        }
    }
}
