/*
 * Models one placed farm building whose behaviour depends on its definition's interaction kind.
 * The constructor sets the starting state and adds storage capacity. Tick advances wait timers,
 * fuel and paid farmhand time. Work checks an action and, when performWork is true, carries it out
 * against the shared FarmData. CanInteract and InteractionMoney run the same checks or pricing
 * without applying anything, so callers can ask about availability and cost first. Three fields
 * are reused across interaction kinds: waitTimeElapsed, teleportIndex (also the boost or storage
 * level) and farmhandRandom (also the quest seed). The JSON and binary writers save only the
 * fields a kind uses and read them back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.Buildings
{
	public class Building : BaseBuilding
	{
		/// <summary>
		/// Property names for the JSON form. The keys from FuelProgress onward are written only for
		/// the interaction kind that uses them.
		/// </summary>
		private const string JSON_STATE = "BuildingState";
		private const string JSON_WAITTIMEELAPSED = "BuildingWaitTime";
		private const string JSON_FUELPROGRESS = "FuelProgress";
		private const string JSON_TELEPORTINDEX = "TeleportIndex";
		private const string JSON_ANIMALFIELDID = "AnimalFieldId";
		private const string JSON_FARMHANDRANDOM = "FarmhandRandom";
		private const string JSON_MONEYSINKRANDOM = "MoneySinkRandom";
		private const string JSON_EXTRASTORAGERANDOM = "ExtraStorageRandom";
		private const string JSON_MONEYSINKLEVEL = "MoneySinkLevel";
		private const string JSON_EXTRASTORAGELEVEL = "ExtraStorageLevel";

		/// <summary>
		/// One generator shared by every building. Each use reseeds it from a building's saved seed
		/// first, so a draw depends only on that seed and not on earlier calls.
		/// </summary>
		private static FastRandom MoneySinkRandom = new FastRandom();
		/// <summary>
		/// Scratch list for boosted harvest amounts. Any building's next boosted harvest overwrites
		/// it, so its contents only hold within one call.
		/// </summary>
		private static List<FarmResource> tempResourceList = new List<FarmResource>();

		/// <summary>
		/// Waiting counts up to the interval and then becomes Ready. FuelWaiting and FuelReady are
		/// used by fuel depots. Farmhand means paid time is counting down.
		/// </summary>
		public enum BuildingState
		{
			Waiting,
			Ready,
			FuelWaiting,
			FuelReady,
			Farmhand,
		}

		/// <summary>
		/// Raised only by the State setter, and only when the value actually changes. FromJson and
		/// FromBinary assign the field directly, so loading does not raise it.
		/// </summary>
		public event Action<BuildingState> OnStateChange;

		private BuildingState state;
		public BuildingState State
		{
			get { return state; }
			protected set
			{
				// The event fires before the field is assigned, so handlers that read State still
				// see the old value.
				if (state != value)
					OnStateChange?.Invoke(value);

				state = value;
			}
		}
		
		/// <summary>
		/// Counts up in Waiting and FuelWaiting. For Farmhand buildings it instead holds the
		/// remaining paid ticks, which count down.
		/// </summary>
		private uint waitTimeElapsed;
		/// <summary>
		/// Fuel stored in a depot, capped at Definition.FuelCapacity. It is a float so fractional
		/// refill rates accumulate between ticks.
		/// </summary>
		private float fuelProgress;

		/// <summary>
		/// For Teleport buildings this is the teleport number. For BoostIncome and ExtraStorage it
		/// holds the current level, which starts at 1.
		/// </summary>
		private uint teleportIndex;


		/// <summary>
		/// A seed taken from the farm's random stream. For BoostIncome and ExtraStorage it picks
		/// the next level's quest resource and is advanced each time a level is bought.
		/// </summary>
		private long farmhandRandom;

		/// <summary>
		/// Scene object created by LoadFarmhand. It stays null until then and for every other
		/// interaction kind.
		/// </summary>
		private FarmhandScript farmhand;

		/// <summary>
		/// Chooses the starting state and per-kind fields, then adds Definition.Storage to capacity
		/// for every building. The Recycle branch of Work removes that capacity again.
		/// </summary>
		public Building(FarmData data, BuildingDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint id)
			: base(data, definition, topLeftTile, floorHeight, rotation, id)
		{
			if (definition.Interaction == BuildingDefinition.BuildingInteractions.PeriodicHarvest)
			{
				waitTimeElapsed = 0;
				State = BuildingState.Waiting;
			}
			else if (definition.Interaction == BuildingDefinition.BuildingInteractions.RefillFuel)
			{
				// A new depot starts full and can be used at once.
				fuelProgress = Definition.FuelCapacity;
				State = BuildingState.FuelReady;
			}
			else if (definition.Interaction == BuildingDefinition.BuildingInteractions.Teleport)
			{
				State = BuildingState.Ready;
				teleportIndex = farmData.GetNextTeleportIndex();
			}
			else if (definition.Interaction == BuildingDefinition.BuildingInteractions.Feeder)
			{
				State = BuildingState.Ready;
			}
			else if (definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
			{
				State = BuildingState.Farmhand;
				// The current seed is kept and the farm's random stream is then advanced, so the
				// next building built gets a different seed.
				farmhandRandom = data.FarmRandom.CurrentSeed;
				data.FarmRandom.Next();
				// A new farmhand starts with one interval of paid time.
				waitTimeElapsed = definition.InteractionInterval;
				
			}
			else if (definition.Interaction == BuildingDefinition.BuildingInteractions.BoostIncome)
			{
				waitTimeElapsed = 0;
				State = BuildingState.Waiting;
				farmhandRandom = data.FarmRandom.CurrentSeed;
				data.FarmRandom.Next();
				teleportIndex = 1;
			}
			else if (definition.Interaction == BuildingDefinition.BuildingInteractions.ExtraStorage)
			{
				waitTimeElapsed = 0;
				State = BuildingState.Waiting;
				farmhandRandom = data.FarmRandom.CurrentSeed;
				data.FarmRandom.Next();
				teleportIndex = 1;
				// Adds the capacity for level 1 straight away. Later levels add only the
				// difference, and recycling removes ExtraStorage for the current level.
				farmData.IncreaseAllResourceCapacity(GameGlobals.ExtraStorage(this.ExtraStorageLevel));
			}
			else
			{
				// Other kinds start Ready with a full timer, so WaitProgress reads 1.
				waitTimeElapsed = definition.InteractionInterval;
				State = BuildingState.Ready;
			}
			farmData.IncreaseResourceCapacity(Definition.Storage);
			// Storage buildings also raise the capacity of every resource. Recycling undoes this.
			if (definition.Interaction == BuildingDefinition.BuildingInteractions.Storage)
				farmData.IncreaseAllResourceCapacity(Definition.StorageCapacity);
		}

		/// <summary>
		/// This constructor adds no resource capacity. State and the per-kind fields stay at their
		/// defaults until FromJson or FromBinary fill them.
		/// </summary>
		public Building(FarmData data) : base(data)
		{
			// Needed for deserialization
		}

		/// <summary>
		/// The base definition viewed as a BuildingDefinition. It is null if the definition is of
		/// another type.
		/// </summary>
		public BuildingDefinition Definition { get { return definition as BuildingDefinition; } }

		/// <summary>
		/// Maps the interaction kind to the permission level needed to use the building. Shops and
		/// the default harvest case also report a narrower action through specificAction. The
		/// default covers PeriodicHarvest, Storage, Recycler and any other kind not listed.
		/// </summary>
		public PlayerPermissions RequiredPermissions(out SpecificPermissionActions specificAction)
		{
			specificAction = SpecificPermissionActions.None;
			switch(Definition.Interaction)
			{
			case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
			case BuildingDefinition.BuildingInteractions.SellGold:
			case BuildingDefinition.BuildingInteractions.BoostIncome:
			case BuildingDefinition.BuildingInteractions.ExtraStorage:
				return PlayerPermissions.Full;
			case BuildingDefinition.BuildingInteractions.SellResources:
			case BuildingDefinition.BuildingInteractions.PurchaseResources:
			case BuildingDefinition.BuildingInteractions.ExchangeResources:
			case BuildingDefinition.BuildingInteractions.Feeder:
				specificAction = SpecificPermissionActions.UseShops;
				return PlayerPermissions.Plant;
			case BuildingDefinition.BuildingInteractions.Teleport:
				return PlayerPermissions.None;
			case BuildingDefinition.BuildingInteractions.RefillFuel:
				return PlayerPermissions.Harvest;
			case BuildingDefinition.BuildingInteractions.Farmhand:
			case BuildingDefinition.BuildingInteractions.PayFarmhands:
				return PlayerPermissions.Build;
			default:
				specificAction = SpecificPermissionActions.HarvestBuildings;
				return PlayerPermissions.Harvest;
			}
		}

		public event Action OnHarvest;

		/// <summary>
		/// For farmhands the elapsed value is divided by four intervals, because at most four
		/// intervals can be paid ahead. For example, interval 100 with 250 ticks remaining gives
		/// 0.625. A zero interval always reads as complete.
		/// </summary>
		public float WaitProgress
		{
			get
			{
				if (Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
					return (float)waitTimeElapsed / (4 * Definition.InteractionInterval);
				else if (Definition.InteractionInterval > 0)
					return (float)waitTimeElapsed / Definition.InteractionInterval;
				else
					return 1;
			}
		}

		/// <summary>
		/// For farmhands waitTimeElapsed already is the remaining time. For other kinds it is the
		/// interval minus the elapsed time, e.g. 100 − 30 = 70. Tick clamps elapsed to the interval
		/// in Waiting, so this reaches 0.
		/// </summary>
		public uint RemainingTime
		{
			get
			{
				if (Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
				{
					return waitTimeElapsed;
				}
				return Definition.InteractionInterval - waitTimeElapsed; 
			}
		}

		public uint TeleportIndex { get { return teleportIndex; } }

		/// <summary>
		/// Reuses teleportIndex as the income-boost level.
		/// </summary>
		public uint FarmBoostLevel { get { return teleportIndex; } }

		public long FarmhandRandom { get { return farmhandRandom; } }

		public uint ExtraStorageLevel { get { return teleportIndex; } }
		/// <summary>
		/// The total extra capacity granted at the current level. This is the amount recycling
		/// removes.
		/// </summary>
		public uint ExtraStorage { get { return GameGlobals.ExtraStorage(ExtraStorageLevel); } }

		/// <summary>
		/// The price of the next level, drawn from the building's saved seed, so it stays the same
		/// until that level is paid.
		/// </summary>
		private void GetFarmBoostQuest(out FarmMoney money, out FarmResource resource)
		{
			// Uses level + 1, so the price is always for the next level: at level 3 the cost comes
			// from the level-4 tables.
			MoneySinkRandom.Reinitialise(farmhandRandom);
			money = new FarmMoney(MoneyTypes.Coins, GameGlobals.FarmBoostQuestAmount(FarmBoostLevel + 1));
			resource = GameGlobals.FarmBoostQuestResource(FarmBoostLevel + 1, MoneySinkRandom.Next());
		}

		/// <summary>
		/// Same scheme as the farm-boost quest. It reseeds from the same seed field and prices
		/// level + 1.
		/// </summary>
		private void GetExtraStorageQuest(out FarmMoney money, out FarmResource resource)
		{
			MoneySinkRandom.Reinitialise(farmhandRandom);
			money = new FarmMoney(MoneyTypes.Coins, GameGlobals.ExtraStorageQuestAmount(ExtraStorageLevel + 1));
			resource = GameGlobals.ExtraStorageQuestResource(ExtraStorageLevel + 1, MoneySinkRandom.Next());
		}

		/// <summary>
		/// Only Farmhand buildings ask the stage to spawn a scene object. The reference is kept for
		/// Removed and Reposition.
		/// </summary>
		public void LoadFarmhand()
		{
			if (Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
			{
				farmhand = StageScript.Instance.LoadFarmhand(this);
			}
		}

		/// <summary>
		/// For fuel depots the icon shows only while the player's tank is not full. Every other
		/// kind always shows it.
		/// </summary>
		public bool ShowInteractTileIcon(PlayerScript player)
		{
			if(Definition.Interaction == BuildingDefinition.BuildingInteractions.RefillFuel)
			{
				return player.FuelProgress < 1;
			}
			return true;
		}

		/// <summary>
		/// A lighter check than Work for a few kinds. Teleport is always usable. SellGold needs
		/// Full permission and at least one gold nugget, checked without decoding an exchange
		/// request. Storage is never usable. Levels stop at 100. Every other case is a dry run of
		/// Work with performWork false.
		/// </summary>
		public bool CanInteract(PlayerScript player, out FailedActionReason failReason)
		{
			switch(Definition.Interaction)
			{
			case BuildingDefinition.BuildingInteractions.Teleport:
				failReason = FailedActionReason.None;
				return true;
			case BuildingDefinition.BuildingInteractions.SellGold:
				if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
					return false;
				if (farmData.GetResource(FarmResourceType.GoldNugget).Amount == 0)
				{
					failReason = FailedActionReason.NotEnoughResources;
					return false;
				}
				return true;
			case BuildingDefinition.BuildingInteractions.Storage:
				failReason = FailedActionReason.None;
				return false;
			case BuildingDefinition.BuildingInteractions.BoostIncome:
				if (this.FarmBoostLevel >= 100)
				{
					failReason = FailedActionReason.None;
					return false;
				}
				break;
			case BuildingDefinition.BuildingInteractions.ExtraStorage:
				if (this.ExtraStorageLevel >= 100)
				{
					failReason = FailedActionReason.None;
					return false;
				}
				break;
			}
			return Work(player, false, WorkType.Harvest, out failReason);
		}

		/// <summary>
		/// Returns the displayed cost or reward without changing anything. A periodic harvest is
		/// scaled by the farm multiplier and the player's boost, which is 1 without a player. Level
		/// buildings return their next-level quest price. PayFarmhands runs its helper with doIt
		/// false. Feeders price a refill, or return zero when no animal field is next to them.
		/// </summary>
		public FarmMoney InteractionMoney(PlayerScript player)
		{
			switch (Definition.Interaction)
			{
			case BuildingDefinition.BuildingInteractions.PeriodicHarvest:
				return Definition.InteractionMoney * (farmData.MoneyMultiplier * (player != null ? player.FarmMoneyBoost : 1));
			case BuildingDefinition.BuildingInteractions.BoostIncome:
				FarmMoney money;
				FarmResource resource;
				GetFarmBoostQuest(out money, out resource);
				return money;
			case BuildingDefinition.BuildingInteractions.ExtraStorage:
				FarmMoney money2;
				FarmResource resource2;
				GetExtraStorageQuest(out money2, out resource2);
				return money2;
			case BuildingDefinition.BuildingInteractions.PayFarmhands:
				FarmMoney total;
				uint xp;
				FailedActionReason failReason;
				PayFarmhands_InteractionMoney(false, player, out total, out xp, out failReason);
				return total;
			case BuildingDefinition.BuildingInteractions.RefillFuel:
				return FarmMoney.zero;
			case BuildingDefinition.BuildingInteractions.Feeder:
				AnimalField field = Feeder_AnimalField;
				if (field == null)
					return FarmMoney.zero;
				uint xp2;
				FarmMoney price;
				FarmResource? feedResources;
				FailedActionReason failReason2;
				Feeder_InteractionMoney(player, out price, out feedResources, out xp2, out failReason2);
				
				return price;
			default:
				return Definition.InteractionMoney;
			}
		}

		/// <summary>
		/// For sell and exchange buildings this is the fraction of the first required resource in
		/// stock, capped at 1. Needing 20 and holding 5 gives 0.25, and holding 30 gives 1. For
		/// depots it is the stored fuel as a fraction of capacity.
		/// </summary>
		public float ResourceProgress
		{
			get
			{
				switch(Definition.Interaction)
				{
				case BuildingDefinition.BuildingInteractions.SellResources:
				case BuildingDefinition.BuildingInteractions.ExchangeResources:
					FarmResource resource = Definition.ResourceVariation[0];
					long amount = farmData.GetResource(resource.Type).Amount;
					return (float)Math.Min(amount, resource.Amount) / resource.Amount;
				case BuildingDefinition.BuildingInteractions.RefillFuel:
					return fuelProgress / Definition.FuelCapacity;
				default:
					return 0;
				}
			}
		}

		/// <summary>
		/// Checks an action and, only when performWork is true, applies it. For SellGold, rotation
		/// carries the encoded exchange request. Each case runs all of its checks before applying
		/// anything, so a failed check leaves the farm unchanged. After a successful applied
		/// harvest, the block after the switch resets timers.
		/// </summary>
		public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1)
		{
			switch(workType)
			{
			case WorkType.Harvest:
				// Waiting and FuelWaiting block every harvest-type action, including shops.
				// Farmhand is allowed so a paid farmhand can be topped up.
				if (state != BuildingState.Ready && state != BuildingState.FuelReady && state != BuildingState.Farmhand)
				{
					failReason = FailedActionReason.BuildingNotReady;
					return false;
				}
				switch(Definition.Interaction)
				{
				case BuildingDefinition.BuildingInteractions.PeriodicHarvest:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Harvest, SpecificPermissionActions.HarvestBuildings, out failReason))
						return false;
					if (performWork)
					{
						// The money is priced through InteractionMoney, so the farm multiplier and
						// player boost apply here too.
						FarmMoney farmMoney = InteractionMoney(player);
						farmData.EarnMoney(farmMoney, player);
						uint xp = farmData.EarnXp(Definition.InteractionXp, player, true);
						List<FarmResource> resources = Definition.ResourceVariation;
						int boost = 1;
						if (player != null)
						{
							player.EarnEffort(1);
							boost = player.FarmResourceBoost;
							// Multiplies each entry into the scratch list, leaving the
							// definition's list unchanged. With boost 2, an entry of 5 wood
							// becomes 10.
							if (boost > 1)
							{
								tempResourceList.Clear();
								tempResourceList.AddRange(Definition.ResourceVariation);
								for (int i = 0; i < tempResourceList.Count; i++)
									tempResourceList[i] = tempResourceList[i] * boost;
								resources = tempResourceList;
							}
						}
							
						farmData.EarnResources(resources, player);

						farmData.ActionPerformed(
							WorldPosition,
							xp, 
							farmMoney,
							resources);

						if (Definition.InteractionInterval > 0)
						{
							State = BuildingState.Waiting;
							waitTimeElapsed = 0;
						}
					}
					break;
				}
				case BuildingDefinition.BuildingInteractions.PurchaseResources:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Plant, SpecificPermissionActions.UseShops, out failReason))
						return false;
					// Checks payment and room for the goods before buying, so a failed purchase
					// charges nothing.
					if (!farmData.CanPay(Definition.InteractionMoney, out failReason))
						return false;
					if (!farmData.CanEarnResources(Definition.ResourceVariation, out failReason))
						return false;
					if (performWork)
					{
						farmData.TryBuy(Definition.InteractionMoney, player);
						farmData.EarnResources(Definition.ResourceVariation, player);
						
						uint xp = farmData.EarnXp(Definition.InteractionXp, player, false);
						
						farmData.ActionPerformed(
							WorldPosition,
							xp,
							-Definition.InteractionMoney,
							Definition.ResourceVariation);
					}

					break;
				}
				case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
						return false;
					if (!farmData.CanPay(Definition.InteractionMoney, out failReason))
						return false;
					if (performWork)
					{
						farmData.TryBuy(Definition.InteractionMoney, player);
						// Converts InteractionMoney into InteractionMoney2 and reports the net
						// change as one amount.
						farmData.EarnMoney(Definition.InteractionMoney2, player);
						
						uint xp = farmData.EarnXp(Definition.InteractionXp, player, false);
						
						farmData.ActionPerformed(WorldPosition,
							xp, 
							-Definition.InteractionMoney + Definition.InteractionMoney2);
					}
					break;
				}
				case BuildingDefinition.BuildingInteractions.ExchangeResources:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Plant, SpecificPermissionActions.UseShops, out failReason))
						return false;
					// Only the first resource entry is required and paid. The second entry is
					// granted.
					if (!farmData.HasResources(Definition.ResourceVariation[0], out failReason))
						return false;
					if (performWork)
					{
						farmData.EarnMoney(Definition.InteractionMoney, player);
						farmData.PayResources(Definition.ResourceVariation[0]);
						farmData.EarnResources(Definition.ResourceVariation[1]);
						
						uint xp = farmData.EarnXp(Definition.InteractionXp, player, false);

						List<FarmResource> transactionResources = new List<FarmResource>(2);
						// The paid entry is negated so the report shows it as spent.
						transactionResources.Add(new FarmResource(Definition.ResourceVariation[0].Type, -Definition.ResourceVariation[0].Amount));
						transactionResources.Add(Definition.ResourceVariation[1]);

						farmData.ActionPerformed(WorldPosition,
							xp, 
							Definition.InteractionMoney,
							transactionResources);
					}

					break;
				}
				case BuildingDefinition.BuildingInteractions.RefillFuel:
				{
					if (player == null)
					{
						failReason = FailedActionReason.NoTile;
						return false;
					}
					if (!player.CanGetFuel(out failReason))
						return false;
					// The free space in the player's tank. The depot's fractional fuel is dropped
					// when compared.
					uint capacity = player.MaxFuel - player.Fuel;
					uint fuel = (uint)fuelProgress;
					// Refuses when the depot holds less than the player needs and also less than
					// the minimum charge. With space 50, fuel 10 and minimum 20, it fails. With
					// fuel 10 and space 5, it succeeds and refills 5.
					if (fuel < capacity && fuel < GameGlobals.FuelDepot_MinFuelCharge)
					{
						failReason = FailedActionReason.NotEnoughResources;
						return false;
					}
					// Catches an empty depot when the tank is also full. Space 0 and fuel 0 pass
					// the check above because 0 < 0 is false.
					if (fuel == 0)
					{
						failReason = FailedActionReason.NotEnoughResources;
						return false;
					}
					if (performWork)
					{
						uint refillAmount = Math.Min(fuel, capacity);
						player.FillFuel(refillAmount);
						// Only the whole units given to the player are subtracted, so any fraction
						// stays in the depot.
						fuelProgress -= refillAmount;
					}
					
					break;
				}
				case BuildingDefinition.BuildingInteractions.SellResources:
				case BuildingDefinition.BuildingInteractions.Recycler:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Plant, SpecificPermissionActions.UseShops, out failReason))
						return false;
					if (!farmData.HasResources(Definition.ResourceVariation, out failReason))
						return false;
					if (performWork)
					{
						farmData.PayResources(Definition.ResourceVariation);
						farmData.EarnMoney(Definition.InteractionMoney, player);
						
						uint xp = farmData.EarnXp(Definition.InteractionXp, player, false);
						
						farmData.ActionPerformed(WorldPosition, 
							xp, 
							Definition.InteractionMoney,
							Definition.ResourceVariation, true);
					}
					break;
				}
				case BuildingDefinition.BuildingInteractions.Feeder:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Plant, SpecificPermissionActions.UseShops, out failReason))
						return false;
					// The animal field is found by scanning the tiles around the building. Without
					// one the feeder cannot be used.
					AnimalField field = LookForNearbyAnimalField();
					if (field == null)
					{
						failReason = FailedActionReason.NotPermitted;
						return false;
					}
					
					uint xp;
					FarmMoney price;
					FarmResource? feedResources;
					if (!Feeder_InteractionMoney(player, out price, out feedResources, out xp, out failReason))
						return false;
					if (!farmData.CanPay(price, out failReason))
						return false;
					if (feedResources.HasValue && !farmData.HasResources(feedResources.Value, out failReason))
						return false;
					if (performWork)
					{
						// The field is refilled before payment, so a failed refill charges
						// nothing.
						if (!field.FeederRefill(Definition.FeederCapacity, out failReason))
							return false;
						
						farmData.TryBuy(price, player);
						if (feedResources.HasValue)
							farmData.PayResources(feedResources.Value);
						
						farmData.EarnXp(xp, player, false);

						if (feedResources.HasValue)
						{
							farmData.ActionPerformed(WorldPosition, xp, -price, feedResources.Value, true);
						}
						else
						{
							farmData.ActionPerformed(WorldPosition, xp, -price);							
						}
					}
					break;
				}
				case BuildingDefinition.BuildingInteractions.Farmhand:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Build, out failReason))
						return false;
					if (!farmData.CanPay(Definition.InteractionMoney, out failReason))
						return false;

					// Refuses once more than three intervals are already paid, which caps stacked
					// time at four intervals. With interval 100, 350 remaining fails. 300
					// remaining is allowed and becomes 400 after the block below adds one
					// interval.
					if (state == BuildingState.Farmhand && waitTimeElapsed > 3 * Definition.InteractionInterval)
					{
						failReason = FailedActionReason.BuildingNotReady;
						return false;
					}

					if (performWork)
					{
						farmData.TryBuy(Definition.InteractionMoney, player);

						uint xp = farmData.EarnXp(Definition.InteractionXp, player, false);
						farmData.ActionPerformed(WorldPosition, xp, -Definition.InteractionMoney);
						State = BuildingState.Farmhand;
					}

					break;
				}
				case BuildingDefinition.BuildingInteractions.SellGold:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
						return false;
					GoldExchangeData exchangeData;
					int numberOfItemsToExchange;
					// Reads the rotation argument as the SellGold payload packed by
					// EncodeSellGoldData.
					DecodeSellGoldData(rotation, out exchangeData, out numberOfItemsToExchange);

					// The exchange does its own checking and applying. Failure is detected only
					// through failReason.
					farmData.PerformGoldExchange(player, this, performWork, exchangeData, numberOfItemsToExchange, out failReason);
					if (failReason != FailedActionReason.None)
						return false;

					break;
				}
				case BuildingDefinition.BuildingInteractions.BoostIncome:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
						return false;
					if (this.FarmBoostLevel >= 100)
					{
						// At the cap the method fails with no reason set.
						failReason = FailedActionReason.None;
						return false;
					}
					FarmMoney moneyCost;
					FarmResource resourceCost;
					GetFarmBoostQuest(out moneyCost, out resourceCost);

					if (!farmData.CanPay(moneyCost, out failReason))
						return false;

					if (!farmData.HasResources(resourceCost, out failReason))
						return false;

					if (performWork)
					{
						farmData.TryBuy(moneyCost, player);
						farmData.PayResources(resourceCost);

						// Raises the level, then steps the saved seed forward once from its old
						// value. This gives the next level a different quest resource while
						// staying reproducible from the saved seed.
						this.teleportIndex++;
						MoneySinkRandom.Reinitialise(this.FarmhandRandom);
						MoneySinkRandom.Next();
						this.farmhandRandom = MoneySinkRandom.CurrentSeed;

						farmData.RefreshBoostBuildings(this);
						farmData.ActionPerformed(WorldPosition, 0, -moneyCost, resourceCost, true);
					}
					break;
				}
				case BuildingDefinition.BuildingInteractions.ExtraStorage:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
						return false;
					if (this.ExtraStorageLevel >= 100)
					{
						failReason = FailedActionReason.None;
						return false;
					}
					FarmMoney moneyCost;
					FarmResource resourceCost;
					GetExtraStorageQuest(out moneyCost, out resourceCost);

					if (!farmData.CanPay(moneyCost, out failReason))
						return false;

					if (!farmData.HasResources(resourceCost, out failReason))
						return false;

					if (performWork)
					{
						farmData.TryBuy(moneyCost, player);
						farmData.PayResources(resourceCost);

						this.teleportIndex++;
						MoneySinkRandom.Reinitialise(this.FarmhandRandom);
						MoneySinkRandom.Next();
						this.farmhandRandom = MoneySinkRandom.CurrentSeed;
						// Adds only the difference between the new and old level's capacity. Going
						// from level 2 to 3 adds ExtraStorage(3) − ExtraStorage(2), so the running
						// total always equals ExtraStorage for the current level.
						farmData.IncreaseAllResourceCapacity(GameGlobals.ExtraStorage(teleportIndex) - GameGlobals.ExtraStorage(teleportIndex-1));

						farmData.ActionPerformed(WorldPosition, 0, -moneyCost, resourceCost, true);
					}
					break;
				}
				case BuildingDefinition.BuildingInteractions.PayFarmhands:
				{
					if (!farmData.CheckPermissions(player, PlayerPermissions.Build, out failReason))
						return false;

					FarmMoney totalCost;
					uint xp;
					// performWork is passed on, so the helper itself advances each farmhand's paid
					// time when the action is applied.
					if (!PayFarmhands_InteractionMoney(performWork, player, out totalCost, out xp, out failReason))
						return false;

					if (performWork)
					{
						farmData.TryBuy(totalCost, player);
						uint earnedXp = farmData.EarnXp(xp, player, false);
						farmData.ActionPerformed(WorldPosition, earnedXp, -totalCost);

					}
					break;
				}
				}

				// Zero-interval buildings such as shops stay Ready. Depots start their cooldown,
				// farmhands gain one more interval of paid time, and other kinds restart their
				// wait. OnHarvest fires once per applied action.
				if (performWork && Definition.InteractionInterval > 0)
				{
					switch(Definition.Interaction)
					{
					case BuildingDefinition.BuildingInteractions.RefillFuel:
						waitTimeElapsed = 0;
						State = BuildingState.FuelWaiting;
						break;
					case BuildingDefinition.BuildingInteractions.Farmhand:
						waitTimeElapsed += Definition.InteractionInterval;
						State = BuildingState.Farmhand;
						break;
					default:
						waitTimeElapsed = 0;
						State = BuildingState.Waiting;
						break;
					}
					if (OnHarvest != null)
						OnHarvest();
				}
				
				failReason = FailedActionReason.None;
				return true;
			// Recycling runs no permission or state check here. When applied, it refunds the
			// building, removes its capacity and the building itself, and undoes any capacity or
			// boost that depends on its kind.
			case WorkType.Recycle:
				if (performWork)
				{
					FarmMoney cost = farmData.GetRecycleMoney(Definition);

					farmData.EarnMoney(cost, player);
					farmData.DecreaseResourceCapacity(Definition.Storage);
					farmData.RemoveBuilding(this);
					switch(Definition.Interaction)
					{
						case BuildingDefinition.BuildingInteractions.Storage:
							farmData.DecreaseAllResourceCapacity(Definition.StorageCapacity);
							break;
						case BuildingDefinition.BuildingInteractions.ExtraStorage:
							farmData.DecreaseAllResourceCapacity(this.ExtraStorage);
							break;
						
						case BuildingDefinition.BuildingInteractions.BoostIncome:
							// Called with null because this building no longer counts toward the
							// boost.
							farmData.RefreshBoostBuildings(null);
							break;
					}
					farmData.ActionPerformed(WorldPosition, 0, cost);
				}

				failReason = FailedActionReason.None;
				return true;
			// Any other work type fails, with no reason set.
			default:
				failReason = FailedActionReason.None;
				return false;
			}
		}
		
		/// <summary>
		/// Fails with AnimalNotReady and zeroed outputs when no animal field is adjacent. Otherwise
		/// the field prices a refill of the feeder's capacity.
		/// </summary>
		public bool Feeder_InteractionMoney(PlayerScript player, out FarmMoney price, out FarmResource? resources, out uint xp, out FailedActionReason failReason)
		{
			AnimalField field = Feeder_AnimalField;
			if (field == null)
			{
				failReason = FailedActionReason.AnimalNotReady;
				price = FarmMoney.zero;
				resources = null;
				xp = 0;
				return false;
			}

			return field.GetFeederRefillPrice(Definition.FeederCapacity, out price, out resources, out xp, out failReason);
		}

		/// <summary>
		/// Rescans the surrounding tiles on every access.
		/// </summary>
		public AnimalField Feeder_AnimalField { get { return LookForNearbyAnimalField();  } }

		/// <summary>
		/// Gets the building's tile bounds for its rotation. It first checks, for each column, the
		/// neighbour of the TopLeft row offset by Int2.Down and of the BottomRight row offset by
		/// Int2.Up. Only if neither finds a field does it check each row's neighbours off the left
		/// and right columns. The first animal field found is returned, and null means none.
		/// </summary>
		private AnimalField LookForNearbyAnimalField()
		{
			FarmTileId TopLeft;
			FarmTileId BottomRight;

			Logic.Farm.FarmData.GetBuildingBounds(definition, topLeftTile, rotation, out TopLeft, out BottomRight);

			AnimalField animal = null;
			for (int i = TopLeft._TileX; i <= BottomRight._TileX; i++)
			{
				if (CheckAnimalTile(new FarmTileId(new Int2(i, TopLeft._TileY)) + Int2.Down, out animal))
					break;
				if (CheckAnimalTile(new FarmTileId(new Int2(i, BottomRight._TileY)) + Int2.Up, out animal))
					break;
			}

			if (animal == null)
			{
				for (int i = TopLeft._TileY; i <= BottomRight._TileY; i++)
				{
					if (CheckAnimalTile(new FarmTileId(new Int2(TopLeft._TileX, i)) + Int2.Left, out animal))
						break;
					if (CheckAnimalTile(new FarmTileId(new Int2(BottomRight._TileX, i)) + Int2.Right, out animal))
						break;
				}
			}
			return animal;
		}

		/// <summary>
		/// Returns false for a missing tile, an empty tile or non-animal contents. Otherwise it
		/// returns the field that owns the animal tile.
		/// </summary>
		private bool CheckAnimalTile(FarmTileId farmTile, out AnimalField foundAnimal)
		{
			foundAnimal = null;
			FarmTile tile = farmData.GetTile(farmTile);
			if (tile == null || tile.IsEmpty)
				return false;
			
			if (tile.Contents.Category != FarmTileContentsType.Animal)
				return false;

			AnimalFieldContents contents = tile.Contents as AnimalFieldContents;
			foundAnimal = contents.Field;
			return true;
		}

		/// <summary>
		/// Totals the cost and xp of topping up every Farmhand building on the farm to four paid
		/// intervals, affordable one interval at a time. Each new interval is checked against the
		/// running total. A building stops at its first unaffordable interval, but later buildings
		/// are still tried. A zero total fails with BuildingNotReady.
		/// </summary>
		public bool PayFarmhands_InteractionMoney(bool doIt, PlayerScript player, out FarmMoney money, out uint xp, out FailedActionReason failReason)
		{
			FarmMoney totalCost = new FarmMoney();
			uint totalXp = 0;
			failReason = FailedActionReason.None;

			foreach(BaseBuilding building in farmData.Buildings)
			{
				if (!(building is Building b))
					continue;

				if (b.Definition.Interaction != BuildingDefinition.BuildingInteractions.Farmhand)
					continue;

				// Intervals still open = 4 − ceil(remaining / interval), capped at 4. With
				// interval 100, 150 remaining rounds up to 2 used, leaving 2. 0 remaining leaves
				// 4.
				uint farmhandWaitTimes = 4- Math.Min(4, (b.waitTimeElapsed + b.Definition.InteractionInterval - 1)/b.Definition.InteractionInterval);
				for (uint i = 0; i < farmhandWaitTimes; i++)
				{
					if(farmData.CanPay(totalCost + b.Definition.InteractionMoney, out failReason))
					{
						if (doIt)
						{
							// Only when doIt is set is paid time actually added. A dry run just
							// totals the cost.
							b.waitTimeElapsed += b.Definition.InteractionInterval;
							b.State = BuildingState.Farmhand;
						}
						totalXp += b.Definition.InteractionXp;
						totalCost += b.Definition.InteractionMoney;
					}
					else
						break;
				}
			}

			xp = totalXp;
			money = totalCost;
			if (totalCost == FarmMoney.zero)
			{
				failReason = FailedActionReason.BuildingNotReady;
				return false;
			}
			return true;
		}



		public FarmhandScript Farmhand { get { return farmhand; } }





		/// <summary>
		/// Packs a SellGold request into one int: the item count goes in the low 16 bits and the
		/// encoded exchange data in the high 16 bits. For example, count 5 with encoded data 3
		/// gives (3 &lt;&lt; 16) + 5 = 196613.
		/// </summary>
		public int EncodeSellGoldData(GoldExchangeData exchangeData, int numberOfItems)
		{
			short numberShort = (short)numberOfItems;
			short exchangeDataShort = exchangeData.EncodeToShort();

			return numberShort + (exchangeDataShort << 16);
		}

		/// <summary>
		/// Reverses EncodeSellGoldData: the low 16 bits become the count and the high 16 bits the
		/// exchange data. 196613 decodes to count 5 and data 3.
		/// </summary>
		public void DecodeSellGoldData(int value, out GoldExchangeData exchangeData, out int numberOfItems)
		{
			short numberShort = (short)(value & 0xFFFF);
			short exchangeDataShort = (short)((value & 0xFFFF0000) >> 16);

			exchangeData = GoldExchangeData.DecodeFromShort(exchangeDataShort);
			numberOfItems = numberShort;
		}

		/// <summary>
		/// Writes the base fields first, then state and wait time, then only the fields the
		/// interaction kind uses. Levels and seeds are written as numbers, while the teleport index
		/// and wait time are written as strings.
		/// </summary>
		public override JObject ToJson()
		{
			JObject json = base.ToJson();

			json.Add(JSON_STATE, (int)state);
			json.Add(JSON_WAITTIMEELAPSED, GameMath.UIntToString(waitTimeElapsed));
			switch(Definition.Interaction) 
			{
			case BuildingDefinition.BuildingInteractions.RefillFuel:
				json.Add(JSON_FUELPROGRESS, GameMath.FloatToString(fuelProgress));
				break;
			case BuildingDefinition.BuildingInteractions.Teleport:
				json.Add(JSON_TELEPORTINDEX, GameMath.UIntToString(teleportIndex));
				break;
			case BuildingDefinition.BuildingInteractions.Farmhand:
				json.Add(JSON_FARMHANDRANDOM, farmhandRandom);
				break;
			case BuildingDefinition.BuildingInteractions.BoostIncome:
				json.Add(JSON_MONEYSINKRANDOM, farmhandRandom);
				json.Add(JSON_MONEYSINKLEVEL, teleportIndex);
				break;
			case BuildingDefinition.BuildingInteractions.ExtraStorage:
				json.Add(JSON_EXTRASTORAGERANDOM, farmhandRandom);
				json.Add(JSON_EXTRASTORAGELEVEL, teleportIndex);
				break;
			}

			return json;
		}

		/// <summary>
		/// Streaming form of ToJson with the same keys. The base is called with writeObjectTags
		/// false so its properties land inside this object.
		/// </summary>
		public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true)
		{
			if (writeObjectTags)
				writer.WriteStartObject();

			base.ToJson(writer, false);
			JsonHelper.AddProperty(writer, JSON_STATE, (int)state);
			JsonHelper.AddProperty(writer, JSON_WAITTIMEELAPSED, GameMath.UIntToString(waitTimeElapsed));
			switch (Definition.Interaction)
			{
			case BuildingDefinition.BuildingInteractions.RefillFuel:
				JsonHelper.AddProperty(writer, JSON_FUELPROGRESS, GameMath.FloatToString(fuelProgress));
				break;
			case BuildingDefinition.BuildingInteractions.Teleport:
				JsonHelper.AddProperty(writer, JSON_TELEPORTINDEX, GameMath.UIntToString(teleportIndex));
				break;
			case BuildingDefinition.BuildingInteractions.Farmhand:
				JsonHelper.AddProperty(writer, JSON_FARMHANDRANDOM, farmhandRandom);
				break;
			case BuildingDefinition.BuildingInteractions.BoostIncome:
				JsonHelper.AddProperty(writer, JSON_MONEYSINKRANDOM, farmhandRandom);
				JsonHelper.AddProperty(writer, JSON_MONEYSINKLEVEL, teleportIndex);
				break;
			case BuildingDefinition.BuildingInteractions.ExtraStorage:
				JsonHelper.AddProperty(writer, JSON_EXTRASTORAGERANDOM, farmhandRandom);
				JsonHelper.AddProperty(writer, JSON_EXTRASTORAGELEVEL, teleportIndex);
				break;
			}

			if (writeObjectTags)
				writer.WriteEndObject();
		}

		/// <summary>
		/// Missing keys default to 0. The switch reads Definition, so it depends on base.FromJson
		/// having set the definition first. Fields are assigned directly, so OnStateChange does not
		/// fire.
		/// </summary>
		public override bool FromJson(JObject json)
		{
			if (!base.FromJson(json))
				return false;

			state = (BuildingState)JsonHelper.ParseIntAttribute(json, JSON_STATE, 0);
            waitTimeElapsed = JsonHelper.ParseUIntAttribute(json, JSON_WAITTIMEELAPSED, 0);
			switch (Definition.Interaction)
			{
			case BuildingDefinition.BuildingInteractions.RefillFuel:
				fuelProgress = JsonHelper.ParseFloatAttribute(json, JSON_FUELPROGRESS, 0f);
				break;
			case BuildingDefinition.BuildingInteractions.Teleport:
				teleportIndex = JsonHelper.ParseUIntAttribute(json, JSON_TELEPORTINDEX, 0);
				break;
			case BuildingDefinition.BuildingInteractions.Farmhand:
				farmhandRandom = JsonHelper.ParseLongAttribute(json, JSON_FARMHANDRANDOM, 0);
				break;
			case BuildingDefinition.BuildingInteractions.BoostIncome:
				farmhandRandom = JsonHelper.ParseLongAttribute(json, JSON_MONEYSINKRANDOM, 0);
				teleportIndex = JsonHelper.ParseUIntAttribute(json, JSON_MONEYSINKLEVEL, 0);
				break;
			case BuildingDefinition.BuildingInteractions.ExtraStorage:
				farmhandRandom = JsonHelper.ParseLongAttribute(json, JSON_EXTRASTORAGERANDOM, 0);
				teleportIndex = JsonHelper.ParseUIntAttribute(json, JSON_EXTRASTORAGELEVEL, 0);
				break;
			}
			return true;
		}

		/// <summary>
		/// The byte order must match FromBinary exactly: base data, state as one byte, wait time as
		/// 32 bits, then the kind-specific fields. The teleport index takes 16 bits, while levels
		/// take 32 bits.
		/// </summary>
		public override void ToBinary(BinaryWriter writer)
		{
			base.ToBinary(writer);
			writer.Write((byte)state);
			writer.Write(waitTimeElapsed);
			switch (Definition.Interaction)
			{
			case BuildingDefinition.BuildingInteractions.RefillFuel:
				writer.Write(fuelProgress);
				break;
			case BuildingDefinition.BuildingInteractions.Teleport:
				writer.Write((ushort)teleportIndex);
				break;
			case BuildingDefinition.BuildingInteractions.Farmhand:
				writer.Write(farmhandRandom);
				break;
			case BuildingDefinition.BuildingInteractions.BoostIncome:
			case BuildingDefinition.BuildingInteractions.ExtraStorage:
				writer.Write(farmhandRandom);
				writer.Write(teleportIndex);
				break;
			}
		}

		/// <summary>
		/// Reads back in the same order ToBinary wrote.
		/// </summary>
		public override void FromBinary(BinaryReader reader)
		{
			base.FromBinary(reader);
			state = (BuildingState)reader.ReadByte();
			waitTimeElapsed = reader.ReadUInt32();
			switch (Definition.Interaction)
			{
			case BuildingDefinition.BuildingInteractions.RefillFuel:
				fuelProgress = reader.ReadSingle();
				break;
			case BuildingDefinition.BuildingInteractions.Teleport:
				teleportIndex = reader.ReadUInt16();
				break;
			case BuildingDefinition.BuildingInteractions.Farmhand:
				farmhandRandom = reader.ReadInt64();
				break;
			case BuildingDefinition.BuildingInteractions.BoostIncome:
			case BuildingDefinition.BuildingInteractions.ExtraStorage:
				farmhandRandom = reader.ReadInt64();
				teleportIndex = reader.ReadUInt32();
				break;
			}
		}

		/// <summary>
		/// Advances timers by ticksPassed according to the current state. Ready has no case here
		/// and stays unchanged.
		/// </summary>
		public override void Tick(uint ticksPassed)
		{
			switch(state)
			{
			case BuildingState.Waiting:
				waitTimeElapsed += ticksPassed;
				if (waitTimeElapsed >= Definition.InteractionInterval)
				{
					// Clamps to the interval, so RemainingTime stops at 0 and WaitProgress at 1.
					waitTimeElapsed = Definition.InteractionInterval;
					State = BuildingState.Ready;
				}
				break;
			case BuildingState.FuelReady:
				// A full depot still refills here. With rate 0.5, 10 ticks add 5 fuel, up to
				// capacity.
				fuelProgress = Math.Min(fuelProgress + ticksPassed * Definition.FuelRefillRate, Definition.FuelCapacity);
				break;
			case BuildingState.FuelWaiting:
				fuelProgress = Math.Min(fuelProgress + ticksPassed * Definition.FuelRefillRate, Definition.FuelCapacity);
				waitTimeElapsed += ticksPassed;
				if (waitTimeElapsed >= Definition.InteractionInterval)
				{
					State = BuildingState.FuelReady;
				}
				break;
			case BuildingState.Farmhand:
				// A single step of 10 or more ticks leaves the farmhand's paid time unchanged.
				if (ticksPassed >= 10)
				{
					return;
				}
				// With 5 remaining and 7 ticks, the farmhand becomes Ready with 0 left. With 8
				// remaining and 3 ticks, 5 remain.
				if(waitTimeElapsed <= ticksPassed)
				{
					waitTimeElapsed = 0;
					State = BuildingState.Ready;
				}
				else
				{
					waitTimeElapsed -= ticksPassed;
				}
				break;
			}
		}

		/// <summary>
		/// Creates the tile contents that link a farm tile back to this building.
		/// </summary>
		public override BaseBuildingTileContents CreateTile(FarmTile tile)
		{
			return new BuildingTileContents(this, tile);
		}

		/// <summary>
		/// A Farmhand building also destroys its scene object, if one was loaded.
		/// </summary>
		public override void Removed()
		{
			base.Removed();
			if(Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
			{
				if(farmhand != null)
				{
                    farmhand.Destroy();
				}
			}
		}


		/// <summary>
		/// Excluded from Newtonsoft serialization. It is true only while the building is in the
		/// Farmhand state, which Tick leaves once the paid time runs out.
		/// </summary>
		[JsonIgnore]
		public bool IsFarmhandPaid
		{
			get
			{
				return State == BuildingState.Farmhand;
			}
		}

		/// <summary>
		/// After the move, a loaded farmhand is sent back to its base.
		/// </summary>
		public override void Reposition(FarmTile topLeftTile, int rotation)
		{
			base.Reposition(topLeftTile, rotation);
			if(Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
			{
				if (farmhand != null)
				{
					farmhand.ReturnToBase();
				}
			}
		}
	}
}
