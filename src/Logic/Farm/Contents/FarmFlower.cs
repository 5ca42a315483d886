/*
 * Models a flower on a farm tile that, unlike a crop, stays on the tile after harvest and starts
 * growing again. Tick replays the elapsed time season by season from TickSeasons. growthPoints
 * rise one per tick up to MaxGrowth regardless of water, while wateredPoints count the ticks that
 * had water and feed harvest XP and money. Work refills water, harvests (rewards, resources, a
 * random super harvest, then a reset to Growing) or recycles the flower back to grass, and with
 * performWork false it changes nothing. Every field is saved in both the JSON and binary forms.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lorrevia.Utils;

using UnityEngine;

namespace Logic.Farm.Contents {
	class FarmFlower : FarmTileContents {
		public enum FlowerState {
			Growing,
			ReadyToHarvest
		};

		/// <summary>
		/// Shared by every FarmFlower and cleared at the start of each harvest, so it holds only
		/// the latest harvest's resources.
		/// </summary>
		static List<FarmResource> harvestedResources = new List<FarmResource>(2);

		public event Action<bool> OnHarvest;

		FlowerState state = FlowerState.Growing;
		FlowerDefinition definition = null;
		/// <summary>
		/// Tick adds no more to wateredPoints than to growthPoints, since both gain at most the
		/// remaining growth and watered ticks are part of the segment's ticks.
		/// </summary>
		uint wateredPoints = 0;
		uint growthPoints = 0;
		uint waterLevel = 0;

		#region Properties
		public override bool CanBeMoved => true;
		public FlowerState State => state;
		public FlowerDefinition Definition => definition;
		public uint WateredPoints => wateredPoints;
		public uint GrowthPoints => growthPoints;
		/// <summary>
		/// Neither ratio checks state; after a harvest both start again from zero.
		/// </summary>
		public float GrowthProgress => growthPoints / (float)definition.MaxGrowth;
		public float QualityProgress => wateredPoints / (float)definition.MaxGrowth;
		/// <summary>
		/// Growth is one point per tick regardless of water, so the remaining ticks equal the
		/// remaining growth.
		/// </summary>
		public uint RemainingTime {
			get {
				if (state != FlowerState.Growing) {
					return 0;
				}

				var remainingGrow = definition.MaxGrowth - growthPoints;
				return remainingGrow;
			}
		}
		public uint WaterLevel => waterLevel;
		public float WaterProgress => waterLevel / (float)definition.MaxWaterLevel;
		public bool Watered => waterLevel != 0;

		/// <summary>
		/// Unlike crop money, flower money also takes wateredPoints, along with the farm's level
		/// for this flower type and the flower and player multipliers.
		/// </summary>
		public FarmMoney HarvestMoney(PlayerScript player)
			=> definition.GetHarvestMoney(
				wateredPoints,
				farmTile.FarmData.GetItemLevel(definition),
				farmTile.FarmData.GetMoneyMultiplier(FarmBoostCategories.Flower) * (player != null ? player.FarmMoneyBoost : 1f)
			);

		public uint Level => farmTile.FarmData.GetItemLevel(definition);
		public float LevelProgress => farmTile.FarmData.GetItemLevelProgress(definition);
		#endregion

		#region Constructor
		public FarmFlower(FlowerDefinition definition, FarmTile farmTile)
			: base(FarmTileContentsType.Flower, farmTile, definition) {
			this.definition = definition;

			if (farmTile.Irrigated) {
				waterLevel = definition.MaxWaterLevel;
				state = FlowerState.Growing;
			}
		}
		public FarmFlower(FarmTile farmTile)
			: base(FarmTileContentsType.Flower, farmTile, null) { }
		#endregion

		/// <summary>
		/// A moved flower's source tile becomes grass, and the destination is not plowed first,
		/// unlike a crop.
		/// </summary>
		public override void Moved(FarmTile from, FarmTile to) {
			farmTile = to;

			to.SetContent(from.Contents);

			from.ClearContents();
			from.SetGrass();
		}

		/// <summary>
		/// Produces a part-grown flower with water between a third and a half of the maximum,
		/// growth between two thirds and four fifths of MaxGrowth, and watered points at half of
		/// MaxGrowth.
		/// </summary>
		public void Randomize() {
			waterLevel = (uint)GameMath.Random.Next((int)definition.MaxWaterLevel / 3, (int)definition.MaxWaterLevel / 2);
			growthPoints = (uint)GameMath.Random.Next((int)definition.MaxGrowth * 2 / 3, (int)definition.MaxGrowth * 4 / 5);
			wateredPoints = definition.MaxGrowth / 2;
		}

		/// <summary>
		/// Returns whether the action applies; with performWork false nothing changes. A null
		/// player is refused for refill and harvest when the farm data says the item must be
		/// harvested by a player.
		/// </summary>
		public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
			failReason = FailedActionReason.None;

			switch (workType) {
				case WorkType.Refill:
					if (player == null && farmTile.FarmData.ItemMustBeHarvestedByPlayer(definition)) {
						return false;
					} else {
						if (performWork) {
							// Effort is earned only for refilling a nearly dry flower, at or below
							// a tenth of the maximum after rounding.
							if (player != null && waterLevel <= Mathf.RoundToInt(0.1f * definition.MaxWaterLevel)) {
								player.EarnEffort(1);
							}

							waterLevel = definition.MaxWaterLevel;
						}

						return true;
					}

				case WorkType.Harvest:
					if (state == FlowerState.ReadyToHarvest) {
						if (player == null && farmTile.FarmData.ItemMustBeHarvestedByPlayer(definition)) {
							return false;
						}

						if (performWork) {
							// XP and money are computed before the points are reset, since both
							// depend on wateredPoints; the reported XP is the value EarnXp
							// returns.
							var xp = definition.GetHarvestXp(wateredPoints);
							var money = HarvestMoney(player);

							xp = farmTile.FarmData.EarnXp(xp, player);
							farmTile.FarmData.ItemHarvested(definition, player, 1);

							var resourceMultiplier = 1;
							if (player != null) {
								player.EarnEffort(1);
								resourceMultiplier = player.FarmResourceBoost;
							}

							farmTile.FarmData.EarnMoney(money, player);

							harvestedResources.Clear();
							harvestedResources.Add(definition.Resource * resourceMultiplier);

							bool superHarvest = farmTile.FarmData.FarmRandom.RollDice(GameGlobals.FlowerSuperHarvestChance(Level));
							if (superHarvest) {
								FarmResource.AddToList(harvestedResources, GameGlobals.SuperHarvestResource);
							}

							farmTile.FarmData.EarnResources(harvestedResources, player);
							farmTile.FarmData.CheckQuestProgress(player, definition, 1);
							farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, xp, money, harvestedResources, false);

							// Instead of clearing the tile, the flower resets its points and goes
							// back to Growing, keeping its current water level.
							growthPoints = 0;
							wateredPoints = 0;

							if (superHarvest) {
								farmTile.FarmData.SuperHarvestPerformed(player);
							}

							OnHarvest?.Invoke(superHarvest);

							state = FlowerState.Growing;
						}

						return true;
					} else {
						return false;
					}

				// Recycling pays out even for a ready flower, without harvesting it, and leaves
				// grass.
				case WorkType.Recycle:
					if (performWork) {
						var money = farmTile.FarmData.GetRecycleMoney(definition);
						farmTile.FarmData.EarnMoney(money, player);
						farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, 0, money, null);

						farmTile.ClearContents();
						farmTile.SetGrass();
					}

					return true;
			}

			return false;
		}

		/// <summary>
		/// Vehicles act only on flowers in the same state as this one, except when recycling.
		/// </summary>
		public override bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle) {
			if (otherTile.Category != FarmTileContentsType.Flower)
				return false;

			if (forRecycle) {
				// You can always recycle/bulldoze a flower.
				return true;
			}

			var otherFlowerTile = otherTile as FarmFlower;
			var otherState = otherFlowerTile.state;
			if (otherState == state) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// ticksPassed is not read; each TickSeasons entry lasts until the next entry's start or,
		/// for the last entry, until WorldTicks. rainWater is the number of ticks in a segment
		/// during which the flower had water.
		/// </summary>
		public override void Tick(uint ticksPassed) {
			switch (state) {
				case FlowerState.Growing:
					// Let's calculate how it would grow if we hadn't skipped time (during night).
					var farmData = farmTile.FarmData;
					var irrigated = farmTile.Irrigated;
					var num = farmData.TickSeasons.Count;
					var hasFinished = false;
					for (int i = 0; i < num; i++) {
						var season = farmData.TickSeasons[i];

						uint duration;
						if (i == farmData.TickSeasons.Count - 1) {
							duration = farmData.WorldTicks - season.StartTime;
						} else {
							duration = farmData.TickSeasons[i + 1].StartTime - season.StartTime;
						}

						uint rainWater;
						// In snow, no tick counts as watered and water drains one per tick, even
						// on an irrigated tile.
						if (season.Weather == WeatherEffects.Snow) {
							rainWater = 0;

							if (waterLevel < duration) {
								waterLevel = 0;
							} else {
								waterLevel -= duration;
							}
						} else if (irrigated) {
							rainWater = duration;
							waterLevel = definition.MaxWaterLevel;
						} else if (season.Weather == WeatherEffects.Rain) {
							rainWater = duration;
							waterLevel = Math.Min(definition.MaxWaterLevel, waterLevel + duration);
						} else if (season.Weather == WeatherEffects.Heat) {
							// Heat costs three water per watered tick: water 10 allows (10+2)/3 =
							// 4 watered ticks, after which the level drops to 0.
							rainWater = Math.Min(duration, (waterLevel + 3 - 1) / 3);

							var waterSpent = rainWater * 3;
							if (waterLevel < waterSpent) {
								waterLevel = 0;
							} else {
								waterLevel -= waterSpent;
							}
						} else {
							// Example: MaxGrowth 100, growthPoints 40, water 20, 50 ticks: 20
							// ticks are watered and water reaches 0; growth becomes 90 and
							// wateredPoints rises by 20.
							rainWater = Math.Min(duration, waterLevel);

							if (waterLevel < rainWater) {
								waterLevel = 0;
							} else {
								waterLevel -= rainWater;
							}
						}

						// A flower already at full growth when the segment starts is capped and
						// marked finished without gaining more points.
						if (growthPoints >= definition.MaxGrowth) {
							growthPoints = definition.MaxGrowth;
							hasFinished = true;
							break;
						}

						var remainingGrowth = definition.MaxGrowth - growthPoints;

						// Add
						growthPoints += Math.Min(duration, remainingGrowth);
						wateredPoints += Math.Min(rainWater, remainingGrowth);

						// Hitting MaxGrowth ends the loop; the state changes only after the loop,
						// through hasFinished.
						if (growthPoints >= definition.MaxGrowth) {
							growthPoints = definition.MaxGrowth;
							hasFinished = true;
							break;
						}
					}

					if (hasFinished) {
						state = FlowerState.ReadyToHarvest;
					}
					break;
				case FlowerState.ReadyToHarvest:
					break;
			}
		}

		#region JSON
		/// <summary>
		/// All fields are saved in every state, since a flower keeps its values between harvests.
		/// </summary>
		public override JObject ToJson() {
			var json = base.ToJson();
			json.Add("id", definition.FullId);
			json.Add("state", (int)state);

			json.Add("growthPoints", growthPoints);
			json.Add("wateredPoints", wateredPoints);
			json.Add("waterLevel", waterLevel);

			return json;
		}

		public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true) {
			if (writeObjectTags) {
				writer.WriteStartObject();
			}

			base.ToJson(writer, false);
			JsonHelper.AddProperty(writer, "id", definition.FullId);
			JsonHelper.AddProperty(writer, "state", (int)state);

			JsonHelper.AddProperty(writer, "growthPoints", growthPoints);
			JsonHelper.AddProperty(writer, "wateredPoints", wateredPoints);
			JsonHelper.AddProperty(writer, "waterLevel", waterLevel);

			if (writeObjectTags) {
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Unlike crops, an unknown id fails the load instead of falling back to a default.
		/// </summary>
		protected override bool FromJson(JObject json) {
			if (!base.FromJson(json)) {
				return false;
			}

			var typeId = JsonHelper.GetAttribute(json, "id", string.Empty);
			shopItemDefinition = definition = ShopManager.GetFarmItem<FlowerDefinition>(typeId);
			if (definition == null) {
				Debug.LogError("Flower definition not found! " + typeId);
				return false;
			}

			state = (FlowerState)JsonHelper.ParseIntAttribute(json, "state", 0);

			growthPoints = JsonHelper.ParseUIntAttribute(json, "growthPoints", 0);
			waterLevel = JsonHelper.ParseUIntAttribute(json, "waterLevel", 0);
			wateredPoints = JsonHelper.ParseUIntAttribute(json, "wateredPoints", 0);

			// For saves with VersionBeingLoaded below 37, watered points are set equal to growth
			// and the flower restarts as Growing.
			if (Tile.FarmData.VersionBeingLoaded < 37) {
				wateredPoints = growthPoints;
				state = FlowerState.Growing;
			}

			return true;
		}

		/// <summary>
		/// The order must match FromBinary: id hash, state byte, growth, watered points, then
		/// water.
		/// </summary>
		public override void ToBinary(BinaryWriter writer) {
			base.ToBinary(writer);

			writer.Write(definition.FullIdHash);
			writer.Write((byte)state);

			writer.Write(growthPoints);
			writer.Write(wateredPoints);
			writer.Write(waterLevel);
		}

		protected override void FromBinary(BinaryReader reader) {
			base.FromBinary(reader);

			var typeId = reader.ReadInt32();
			shopItemDefinition = definition = ShopManager.GetFarmItemByHash<FlowerDefinition>(typeId);
			if (definition == null) {
				Debug.LogError("Flower definition not found! " + typeId);
			}

			state = (FlowerState)reader.ReadByte();

			growthPoints = reader.ReadUInt32();
			wateredPoints = reader.ReadUInt32();
			waterLevel = reader.ReadUInt32();
		}
		#endregion
	}
}
