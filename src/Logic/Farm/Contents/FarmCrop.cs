/*
 * Models a crop on a plowed farm tile that grows from Growing to ReadyToHarvest and leaves the
 * tile when harvested or recycled. Tick replays the elapsed time season by season from the farm
 * data's TickSeasons list. Outside snow, a tick with water adds two growth points and a tick
 * without water adds one, and the weather decides how water is gained or spent. Work handles
 * refilling water, harvesting (rewards, resources and a random super harvest) and recycling, and
 * with performWork false it changes nothing. Growth and water are saved only while the crop is
 * growing, in matching JSON and binary layouts.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lorrevia.Utils;

using UnityEngine;

namespace Logic.Farm.Contents {
	class FarmCrop : FarmTileContents {
		public enum PlantState {
			Growing,
			ReadyToHarvest
		};

		/// <summary>
		/// Shared by every FarmCrop and cleared at the start of each harvest, so its contents hold
		/// only the most recent harvest's resources.
		/// </summary>
		static List<FarmResource> harvestedResources = new List<FarmResource>(2);

		/// <summary>
		/// Raised after a harvest's rewards are granted and before the crop is cleared from its
		/// tile; the argument is true when the harvest rolled a super harvest.
		/// </summary>
		public event Action<bool> OnHarvest;

		PlantState state = PlantState.Growing;
		CropDefinition definition = null;
		/// <summary>
		/// growthPoints counts up toward definition.GrowTime; waterLevel runs from 0 to
		/// definition.MaxWaterLevel and is spent as the crop grows.
		/// </summary>
		uint growthPoints = 0;
		uint waterLevel = 0;

		#region Properties
		public override bool CanBeMoved => true;
		public PlantState State => state;
		public CropDefinition Definition => definition;
		public uint GrowthPoints => growthPoints;
		public float GrowthProgress => state != PlantState.Growing ? 1 : growthPoints / (float)definition.GrowTime;
		/// <summary>
		/// Estimates the ticks left until harvest. Each unit of water saves one tick because a
		/// watered tick counts twice, but at most half the remaining growth can be watered.
		/// Example, not irrigated, normal weather: 60 growth left and 10 water gives 60 - min(10,
		/// 30) = 50, which is what Tick yields over 50 ticks (10 watered ticks for 20 points plus
		/// 40 dry ticks).
		/// </summary>
		public uint RemainingTime {
			get {
				if (state != PlantState.Growing) {
					return 0;
				}

				var remainingGrow = definition.GrowTime - growthPoints;
				var remainingTicks = farmTile.FarmData.NextSeasonChange - farmTile.FarmData.WorldTicks;
				var remainingWater = waterLevel;

				// Under snow, growth up to the next season change counts one point per tick. If
				// the crop finishes before the change, the estimate stops there; otherwise those
				// ticks are added to the estimate for what is left afterward.
				if (farmTile.FarmData.CurrentWeather == WeatherEffects.Snow) {
					remainingWater = Math.Min(definition.MaxWaterLevel, remainingWater + remainingTicks);
					if (remainingGrow <= remainingTicks) {
						return remainingGrow;
					}

					remainingGrow -= remainingTicks;
					if (farmTile.Irrigated) {
						remainingWater = uint.MaxValue;
					}

					remainingGrow -= Math.Min(remainingWater, remainingGrow / 2);

					return remainingTicks + remainingGrow;
				} else {
					// An irrigated tile never runs dry, so the water saving is capped only by half
					// the remaining growth.
					if (farmTile.Irrigated) {
						remainingWater = uint.MaxValue;
					} else if (farmTile.FarmData.CurrentWeather == WeatherEffects.Rain) {
						remainingWater += remainingTicks;
					} else if (farmTile.FarmData.CurrentWeather == WeatherEffects.Heat) {
						// Heat spends water faster, so the usable water is cut by up to a third of
						// the current level, limited by the ticks left in the season.
						remainingWater -= Math.Min(remainingTicks, waterLevel / 3);
					}

					remainingGrow -= Math.Min(remainingWater, remainingGrow / 2);
					return remainingGrow;
				}
			}
		}
		public uint WaterLevel => waterLevel;
		public float WaterProgress => state != PlantState.Growing? 1 : waterLevel / (float)definition.MaxWaterLevel;
		public bool Watered => waterLevel != 0;

		/// <summary>
		/// Money scales with the farm's level for this crop type and with the crop money
		/// multiplier, times the harvesting player's money boost; with no player the boost is 1.
		/// </summary>
		public FarmMoney HarvestMoney(PlayerScript player)
			=> definition.GetHarvestMoney(
				farmTile.FarmData.GetItemLevel(definition),
				farmTile.FarmData.GetMoneyMultiplier(FarmBoostCategories.Crop) * (player != null ? player.FarmMoneyBoost : 1f)
			);

		public uint Level => farmTile.FarmData.GetItemLevel(definition);
		public float LevelProgress => farmTile.FarmData.GetItemLevelProgress(definition);
		#endregion

		#region Constructor
		public FarmCrop(CropDefinition definition, FarmTile farmTile)
			: base(FarmTileContentsType.Crop, farmTile, definition) {
			this.definition = definition;

			if (farmTile.Irrigated) {
				waterLevel = definition.MaxWaterLevel;
			}
		}
		public FarmCrop(FarmTile farmTile)
			: base(FarmTileContentsType.Crop, farmTile, null) { }
		#endregion

		/// <summary>
		/// Moving plows the destination before placing the crop and turns the source into gravel;
		/// farmTile is updated first so the crop refers to its new tile.
		/// </summary>
		public override void Moved(FarmTile from, FarmTile to) {
			farmTile = to;

			to.Plow();
			to.SetContent(from.Contents);

			from.ClearContents();
			from.SetGravel();
		}

		/// <summary>
		/// Produces a part-grown crop with water between a third and a half of the maximum and
		/// growth between two thirds and four fifths of GrowTime, using integer division on the
		/// definition values.
		/// </summary>
		public void Randomize() {
			waterLevel = (uint)GameMath.Random.Next((int)definition.MaxWaterLevel / 3, (int)definition.MaxWaterLevel / 2);
			growthPoints = (uint)GameMath.Random.Next((int)definition.GrowTime * 2 / 3, (int)definition.GrowTime * 4 / 5);
		}

		/// <summary>
		/// Returns whether the action applies; with performWork false nothing changes, so the same
		/// call also serves as a check. A null player means the action is done without a player,
		/// which is refused for items the farm data says must be harvested by a player.
		/// </summary>
		public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
			failReason = FailedActionReason.None;

			switch (workType) {
				case WorkType.Refill:
					if (player == null && farmTile.FarmData.ItemMustBeHarvestedByPlayer(definition)) {
						return false;
					}

					if (performWork) {
						// Effort is earned only when the water was at or below a tenth of the
						// maximum after rounding; with a maximum of 30, that means 3 or less.
						if (player != null && waterLevel <= Mathf.RoundToInt(0.1f * definition.MaxWaterLevel)) {
							player.EarnEffort(1);
						}

						waterLevel = definition.MaxWaterLevel;
					}

					return true;

				case WorkType.Harvest:
					if (state == PlantState.ReadyToHarvest) {
						if (player == null && farmTile.FarmData.ItemMustBeHarvestedByPlayer(definition)) {
							return false;
						}

						if (performWork) {
							// The XP that ActionPerformed reports is the value EarnXp returns, not
							// definition.HarvestXp itself.
							var xp = farmTile.FarmData.EarnXp(definition.HarvestXp, player);
							farmTile.FarmData.ItemHarvested(definition, player, 1);

							var resourceMultiplier = 1;

							if (player != null) {
								player.EarnEffort(1);
								resourceMultiplier = player.FarmResourceBoost;
							}

							var money = HarvestMoney(player);
							farmTile.FarmData.EarnMoney(money, player);

							harvestedResources.Clear();
							// The base resource is multiplied by the player's resource boost, or
							// by 1 when there is no player.
							harvestedResources.Add(definition.Resource * resourceMultiplier);

							// The super harvest chance depends on this crop type's level and is
							// rolled on the farm's own random source; a hit appends the super
							// harvest resource to the same list before it is granted.
							bool superHarvest = farmTile.FarmData.FarmRandom.RollDice(GameGlobals.CropSuperHarvestChance(Level));
							if (superHarvest) {
								FarmResource.AddToList(harvestedResources, GameGlobals.SuperHarvestResource);
							}

							farmTile.FarmData.EarnResources(harvestedResources, player);
							farmTile.FarmData.CheckQuestProgress(player, definition, 1);
							farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, xp, money, harvestedResources, false);

							if (superHarvest) {
								farmTile.FarmData.SuperHarvestPerformed(player);
							}

							OnHarvest?.Invoke(superHarvest);

							// The crop removes itself last and leaves gravel, so the tile no
							// longer holds it after a performed harvest.
							farmTile.ClearContents();
							farmTile.SetGravel();
						}
						return true;
					} else {
						return false;
					}

				case WorkType.Recycle:
					if (performWork) {
						// A ripe crop is harvested instead of recycled, which can still return
						// false through the player check in the harvest case; a growing crop pays
						// recycle money and leaves gravel.
						if (state == PlantState.ReadyToHarvest) {
							goto case WorkType.Harvest;
						}

						var money = farmTile.FarmData.GetRecycleMoney(definition);
						farmTile.FarmData.EarnMoney(money, player);
						farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, 0, money, null);
						farmTile.ClearContents();
						farmTile.SetGravel();
					}
					return true;
			}

			return false;
		}

		/// <summary>
		/// Vehicles work only across crops; outside recycling, both crops must be in the same
		/// state.
		/// </summary>
		public override bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle) {
			if (otherTile.Category != FarmTileContentsType.Crop)
				return false;

			if (forRecycle) {
				// You can always recycle/bulldoze a crop.
				return true;
			}

			var otherState = (otherTile as FarmCrop).state;
			if (otherState == PlantState.Growing) {
				return state == PlantState.Growing;
			} else {
				return state == PlantState.ReadyToHarvest;
			}
		}

		/// <summary>
		/// ticksPassed is not read. Elapsed time comes from the TickSeasons list, where each entry
		/// lasts until the next entry's start or, for the last entry, until WorldTicks.
		/// </summary>
		public override void Tick(uint ticksPassed) {
			switch (state) {
				case PlantState.Growing:
					// Let's calculate how it would grow if we hadn't skipped time (during night).
					var farmData = farmTile.FarmData;
					var irrigated = farmTile.Irrigated;
					var num = farmData.TickSeasons.Count;
					for (int i = 0; i < num; i++) {
						var season = farmData.TickSeasons[i];

						uint duration;
						if (i == farmData.TickSeasons.Count - 1) {
							duration = farmData.WorldTicks - season.StartTime;
						} else {
							duration = farmData.TickSeasons[i + 1].StartTime - season.StartTime;
						}

						// Each segment splits its ticks into watered ones (maxGrowth, two points
						// each) and dry ones (remainingToWater, one point each); watered ticks are
						// capped at half the remaining growth, rounded up.
						uint remainingToGrow = definition.GrowTime - growthPoints;
						uint maxGrowth, remainingToWater;
						// Snow gives no watered growth and drains water by one per tick unless the
						// tile is irrigated, but its ticks still count as dry growth.
						if (season.Weather == WeatherEffects.Snow) {
							maxGrowth = 0;

							if (irrigated) {
								waterLevel = definition.MaxWaterLevel;
							} else if (waterLevel < duration) {
								waterLevel = 0;
							} else {
								waterLevel -= duration;
							}

							remainingToWater = duration;
						} else if (irrigated) {
							maxGrowth = Math.Min(duration, remainingToGrow);
							waterLevel = definition.MaxWaterLevel;
							remainingToWater = 0;
						} else if (season.Weather == WeatherEffects.Rain) {
							maxGrowth = Math.Min(duration, (remainingToGrow + 1) / 2);
							waterLevel = Math.Min(definition.MaxWaterLevel, waterLevel + duration);
							remainingToWater = 0;
						} else if (season.Weather == WeatherEffects.Heat) {
							// Heat costs three water per watered tick, so water 10 allows (10+2)/3
							// = 4 watered ticks and is then emptied.
							maxGrowth = Math.Min(duration, (waterLevel + 3 - 1) / 3);
							maxGrowth = Math.Min(maxGrowth, ((remainingToGrow + 1) / 2));

							var waterSpent = maxGrowth * 3;
							if (waterLevel < waterSpent) {
								waterLevel = 0;
							} else {
								waterLevel -= waterSpent;
							}

							remainingToWater = duration - maxGrowth;
						} else {
							// Example: 100 growth left, water 10, 30 ticks: maxGrowth is 10, water
							// drops to 0, and the 20 dry ticks add 20, so growthPoints rises by
							// 40.
							maxGrowth = Math.Min(duration, waterLevel);
							maxGrowth = Math.Min(maxGrowth, ((remainingToGrow + 1) / 2));

							if (waterLevel < maxGrowth) {
								waterLevel = 0;
							} else {
								waterLevel -= maxGrowth;
							}

							remainingToWater = duration - maxGrowth;
						}

						remainingToGrow -= maxGrowth * 2;
						// Dry ticks are limited to the growth still needed, so the added points
						// stop near GrowTime.
						remainingToWater = Math.Min(remainingToWater, remainingToGrow);

						// Add
						growthPoints += maxGrowth * 2 + remainingToWater;
						// Reaching GrowTime marks the crop ready and ends the loop, leaving later
						// segments unused.
						if (growthPoints >= definition.GrowTime) {
							state = PlantState.ReadyToHarvest;
							break;
						}
					}
					break;
				case PlantState.ReadyToHarvest:
					break;
			}
		}

		#region JSON
		/// <summary>
		/// Growth and water are written only while the crop is growing; a ready crop reloads with
		/// both at zero.
		/// </summary>
		public override JObject ToJson() {
			var json = base.ToJson();
			json.Add("id", definition.FullId);
			json.Add("state", (int)state);

			if (state == PlantState.Growing) {
				json.Add("growthPoints", growthPoints);
				json.Add("waterLevel", waterLevel);
			}

			return json;
		}

		/// <summary>
		/// Mirrors ToJson(). The base properties are written inside this crop's object, and
		/// writeObjectTags false lets a caller embed them in an object it opens itself.
		/// </summary>
		public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true) {
			if (writeObjectTags) {
				writer.WriteStartObject();
			}

			base.ToJson(writer, false);
			JsonHelper.AddProperty(writer, "id", definition.FullId);
			JsonHelper.AddProperty(writer, "state", (int)state);

			if (state == PlantState.Growing) {
				JsonHelper.AddProperty(writer, "growthPoints", growthPoints);
				JsonHelper.AddProperty(writer, "waterLevel", waterLevel);
			}

			if (writeObjectTags) {
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// An unknown id is logged and replaced by the default crop so the save still loads; only a
		/// missing default makes the load fail.
		/// </summary>
		protected override bool FromJson(JObject json) {
			if (!base.FromJson(json)) {
				return false;
			}

			var typeId = JsonHelper.GetAttribute(json, "id", string.Empty);
			shopItemDefinition = definition = ShopManager.GetFarmItem<CropDefinition>(typeId);
			if (definition == null) {
				Debug.LogError("Crop definition not found! " + typeId);
				shopItemDefinition = definition = ShopManager.GetDefaultCrop();
			}
			if (definition == null) {
				return false;
			}

			state = (PlantState)JsonHelper.ParseIntAttribute(json, "state", 0);

			// Saves with VersionBeingLoaded of 48 or less that store state 2 are read as
			// ReadyToHarvest.
			if (farmTile.FarmData.VersionBeingLoaded <= 48 && state == (PlantState)2) {
				state = PlantState.ReadyToHarvest;
			}

			if (state == PlantState.Growing) {
				growthPoints = JsonHelper.ParseUIntAttribute(json, "growthPoints", 0);
				waterLevel = JsonHelper.ParseUIntAttribute(json, "waterLevel", 0);
			}

			return true;
		}

		/// <summary>
		/// The field order here must match FromBinary: id hash, state byte, then growth and water
		/// only when growing.
		/// </summary>
		public override void ToBinary(BinaryWriter writer) {
			base.ToBinary(writer);

			writer.Write(definition.FullIdHash);
			writer.Write((byte)state);

			if (state == PlantState.Growing) {
				writer.Write(growthPoints);
				writer.Write(waterLevel);
			}
		}

		protected override void FromBinary(BinaryReader reader) {
			base.FromBinary(reader);

			var typeId = reader.ReadInt32();
			// A hash with no match falls back to the default crop, as the JSON loader does.
			shopItemDefinition = definition = ShopManager.GetFarmItemByHash<CropDefinition>(typeId);
			if (definition == null) {
				Debug.LogError("Crop definition not found! " + typeId);
				shopItemDefinition = definition = ShopManager.GetDefaultCrop();
			}

			state = (PlantState)reader.ReadByte();

			if (state == PlantState.Growing) {
				growthPoints = reader.ReadUInt32();
				waterLevel = reader.ReadUInt32();
			}
		}
		#endregion
	}
}
