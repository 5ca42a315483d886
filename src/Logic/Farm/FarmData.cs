/*
 * Holds the whole state of one farm: money, farm, item and recipe experience, resource storage,
 * the chunk grid with its tiles and fences, buildings, animal fields, ponds, quests, season,
 * weather and permissions. Player actions go through Can* checks and the Work dispatcher, which
 * test permission, chunk unlock, money and space before changing state. Many changes happen under
 * lock(this), with events raised after the lock is released. Tick advances world time, seasons and
 * every building, animal field and chunk. State is saved as gzip-compressed JSON through
 * StorageManager, with a backup slot as a fallback on load, and as a compact gzip binary through
 * ToBinary/FromBinary. Loading simulates the time missed offline and runs per-version upgrade
 * steps in ascending order; the constructor is private, so instances come from InitializeFarm,
 * LoadFarm or FromBinary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Logic.Farm.Buildings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lorrevia;
using Lorrevia.Game;
using Logic.Farm.Contents;
using Lorrevia.Game.Network;
using Lorrevia.Game.Storage;
using Lorrevia.Utils;
using Logic.Farm.House;
using Logic.Farm.House.Furniture;
using Logic.Mode;
using UnityEngine;

namespace Logic.Farm
{
	public partial class FarmData
	{
		/// <summary>
		/// Result of Save. None means a save was queued; each other value names the first
		/// precondition that failed, and Save checks them in the order they are declared here.
		/// </summary>
		public enum SaveError
		{
			None,
			NotLocal,
			SavePending,
			NoManager,
			NoStorage
		}

		/// <summary>
		/// A season and weather pair plus the world tick at which it took effect. Tick fills
		/// tickSeasons with one entry for the state before the step and one per season boundary
		/// crossed, so a consumer can split a long step into stretches with constant season and
		/// weather.
		/// </summary>
		public struct TickSeason
		{
			public Season Season;

			public WeatherEffects Weather;

			public uint StartTime;

			public TickSeason(Season season, WeatherEffects weather, uint startTime)
			{
				Season = season;
				Weather = weather;
				StartTime = startTime;
			}
		}

		/// <summary>
		/// Directory prefix for the main and backup farm files; the file name comes from
		/// FarmManager.GetSlotPath, and the save worker creates this directory when it is missing.
		/// </summary>
		public const string FARM_SAVE_PATH = "Farms/";
		public const float TILE_OFFSET = GameGlobals.TileSize;

		/// <summary>
		/// The PROPERTY_ constants are the JSON keys written by ToJson2 and read back by FromJson
		/// and GetHeader; renaming one makes existing saves lose that field on load.
		/// </summary>
		public const string PROPERTY_VERSION = "Version";

		public const string PROPERTY_MONEY = "Money";

		public const string PROPERTY_FARMSTYLE = "FarmStyle";

		public const string PROPERTY_EXPERIENCE = "Experience";

		public const string PROPERTY_ITEMEXPERIENCE = "ItemExperience";

		public const string PROPERTY_RECIPEEXPERIENCE = "RecipeExperience";

		public const string PROPERTY_ID = "Id";

		public const string PROPERTY_NEXTBUILDINGID = "NextBuildingId";

		public const string PROPERTY_RESOURCES = "Resources";

		public const string PROPERTY_RESOURCE = "Resource";

		public const string PROPERTY_AMOUNT = "Amount";

		public const string PROPERTY_CHUNKS = "Chunks";

		public const string PROPERTY_BUILDINGS = "Buildings";

		public const string PROPERTY_ANIMALS = "Animals";

		public const string PROPERTY_PONDS = "Ponds";

		public const string PROPERTY_TICKS = "Ticks";

		public const string PROPERTY_SAVEDATE = "SaveDate";

		public const string PROPERTY_SAVEDATE_MAX = "RandomId";

		public const string PROPERTY_NEXTSEASONCHANGE = "NextSeasonChange";

		public const string PROPERTY_LASTDAILYREWARD = "LastDailyReward";

		public const string PROPERTY_LASTABANDONEDQUEST = "LastAbandonedQuest";

		public const string PROPERTY_SEASON = "Season";

		public const string PROPERTY_WEATHER = "Weather";

		public const string PROPERTY_WEATHERRANDOM = "WeatherRandom";

		public const string PROPERTY_QUESTS = "Quests";

		public const string PROPERTY_FARMRANDOM = "FarmRandom";

		public const string PROPERTY_WELCOMEMESSAGE = "WelcomeMessage";

		public const string PROPERTY_VIEWED_ITEMS = "ViewedItems";

		public const string PROPERTY_CUSTOMPERMISSIONS = "CustomPermissions";

		/// <summary>
		/// Read only for saves of version 15 or lower, which stored one quest object instead of the
		/// Quests array.
		/// </summary>
		public const string PROPERTY_QUEST_V15 = "Quest";

		/// <summary>
		/// Read in place of FarmRandom when the save's version is 23 or lower.
		/// </summary>
		public const string PROPERTY_QUESTRANDOM_V23 = "QuestRandom";

		/// <summary>
		/// Shared scratch buffer for JSON saves and ToBinary, with 500000 bytes reserved up front.
		/// Callers lock on it and reset it with SetLength(0) before use, so only one serialization
		/// can use it at a time; TryLoad takes the same lock, which keeps loads from running
		/// alongside saves.
		/// </summary>
		private static MemoryStream memoryStream = new MemoryStream(500000);

		/// <summary>
		/// Writes into the shared memoryStream, so it may be used only while the lock on
		/// memoryStream is held.
		/// </summary>
		private static BinaryWriter writer = new BinaryWriter(memoryStream);

		private FarmMoney money = default(FarmMoney);

		private Experience experience;

		/// <summary>
		/// One storage per FarmResourceType, indexed by the enum's integer value; GetResource and
		/// the Pay/Earn methods index it directly, so the list must keep 17 entries in type order.
		/// Loaders replace entries by their Resource field, and RecalculateStorage swaps in a
		/// rebuilt list.
		/// </summary>
		private List<FarmResourceStorage> resources;

		/// <summary>
		/// Set from the header before reading so TryLoad can choose BSON (54 or lower) or JSON
		/// text, then overwritten in FromJson by the version stored in the file.
		/// </summary>
		private int versionBeingLoaded;

		/// <summary>
		/// Entries are created on the first harvest of an item; the getters treat a missing entry
		/// as level 1 with no progress.
		/// </summary>
		private Dictionary<HarvestItemDefinition, Experience> itemExperience;

		private Dictionary<RecipeDefinition, Experience> recipeExperience;

		private List<Quest> activeQuests;

		/// <summary>
		/// Scratch list for the CheckQuestProgress overloads: completed quests are collected here
		/// so activeQuests is not changed while it is being scanned.
		/// </summary>
		private List<Quest> tempCompletedQuestList = new List<Quest>();

		/// <summary>
		/// Null or one of activeQuests. Each path that replaces or abandons a quest clears it when
		/// it pointed at that quest.
		/// </summary>
		private Quest pinnedQuest;

		/// <summary>
		/// Drives quest generation; its current seed is written to saves, so the sequence continues
		/// after a reload.
		/// </summary>
		private FastRandom farmRandom;

		private Dictionary<ItemDefinition, bool> viewedItems = new Dictionary<ItemDefinition, bool>();

		/// <summary>
		/// DLCs owned by the farm owner. JSON loading rebuilds it from the local FarmManager,
		/// FromBinary reads it from the stream, and CheckDLC also accepts DLCs owned locally.
		/// </summary>
		private List<GameDLCs> ownerDLCs = new List<GameDLCs>();

		private WelcomeMessage welcomeMessage;

		/// <summary>
		/// Set only by InitializeFarm and LoadFarm. A farm built by FromBinary has none, so IsLocal
		/// is false and Save and the permission setters do nothing for it.
		/// </summary>
		private LocalFarmHeader localHeader;

		private FarmHeader farmHeader;

		private FarmStyleDefinition farmStyle;

		/// <summary>
		/// Indexed [x, y] with the dimensions of GameGlobals.FarmChunkSize; GetChunk bounds-checks
		/// and returns null outside the grid.
		/// </summary>
		private FarmChunk[,] chunks;

		/// <summary>
		/// Summed FarmBoostLevel per FarmBoostCategories value, five categories.
		/// RefreshBoostBuildings recomputes it from scratch, so it is stale until that method runs
		/// after a change.
		/// </summary>
		private uint[] boostLevels = new uint[5];

		private List<BaseBuilding> buildings;

		/// <summary>
		/// One id sequence, starting at 1, for buildings, animal fields and ponds.
		/// GetNextBuildingId hands out ids under the lock, and Work and two upgrade steps
		/// post-increment the field directly.
		/// </summary>
		private uint nextBuildingId = 1u;

		private List<AnimalField> animalFields;

		private List<Pond> ponds;

		private Season currentSeason;

		private WeatherEffects currentWeather;

		private FastRandom weatherRandom;

		/// <summary>
		/// World tick at which the next season begins. New farms start at 510 and each change adds
		/// 1020.
		/// </summary>
		private uint nextSeasonChange;

		/// <summary>
		/// Rebuilt on every Tick; see TickSeason.
		/// </summary>
		private List<TickSeason> tickSeasons = new List<TickSeason>();

		/// <summary>
		/// Farm time counter. Tick advances it, and FromJson adds the real seconds that passed
		/// since the save, after scaling.
		/// </summary>
		private uint worldTicks;

		private long lastTickTime;

		/// <summary>
		/// worldTicks value when a quest was last abandoned. 0 means never, which CanAbandonQuest
		/// treats as no cooldown.
		/// </summary>
		private uint lastAbandonedQuest;

		/// <summary>
		/// Base tick for daily rewards. CheckRewards moves it forward only in whole 86400-tick
		/// steps, so time left over counts toward the next reward.
		/// </summary>
		private uint lastDailyReward;

		/// <summary>
		/// While true, CanPlaceBuilding and CanMoveBuilding accept tiles in locked chunks. It is
		/// set around initial chunk generation and around placing unlock markers in
		/// CheckUnlockBuildings, then cleared again.
		/// </summary>
		private bool bypassChunkUnlock;

		/// <summary>
		/// Single-entry cache for CheckItemCount: the definition last counted, its count and the
		/// Unity frame of that count. A hit needs both the same definition and the same frame.
		/// </summary>
		private FarmItemDefinition cachedItemCountDef;

		private int cachedItemCount;

		private int cachedItemFrame;

		/// <summary>
		/// True from the moment Save queues work until OnSaveComplete runs; Save refuses to queue a
		/// second save meanwhile.
		/// </summary>
		private bool savePending;

		private long lastSave;

		/// <summary>
		/// Created lazily by Upgrade_V13_PondWaitedTime_Set and read by UpgradeFromVersion13; it
		/// stays null when nothing was recorded.
		/// </summary>
		private Dictionary<uint, uint> upgrade_v13_pondWaitedTime;

		/// <summary>
		/// Created lazily by Upgrade_V17_PondDefinitions_Set and read through
		/// Upgrade_V17_PondDefinitions_Get, which returns null when it was never created.
		/// </summary>
		private Dictionary<uint, PondDefinition> upgrade_v17_pondDefinitions;

		/// <summary>
		/// Flag set checked by IsSpecificActionAllowed for players whose permission level is
		/// Custom.
		/// </summary>
		private SpecificPermissionActions customPermissions;

		/// <summary>
		/// Allocates the containers and 17 empty resource storages but leaves experience,
		/// farmStyle, random generators, welcome message and every chunk cell unset. The caller
		/// must run InitializeRandom or a loader before anything else touches the object.
		/// </summary>
		private FarmData()
		{
			chunks = new FarmChunk[GameGlobals.FarmChunkSize.x, GameGlobals.FarmChunkSize.y];
			resources = new List<FarmResourceStorage>(17);
			itemExperience = new Dictionary<HarvestItemDefinition, Experience>();
			recipeExperience = new Dictionary<RecipeDefinition, Experience>();
			buildings = new List<BaseBuilding>();
			animalFields = new List<AnimalField>();
			ponds = new List<Pond>();
			customPermissions = SpecificPermissionActions.Default;
			activeQuests = new List<Quest>(4);
			// Casting the loop index to FarmResourceType makes entry i hold type i, which
			// GetResource relies on. Each storage starts with amount 0 and capacity 20.
			for (int i = 0; i < 17; i++)
			{
				resources.Add(new FarmResourceStorage((FarmResourceType)i, 0L, 20L));
			}
		}

		/// <summary>
		/// Farms built by FromBinary have no local header and report false.
		/// </summary>
		public bool IsLocal => localHeader != null;

		public FarmMoney Money => money;

		public Experience Experience => experience;

		/// <summary>
		/// No range check: a type value outside 0..16 makes the List indexer throw.
		/// </summary>
		public FarmResourceStorage GetResource(FarmResourceType resource)
		{
			return resources[(int)resource];
		}

		public int VersionBeingLoaded => versionBeingLoaded;

		public event ActionPerformedHandler OnActionPerformed;

		public event HouseActionPerformedHandler OnHouseActionPerformed;

		public event Action<byte, PlayerPermissions> OnPlayerPermissionsChanged;

		public event Action OnPermissionsChanged;

		public event Action<SpecificPermissionActions> OnCustomPermissionsChanged;

		public event Action OnSave;

		public event Action<Exception> OnSaveError;

		public Dictionary<HarvestItemDefinition, Experience> ItemExperience => itemExperience;

		/// <summary>
		/// Items never harvested report level 1, so a requirement of level 1 passes without an
		/// experience entry.
		/// </summary>
		public uint GetItemLevel(HarvestItemDefinition crop)
		{
			if (itemExperience.TryGetValue(crop, out var value))
			{
				return value.Level;
			}
			return 1u;
		}

		public float GetItemLevelProgress(HarvestItemDefinition crop)
		{
			if (itemExperience.TryGetValue(crop, out var value))
			{
				return value.Progress;
			}
			return 0f;
		}

		/// <summary>
		/// The experience entry is created on first harvest from the farm style's item experience
		/// function and the crop's level cap. OnItemLevelUp fires inside the lock when Earn reports
		/// true; OnItemHarvested fires after the lock for every call.
		/// </summary>
		public void ItemHarvested(HarvestItemDefinition crop, PlayerScript player, uint amount = 1u)
		{
			lock (this)
			{
				if (!itemExperience.TryGetValue(crop, out var value))
				{
					value = new Experience(farmStyle.ItemExperienceFunction(crop.ExperienceFunction), crop.LevelCap);
					itemExperience.Add(crop, value);
				}

				if (value.Earn(amount) && this.OnItemLevelUp != null)
				{
					this.OnItemLevelUp(crop, value);
				}
			}

			if (this.OnItemHarvested != null)
			{
				this.OnItemHarvested(crop, (int)amount, player);
			}
		}

		public Dictionary<RecipeDefinition, Experience> RecipeExperience => recipeExperience;

		public uint GetRecipeLevel(RecipeDefinition crop)
		{
			if (recipeExperience.TryGetValue(crop, out var value))
			{
				return value.Level;
			}
			return 1u;
		}

		public float GetRecipeLevelProgress(RecipeDefinition crop)
		{
			if (recipeExperience.TryGetValue(crop, out var value))
			{
				return value.Progress;
			}
			return 0f;
		}

		/// <summary>
		/// Same pattern as ItemHarvested, except that the recipe's own experience function is used
		/// without the farm style's adjustment, and each completion earns exactly one point.
		/// </summary>
		public void RecipeComplete(RecipeDefinition crop, PlayerScript player)
		{
			lock (this)
			{
				if (!recipeExperience.TryGetValue(crop, out var value))
				{
					value = new Experience(crop.ExperienceFunction, crop.LevelCap);
					recipeExperience.Add(crop, value);
				}

				if (value.Earn(1u) && this.OnRecipeLevelUp != null)
				{
					this.OnRecipeLevelUp(crop, value);
				}
			}

			if (this.OnRecipeHarvested != null)
			{
				this.OnRecipeHarvested(crop, player);
			}
		}

		/// <summary>
		/// Passes when the farm owner owns the DLC or the local FarmManager does, so a visitor's
		/// own DLC also counts; CheckOwnerDLC looks at the owner only.
		/// </summary>
		public bool CheckDLC(GameDLCs dlc)
		{
			if (ownerDLCs.Contains(dlc))
			{
				return true;
			}
			return FarmManager.Instance.OwnsDLC(dlc);
		}

		public bool CheckOwnerDLC(GameDLCs dlc)
		{
			return ownerDLCs.Contains(dlc);
		}

		/// <summary>
		/// Checks run in a fixed order and the first failure wins: DLC, seasonal event lock, farm
		/// level, then item levels. Secret items report Locked_Secret instead of the level reasons.
		/// Example: MinLevel 10 at farm level 7 on a non-secret item gives Locked_Level, even if
		/// item levels would also fail.
		/// </summary>
		public UnlockState IsUnlocked(ShopItemDefinition definition)
		{
			if (definition.RequiresDLC && !CheckDLC(definition.RequiredDLC))
			{
				return UnlockState.Locked_DLC;
			}

			if (FarmManager.Instance.IsLockedEvent(definition))
			{
				return UnlockState.Locked_Event;
			}

			if (experience.Level < definition.MinLevel)
			{
				return definition.IsSecret ? UnlockState.Locked_Secret : UnlockState.Locked_Level;
			}

			if (definition.ItemLevelRequirements == null || definition.ItemLevelRequirements.Count <= 0)
			{
				return UnlockState.Unlocked;
			}

			foreach (ShopItemDefinition.ItemLevelRequirement itemLevelRequirement in definition.ItemLevelRequirements)
			{
				if (GetItemLevel(itemLevelRequirement.Item) >= itemLevelRequirement.Level)
				{
					continue;
				}

				return definition.IsSecret ? UnlockState.Locked_Secret : UnlockState.Locked_ItemLevel;
			}
			return UnlockState.Unlocked;
		}

		/// <summary>
		/// Same order as the shop-item overload, but secret items are not treated differently, and
		/// a recipe level shortfall is reported as Locked_ItemLevel.
		/// </summary>
		public UnlockState IsUnlocked(RecipeDefinition definition)
		{
			if (definition.RequiresDLC && !CheckDLC(definition.RequiredDLC))
			{
				return UnlockState.Locked_DLC;
			}

			if (FarmManager.Instance.IsLockedEvent(definition))
			{
				return UnlockState.Locked_Event;
			}

			if (experience.Level < definition.MinLevel)
			{
				return UnlockState.Locked_Level;
			}

			if (definition.RecipeLevelRequirements == null || definition.RecipeLevelRequirements.Count <= 0)
			{
				return UnlockState.Unlocked;
			}

			foreach (RecipeDefinition.RecipeLevelRequirement recipeLevelRequirement in definition.RecipeLevelRequirements)
			{
				if (GetRecipeLevel(recipeLevelRequirement.Item) < recipeLevelRequirement.Level)
				{
					return UnlockState.Locked_ItemLevel;
				}
			}
			return UnlockState.Unlocked;
		}

		public List<Quest> ActiveQuests => activeQuests;

		public Quest PinnedQuest => pinnedQuest;

		public FastRandom FarmRandom => farmRandom;

		/// <summary>
		/// Static list shared by the single-resource ActionPerformed overloads; listeners get this
		/// same list, and the next call replaces its contents, so a listener that keeps it must
		/// copy it.
		/// </summary>
		private static List<FarmResource> tempResourceList = new List<FarmResource>();

		/// <summary>
		/// Pays out quests that are already complete, with no player and no boost; FromJson calls
		/// it after offline simulation. The scan only collects completed quests, and the second
		/// loop replaces each with a new quest of the same length, so activeQuests is never changed
		/// while being iterated.
		/// </summary>
		public void CheckQuestProgress()
		{
			tempCompletedQuestList.Clear();
			for (int i = 0; i < activeQuests.Count; i++)
			{
				Quest quest = activeQuests[i];
				if (quest.Complete)
				{
					Debug.Log("Quest Complete!");
					EarnMoney(quest.RewardMoney, null);
					EarnXp(quest.RewardExperience, null, false);
					tempCompletedQuestList.Add(quest);
					if (this.OnQuestComplete != null)
					{
						this.OnQuestComplete(quest);
					}
				}
			}
			// Each completed quest is swapped for a new quest of the same length, which keeps
			// lengths distinct among active quests; the pin is dropped if it pointed at the old
			// quest.
			for (int i = 0; i < tempCompletedQuestList.Count; i++)
			{
				Quest quest2 = tempCompletedQuestList[i];
				Quest quest3 = null;
				lock (this)
				{
					quest3 = GenerateNewQuest(quest2.Length);
					activeQuests.Remove(quest2);
					if (pinnedQuest == quest2)
					{
						pinnedQuest = null;
					}
					activeQuests.Add(quest3);
				}
				if (this.OnNewQuest != null)
				{
					this.OnNewQuest(quest3);
				}
			}
		}

		/// <summary>
		/// Feeds a harvested item to every active quest. OnQuestProgress fires only when
		/// CheckProgress reports a change, and completed quests are rewarded and replaced as in the
		/// other overload.
		/// </summary>
		public void CheckQuestProgress(PlayerScript player, HarvestItemDefinition item, uint amount = 1u)
		{
			tempCompletedQuestList.Clear();
			for (int i = 0; i < activeQuests.Count; i++)
			{
				Quest quest = activeQuests[i];
				if (quest.CheckProgress(item, amount))
				{
					if (this.OnQuestProgress != null)
					{
						this.OnQuestProgress(quest, item);
					}
					if (quest.Complete)
					{
						Debug.Log("Quest Complete!");
						EarnMoney(quest.RewardMoney, null);
						EarnXp(quest.RewardExperience, null, false);
						tempCompletedQuestList.Add(quest);
						if (this.OnQuestComplete != null)
						{
							this.OnQuestComplete(quest);
						}
					}
				}
			}
			for (int i = 0; i < tempCompletedQuestList.Count; i++)
			{
				Quest quest2 = tempCompletedQuestList[i];
				Quest quest3 = null;
				lock (this)
				{
					quest3 = GenerateNewQuest(quest2.Length);
					activeQuests.Remove(quest2);
					activeQuests.Add(quest3);
					if (pinnedQuest == quest2)
					{
						pinnedQuest = null;
					}
				}
				if (this.OnNewQuest != null)
				{
					this.OnNewQuest(quest3);
				}
			}
			// Event progress is forwarded for local farms, or when the harvesting player is not
			// remote.
			if (IsLocal || (player != null && !player.IsRemote))
			{
				FarmManager.Instance.CheckEventProgress(item, amount);
			}
		}

		/// <summary>
		/// Uses farmRandom and passes the current active list to Quest.GenerateQuest.
		/// </summary>
		private Quest GenerateNewQuest(QuestLengths questLength)
		{
			return Quest.GenerateQuest(questLength, farmRandom, this, activeQuests);
		}

		/// <summary>
		/// Returns the first active quest of the given length, or null. FromBinary restores the pin
		/// through this, which works because active quests keep distinct lengths.
		/// </summary>
		public Quest GetQuest(QuestLengths questLength)
		{
			foreach (Quest activeQuest in activeQuests)
			{
				if (activeQuest.Length == questLength)
				{
					return activeQuest;
				}
			}
			return null;
		}

		/// <summary>
		/// Requires Full permission and a cooldown of 82800 ticks since the last abandon. Example:
		/// abandoned at tick 100000 and now at 150000 gives 50000 &lt; 82800, so NotReady. A value
		/// of 0 skips the cooldown.
		/// </summary>
		public bool CanAbandonQuest(PlayerScript player, out FailedActionReason failReason)
		{
			if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
			{
				return false;
			}
			if (lastAbandonedQuest != 0 && worldTicks - lastAbandonedQuest < 82800)
			{
				failReason = FailedActionReason.NotReady;
				return false;
			}
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// Permission and cooldown are checked by CanAbandonQuest, not here. Quests not in the
		/// active list are ignored; the replacement has the same length, and the world tick is
		/// recorded to start the cooldown.
		/// </summary>
		public void AbandonQuest(Quest quest)
		{
			if (!activeQuests.Contains(quest))
			{
				return;
			}

			Quest quest2 = null;
			lock (this)
			{
				if (pinnedQuest == quest)
				{
					pinnedQuest = null;
				}

				activeQuests.Remove(quest);
				quest2 = GenerateNewQuest(quest.Length);
				activeQuests.Add(quest2);
				lastAbandonedQuest = worldTicks;
			}

			if (this.OnNewQuest != null)
			{
				this.OnNewQuest(quest2);
			}
		}

		public bool CanPinQuests(PlayerScript player, out FailedActionReason failReason)
		{
			if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
			{
				return false;
			}
			return true;
		}

		public void PinQuest(Quest quest)
		{
			if (activeQuests.Contains(quest))
			{
				lock (this)
				{
					pinnedQuest = quest;
				}
				if (this.OnQuestPinned != null)
				{
					this.OnQuestPinned(quest);
				}
			}
		}

		public void UnpinQuest()
		{
			if (!(pinnedQuest == null))
			{
				lock (this)
				{
					pinnedQuest = null;
				}
				if (this.OnQuestUnpinned != null)
				{
					this.OnQuestUnpinned();
				}
			}
		}

		/// <summary>
		/// Tops the active list up to GameGlobals.QuestCount for the current level; the level is
		/// read from experience rather than the parameter. Each new quest takes the first of the
		/// four lengths, counted up from VeryShort, that no active quest has; if all four are taken
		/// it stays VeryShort. Example: lengths 0 and 2 active gives a new quest of length 1.
		/// </summary>
		private void CheckNewQuests(uint farmLevel)
		{
			int count = activeQuests.Count;
			int num = GameGlobals.QuestCount(experience.Level);
			for (int i = count; i < num; i++)
			{
				QuestLengths questLength = QuestLengths.VeryShort;
				// The bound of 4 limits the search to the first four QuestLengths values.
				for (QuestLengths questLengths = QuestLengths.VeryShort; (int)questLengths < 4; questLengths++)
				{
					bool flag = false;
					for (int j = 0; j < activeQuests.Count; j++)
					{
						if (activeQuests[j].Length == questLengths)
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						questLength = questLengths;
						break;
					}
				}
				Quest quest = null;
				lock (this)
				{
					quest = GenerateNewQuest(questLength);
					activeQuests.Add(quest);
				}
				if (this.OnNewQuest != null)
				{
					this.OnNewQuest(quest);
				}
			}

		}

		/// <summary>
		/// Only harvest items can be quest items. Returns true when any unfinished quest item in
		/// any active quest refers to this exact definition.
		/// </summary>
		public bool IsQuestItem(FarmItemDefinition item)
		{
			if (!(item is HarvestItemDefinition))
			{
				return false;
			}
			int count = activeQuests.Count;
			for (int i = 0; i < count; i++)
			{
				Quest quest = activeQuests[i];
				int count2 = quest.QuestItems.Count;
				for (int j = 0; j < count2; j++)
				{
					Quest.QuestItem questItem = quest.QuestItems[j];
					if (!questItem.Complete && questItem.ShopItem == item)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same test, but also returns the first matching unfinished quest item, or null when the
		/// result is false.
		/// </summary>
		public bool IsQuestItem(FarmItemDefinition item, out Quest.QuestItem questItem)
		{
			questItem = null;
			if (!(item is HarvestItemDefinition))
			{
				return false;
			}
			int count = activeQuests.Count;
			for (int i = 0; i < count; i++)
			{
				Quest quest = activeQuests[i];
				int count2 = quest.QuestItems.Count;
				for (int j = 0; j < count2; j++)
				{
					Quest.QuestItem questItem2 = quest.QuestItems[j];
					if (!questItem2.Complete && questItem2.ShopItem == item)
					{
						questItem = questItem2;
						return true;
					}
				}
			}
			return false;
		}

		public event Action<FarmMoney, FarmMoney, bool, PlayerScript> OnMoneyChange;

		public event Action<Experience> OnLevelUp;

		public event Action<HarvestItemDefinition, Experience> OnItemLevelUp;

		public event Action<RecipeDefinition, Experience> OnRecipeLevelUp;

		public event Action<RecipeDefinition, PlayerScript> OnRecipeHarvested;

		public event Action<Experience> OnExperienceChange;

		public event Action<FarmChunk> OnChunkUnlocked;

		public event Action<BaseBuilding> OnBuildingPlaced;

		public event Action<BaseBuilding> OnBuildingRemoved;

		public event Action<AnimalField> OnAnimalFieldPlaced;

		public event Action<AnimalField> OnAnimalFieldRemoved;

		public event Action<AnimalField> OnAnimalFieldUpdated;

		public event Action<HarvestItemDefinition, int, PlayerScript> OnItemHarvested;

		public event Action<Pond> OnPondPlaced;

		public event Action<Pond> OnPondRemoved;

		public event Action<Pond> OnPondUpdated;

		public event Action<Pond, PlayerScript, int> OnPondHarvested;

		public event Action<Quest> OnQuestComplete;

		public event Action<Quest> OnNewQuest;

		public event Action<Quest> OnQuestPinned;

		public event Action OnQuestUnpinned;

		public event Action<Quest, FarmItemDefinition> OnQuestProgress;

		/// <summary>
		/// The dictionary is used as a set, and only the key matters. Null items are ignored, and
		/// the ContainsKey test runs before the lock is taken.
		/// </summary>
		public void SetVisitedItem(ItemDefinition item)
		{
			if (item == null)
			{
				return;
			}
			if (!viewedItems.ContainsKey(item))
			{
				lock (this)
				{
					viewedItems[item] = true;
				}
			}
		}

		/// <summary>
		/// Marks every shop item, house item, room material and recipe with MinLevel at or below
		/// the level as seen. Each loop walks its enum by integer up to a fixed bound (11, 4, 3,
		/// 6). Shop entries are cast to FarmItemDefinition, so each must be one.
		/// </summary>
		private void InitVisitedItems(uint level)
		{
			for (ShopItemType shopItemType = ShopItemType.Crop; (int)shopItemType < 11; shopItemType++)
			{
				ShopItemDefinition[] itemEnum = ShopManager.GetItemEnum(shopItemType);
				for (int i = 0; i < itemEnum.Length; i++)
				{
					FarmItemDefinition farmItemDefinition = (FarmItemDefinition)itemEnum[i];
					if (farmItemDefinition.MinLevel <= level)
					{
						SetVisitedItem(farmItemDefinition);
					}
				}
			}
			for (HouseItemType houseItemType = HouseItemType.Tools; (int)houseItemType < 4; houseItemType++)
			{
				HouseItemDefinition[] houseItemEnum = ShopManager.GetHouseItemEnum(houseItemType);
				for (int i = 0; i < houseItemEnum.Length; i++)
				{
					HouseItemDefinition itemDefinition = houseItemEnum[i];
					if (itemDefinition.MinLevel <= level)
					{
						SetVisitedItem(itemDefinition);
					}
				}
			}
			for (HouseMaterialType houseMaterialType = HouseMaterialType.Wall; (int)houseMaterialType < 3; houseMaterialType++)
			{
				HouseRoomMaterialDefinition[] houseMaterialEnum = ShopManager.GetHouseMaterialEnum(houseMaterialType);
				for (int i = 0; i < houseMaterialEnum.Length; i++)
				{
					HouseRoomMaterialDefinition itemDefinition2 = houseMaterialEnum[i];
					if (itemDefinition2.MinLevel <= level)
					{
						SetVisitedItem(itemDefinition2);
					}
				}
			}
			for (RecipeTypes recipeTypes = RecipeTypes.Food; (int)recipeTypes < 6; recipeTypes++)
			{
				RecipeDefinition[] recipeEnum = ShopManager.GetRecipeEnum(recipeTypes);
				for (int i = 0; i < recipeEnum.Length; i++)
				{
					RecipeDefinition recipeDefinition = recipeEnum[i];
					if (recipeDefinition.MinLevel <= level)
					{
						SetVisitedItem(recipeDefinition);
					}
				}
			}
		}

		public bool IsItemVisited(ItemDefinition item)
		{
			return viewedItems.ContainsKey(item);
		}

		public WelcomeMessage WelcomeMessage => welcomeMessage;

		public void SetWelcomeMessage(WelcomeMessage message)
		{
			lock (this)
			{
				welcomeMessage = message;
			}
		}

		/// <summary>
		/// Maps the summed level for the category through GameGlobals.GetFarmBoostFactor; it
		/// reflects buildings only as of the last RefreshBoostBuildings call.
		/// </summary>
		public float GetBoostFactor(FarmBoostCategories category)
		{
			return GameGlobals.GetFarmBoostFactor(boostLevels[(int)category]);
		}

		public event Action<Building> OnBoostBuildingUpgraded;

		/// <summary>
		/// Rebuilds boostLevels from zero by adding FarmBoostLevel of each BoostIncome building to
		/// its category. OnBoostBuildingUpgraded fires only when an upgraded building is passed in.
		/// </summary>
		public void RefreshBoostBuildings(Building buildingUpgraded = null)
		{
			for (int i = 0; i < 5; i++)
			{
				boostLevels[i] = 0u;
			}
			foreach (BaseBuilding building in buildings)
			{
				if (!(building is Building building2))
				{
					continue;
				}

				if (building2.Definition.Interaction != BuildingDefinition.BuildingInteractions.BoostIncome)
				{
					continue;
				}

				boostLevels[(int)building2.Definition.FarmBoostCategory] += building2.FarmBoostLevel;
			}
			if (buildingUpgraded != null && this.OnBoostBuildingUpgraded != null)
			{
				this.OnBoostBuildingUpgraded(buildingUpgraded);
			}
		}

		public LocalFarmHeader LocalFarmHeader => localHeader;

		public Mode.FarmHeader FarmHeader => farmHeader;

		public FarmStyleDefinition FarmStyle => farmStyle;

		public float MoneyMultiplier => farmStyle.MoneyMultiplier;

		public float GetMoneyMultiplier(FarmBoostCategories category)
		{
			return farmStyle.MoneyMultiplier * GetBoostFactor(category);
		}

		public void SetHeader(Mode.FarmHeader header)
		{
			farmHeader = header;
		}

		public FarmChunk[,] Chunks => chunks;

		/// <summary>
		/// The centre cell of the grid, the same cell InitializeRandom fills with the style's
		/// initial chunk and unlocks.
		/// </summary>
		public FarmChunk DefaultChunk => chunks[GameGlobals.FarmChunkSize.x / 2, GameGlobals.FarmChunkSize.y / 2];

		/// <summary>
		/// With a spawn point building, returns its position plus a random offset, so repeated
		/// calls give different points. Without one, returns the default chunk's base corner moved
		/// by (1, 0, 1), facing rotation 0.
		/// </summary>
		public void GetDefaultStartPosition(out Vector3 position, out float rotation)
		{
			InternalBuilding spawnPoint = GetSpawnPoint();
			if (spawnPoint != null)
			{
				position = spawnPoint.WorldPosition;
				// The offset is SpawnPointPositionOffset plus a random point within plus or minus
				// half of SpawnPointPositionSize on each axis, then rotated by the building's
				// rotation in quarter turns (rotation times pi/2).
				Vector2 position2 = GameGlobals.SpawnPointPositionOffset + Vector2.Scale(GameMath.RandomVector2(-0.5f, 0.5f), GameGlobals.SpawnPointPositionSize);
				position2 = GameMath.RotateVector(position2, spawnPoint.Rotation * (Mathf.PI / 2f));
				position += GameMath._X0Y(position2);
				// The facing angle is the negative of the building's quarter-turn rotation in
				// radians.
				rotation = 0f - spawnPoint.Rotation * Mathf.PI * 0.5f;
			}
			else
			{
				position = GameMath._X0Y(DefaultChunk.BaseChunkPosition) + new Vector3(1f, 0f, 1f);
				rotation = 0f;
			}
		}

		public List<BaseBuilding> Buildings => buildings;

		public BaseBuilding GetBuilding(uint id)
		{
			foreach (BaseBuilding building in buildings)
			{
				if (building.Id == id)
				{
					return building;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches building ids, and also furniture ids inside each house building, checked in list
		/// order. A match that does not implement IGestureLocation yields null because of the as
		/// cast, and no later candidate is checked.
		/// </summary>
		public IGestureLocation GetGestureLocation(uint id)
		{
			foreach (BaseBuilding building in buildings)
			{
				if (building.Id == id)
				{
					return building as IGestureLocation;
				}
				if (building is HouseBuilding)
				{
					HouseBuilding houseBuilding = building as HouseBuilding;
					BaseFurniture furniture = houseBuilding.HouseData.GetFurniture(id);
					if (furniture != null)
					{
						return furniture as IGestureLocation;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first InternalBuilding whose definition type is SpawnPoint.
		/// </summary>
		public InternalBuilding GetSpawnPoint()
		{
			for (int i = 0; i < buildings.Count; i++)
			{
				if (buildings[i] is InternalBuilding && (buildings[i].Definition as InternalBuildingDefinition).InternalType == InternalBuildingTypes.SpawnPoint)
				{
					return buildings[i] as InternalBuilding;
				}
			}
			return null;
		}

		public List<AnimalField> AnimalFields => animalFields;

		public AnimalField GetAnimalField(uint id)
		{
			foreach (AnimalField animalField in animalFields)
			{
				if (animalField.Id == id)
				{
					return animalField;
				}
			}
			return null;
		}

		public List<Pond> Ponds => ponds;

		public Pond GetPond(uint id)
		{
			foreach (Pond pond in ponds)
			{
				if (pond.Id == id)
				{
					return pond;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when the chunk part of the id lies outside the grid; the tile part is
		/// resolved by the chunk.
		/// </summary>
		public FarmTile GetTile(FarmTileId tileId)
		{
			FarmChunk chunk = GetChunk(tileId.Chunk);
			if (chunk == null)
			{
				return null;
			}
			return chunk.GetTile(tileId.ChunkTile);
		}

		/// <summary>
		/// Scans both fence slots of every tile position in every chunk. Each irrigation fence
		/// marks the tile it is stored on and the tile across it (offset by its orientation) as
		/// irrigated. This pass only sets irrigation and clears nothing.
		/// </summary>
		private void UpdateIrrigation()
		{
			FarmChunk[,] array = chunks;
			int length = array.GetLength(0);
			int length2 = array.GetLength(1);
			for (int i = 0; i < length; i++)
			{
				for (int j = 0; j < length2; j++)
				{
					FarmChunk farmChunk = array[i, j];
					for (int k = 0; k < GameGlobals.ChunkSize.x; k++)
					{
						for (int l = 0; l < GameGlobals.ChunkSize.y; l++)
						{
							for (FenceOrientation fenceOrientation = FenceOrientation.Horizontal; fenceOrientation <= FenceOrientation.Vertical; fenceOrientation++)
							{
								Int2 tile = new Int2(k, l);
								FarmFence fence = farmChunk.GetFence(tile, fenceOrientation);
								if (fence != null && fence.Definition.IsIrrigation)
								{
									FarmTile tile2 = GetTile(fence.TileId);
									if (tile2 != null)
									{
										tile2.SetIrrigated();
									}
									// The orientation offset reaches the tile on the other side of
									// the fence, which may lie in a neighbouring chunk or outside
									// the farm (null).
									tile2 = GetTile(fence.TileId + fenceOrientation.GetOrientationOffset());
									if (tile2 != null)
									{
										tile2.SetIrrigated();
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks the tile's four edges under the storage convention of GetFencePos: its own
		/// vertical (left) and horizontal (bottom) slots, the right neighbour's vertical slot, and
		/// the upper neighbour's horizontal slot. Returns true when any of them is an irrigation
		/// fence.
		/// </summary>
		public bool CheckTileIrrigation(FarmTileId tileId)
		{
			FarmFence fence = GetFence(tileId, FenceOrientation.Vertical);
			if (fence != null && fence.Definition.IsIrrigation)
			{
				return true;
			}
			fence = GetFence(tileId, FenceOrientation.Horizontal);
			if (fence != null && fence.Definition.IsIrrigation)
			{
				return true;
			}
			fence = GetFence(tileId + Int2.Right, FenceOrientation.Vertical);
			if (fence != null && fence.Definition.IsIrrigation)
			{
				return true;
			}
			fence = GetFence(tileId + Int2.Up, FenceOrientation.Horizontal);
			if (fence != null && fence.Definition.IsIrrigation)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A fence is stored on the tile whose left (vertical) or bottom (horizontal) edge it
		/// forms. If that tile does not exist, as on the farm's far edge, the tile on the other
		/// side is used instead, with the fence as its right or top border.
		/// </summary>
		public FarmTile GetFenceSafeTile(FarmFence fence, out Border border)
		{
			FarmTile tile = GetTile(fence.TileId);
			if (tile != null)
			{
				border = ((fence.Orientation == FenceOrientation.Vertical) ? Border.Left : Border.Bottom);
				return tile;
			}
			// Fallback: step left for a vertical fence or down for a horizontal one; an error is
			// logged if that tile is missing too.
			Int2 p;
			switch (fence.Orientation)
			{
			case FenceOrientation.Vertical:
				border = Border.Right;
				p = Int2.Left;
				break;
			default:
				border = Border.Top;
				p = Int2.Down;
				break;
			}
			tile = GetTile(fence.TileId + p);
			if (tile == null)
			{
				Debug.LogError("No Safe tile found for fence!");
			}
			return tile;
		}

		/// <summary>
		/// When the given tile exists, it is returned with the border unchanged.
		/// </summary>
		public FarmTile GetFenceSafeTile(FarmTileId pos, Border border, out Border safeBorder)
		{
			FarmTile tile = GetTile(pos);
			if (tile != null)
			{
				safeBorder = border;
				return tile;
			}
			GetFencePos(pos, border, out var fencePos, out var orientation, out var _);
			// A left or bottom border is stored on this tile, so the neighbour on the far side
			// (left or below) is tried, with Right or Top as its border.
			if (fencePos == pos)
			{
				Int2 p;
				switch (orientation)
				{
				case FenceOrientation.Vertical:
					border = Border.Right;
					p = Int2.Left;
					break;
				default:
					border = Border.Top;
					p = Int2.Down;
					break;
				}
				pos += p;
			}
			else
			{
				border = border.GetOpposite();
			}
			tile = GetTile(pos);
			safeBorder = border;
			if (tile == null)
			{
				Debug.LogError("No Safe tile found for fence!");
			}
			return tile;
		}

		/// <summary>
		/// Each tile owns the fence slots on its left edge (Vertical) and bottom edge (Horizontal).
		/// Right and top borders live on the right or upper neighbour, and flip is true to record
		/// that the slot is seen from the other side. Left falls to the default case.
		/// </summary>
		public void GetFencePos(FarmTileId tilePos, Border border, out FarmTileId fencePos, out FenceOrientation orientation, out bool flip)
		{
			switch (border)
			{
			default:
				fencePos = tilePos;
				orientation = FenceOrientation.Vertical;
				flip = false;
				break;
			case Border.Bottom:
				fencePos = tilePos;
				orientation = FenceOrientation.Horizontal;
				flip = false;
				break;
			case Border.Right:
				fencePos = tilePos + Int2.Right;
				orientation = FenceOrientation.Vertical;
				flip = true;
				break;
			case Border.Top:
				fencePos = tilePos + Int2.Up;
				orientation = FenceOrientation.Horizontal;
				flip = true;
				break;
			}
		}

		public FarmFence GetFence(FarmTileId tileId, Border border)
		{
			FarmTileId fencePos;
			FenceOrientation orientation;
			bool flip;
			GetFencePos(tileId, border, out fencePos, out orientation, out flip);
			return GetFence(fencePos, orientation);
		}

		/// <summary>
		/// Tile ids one column or row past the last chunk (the farm's outer right or top edge) are
		/// folded back into the last chunk. Example: chunk x equal to FarmChunkSize.x at chunk tile
		/// x 0 becomes chunk x FarmChunkSize.x - 1 at tile x ChunkSize.x, so the last chunk is
		/// asked for a slot one past its tile range.
		/// </summary>
		public FarmFence GetFence(FarmTileId tileId, FenceOrientation orientation)
		{
			Int2 chunk = tileId.Chunk;
			Int2 tile = tileId.ChunkTile;
			if (chunk.x >= GameGlobals.FarmChunkSize.x)
			{
				chunk.x--;
				tile.x += GameGlobals.ChunkSize.x;
			}
			if (chunk.y >= GameGlobals.FarmChunkSize.y)
			{
				chunk.y--;
				tile.y += GameGlobals.ChunkSize.y;
			}
			FarmChunk chunk2 = GetChunk(chunk);
			if (chunk2 == null)
			{
				return null;
			}
			return chunk2.GetFence(tile, orientation);
		}

		public bool HasTileDefinition(FarmTileId tileId, out TileDefinition definition)
		{
			FarmChunk chunk = GetChunk(tileId.Chunk);
			if (chunk == null)
			{
				definition = null;
				return false;
			}
			return chunk.Definition.HasTile(tileId.ChunkTile, out definition);
		}

		/// <summary>
		/// Returns height 0 outside the grid; inside, the value comes from the chunk definition,
		/// not from tile contents.
		/// </summary>
		public float GetTileHeight(FarmTileId tileId)
		{
			FarmChunk chunk = GetChunk(tileId.Chunk);
			if (chunk == null)
			{
				return 0f;
			}
			return chunk.Definition.GetTileHeight(tileId.ChunkTile);
		}

		public TileDefinition GetTileDefinition(FarmTileId tileId)
		{
			FarmChunk chunk = GetChunk(tileId.Chunk);
			if (chunk == null)
			{
				return null;
			}
			return chunk.Definition.GetTileDefinition(tileId.ChunkTile);
		}

		/// <summary>
		/// Counts unlocked chunks on each call by scanning the whole grid, so every cell must hold
		/// a chunk.
		/// </summary>
		public uint UnlockedChunks
		{
			get
			{
				uint num = 0u;
				int x = GameGlobals.FarmChunkSize.x;
				int y = GameGlobals.FarmChunkSize.y;
				for (int i = 0; i < x; i++)
				{
					for (int j = 0; j < y; j++)
					{
						if (chunks[i, j].IsUnlocked)
						{
							num++;
						}
					}
				}
				return num;
			}
		}

		public Season CurrentSeason => currentSeason;

		public WeatherEffects CurrentWeather => currentWeather;

		public event Action<Season, WeatherEffects> OnSeasonChange;

		public uint NextSeasonChange => nextSeasonChange;

		/// <summary>
		/// Fraction of the current 1020-tick season already passed. Example: 255 ticks left gives 1
		/// - 255/1020 = 0.75; a new farm at tick 0 with its first change at 510 starts at 0.5.
		/// </summary>
		public float SeasonProgress => 1f - (float)(nextSeasonChange - worldTicks) / 1020f;

		public uint WorldTicks => worldTicks;

		public long LastTickTime => lastTickTime;

		public uint LastAbandonedQuest => lastAbandonedQuest;

		/// <summary>
		/// Post-increment under the lock, so concurrent callers get distinct ids.
		/// </summary>
		public uint GetNextBuildingId()
		{
			lock (this)
			{
				return nextBuildingId++;
			}
		}

		/// <summary>
		/// Returns the smallest index, from 0 up, that no Teleport building uses. The scan restarts
		/// after each hit, so the cost grows with the number of teleports squared. Example: indices
		/// 0, 1 and 3 in use gives 2.
		/// </summary>
		public uint GetNextTeleportIndex()
		{
			uint num = 0u;
			bool flag = false;
			do
			{
				flag = false;
				foreach (BaseBuilding building in buildings)
				{
					if (!(building is Building building2))
					{
						continue;
					}
					if (building2.Definition.Interaction != BuildingDefinition.BuildingInteractions.Teleport)
					{
						continue;
					}

					if (building2.TeleportIndex == num)
					{
						flag = true;
						break;
					}
				}
				if (flag)
				{
					num++;
				}
			}
			while (flag);
			return num;
		}

		public List<TickSeason> TickSeasons => tickSeasons;

		/// <summary>
		/// The player, when given, earns the raw amount; with applyBoost the farm then earns the
		/// amount multiplied by the player's FarmExperienceBoost. Returns the amount the farm
		/// earned. Example: xp 10 with boost 2 gives the player 10 and the farm 20, and returns 20.
		/// </summary>
		public uint EarnXp(uint xp, PlayerScript player, bool applyBoost = true)
		{
			lock (this)
			{
				if (player != null)
				{
					player.EarnXp(xp);
					// The multiplication happens after the player has been credited, so the
					// player's own experience is never boosted here.
					if (applyBoost)
					{
						xp *= player.FarmExperienceBoost;
					}
				}
				// On a farm level-up, pays the level reward and adds quest slots before OnLevelUp.
				// Both run inside the lock; the lock is re-entrant for the same thread, so the
				// nested EarnMoney lock does not block.
				if (experience.Earn(xp))
				{
					EarnMoney(GameGlobals.LevelUpReward(experience.Level), null);
					CheckNewQuests(experience.Level);
					if (this.OnLevelUp != null)
					{
						this.OnLevelUp(experience);
					}
				}
			}
			if (this.OnExperienceChange != null)
			{
				this.OnExperienceChange(experience);
			}
			return xp;
		}

		/// <summary>
		/// OnMoneyChange receives the new total, the amount added, true for a gain, and the player.
		/// </summary>
		public void EarnMoney(FarmMoney money, PlayerScript player)
		{
			lock (this)
			{
				this.money += money;
			}
			if (this.OnMoneyChange != null)
			{
				this.OnMoneyChange(this.money, money, true, player);
			}
		}

		/// <summary>
		/// The multiplier comes from the player's FarmResourceBoost only when applyBoost is set and
		/// a player is given. Amounts are widened to long before multiplying.
		/// </summary>
		public void EarnResources(List<FarmResource> resources, PlayerScript player, bool applyBoost = false)
		{
			lock (this)
			{
				int num = 1;
				if (applyBoost && player != null)
				{
					num *= player.FarmResourceBoost;
				}
				foreach (FarmResource resource in resources)
				{
					this.resources[(int)resource.Type].IncreaseAmount((long)resource.Amount * (long)num);
				}
			}
		}

		public void EarnResources(FarmResource fr)
		{
			lock (this)
			{
				resources[(int)fr.Type].IncreaseAmount(fr.Amount);
			}
		}

		/// <summary>
		/// Succeeds as soon as one non-zero resource still has room; fails with StorageIsFull only
		/// when every non-zero entry is maxed. An empty list, or one with only zero amounts, also
		/// fails.
		/// </summary>
		public bool CanEarnResources(List<FarmResource> resources, out FailedActionReason failReason)
		{
			failReason = FailedActionReason.None;
			foreach (FarmResource resource in resources)
			{
				if (resource.Amount == 0)
				{
					continue;
				}

				if (!this.resources[(int)resource.Type].IsMaxedOut)
				{
					return true;
				}
			}
			failReason = FailedActionReason.StorageIsFull;
			return false;
		}

		public event Action OnResourceCapacityChanged;

		/// <summary>
		/// Zero amounts are skipped; OnResourceCapacityChanged fires once after all changes.
		/// </summary>
		public void IncreaseResourceCapacity(List<FarmResource> resources)
		{
			lock (this)
			{
				foreach (FarmResource resource in resources)
				{
					if (resource.Amount != 0)
					{
						this.resources[(int)resource.Type].IncreaseMaxValue(resource.Amount);
					}
				}
			}
			if (this.OnResourceCapacityChanged != null)
			{
				this.OnResourceCapacityChanged();
			}
		}

		public void IncreaseAllResourceCapacity(uint amount)
		{
			lock (this)
			{
				// Starts at Unused, index 0, so all 17 entries change, including Unused.
				for (FarmResourceType farmResourceType = FarmResourceType.Unused; (int)farmResourceType < 17; farmResourceType++)
				{
					resources[(int)farmResourceType].IncreaseMaxValue(amount);
				}
			}
			if (this.OnResourceCapacityChanged != null)
			{
				this.OnResourceCapacityChanged();
			}
		}

		public void DecreaseResourceCapacity(List<FarmResource> resources)
		{
			lock (this)
			{
				foreach (FarmResource resource in resources)
				{
					if (resource.Amount != 0)
					{
						this.resources[(int)resource.Type].DecreaseMaxValue(resource.Amount);
					}
				}
			}
			if (this.OnResourceCapacityChanged != null)
			{
				this.OnResourceCapacityChanged();
			}
		}

		public void DecreaseAllResourceCapacity(uint amount)
		{
			lock (this)
			{
				for (FarmResourceType farmResourceType = FarmResourceType.Unused; (int)farmResourceType < 17; farmResourceType++)
				{
					resources[(int)farmResourceType].DecreaseMaxValue(amount);
				}
			}
			if (this.OnResourceCapacityChanged != null)
			{
				this.OnResourceCapacityChanged();
			}
		}

		/// <summary>
		/// Each entry is compared on its own, so two entries of the same type are not summed. An
		/// empty list passes.
		/// </summary>
		public bool HasResources(List<FarmResource> resources, out FailedActionReason failReason)
		{
			foreach (FarmResource resource in resources)
			{
				if (this.resources[(int)resource.Type].Amount < resource.Amount)
				{
					failReason = FailedActionReason.NotEnoughResources;
					return false;
				}
			}
			failReason = FailedActionReason.None;
			return true;
		}

		public bool HasResources(FarmResource resource, out FailedActionReason failReason)
		{
			if (resources[(int)resource.Type].Amount < resource.Amount)
			{
				failReason = FailedActionReason.NotEnoughResources;
				return false;
			}
			failReason = FailedActionReason.None;
			return true;
		}

		public void PayResource(FarmResourceType resource, long amount)
		{
			lock (this)
			{
				resources[(int)resource].DecreaseAmount(amount);
			}
		}

		public void PayResources(FarmResource fr)
		{
			lock (this)
			{
				resources[(int)fr.Type].DecreaseAmount(fr.Amount);
			}
		}

		public void PayResources(List<FarmResource> resources)
		{
			lock (this)
			{
				foreach (FarmResource resource in resources)
				{
					this.resources[(int)resource.Type].DecreaseAmount(resource.Amount);
				}
			}
		}

		public event Action<PlayerScript> OnGoldExchanged;

		/// <summary>
		/// performWork false only validates. Requires Full permission. GetExchangeRate tells the
		/// direction: when GivesResource is set, nuggets cost rate times count and the gain is
		/// count; otherwise count nuggets buy rate times count. Example: rate 5 with GivesResource
		/// false and count 3 costs 3 nuggets and yields 15.
		/// </summary>
		public bool PerformGoldExchange(PlayerScript player, Building building, bool performWork, GoldExchangeData exchangeData, int numberOfItems, out FailedActionReason failReason)
		{
			if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
			{
				return false;
			}
			bool GivesResource;
			int exchangeRate = exchangeData.GetExchangeRate(out GivesResource);
			long amount = GetResource(FarmResourceType.GoldNugget).Amount;
			int num;
			// num is the number of gold nuggets the exchange costs.
			if (GivesResource)
			{
				num = exchangeRate * numberOfItems;
			}
			else
			{
				num = numberOfItems;
			}
			if (amount < num)
			{
				failReason = FailedActionReason.NotEnoughResources;
				return false;
			}
			if (exchangeData.ExchangeType == GoldExchangeData.ExchangeTypes.Resource)
			{
				long amount2 = GetResource(exchangeData.ResourceType).Amount;
				long maxValue = GetResource(exchangeData.ResourceType).MaxValue;
				long num2 = maxValue - amount2;
				// Room required in the target storage: count when GivesResource is set, otherwise
				// (count - 1) times rate plus 1. Example: rate 5, count 3 needs 11 free units
				// although 15 are added.
				int num3 = (GivesResource ? numberOfItems : ((numberOfItems - 1) * exchangeRate + 1));
				if (num2 < num3)
				{
					failReason = FailedActionReason.StorageIsFull;
					return false;
				}
			}
			// The Money branch reports the nugget cost as a positive resource with
			// decreaseResources true; the Resource branch reports a list with negative nuggets and
			// the gained resource.
			if (performWork)
			{
				lock (this)
				{
					FarmResource fr = new FarmResource(FarmResourceType.GoldNugget, num);
					PayResources(fr);
					if (exchangeData.ExchangeType == GoldExchangeData.ExchangeTypes.Money)
					{
						FarmMoney farmMoney = new FarmMoney(exchangeData.MoneyType, GivesResource ? numberOfItems : (exchangeRate * numberOfItems));
						EarnMoney(farmMoney, player);
						ActionPerformed(building.WorldPosition, 0u, farmMoney, new FarmResource(FarmResourceType.GoldNugget, num), true);
					}
					else
					{
						FarmResource farmResource = new FarmResource(exchangeData.ResourceType, GivesResource ? numberOfItems : (exchangeRate * numberOfItems));
						EarnResources(farmResource);
						List<FarmResource> list = new List<FarmResource>(2);
						list.Add(new FarmResource(FarmResourceType.GoldNugget, -num));
						list.Add(farmResource);
						ActionPerformed(building.WorldPosition, 0u, default(FarmMoney), list);
					}
				}
				if (this.OnGoldExchanged != null)
				{
					this.OnGoldExchanged(player);
				}
			}
			return true;
		}

		/// <summary>
		/// OnMoneyChange fires only on success, with false marking a spend.
		/// </summary>
		public bool TryBuy(FarmMoney money, PlayerScript player)
		{
			bool flag;
			lock (this)
			{
				flag = this.money.TryBuy(money);
			}
			if (flag && this.OnMoneyChange != null)
			{
				this.OnMoneyChange(this.money, money, false, player);
			}
			return flag;
		}

		/// <summary>
		/// Builds a brand-new farm and queues a save without backup. The instance is not returned,
		/// so the queued save is the only result.
		/// </summary>
		public static void InitializeFarm(LocalFarmHeader header, FarmStyleDefinition farmStyle)
		{
			FarmData farmData = new FarmData();
			farmData.localHeader = header;
			farmData.farmHeader = header;
			farmData.farmStyle = farmStyle;
			farmData.InitializeRandom();
			farmData.InitVisitedItems(1u);
			farmData.Save(false);
		}

		/// <summary>
		/// Sets starting state: 2000 Coins, 10 Bills, no Medals or Tickets, and experience with a
		/// level cap of 200.
		/// </summary>
		private void InitializeRandom()
		{
			experience = new Experience(farmStyle.FarmExperienceFunction, 200u);
			money.Set(MoneyTypes.Coins, 2000L);
			money.Set(MoneyTypes.Bills, 10L);
			money.Set(MoneyTypes.Medals, 0L);
			money.Set(MoneyTypes.Tickets, 0L);
			welcomeMessage = new WelcomeMessage();

			Int2 @int = new Int2(GameGlobals.FarmChunkSize.x / 2, GameGlobals.FarmChunkSize.y / 2);
			ChunkDefinition initialChunk = farmStyle.InitialChunk;
			// One random definition for each cell except the centre, which gets the style's
			// initial chunk.
			List<ChunkDefinition> randomChunks = farmStyle.GetRandomChunks(GameGlobals.FarmChunkSize.x * GameGlobals.FarmChunkSize.y - 1, null);
			int num = 0;
			bypassChunkUnlock = true;
			for (int i = 0; i < GameGlobals.FarmChunkSize.x; i++)
			{
				for (int j = 0; j < GameGlobals.FarmChunkSize.y; j++)
				{
					Int2 int2 = new Int2(i, j);
					ChunkDefinition definition;
					if (int2 == @int)
					{
						definition = initialChunk;
					}
					else
					{
						// Cells are filled with x in the outer loop and y in the inner loop, and
						// take the random definitions in that order.
						definition = randomChunks[num++];
					}
					FarmChunk farmChunk = new FarmChunk(definition, this, new Int2(i, j));
					chunks[i, j] = farmChunk;
				}
			}
			// Unlocked before the chunks get their start items, so none puts an unlock marker towards it.
			chunks[@int.x, @int.y].Unlock();
			foreach (FarmChunk farmChunk in chunks)
			{
				farmChunk.SetDefaultContent();
			}
			// Generation is done, so later placements must respect chunk locks again.
			bypassChunkUnlock = false;
			currentSeason = Season.Spring;
			currentWeather = WeatherEffects.None;
			// The first season change comes at tick 510, half the normal 1020-tick season.
			nextSeasonChange = 510u;
			lastDailyReward = 0u;
			// Both generators start from the global random seed and are then passed different
			// Randomize arguments.
			farmRandom = new FastRandom(GameMath.Random.CurrentSeed);
			farmRandom.Randomize(20);
			weatherRandom = new FastRandom(GameMath.Random.CurrentSeed);
			weatherRandom.Randomize(10);
			// Runs after experience exists, to fill the quest slots for level 1.
			CheckNewQuests(experience.Level);
		}

		/// <summary>
		/// Variable-priced farm items cost GameGlobals.GetVariablePrice of the base price with the
		/// current farm count of that item; other items use the fixed price.
		/// </summary>
		public FarmMoney GetPrice(ShopItemDefinition definition)
		{
			if (definition is FarmItemDefinition && (definition as FarmItemDefinition).VariablePrice)
			{
				int itemCount = CheckItemCount(definition as FarmItemDefinition);
				return GameGlobals.GetVariablePrice((definition as FarmItemDefinition).Price, (definition as FarmItemDefinition).VariablePriceItemCountFactor, itemCount);
			}
			return definition.Price;
		}

		/// <summary>
		/// Uses the count minus one, so the refund matches what the last copy cost. Example: with 3
		/// placed, buying prices at count 3 and recycling at count 2, the count when the third was
		/// bought.
		/// </summary>
		public FarmMoney GetRecycleMoney(ShopItemDefinition definition)
		{
			if (definition is FarmItemDefinition && (definition as FarmItemDefinition).VariablePrice)
			{
				int itemCount = CheckItemCount(definition as FarmItemDefinition);
				return GameGlobals.GetVariablePrice((definition as FarmItemDefinition).RecycleMoney, (definition as FarmItemDefinition).VariablePriceItemCountFactor, itemCount - 1);
			}
			return definition.RecycleMoney;
		}

		/// <summary>
		/// Shared checks in order: farm level, item level requirements, money. price is set even
		/// when a check fails.
		/// </summary>
		private bool CanBuy(PlayerScript player, ShopItemDefinition definition, out FarmMoney price, out FailedActionReason failReason)
		{
			price = GetPrice(definition);
			if (experience.Level < definition.MinLevel)
			{
				failReason = FailedActionReason.XpLevelNeeded;
				return false;
			}
			if (definition.ItemLevelRequirements != null && definition.ItemLevelRequirements.Count > 0)
			{
				using List<ShopItemDefinition.ItemLevelRequirement>.Enumerator enumerator = definition.ItemLevelRequirements.GetEnumerator();
				while (enumerator.MoveNext())
				{
					if (GetItemLevel(enumerator.Current.Item) < enumerator.Current.Level)
					{
						failReason = FailedActionReason.ItemLevelNeeded;
						return false;
					}
				}
			}
			if (!money.CanBuy(price))
			{
				failReason = FailedActionReason.NotEnoughMoney;
				return false;
			}
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// The count limit applies only when ItemCountLimit is above 0. Then the category decides
		/// the permission check; crops also need the current season among the crop's PlantSeasons
		/// flags.
		/// </summary>
		public bool CanBuy(PlayerScript player, FarmItemDefinition definition, out FarmMoney price, out FailedActionReason failReason)
		{
			if (!CanBuy(player, (ShopItemDefinition)definition, out price, out failReason))
			{
				return false;
			}
			if (definition.ItemCountLimit > 0)
			{
				int num = CheckItemCount(definition);
				uint num2 = definition.ItemCountLimit;
				// Event crops bought by a player who is not the farm owner get twice the limit.
				// Example: limit 5 gives such a player 10.
				if (definition.IsEventItem && definition.Category == ShopItemType.Crop && player != null && !player.IsFarmOwner)
				{
					num2 *= 2;
				}
				if (num >= num2)
				{
					failReason = FailedActionReason.TooManyItems;
					return false;
				}
			}
			switch (definition.Category)
			{
			case ShopItemType.Crop:
				if (!CheckPlantCropPermissions(player, definition, out failReason))
				{
					return false;
				}
				// PlantSeasons is a flag set matched against the current season; Season.None marks
				// a crop that can never be planted.
				if (((CropDefinition)definition).PlantSeasons == Season.None || (currentSeason & ((CropDefinition)definition).PlantSeasons) == 0)
				{
					failReason = FailedActionReason.IncorrectSeason;
					return false;
				}
				break;
			case ShopItemType.Flower:
				if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
				{
					return false;
				}
				break;
			default:
				if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
				{
					return false;
				}
				break;
			}
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// House items count against the given house's own count and need Full permission.
		/// </summary>
		public bool CanBuy(PlayerScript player, HouseItemDefinition definition, HouseData house, out FarmMoney price, out FailedActionReason failReason)
		{
			if (!CanBuy(player, (ShopItemDefinition)definition, out price, out failReason))
			{
				return false;
			}
			if (definition.ItemCountLimit > 0 && house.CheckItemCount(definition) >= definition.ItemCountLimit)
			{
				failReason = FailedActionReason.TooManyItems;
				return false;
			}
			if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
			{
				return false;
			}
			failReason = FailedActionReason.None;
			return true;
		}

		public bool CanBuy(PlayerScript player, HouseRoomMaterialDefinition definition, out FarmMoney price, out FailedActionReason failReason)
		{
			if (!CanBuy(player, (ShopItemDefinition)definition, out price, out failReason))
			{
				return false;
			}
			if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
			{
				return false;
			}
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// Unlike the shop overloads, permission is checked first; then farm level, recipe levels,
		/// interaction price and interaction resources.
		/// </summary>
		public bool CanBuy(PlayerScript player, RecipeDefinition definition, out FailedActionReason failReason)
		{
			if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
			{
				return false;
			}
			if (experience.Level < definition.MinLevel)
			{
				failReason = FailedActionReason.XpLevelNeeded;
				return false;
			}
			if (definition.RecipeLevelRequirements != null && definition.RecipeLevelRequirements.Count > 0)
			{
				using List<RecipeDefinition.RecipeLevelRequirement>.Enumerator enumerator = definition.RecipeLevelRequirements.GetEnumerator();
				while (enumerator.MoveNext())
				{
					if (GetRecipeLevel(enumerator.Current.Item) < enumerator.Current.Level)
					{
						failReason = FailedActionReason.ItemLevelNeeded;
						return false;
					}
				}
			}
			if (!money.CanBuy(definition.InteractionPrice))
			{
				failReason = FailedActionReason.NotEnoughMoney;
				return false;
			}
			if (!HasResources(definition.InteractionResources, out failReason))
			{
				return false;
			}
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// Counts placed copies of an item. With an ItemCountTag, everything sharing the tag
		/// counts; otherwise only the exact definition. Buildings count farm-wide regardless of
		/// chunk lock state, while fences and tile contents count only in unlocked chunks. Tile
		/// contents count per tile, so a multi-tile animal field or pond counts once per tile.
		/// </summary>
		public int CheckItemCount(FarmItemDefinition item)
		{
			int num = 0;
			// Cache hit only for the same definition in the same Unity frame.
			if (cachedItemCountDef == item && Time.frameCount == cachedItemFrame)
			{
				return cachedItemCount;
			}
			ItemCountTags itemCountTag = item.ItemCountTag;
			// Building categories are counted from the buildings list, one per building rather
			// than per occupied tile.
			if (ShopItemTypeHelper.IsBuilding(item.Category))
			{
				foreach (BaseBuilding building in buildings)
				{
					if (itemCountTag != ItemCountTags.None)
					{
						if (building.Definition.ItemCountTag == itemCountTag)
						{
							num++;
						}
					}
					else if (building.Definition == item)
					{
						num++;
					}
				}
			}
			else if (item.Category == ShopItemType.Fence)
			{
				for (int i = 0; i < GameGlobals.FarmChunkSize.x; i++)
				{
					for (int j = 0; j < GameGlobals.FarmChunkSize.y; j++)
					{
						FarmChunk chunk = GetChunk(new Int2(i, j));
						// Locked chunks are skipped for fences and tile contents.
						if (!chunk.IsUnlocked)
						{
							continue;
						}
						for (int k = 0; k < GameGlobals.ChunkSize.x; k++)
						{
							for (int l = 0; l < GameGlobals.ChunkSize.y; l++)
							{
								Int2 @int = new Int2(k, l);
								for (FenceOrientation fenceOrientation = FenceOrientation.Horizontal; fenceOrientation <= FenceOrientation.Vertical; fenceOrientation++)
								{
									FarmFence fence = chunk.GetFence(@int, fenceOrientation);
									if (fence != null)
									{
										if (itemCountTag != ItemCountTags.None)
										{
											if (fence.Definition.ItemCountTag == itemCountTag)
											{
												num++;
											}
										}
										else if (fence.Definition == item)
										{
											num++;
										}
									}
								}
							}
						}
					}
				}
			}
			else
			{
				for (int m = 0; m < GameGlobals.FarmChunkSize.x; m++)
				{
					for (int n = 0; n < GameGlobals.FarmChunkSize.y; n++)
					{
						FarmChunk chunk2 = GetChunk(new Int2(m, n));
						if (!chunk2.IsUnlocked)
						{
							continue;
						}
						FarmTile[,] tiles = chunk2.Tiles;
						int length = tiles.GetLength(0);
						int length2 = tiles.GetLength(1);
						for (int num2 = 0; num2 < length; num2++)
						{
							for (int num3 = 0; num3 < length2; num3++)
							{
								FarmTile farmTile = tiles[num2, num3];
								if (farmTile != null && !farmTile.IsEmpty)
								{
									if (itemCountTag != ItemCountTags.None)
									{
										if (farmTile.Contents.ShopItemDefinition.ItemCountTag == itemCountTag)
										{
											num++;
										}
									}
									else if (farmTile.Contents.ShopItemDefinition == item)
									{
										num++;
									}
								}
							}
						}
					}
				}
			}
			cachedItemCountDef = item;
			cachedItemCount = num;
			cachedItemFrame = Time.frameCount;
			return num;
		}

		/// <summary>
		/// Checks in order: already unlocked, number of chunks allowed at the current level, Full
		/// permission, then money for the price of the next chunk, which depends on how many are
		/// unlocked.
		/// </summary>
		public bool CanUnlockChunk(PlayerScript player, FarmChunk chunk, out FailedActionReason failReason)
		{
			if (chunk.IsUnlocked)
			{
				failReason = FailedActionReason.ChunkUnlocked;
				return false;
			}
			if (UnlockedChunks >= GameGlobals.AllowedChunks(Experience.Level))
			{
				failReason = FailedActionReason.XpLevelNeeded;
				return false;
			}
			if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
			{
				return false;
			}
			if (!CanPay(GameGlobals.ChunkPrice(UnlockedChunks), out failReason))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The price is taken from the unlocked count before this chunk is unlocked. Unlock marker
		/// internal buildings that target the chunk are removed, and OnChunkUnlocked fires after
		/// the lock.
		/// </summary>
		public bool UnlockChunk(PlayerScript player, FarmChunk chunk, out FailedActionReason failReason)
		{
			if (!CanUnlockChunk(player, chunk, out failReason))
			{
				return false;
			}
			lock (this)
			{
				// The TryBuy result is not checked here; CanUnlockChunk verified the funds just
				// before.
				TryBuy(GameGlobals.ChunkPrice(UnlockedChunks), player);
				chunk.Unlock();
				for (int i = 0; i < buildings.Count; i++)
				{
					if (!(buildings[i] is InternalBuilding internalBuilding))
					{
						continue;
					}

					if (internalBuilding.InternalType != InternalBuildingTypes.UnlockChunk)
					{
						continue;
					}

					if (internalBuilding.TargetChunk == chunk.ChunkPosition)
					{
						RemoveBuilding(internalBuilding);
						// RemoveBuilding shifts the list down, so the index steps back to examine
						// the element that moved into this slot.
						i--;
					}
				}
			}
			if (this.OnChunkUnlocked != null)
			{
				this.OnChunkUnlocked(chunk);
			}
			return true;
		}

		public bool CanPay(ShopItemDefinition definition, out FarmMoney price, out FailedActionReason failReason)
		{
			price = GetPrice(definition);
			if (money.CanBuy(price))
			{
				failReason = FailedActionReason.None;
				return true;
			}
			failReason = FailedActionReason.NotEnoughMoney;
			return false;
		}

		public bool CanPay(FarmMoney price, out FailedActionReason failReason)
		{
			if (money.CanBuy(price))
			{
				failReason = FailedActionReason.None;
				return true;
			}
			failReason = FailedActionReason.NotEnoughMoney;
			return false;
		}

		public uint HowManyCanPay(FarmMoney price)
		{
			return (uint)money.HowManyCanBuy(price);
		}

		/// <summary>
		/// Two world units per tile, floored so negative coordinates fall into the lower tile.
		/// Example: (3.9, 0, -0.5) gives tile (1, -1).
		/// </summary>
		public static FarmTileId GetPosToTile(Vector3 position)
		{
			return new FarmTileId(new Int2(Mathf.FloorToInt(position.x / 2f), Mathf.FloorToInt(position.z / 2f)));
		}

		public static FarmTileId GetPosToTile(Vector2 position)
		{
			return new FarmTileId(new Int2(Mathf.FloorToInt(position.x / 2f), Mathf.FloorToInt(position.y / 2f)));
		}

		/// <summary>
		/// Treats the position as the building's centre. It subtracts half the footprint extent
		/// (size minus one tile, times 2 world units, times 0.5), rotated in quarter turns the same
		/// way as GetBuildingBounds, to get the anchor tile. Example: size 3x2 at rotation 0 and
		/// position (10, 0, 10) moves by (2, 1) to (8, 9), which is tile (4, 4).
		/// </summary>
		public FarmTileId GetBuildingPlacementTile(BaseBuildingDefinition definition, Vector3 position, int rotation)
		{
			Int2 @int = (Int2)definition.Size - Int2.One;
			for (int i = 0; i < rotation; i++)
			{
				@int = new Int2(-@int.y, @int.x);
			}
			Vector2 vector = (Vector2)@int * 2f * 0.5f;
			FarmTileId posToTile = GetPosToTile(position - new Vector3(vector.x, 0f, vector.y));
			return posToTile;
		}

		/// <summary>
		/// Floor height comes from the min tile, else the max tile, else 0. The result is the
		/// midpoint between the min and max tile positions at that height.
		/// </summary>
		public Vector3 GetBuildingCenterPosition(BaseBuildingDefinition definition, FarmTileId tile, int rotation)
		{
			GetBuildingBounds(definition, tile, rotation, out var min, out var max);
			float y = 0f;
			FarmTile tile2 = GetTile(min);
			if (tile2 != null)
			{
				y = tile2.FloorHeight;
			}
			else
			{
				tile2 = GetTile(max);
				if (tile2 != null)
				{
					y = tile2.FloorHeight;
				}
			}
			Vector3 tilePosition = GameGlobals.GetTilePosition(min, y);
			Vector3 tilePosition2 = GameGlobals.GetTilePosition(max, y);
			return Vector3.Lerp(tilePosition, tilePosition2, 0.5f);
		}

		/// <summary>
		/// farmTile is the anchor tile for the given position and may be null.
		/// </summary>
		public bool CanMoveBuilding(BaseBuilding building, Vector3 position, int rotation, out FarmTile farmTile, out FailedActionReason failReason)
		{
			FarmTileId buildingPlacementTile = GetBuildingPlacementTile(building.Definition, position, rotation);
			farmTile = GetTile(buildingPlacementTile);
			return CanMoveBuilding(building, buildingPlacementTile, rotation, out failReason);
		}

		public bool CanMoveBuilding(BaseBuilding building, FarmTileId tile, int rotation, out FailedActionReason failReason)
		{
			return CanMoveBuilding(building, tile, rotation, out failReason, out var _, out var _, out var _);
		}

		public bool CanPlaceBuilding(BaseBuildingDefinition definition, Vector3 position, int rotation, out FarmTile farmTile, out FailedActionReason failReason)
		{
			FarmTileId buildingPlacementTile = GetBuildingPlacementTile(definition, position, rotation);
			farmTile = GetTile(buildingPlacementTile);
			return CanPlaceBuilding(definition, buildingPlacementTile, rotation, out failReason);
		}

		public bool CanPlaceBuilding(BaseBuildingDefinition definition, FarmTileId tile, int rotation, out FailedActionReason failReason)
		{
			FarmTileId min;
			FarmTileId max;
			float height;
			return CanPlaceBuilding(definition, tile, rotation, out failReason, out min, out max, out height);
		}

		/// <summary>
		/// Like CanPlaceBuilding, but the footprint tiles only have to accept this building, so it
		/// may overlap its own tiles. Default failure is NotEnoughSpace; the height is the anchor
		/// tile's floor.
		/// </summary>
		public bool CanMoveBuilding(BaseBuilding building, FarmTileId tile, int rotation, out FailedActionReason failReason, out FarmTileId min, out FarmTileId max, out float height)
		{
			height = 0f;
			GetBuildingBounds(building.Definition, tile, rotation, out min, out max);
			// A gesture location in use, as reported by IsOccupied, cannot move.
			if (building is IGestureLocation && ((IGestureLocation)building).IsOccupied)
			{
				failReason = FailedActionReason.NotPermitted;
				return false;
			}
			failReason = FailedActionReason.NotEnoughSpace;
			for (int i = min._TileX; i <= max._TileX; i++)
			{
				for (int j = min._TileY; j <= max._TileY; j++)
				{
					FarmTileId farmTileId = new FarmTileId(new Int2(i, j));
					FarmTile tile2 = GetTile(farmTileId);
					if (tile2 == null)
					{
						return false;
					}
					if (!tile2.Chunk.IsUnlocked && !bypassChunkUnlock)
					{
						failReason = FailedActionReason.ChunkLocked;
						return false;
					}
					if (!tile2.CanMoveBuilding(building))
					{
						return false;
					}
					// Fences on interior edges block the building: left edges are checked except
					// on the min column, bottom edges except on the min row. Fences along the
					// outline are allowed.
					if (i > min._TileX && GetFence(farmTileId, Border.Left) != null)
					{
						return false;
					}
					if (j > min._TileY && GetFence(farmTileId, Border.Bottom) != null)
					{
						return false;
					}
				}
			}
			FarmTile tile3 = GetTile(tile);
			if (tile3 == null)
			{
				return false;
			}
			height = tile3.FloorHeight;
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// Every footprint tile must exist, lie in an unlocked chunk unless bypassChunkUnlock is
		/// set, accept a building, and have no fence on an interior edge. min, max and the anchor
		/// tile's floor height are returned for PlaceBuilding.
		/// </summary>
		public bool CanPlaceBuilding(BaseBuildingDefinition definition, FarmTileId tile, int rotation, out FailedActionReason failReason, out FarmTileId min, out FarmTileId max, out float height)
		{
			height = 0f;
			GetBuildingBounds(definition, tile, rotation, out min, out max);
			failReason = FailedActionReason.NotEnoughSpace;
			for (int i = min._TileX; i <= max._TileX; i++)
			{
				for (int j = min._TileY; j <= max._TileY; j++)
				{
					FarmTileId farmTileId = new FarmTileId(new Int2(i, j));
					FarmTile tile2 = GetTile(farmTileId);
					if (tile2 == null)
					{
						return false;
					}
					if (!tile2.Chunk.IsUnlocked && !bypassChunkUnlock)
					{
						failReason = FailedActionReason.ChunkLocked;
						return false;
					}
					if (!tile2.CanPlaceBuilding)
					{
						return false;
					}
					if (i > min._TileX && GetFence(farmTileId, Border.Left) != null)
					{
						return false;
					}
					if (j > min._TileY && GetFence(farmTileId, Border.Bottom) != null)
					{
						return false;
					}
				}
			}
			FarmTile tile3 = GetTile(tile);
			if (tile3 == null)
			{
				return false;
			}
			height = tile3.FloorHeight;
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// Footprint from an anchor tile and a quarter-turn rotation 0 to 3. Example: size (3, 2)
		/// at anchor (10, 10): rotation 0 gives (10,10) to (12,11); 1 gives (9,10) to (10,12); 2
		/// gives (8,9) to (10,10); 3 gives (10,8) to (11,10). Other rotations leave a one-tile
		/// bound at the anchor.
		/// </summary>
		public static void GetBuildingBounds(Int2 buildingSize, FarmTileId topLeftTile, int rotation, out FarmTileId min, out FarmTileId max)
		{
			min = (max = topLeftTile);
			switch (rotation)
			{
			case 0:
				max._TileX = topLeftTile._TileX + buildingSize.x - 1;
				max._TileY = topLeftTile._TileY + buildingSize.y - 1;
				break;
			case 1:
				min._TileX = topLeftTile._TileX - (buildingSize.y - 1);
				max._TileY = topLeftTile._TileY + buildingSize.x - 1;
				break;
			case 2:
				min._TileX = topLeftTile._TileX - (buildingSize.x - 1);
				min._TileY = topLeftTile._TileY - (buildingSize.y - 1);
				break;
			case 3:
				max._TileX = topLeftTile._TileX + buildingSize.y - 1;
				min._TileY = topLeftTile._TileY - (buildingSize.x - 1);
				break;
			}
		}

		/// <summary>
		/// Same rules as the Int2 overload, using definition.Size; both overloads must stay in
		/// step.
		/// </summary>
		public static void GetBuildingBounds(BaseBuildingDefinition definition, FarmTileId topLeftTile, int rotation, out FarmTileId min, out FarmTileId max)
		{
			min = (max = topLeftTile);
			switch (rotation)
			{
			case 0:
				max._TileX = topLeftTile._TileX + definition.Size.x - 1;
				max._TileY = topLeftTile._TileY + definition.Size.y - 1;
				break;
			case 1:
				min._TileX = topLeftTile._TileX - (definition.Size.y - 1);
				max._TileY = topLeftTile._TileY + definition.Size.x - 1;
				break;
			case 2:
				min._TileX = topLeftTile._TileX - (definition.Size.x - 1);
				min._TileY = topLeftTile._TileY - (definition.Size.y - 1);
				break;
			case 3:
				max._TileX = topLeftTile._TileX + definition.Size.y - 1;
				min._TileY = topLeftTile._TileY - (definition.Size.x - 1);
				break;
			}
		}

		/// <summary>
		/// Validates again, creates the building with the caller's id, writes its tiles, and
		/// refreshes boost levels for BoostIncome buildings. It does not charge money.
		/// </summary>
		public bool PlaceBuilding(BaseBuildingDefinition definition, FarmTileId topLeftTile, int rotation, uint buildingId, out FailedActionReason failReason)
		{
			FarmTileId min;
			FarmTileId max;
			float height;
			if (!CanPlaceBuilding(definition, topLeftTile, rotation, out failReason, out min, out max, out height))
			{
				return false;
			}
			BaseBuilding building;
			lock (this)
			{
				building = BaseBuildingDefinition.CreateBuilding(this, definition, topLeftTile, height, rotation, buildingId);
				buildings.Add(building);
				SetBuildingTiles(building);
				if (building is Building && (building as Building).Definition.Interaction == BuildingDefinition.BuildingInteractions.BoostIncome)
				{
					RefreshBoostBuildings();
				}
			}
			if (this.OnBuildingPlaced != null)
			{
				this.OnBuildingPlaced(building);
			}
			return true;
		}

		/// <summary>
		/// Every footprint tile must exist, which CanPlaceBuilding or CanMoveBuilding has checked;
		/// a missing tile would throw here.
		/// </summary>
		private void SetBuildingTiles(BaseBuilding building)
		{
			GetBuildingBounds(building.Definition, building.TopLeftTile, building.Rotation, out var min, out var max);
			for (int i = min._TileX; i <= max._TileX; i++)
			{
				for (int j = min._TileY; j <= max._TileY; j++)
				{
					FarmTile tile = GetTile(new FarmTileId(new Int2(i, j)));
					tile.SetContent(building.CreateTile(tile));
				}
			}
		}

		/// <summary>
		/// Only tiles still owned by this building are cleared and reset to grass; other tiles are
		/// logged and left alone.
		/// </summary>
		private void ClearBuildingTiles(BaseBuilding building)
		{
			GetBuildingBounds(building.Definition, building.TopLeftTile, building.Rotation, out var min, out var max);
			for (int i = min._TileX; i <= max._TileX; i++)
			{
				for (int j = min._TileY; j <= max._TileY; j++)
				{
					FarmTile tile = GetTile(new FarmTileId(new Int2(i, j)));
					if (!(tile.Contents is BaseBuildingTileContents) || (tile.Contents as BaseBuildingTileContents).BaseBuilding != building)
					{
						Debug.LogError("Trying to remove a tile which is not part of a building!");
						continue;
					}
					tile.ClearContents();
					tile.SetGrass();
				}
			}
		}

		/// <summary>
		/// A building missing from the list is logged, but its tiles are still cleared and Removed
		/// is still called; the result is true in every case. Storage capacity and boost levels are
		/// not adjusted here.
		/// </summary>
		public bool RemoveBuilding(BaseBuilding building)
		{
			lock (this)
			{
				if (!buildings.Remove(building))
				{
					Debug.LogError("Trying to remove a building which is not in the farm!");
				}
				ClearBuildingTiles(building);
				building.Removed();
			}
			if (this.OnBuildingRemoved != null)
			{
				this.OnBuildingRemoved(building);
			}
			return true;
		}

		/// <summary>
		/// Runs after a fence is removed, with the two tiles it separated. Two different animal
		/// fields or ponds of the same race join when their combined size is at most 1000 tiles;
		/// tile1's group is merged into tile2's and dropped. Example: fields of 600 and 500 tiles
		/// (1100) stay separate.
		/// </summary>
		private void CheckMerge(FarmTileId tile1, FarmTileId tile2)
		{
			FarmTile tile3 = GetTile(tile1);
			if (tile3 == null || tile3.IsEmpty)
			{
				return;
			}
			FarmTile tile4 = GetTile(tile2);
			if (tile4 == null || tile4.IsEmpty)
			{
				return;
			}
			if (tile3.Contents.Category != tile4.Contents.Category)
			{
				return;
			}
			switch (tile3.Contents.Category)
			{
			case FarmTileContentsType.Animal:
			{
				AnimalFieldContents animalFieldContents = tile3.Contents as AnimalFieldContents;
				AnimalFieldContents animalFieldContents2 = tile4.Contents as AnimalFieldContents;
				if (animalFieldContents.Field == animalFieldContents2.Field)
				{
					return;
				}
				// Field size caps at 1000 tiles; the same cap applies to ponds and to placement
				// and splitting below.
				if (animalFieldContents.Field.TileCount + animalFieldContents2.Field.TileCount > 1000)
				{
					return;
				}
				if (animalFieldContents.Definition.Race == animalFieldContents2.Definition.Race)
				{
					AnimalField absorbedField = animalFieldContents.Field;
					animalFieldContents2.Field.Merge(absorbedField);
					RemoveAnimal(absorbedField);
                    tile3.StateChanged(true);
                    tile4.StateChanged(true);
                }
				break;
			}
			case FarmTileContentsType.Pond:
			{
				PondContents pondContents = tile3.Contents as PondContents;
				PondContents pondContents2 = tile4.Contents as PondContents;
				if (pondContents.Pond == pondContents2.Pond)
				{
					return;
				}
				if (pondContents.Pond.Tiles.Count + pondContents2.Pond.Tiles.Count > 1000)
				{
					return;
				}
				if (pondContents.Definition.Race == pondContents2.Definition.Race)
				{
					Pond absorbedPond = pondContents.Pond;
					pondContents2.Pond.Merge(absorbedPond);
					RemovePond(absorbedPond);
                    tile3.StateChanged(true);
                    tile4.StateChanged(true);
                }
				break;
			}
			}
		}

		/// <summary>
		/// Needs an existing, unlocked chunk and an empty tile. Neighbouring fields of the same
		/// race that are not behind a fence are collected in the order Top, Bottom, Left, Right.
		/// With none, a new field with a fresh id is created; otherwise the first one found absorbs
		/// the others and gains the tile.
		/// </summary>
		public bool PlaceAnimal(AnimalDefinition definition, FarmTileId tile, out FailedActionReason failReason)
		{
			FarmChunk chunk = GetChunk(tile.Chunk);
			if (chunk == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			if (!chunk.IsUnlocked)
			{
				failReason = FailedActionReason.ChunkLocked;
				return false;
			}
			FarmTile tile2 = GetTile(tile);
			if (tile2 == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			if (!tile2.CheckEmpty(out failReason))
			{
				return false;
			}
			// The neighbour order decides which field survives a merge.
			List<AnimalField> list = new List<AnimalField>();
			CheckAnimalField(tile, Border.Top, definition, list);
			CheckAnimalField(tile, Border.Bottom, definition, list);
			CheckAnimalField(tile, Border.Left, definition, list);
			CheckAnimalField(tile, Border.Right, definition, list);
			if (list.Count == 0)
			{
				AnimalField animalField = null;
				lock (this)
				{
					animalField = new AnimalField(this, definition, tile2, GetNextBuildingId());
					animalFields.Add(animalField);
				}
				if (this.OnAnimalFieldPlaced != null)
				{
					this.OnAnimalFieldPlaced(animalField);
				}
			}
			else
			{
				AnimalField animalField;
				lock (this)
				{
					animalField = list[0];
					// list[0] grows as merges happen, so each size check uses its current size. A
					// field that would push it past 1000 stays separate, and the new tile still
					// goes to list[0].
					for (int i = 1; i < list.Count; i++)
					{
						if (list[i].Tiles.Count + list[0].Tiles.Count <= 1000)
						{
							animalField.Merge(list[i]);
							animalFields.Remove(list[i]);
							if (this.OnAnimalFieldRemoved != null)
							{
								this.OnAnimalFieldRemoved(list[i]);
							}
						}
					}
					animalField.AddTile(definition, tile2);
				}
				if (this.OnAnimalFieldUpdated != null)
				{
					this.OnAnimalFieldUpdated(animalField);
				}
			}
			return true;
		}

		/// <summary>
		/// A neighbour field qualifies if no fence lies on that border, its tile holds animal
		/// contents of the same race, it is not already in the list, and it has fewer than 1000
		/// tiles.
		/// </summary>
		private void CheckAnimalField(FarmTileId tile, Border offset, AnimalDefinition definition, List<AnimalField> fields)
		{
			if (GetFence(tile, offset) != null)
			{
				return;
			}
			FarmTile tile2 = GetTile(tile + offset.GetBorderOffset());
			if (tile2 == null)
			{
				return;
			}
			if (!(tile2.Contents is AnimalFieldContents))
			{
				return;
			}
			AnimalFieldContents animalFieldContents = tile2.Contents as AnimalFieldContents;
			if (fields.Contains(animalFieldContents.Field))
			{
				return;
			}
			if (animalFieldContents.Definition.Race != definition.Race)
			{
				return;
			}
			if (animalFieldContents.Field.TileCount >= 1000)
			{
				return;
			}
			fields.Add(animalFieldContents.Field);
		}

		/// <summary>
		/// Same flow as PlaceAnimal, for ponds matched by race.
		/// </summary>
		public bool PlacePond(PondDefinition definition, FarmTileId tile, out FailedActionReason failReason)
		{
			FarmChunk chunk = GetChunk(tile.Chunk);
			if (chunk == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			if (!chunk.IsUnlocked)
			{
				failReason = FailedActionReason.ChunkLocked;
				return false;
			}
			FarmTile tile2 = GetTile(tile);
			if (tile2 == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			if (!tile2.CheckEmpty(out failReason))
			{
				return false;
			}
			List<Pond> list = new List<Pond>();
			CheckPond(tile, Border.Top, definition, list);
			CheckPond(tile, Border.Bottom, definition, list);
			CheckPond(tile, Border.Left, definition, list);
			CheckPond(tile, Border.Right, definition, list);
			if (list.Count == 0)
			{
				Pond pond = new Pond(this, definition, tile2, GetNextBuildingId());
				ponds.Add(pond);
				if (this.OnPondPlaced != null)
				{
					this.OnPondPlaced(pond);
				}
			}
			else
			{
				for (int i = 1; i < list.Count; i++)
				{
					if (list[i].Tiles.Count + list[0].Tiles.Count <= 1000)
					{
						list[0].Merge(list[i]);
						ponds.Remove(list[i]);
						if (this.OnPondRemoved != null)
						{
							this.OnPondRemoved(list[i]);
						}
					}
				}
				list[0].AddTile(definition, tile2);
				if (this.OnPondUpdated != null)
				{
					this.OnPondUpdated(list[0]);
				}
			}
			return true;
		}

		/// <summary>
		/// Removes the pond from the list and notifies; its tiles are not touched.
		/// </summary>
		public void RemovePond(Pond pond)
		{
			ponds.Remove(pond);
			if (this.OnPondRemoved != null)
			{
				this.OnPondRemoved(pond);
			}
		}

		private void CheckPond(FarmTileId tile, Border border, PondDefinition definition, List<Pond> ponds)
		{
			if (GetFence(tile, border) != null)
			{
				return;
			}
			FarmTile tile2 = GetTile(tile + border.GetBorderOffset());
			if (tile2 == null)
			{
				return;
			}
			if (!(tile2.Contents is PondContents))
			{
				return;
			}
			PondContents pondContents = tile2.Contents as PondContents;
			if (ponds.Contains(pondContents.Pond))
			{
				return;
			}
			if (pondContents.Definition.Race != definition.Race)
			{
				return;
			}
			if (pondContents.Pond.Tiles.Count >= 1000)
			{
				return;
			}
			ponds.Add(pondContents.Pond);
		}

		/// <summary>
		/// Splits a field into its connected parts. Starting from the first remaining tile, it
		/// pulls in tiles adjacent to a tile added in the last round with no fence between them,
		/// round by round until nothing joins or the group reaches 1000 tiles, then starts a new
		/// group from what remains. The first group stays in this field; each other group becomes a
		/// new field with a fresh id.
		/// </summary>
		public void CheckAnimalFieldAdjacency(AnimalField field)
		{
			if (field.Tiles.Count == 0)
			{
				return;
			}
			List<List<AnimalFieldContents>> list = new List<List<AnimalFieldContents>>();
			List<AnimalFieldContents> list2 = new List<AnimalFieldContents>(field.Tiles);
			do
			{
				List<AnimalFieldContents> list3 = new List<AnimalFieldContents>();
				list3.Add(list2[0]);
				// num marks where the previous round's additions start in list3.
				int num = 0;
				list2.RemoveAt(0);
				int num2 = 0;
				bool limitReached = false;
				do
				{
					num2 = 0;
					int count = list3.Count;
					for (int i = 0; i < list2.Count && !limitReached; i++)
					{
						AnimalFieldContents animalFieldContents = list2[i];
						// Only tiles from index num onward are compared; older members were
						// already tested against every remaining tile in earlier rounds.
						for (int num3 = list3.Count - 1; num3 >= num; num3--)
						{
							if (!FarmTile.IsAdjacent(animalFieldContents.Tile, list3[num3].Tile))
							{
								continue;
							}
							// The offset toward the neighbour becomes a Border, and a fence on
							// that border keeps the two tiles apart.
							Int2 tileId = list3[num3].Tile.TileId - animalFieldContents.Tile.TileId;
							Border? border = tileId.GetBorder();
							if (border.HasValue && GetFence(animalFieldContents.Tile.TileId, border.Value) != null)
							{
								continue;
							}
							list3.Add(animalFieldContents);
							// Swap-remove, then i steps back so the tile moved into slot i is
							// examined too.
							list2[i] = list2[list2.Count - 1];
							list2.RemoveAt(list2.Count - 1);
							i--;
							num2++;
							// A group that reaches 1000 tiles is closed; the remaining tiles form
							// further groups.
							if (list3.Count >= 1000)
							{
								limitReached = true;
							}
							break;
						}
					}
					num = count;
				}
				while (num2 > 0 && !limitReached);
				list.Add(list3);
			}
			while (list2.Count > 0);
			// Groups after the first are split off into new fields added to the farm.
			if (list.Count > 1)
			{
				for (int j = 1; j < list.Count; j++)
				{
					AnimalField animalField = field.Split(list[j], GetNextBuildingId());
					animalFields.Add(animalField);
					if (this.OnAnimalFieldPlaced != null)
					{
						this.OnAnimalFieldPlaced(animalField);
					}
				}
			}
			if (this.OnAnimalFieldUpdated != null)
			{
				this.OnAnimalFieldUpdated(field);
			}
		}

		/// <summary>
		/// Same connected-part split as CheckAnimalFieldAdjacency, applied to a pond.
		/// </summary>
		public void CheckPondAdjacency(Pond field)
		{
			if (field.Tiles.Count == 0)
			{
				return;
			}
			List<List<PondContents>> list = new List<List<PondContents>>();
			List<PondContents> list2 = new List<PondContents>(field.Tiles);
			do
			{
				List<PondContents> list3 = new List<PondContents>();
				list3.Add(list2[0]);
				int num = 0;
				list2.RemoveAt(0);
				int num2 = 0;
				bool limitReached = false;
				do
				{
					num2 = 0;
					int count = list3.Count;
					for (int i = 0; i < list2.Count && !limitReached; i++)
					{
						PondContents pondContents = list2[i];
						for (int num3 = list3.Count - 1; num3 >= num; num3--)
						{
							if (!FarmTile.IsAdjacent(pondContents.Tile, list3[num3].Tile))
							{
								continue;
							}
							Int2 tileId = list3[num3].Tile.TileId - pondContents.Tile.TileId;
							Border? border = tileId.GetBorder();
							if (border.HasValue && GetFence(pondContents.Tile.TileId, border.Value) != null)
							{
								continue;
							}
							list3.Add(pondContents);
							list2[i] = list2[list2.Count - 1];
							list2.RemoveAt(list2.Count - 1);
							i--;
							num2++;
							if (list3.Count >= 1000)
							{
								limitReached = true;
							}
							break;
						}
					}
					num = count;
				}
				while (num2 > 0 && !limitReached);
				list.Add(list3);
			}
			while (list2.Count > 0);
			if (list.Count > 1)
			{
				for (int j = 1; j < list.Count; j++)
				{
					Pond pond = field.Split(list[j], GetNextBuildingId());
					ponds.Add(pond);
					if (this.OnPondPlaced != null)
					{
						this.OnPondPlaced(pond);
					}
				}
			}
			if (this.OnPondUpdated != null)
			{
				this.OnPondUpdated(field);
			}
		}

		/// <summary>
		/// Removes the field from the list and notifies; its tiles are not touched.
		/// </summary>
		public void RemoveAnimal(AnimalField field)
		{
			animalFields.Remove(field);
			if (this.OnAnimalFieldRemoved != null)
			{
				this.OnAnimalFieldRemoved(field);
			}
		}

		public void AnimalFieldUpdated(AnimalField field)
		{
			if (this.OnAnimalFieldUpdated != null)
			{
				this.OnAnimalFieldUpdated(field);
			}
		}

		public void PondUpdated(Pond pond)
		{
			if (this.OnPondUpdated != null)
			{
				this.OnPondUpdated(pond);
			}
		}

		public bool CanPlaceFence(FarmTileId tile, Border border, out FailedActionReason failReason)
		{
			return CanPlaceFence(null, tile, border, out failReason);
		}

		/// <summary>
		/// fence is the fence being moved, which may keep its own slot; the public overload passes
		/// null, so any existing fence blocks. Besides the slot check, the fence may not cut
		/// through one building, animal field or pond.
		/// </summary>
		private bool CanPlaceFence(FarmFence fence, FarmTileId tile, Border border, out FailedActionReason failReason)
		{
			FarmTile tile2 = GetTile(tile);
			FarmTileId farmTileId = tile;
			FarmTile farmTile = null;
			switch (border)
			{
			case Border.Bottom:
				farmTileId += Int2.Down;
				farmTile = GetTile(farmTileId);
				break;
			case Border.Top:
				farmTileId += Int2.Up;
				farmTile = GetTile(farmTileId);
				break;
			case Border.Left:
				farmTileId += Int2.Left;
				farmTile = GetTile(farmTileId);
				break;
			case Border.Right:
				farmTileId += Int2.Right;
				farmTile = GetTile(farmTileId);
				break;
			}
			// Lock state is checked here only when the fence lies on a chunk boundary, and then
			// both chunks must exist and be unlocked.
			if (farmTileId.Chunk != tile.Chunk)
			{
				FarmChunk chunk = GetChunk(tile.Chunk);
				FarmChunk chunk2 = GetChunk(farmTileId.Chunk);
				if (chunk == null || chunk2 == null)
				{
					failReason = FailedActionReason.NoTile;
					return false;
				}
				if (!chunk.IsUnlocked)
				{
					failReason = FailedActionReason.ChunkLocked;
					return false;
				}
				if (!chunk2.IsUnlocked)
				{
					failReason = FailedActionReason.ChunkLocked;
					return false;
				}
			}
			if (tile2 == null && farmTile == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			// When both sides belong to the same building, field or pond, placement fails with
			// NotEnoughSpace.
			if (tile2 != null && tile2.Contents != null)
			{
				switch (tile2.Contents.Category)
				{
				case FarmTileContentsType.Building:
				case FarmTileContentsType.House:
				case FarmTileContentsType.Decoration:
				case FarmTileContentsType.InternalBuilding:
					if (farmTile != null && farmTile.Contents is BaseBuildingTileContents && (farmTile.Contents as BaseBuildingTileContents).BaseBuilding == (tile2.Contents as BaseBuildingTileContents).BaseBuilding)
					{
						failReason = FailedActionReason.NotEnoughSpace;
						return false;
					}
					break;
				case FarmTileContentsType.Animal:
					if (farmTile != null && farmTile.Contents is AnimalFieldContents && (farmTile.Contents as AnimalFieldContents).Field == (tile2.Contents as AnimalFieldContents).Field)
					{
						failReason = FailedActionReason.NotEnoughSpace;
						return false;
					}
					break;
				case FarmTileContentsType.Pond:
					if (farmTile != null && farmTile.Contents is PondContents && (farmTile.Contents as PondContents).Pond == (tile2.Contents as PondContents).Pond)
					{
						failReason = FailedActionReason.NotEnoughSpace;
						return false;
					}
					break;
				}
			}
			// A fence already in the slot blocks placement unless it is the one being moved.
			FarmFence fence2 = GetFence(tile, border);
			if (fence2 != null && fence2 != fence)
			{
				failReason = FailedActionReason.TileNotEmpty;
				return false;
			}
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// Places into the slot resolved by GetFencePos. When the slot belongs to the neighbour,
		/// the caller's flip is inverted so the fence faces the same way as seen from the placing
		/// tile. No money is charged here.
		/// </summary>
		public bool PlaceFence(FenceDefinition definition, FarmTileId tile, Border border, bool flip, out FailedActionReason failReason)
		{
			if (!CanPlaceFence(tile, border, out failReason))
			{
				return false;
			}
			FarmTileId fencePos;
			FenceOrientation orientation;
			bool flip2;
			GetFencePos(tile, border, out fencePos, out orientation, out flip2);
			if (flip2)
			{
				flip = !flip;
			}
			Int2 chunk = fencePos.Chunk;
			Int2 chunkTile = fencePos.ChunkTile;
			FarmChunk chunk2 = GetChunk(chunk);
			if (chunk2 == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			chunk2.PlaceFence(definition, chunkTile, orientation, flip);
			return true;
		}

		/// <summary>
		/// Advances world time by ticksPassed. Every season boundary crossed is applied in turn,
		/// each rolling new weather, and OnSeasonChange fires once with the final state. Example:
		/// at tick 1000 with the next change at 1530, a step of 3000 crosses 1530, 2550 and 3570,
		/// records three TickSeason entries after the starting one, and leaves the next change at
		/// 4590.
		/// </summary>
		public void Tick(uint ticksPassed = 1u)
		{
			lock (this)
			{
				tickSeasons.Clear();
				tickSeasons.Add(new TickSeason(currentSeason, currentWeather, worldTicks));

				uint num = worldTicks + ticksPassed;
				if (num >= nextSeasonChange)
				{
					// Each iteration handles one boundary, so long offline steps can cross several
					// seasons.
					while (nextSeasonChange <= num)
					{
						currentSeason = SeasonsHelper.NextSeason(currentSeason);
						// 25 percent of season changes roll a weather effect for the new season
						// from weatherRandom; the rest have none.
						if (weatherRandom.RollDice(0.25f))
						{
							currentWeather = GameGlobals.SeasonWeatherEffect(currentSeason, weatherRandom.NextUInt());
						}
						else
						{
							currentWeather = WeatherEffects.None;
						}
						tickSeasons.Add(new TickSeason(currentSeason, currentWeather, nextSeasonChange));
						nextSeasonChange += 1020u;
					}
					if (this.OnSeasonChange != null)
					{
						this.OnSeasonChange(currentSeason, currentWeather);
					}
				}
				// Buildings, animal fields and chunks each get the whole step in one call rather
				// than tick by tick.
				worldTicks += ticksPassed;

				foreach (BaseBuilding building in buildings)
				{
					building.Tick(ticksPassed);
				}

				foreach (AnimalField animalField in animalFields)
				{
					animalField.Tick(ticksPassed);
				}

				FarmChunk[,] array = chunks;
				int length = array.GetLength(0);
				int length2 = array.GetLength(1);
				for (int i = 0; i < length; i++)
				{
					for (int j = 0; j < length2; j++)
					{
						FarmChunk farmChunk = array[i, j];
						farmChunk.Tick(ticksPassed);
					}
				}
				lastTickTime = DateTime.Now.Ticks;
			}
		}

		/// <summary>
		/// The contents move themselves through Moved, under the lock, after CanMoveTile passes.
		/// </summary>
		public bool TryMoveTile(PlayerScript player, FarmTile tileFrom, FarmTile tileTo, out FailedActionReason failReason)
		{
			if (CanMoveTile(player, tileFrom, tileTo, out failReason))
			{
				lock (this)
				{
					tileFrom.Contents.Moved(tileFrom, tileTo);
				}
				return true;
			}
			return false;
		}

		public bool CanMoveTile(PlayerScript player, FarmTile tileFrom, FarmTile tileTo, out FailedActionReason failReason)
		{
			if (tileFrom == null || tileTo == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			if (tileFrom.IsEmpty)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			if (!tileTo.IsEmpty)
			{
				failReason = FailedActionReason.TileNotEmpty;
				return false;
			}
			if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
			{
				return false;
			}
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// After the fence is gone, the two tiles it separated are checked for merging.
		/// </summary>
		public void RemoveFence(FarmFence fence)
		{
			fence.Chunk.RemoveFence(fence);
			CheckMerge(fence.TileId, fence.OtherTileId);
		}

		/// <summary>
		/// Validation passes the fence itself so its current slot does not count as occupied. The
		/// move removes it first, so the public check inside PlaceFence finds that slot free.
		/// </summary>
		public bool TryMoveFence(PlayerScript player, FarmTile tileFrom, Border borderFrom, FarmTile tileTo, Border borderTo, bool flip, out FailedActionReason failReason)
		{
			if (CanMoveFence(player, tileFrom, borderFrom, tileTo, borderTo, out var fence, out failReason))
			{
				lock (this)
				{
					RemoveFence(fence);
					if (!PlaceFence(fence.Definition, tileTo.TileId, borderTo, flip, out failReason))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public bool CanMoveFence(PlayerScript player, FarmFence fence, FarmTileId tileTo, Border borderTo, out FailedActionReason failReason)
		{
			if (fence == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
			{
				return false;
			}
			if (!CanPlaceFence(fence, tileTo, borderTo, out failReason))
			{
				return false;
			}
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// Looks up the fence on borderFrom of tileFrom and validates the move; the fence found is
		/// returned even when validation fails later.
		/// </summary>
		public bool CanMoveFence(PlayerScript player, FarmTile tileFrom, Border borderFrom, FarmTile tileTo, Border borderTo, out FarmFence fence, out FailedActionReason failReason)
		{
			fence = null;
			if (tileFrom == null || tileTo == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			fence = GetFence(tileFrom.TileId, borderFrom);
			if (fence == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			return CanMoveFence(player, fence, tileTo.TileId, borderTo, out failReason);
		}

		/// <summary>
		/// Needs Full permission, a target tile and a valid footprint at the new anchor and
		/// rotation.
		/// </summary>
		public bool TryMoveBuilding(PlayerScript player, BaseBuilding building, FarmTile tileTo, int rotation, out FailedActionReason failReason)
		{
			if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
			{
				return false;
			}
			if (tileTo == null)
			{
				failReason = FailedActionReason.NoTile;
				return false;
			}
			if (!CanMoveBuilding(building, tileTo.TileId, rotation, out failReason))
			{
				return false;
			}
			lock (this)
			{
				// Old tiles are cleared before repositioning, so an overlapping new footprint is
				// written over empty tiles.
				ClearBuildingTiles(building);
				building.Reposition(tileTo, rotation);
				SetBuildingTiles(building);
			}
			return true;
		}

		/// <summary>
		/// Chunk cell from a world position, using ChunkWorldSize on x and z and flooring.
		/// </summary>
		public Int2 GetPosToChunk(Vector3 position)
		{
			Vector2 vector = GameMath._XZ(position);
			return new Int2(Mathf.FloorToInt(vector.x / GameGlobals.ChunkWorldSize.x), Mathf.FloorToInt(vector.y / GameGlobals.ChunkWorldSize.y));
		}

		/// <summary>
		/// A threshold of 0 can never exceed the offset's maximum, so a border is always set and
		/// Value cannot fail.
		/// </summary>
		public FarmTileId GetPosToBorder(Vector3 position, int orientation, out Border fenceBorder)
		{
			FarmTileId posToBorder = GetPosToBorder(position, orientation, 0f, out var fenceBorder2);
			fenceBorder = fenceBorder2.Value;
			return posToBorder;
		}

		/// <summary>
		/// Converts to a tile (2 world units per tile) and an offset from the tile centre in the
		/// range -0.5 to 0.5. Within threshold of the centre no border is returned. Otherwise the
		/// axis with the larger offset picks Left/Right or Bottom/Top. Example: world (5.8, 0, 3.0)
		/// gives tile (2, 1), offset (0.4, 0.0), so Right.
		/// </summary>
		public FarmTileId GetPosToBorder(Vector3 position, int orientation, float threshold, out Border? fenceBorder)
		{
			Vector2 vector = GameMath._XZ(position);
			Vector2 v = new Vector2(vector.x / 2f, vector.y / 2f);
			Int2 @int = new Int2(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y));
			Vector2 vector2 = v - @int;
			vector2 = new Vector2(vector2.x - 0.5f, vector2.y - 0.5f);
			// A square region, tested with the larger of the two offsets, counts as the centre.
			if (Math.Max(Math.Abs(vector2.x), Math.Abs(vector2.y)) < (double)threshold)
			{
				fenceBorder = null;
			}
			else
			{
				// When the two offsets differ by 0.1 or less, near a diagonal, an even orientation
				// selects the x axis and an odd one the y axis.
				float num = Math.Abs(vector2.x) - Math.Abs(vector2.y);
				bool flag = false;
				if (Math.Abs(num) > 0.1f)
				{
					if (num > 0f)
					{
						flag = true;
					}
				}
				else if (orientation % 2 == 0)
				{
					flag = true;
				}
				if (flag)
				{
					fenceBorder = (Math.Sign(vector2.x) == 1) ? Border.Right : Border.Left;
				}
				else
				{
					fenceBorder = (Math.Sign(vector2.y) == 1) ? Border.Top : Border.Bottom;
				}
			}
			return new FarmTileId(@int);
		}

		/// <summary>
		/// Returns null for cells outside the grid on either axis.
		/// </summary>
		public FarmChunk GetChunk(Int2 position)
		{
			if (position.x < 0 || position.x >= GameGlobals.FarmChunkSize.x)
			{
				return null;
			}
			if (position.y < 0 || position.y >= GameGlobals.FarmChunkSize.y)
			{
				return null;
			}
			return chunks[position.x, position.y];
		}

		/// <summary>
		/// Central dispatcher for tile actions. performWork false is a dry run that returns whether
		/// the action would succeed; true also performs it. Placements set the tile content first,
		/// then charge the price, and grant buy experience (without boost) and raise
		/// ActionPerformed only when payment succeeds.
		/// </summary>
		public bool Work(PlayerScript player, bool performWork, FarmTile farmTile, WorkType workType, out FailedActionReason failReason, FarmItemDefinition def = null, int rotation = -1)
		{
			// Locked chunks refuse every work type.
			if (!farmTile.Chunk.IsUnlocked)
			{
				failReason = FailedActionReason.ChunkLocked;
				return false;
			}
			failReason = FailedActionReason.None;
			switch (workType)
			{
			case WorkType.Recycle:
				if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
				{
					return false;
				}
				// For recycling, a non-negative rotation selects a fence border (cast to Border)
				// instead of the tile's contents.
				if (rotation >= 0)
				{
					FarmFence fence = GetFence(farmTile.TileId, (Border)rotation);
					if (fence != null)
					{
						if (performWork)
						{
							lock (this)
							{
								fence.Recycle(player);
							}
						}
						return true;
					}
					failReason = FailedActionReason.NoTile;
					return false;
				}
				// Tile contents handle their own recycling; the call is locked only when work is
				// actually performed.
				if (farmTile.Contents != null)
				{
					if (performWork)
					{
						lock (this)
						{
							return farmTile.Contents.Work(player, performWork, workType, out failReason, rotation);
						}
					}
					return farmTile.Contents.Work(player, performWork, workType, out failReason, rotation);
				}
				if (farmTile.CanRecycle())
				{
					if (performWork)
					{
						lock (this)
						{
							farmTile.Recycle(player);
						}
					}
					return true;
				}
				failReason = FailedActionReason.None;
				return false;
			// Harvest and Refill need Harvest permission and tile contents; an empty tile falls
			// through to false with no failure reason.
			case WorkType.Harvest:
			case WorkType.Refill:
				if (farmTile.Contents != null)
				{
					if (!CheckPermissions(player, PlayerPermissions.Harvest, out failReason))
					{
						return false;
					}
					if (performWork)
					{
						lock (this)
						{
							return farmTile.Contents.Work(player, performWork, workType, out failReason, rotation);
						}
					}
					return farmTile.Contents.Work(player, performWork, workType, out failReason, rotation);
				}
				break;
			case WorkType.Place:
				// A missing definition returns false without setting a failure reason.
				if (def == null)
				{
					return false;
				}
				if (performWork)
				{
					// Clearing the cache forces CanBuy to count again instead of reusing a count
					// taken earlier in the same frame.
					cachedItemCountDef = null;
				}
				if (!CanBuy(player, def, out var price, out failReason))
				{
					return false;
				}
				switch (def.Category)
				{
				case ShopItemType.Crop:
				{
					if (!CheckPlantCropPermissions(player, def, out failReason))
					{
						return false;
					}
					CropDefinition cropDefinition7 = def as CropDefinition;
					if (!farmTile.CanPlant(out failReason))
					{
						return false;
					}
					if (performWork)
					{
						lock (this)
						{
							farmTile.SetContent(new FarmCrop(cropDefinition7, farmTile));
							// Experience and ActionPerformed follow only a successful payment.
							if (TryBuy(price, player))
							{
								uint xp8 = EarnXp(cropDefinition7.BuyXp, player, false);
								if (player != null)
								{
									// Planting a crop wanted by an active quest earns the player 1
									// effort.
									if (IsQuestItem(cropDefinition7))
									{
										player.EarnEffort(1u);
									}
								}
								ActionPerformed(farmTile.WorldPosition, xp8, -price);
							}
						}
						return true;
					}
					return true;
				}
				case ShopItemType.Fence:
				{
					if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
					{
						return false;
					}
					// For fences, rotation packs the border and the flip flag, which
					// BorderHelper.DecodeBorderFlip unpacks.
					Border border = BorderHelper.DecodeBorderFlip(rotation, out var flip);
					if (!CanPlaceFence(farmTile.TileId, border, out failReason))
					{
						return false;
					}
					if (performWork)
					{
						lock (this)
						{
							PlaceFence(def as FenceDefinition, farmTile.TileId, border, flip, out failReason);
							if (TryBuy(price, player))
							{
								uint xp2 = EarnXp(def.BuyXp, player, false);
								ActionPerformed(farmTile.WorldPosition, xp2, -price);
							}
						}
						return true;
					}
					return true;
				}
				case ShopItemType.Building:
				case ShopItemType.House:
				case ShopItemType.Decoration:
					if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
					{
						return false;
					}
					if (!CanPlaceBuilding(def as BaseBuildingDefinition, farmTile.TileId, rotation, out failReason))
					{
						return false;
					}
					if (performWork)
					{
						lock (this)
						{
							BaseBuildingDefinition baseBuildingDefinition4 = def as BaseBuildingDefinition;
							FarmTileId tile5 = farmTile.TileId;
							int rotation5 = rotation;
							// The id is taken straight from nextBuildingId; this already runs
							// inside lock(this).
							uint buildingId = nextBuildingId++;
							PlaceBuilding(baseBuildingDefinition4, tile5, rotation5, buildingId, out failReason);
							if (TryBuy(price, player))
							{
								uint xp5 = EarnXp(def.BuyXp, player, false);
								ActionPerformed(farmTile.WorldPosition, xp5, -price);
							}
						}
						return true;
					}
					return true;
				case ShopItemType.Tree:
				{
					if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
					{
						return false;
					}
					TreeDefinition treeDefinition4 = def as TreeDefinition;
					if (!farmTile.CheckEmpty(out failReason))
					{
						return false;
					}
					if (performWork)
					{
						lock (this)
						{
							farmTile.SetContent(new FarmTree(treeDefinition4, farmTile));
							if (TryBuy(price, player))
							{
								uint xp6 = EarnXp(treeDefinition4.BuyXp, player, false);
								ActionPerformed(farmTile.WorldPosition, xp6, -price);
							}
						}
						return true;
					}
					return true;
				}
				case ShopItemType.Road:
				{
					if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
					{
						return false;
					}
					RoadDefinition roadDefinition5 = def as RoadDefinition;
					if (!farmTile.CheckEmpty(out failReason))
					{
						return false;
					}
					if (performWork)
					{
						lock (this)
						{
							farmTile.SetContent(new FarmRoad(roadDefinition5, farmTile));
							if (TryBuy(price, player))
							{
								uint xp7 = EarnXp(roadDefinition5.BuyXp, player, false);
								ActionPerformed(farmTile.WorldPosition, xp7, -price);
							}
						}
						return true;
					}
					return true;
				}
				case ShopItemType.Animal:
				{
					if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
					{
						return false;
					}
					AnimalDefinition animalDefinition7 = def as AnimalDefinition;
					if (!farmTile.CheckEmpty(out failReason))
					{
						return false;
					}
					if (performWork)
					{
						lock (this)
						{
							PlaceAnimal(animalDefinition7, farmTile.TileId, out failReason);
							if (TryBuy(price, player))
							{
								uint xp9 = EarnXp(def.BuyXp, player, false);
								ActionPerformed(farmTile.WorldPosition, xp9, -price);
							}
						}
						return true;
					}
					return true;
				}
				case ShopItemType.Pond:
				{
					if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
					{
						return false;
					}
					PondDefinition pondDefinition4 = def as PondDefinition;
					if (!farmTile.CheckEmpty(out failReason))
					{
						return false;
					}
					if (performWork)
					{
						lock (this)
						{
							PlacePond(pondDefinition4, farmTile.TileId, out failReason);
							if (TryBuy(price, player))
							{
								uint xp = EarnXp(def.BuyXp, player, false);
								ActionPerformed(farmTile.WorldPosition, xp, -price);
							}
						}
						return true;
					}
					return true;
				}
				case ShopItemType.Flower:
				{
					if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
					{
						return false;
					}
					FlowerDefinition flowerDefinition3 = def as FlowerDefinition;
					if (!farmTile.CheckEmpty(out failReason))
					{
						return false;
					}
					if (performWork)
					{
						lock (this)
						{
							farmTile.SetContent(new FarmFlower(flowerDefinition3, farmTile));
							if (TryBuy(price, player))
							{
								uint xp3 = EarnXp(flowerDefinition3.BuyXp, player, false);
								ActionPerformed(farmTile.WorldPosition, xp3, -price);
							}
						}
						return true;
					}
					return true;
				}
				}
				break;
			case WorkType.Plow:
			{
				if (farmTile.Contents != null)
				{
					failReason = FailedActionReason.TileNotEmpty;
					return false;
				}

				// Plowing gravel can be allowed to Custom players through the PlowGravel flag, or
				// at Harvest level, and earns 1 effort. Other floors need Build permission.
				bool flag = false;
				if (farmTile.Floor == FarmTileState.Gravel)
				{
					flag = true;
					if (!CheckPermissions(player, PlayerPermissions.Harvest, SpecificPermissionActions.PlowGravel, out failReason))
					{
						return false;
					}
				}
				else if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
				{
					return false;
				}

				if (!farmTile.CanPlow())
				{
					failReason = FailedActionReason.LandNotEmpty;
					return false;
				}
				if (!money.CanBuy(GameGlobals.PlowPrice))
				{
					failReason = FailedActionReason.NotEnoughMoney;
					return false;
				}
				if (performWork)
				{
					lock (this)
					{
						if (TryBuy(GameGlobals.PlowPrice, player))
						{
							farmTile.Plow();
							if (flag && player != null)
							{
								player.EarnEffort(1u);
							}
							uint xp = EarnXp(1u, player, false);
							ActionPerformed(farmTile.WorldPosition, xp, -GameGlobals.PlowPrice);
						}
					}
					return true;
				}
				return true;
			}
			}
			return false;
		}

		/// <summary>
		/// Pays one DailyReward for each whole 86400 ticks since lastDailyReward and moves the base
		/// forward by whole periods only. Example: base 0 at tick 200000 gives 2 rewards and a new
		/// base of 172800; the remaining 27200 ticks count toward the next one.
		/// </summary>
		public bool CheckRewards(out FarmMoney earnedMoney)
		{
			if (worldTicks >= lastDailyReward + 86400)
			{
				uint num = worldTicks - lastDailyReward;
				uint num2 = num / 86400;
				lock (this)
				{
					lastDailyReward += num2 * 86400;
					earnedMoney = GameGlobals.DailyReward * (float)num2;
					EarnMoney(earnedMoney, null);
				}
				return true;
			}
			earnedMoney = new FarmMoney();
			return false;
		}

		public bool SavePending => savePending;

		public long LastSave => lastSave;

		/// <summary>
		/// Checks the SaveError preconditions in order, marks the save pending, stores the start
		/// time and posts the private Save worker to StorageManager with doBackup as its parameter.
		/// It returns at once; the writing happens when the storage manager runs the worker,
		/// followed by OnSaveComplete.
		/// </summary>
		public SaveError Save(bool doBackup)
		{
			if (!IsLocal)
			{
				return SaveError.NotLocal;
			}
			if (savePending)
			{
				return SaveError.SavePending;
			}
			if (localHeader.Manager == null)
			{
				return SaveError.NoManager;
			}
			if (StorageManager.Instance == null)
			{
				return SaveError.NoStorage;
			}
			savePending = true;
			lastSave = DateTime.Now.Ticks;
			StorageManager.Instance.Post(localHeader.Manager.PlayerIndex, Save, doBackup, OnSaveComplete);
			return SaveError.None;
		}

		/// <summary>
		/// Clears the pending flag and logs the duration (DateTime ticks divided by 1e7 give
		/// seconds), logging an error past 5 seconds. OnSaveError fires before OnSave, and OnSave
		/// fires even after a failure.
		/// </summary>
		private void OnSaveComplete(object parameters, Exception exception)
		{
			savePending = false;
			long num = DateTime.Now.Ticks;
			float num2 = (float)(num - lastSave) / 1E+07f;
			Debug.Log("Save complete. Took " + num2);
			if (num2 > 5f)
			{
				Debug.LogError("Save took longer than 5 seconds!");
			}

			if (exception != null)
			{
				Debug.LogError("FarmData Save error: " + exception.Message + " - " + exception.StackTrace);
				if (this.OnSaveError != null)
				{
					this.OnSaveError(exception);
				}
			}

			if (this.OnSave != null)
			{
				this.OnSave();
			}
		}

		/// <summary>
		/// Worker run by StorageManager. It serializes the farm to JSON in the shared buffer, then
		/// gzip-writes that buffer to the main slot, and to the backup slot when asked. Afterwards
		/// it updates the local header's level, money and player fuel, and has the manager save.
		/// The debugInfo markers show how far a stalled or failed save got. Errors during
		/// serialization are logged and rethrown.
		/// </summary>
		private void Save(IPlayerStorageFile container, object parameters, Future<string> debugInfo)
		{
			bool doBackup = (bool)parameters;
			debugInfo.Value = "FarmData.Save.1";
			if (container != null)
			{
				debugInfo.Value = "FarmData.Save.2";
				string path = FARM_SAVE_PATH + FarmManager.GetSlotPath(localHeader.Slot, false);
				lock (memoryStream)
				{
					debugInfo.Value = "FarmData.Save.3";
					try
					{
						// Resetting the length keeps bytes from an earlier, longer payload out of
						// this save.
						memoryStream.SetLength(0L);
						StreamWriter streamWriter = new StreamWriter(memoryStream, System.Text.Encoding.UTF8, 32768);
						debugInfo.Value = "FarmData.Save.4";
						JsonTextWriter jsonWriter = new JsonTextWriter(streamWriter);
						debugInfo.Value = "FarmData.Save.5";
						ToJson2(jsonWriter);
						debugInfo.Value = "FarmData.Save.6";
						// Flush moves the StreamWriter's buffered text into memoryStream before
						// its length is read. The writer is not disposed, since disposing it would
						// also close the shared stream.
						streamWriter.Flush();
						if (!container.DirectoryExists(FARM_SAVE_PATH))
						{
							container.CreateDirectory(FARM_SAVE_PATH);
						}
					}
					catch (Exception ex)
					{
						debugInfo.Value = "FarmData.Save.Exception1";
						Debug.LogError("FarmData Save Exception:" + ex.Message + " - " + ex.StackTrace);
						throw;
					}
					using (Stream fileStream = container.OpenFile(path, FileMode.Create))
					{
						debugInfo.Value = "FarmData.Save.7";
						using (Stream stream = new GZipStream(fileStream, CompressionMode.Compress))
						{
							debugInfo.Value = "FarmData.Save.8";
							// GetBuffer returns the whole backing array, which can be longer than
							// the data, so only Length bytes are written.
							stream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
							debugInfo.Value = "FarmData.Save.9";
							stream.Close();
							debugInfo.Value = "FarmData.Save.10";
						}
						debugInfo.Value = "FarmData.Save.11";
						fileStream.Close();
						debugInfo.Value = "FarmData.Save.12";
					}
					if (doBackup)
					{
						string path2 = FARM_SAVE_PATH + FarmManager.GetSlotPath(localHeader.Slot, true);
						using Stream fileStream = container.OpenFile(path2, FileMode.Create);
						debugInfo.Value = "FarmData.Save.13";
						using (Stream stream = new GZipStream(fileStream, CompressionMode.Compress))
						{
							debugInfo.Value = "FarmData.Save.14";
							stream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
							debugInfo.Value = "FarmData.Save.15";
							stream.Close();
							debugInfo.Value = "FarmData.Save.16";
						}
						debugInfo.Value = "FarmData.Save.17";
						fileStream.Close();
						debugInfo.Value = "FarmData.Save.18";
					}
				}
				debugInfo.Value = "FarmData.Save.19";
				// The header gets level, progress and money so the slot list can show them without
				// loading the farm.
				localHeader.SetLevel(experience.Level, experience.Progress, money);
				debugInfo.Value = "FarmData.Save.20";
				GetDefaultStartPosition(out var _, out var _);
				debugInfo.Value = "FarmData.Save.21";
				uint playerFuel = 0u;
				// Fuel is read from the stage's local player when one exists; otherwise 0 is
				// stored.
				if (BaseStageScript.HasInstance && StageScript.Instance.HasLocalPlayer)
				{
					debugInfo.Value = "FarmData.Save.22";
					playerFuel = StageScript.Instance.LocalPlayer.Fuel;
				}
				debugInfo.Value = "FarmData.Save.23";
				localHeader.SetPlayerFuel(playerFuel);
				debugInfo.Value = "FarmData.Save.24";
				localHeader.Manager.Save(container, doBackup, debugInfo);
				debugInfo.Value = "FarmData.Save.25";
			}
			else
			{
				throw new Exception("No save container!");
			}
		}

		/// <summary>
		/// Returns the FarmData immediately, but its state is filled only when the callback runs
		/// with the success flag. versionBeingLoaded is taken from the header first so TryLoad can
		/// choose the reader format.
		/// </summary>
		public static FarmData LoadFarm(LocalFarmHeader header, Action<FarmData, bool> callback)
		{
			FarmData farmData = new FarmData();
			farmData.localHeader = header;
			farmData.farmHeader = header;
			long startTicks = DateTime.Now.Ticks;
			farmData.versionBeingLoaded = header.Version;
			farmData.Load(delegate (bool b)
			{
				long num = DateTime.Now.Ticks;
				float num2 = (num - startTicks) / 1E+07f;
				Debug.Log("Load complete. Took " + num2);
				if (callback != null)
				{
					callback(farmData, b);
				}
			});
			return farmData;
		}

		/// <summary>
		/// The Future carries the worker's result to the completion delegate; the exception
		/// argument is ignored, and success is read from the Future alone.
		/// </summary>
		private void Load(Action<bool> callback)
		{
			Future<bool> loadResult = new Future<bool>(false);
			StorageManager.Instance.Post(localHeader.Manager.PlayerIndex, Load, loadResult, delegate (object o, Exception exception)
			{
				if (callback != null)
				{
					callback(loadResult.Value);
				}
			});
		}

		/// <summary>
		/// Tries the main slot and falls back to the backup slot when loading threw or returned
		/// false. With no container the result stays false.
		/// </summary>
		private void Load(IStorageFile container, object parameters, Future<string> debugInfo)
		{
			Future<bool> future = parameters as Future<bool>;
			future.Value = false;
			if (container != null)
			{
				string path = FARM_SAVE_PATH + FarmManager.GetSlotPath(localHeader.Slot, false);
				Debug.Log(DateTime.Now.ToString() + " Loading Farm: " + path);
				try
				{
					TryLoad(container, path, future);
				}
				catch (Exception ex)
				{
					Debug.LogError("Exception loading farm!!!" + ex.Message);
					Debug.LogException(ex);
					future.Value = false;
				}
				// The backup is tried both after an exception and after FromJson rejects the data.
				if (!future.Value)
				{
					Debug.Log("Trying to load backup");
					string savePath = FARM_SAVE_PATH + FarmManager.GetSlotPath(localHeader.Slot, true);
					try
					{
						TryLoad(container, savePath, future);
					}
					catch (Exception ex2)
					{
						Debug.LogError("Exception loading farm backup!!!" + ex2.Message);
						Debug.LogException(ex2);
						future.Value = false;
					}
				}
			}
		}

		/// <summary>
		/// Decompresses the whole file into a fresh stream, parses it into a JToken and hands the
		/// root object to FromJson, whose result becomes the load result.
		/// </summary>
		private void TryLoad(IStorageFile container, string savePath, Future<bool> loadResult)
		{
			lock (memoryStream)
			{
				using Stream fileStream = container.OpenFile(savePath, FileMode.Open);
				Debug.Log("Loading farm from " + savePath + " (" + fileStream.Length + " bytes)");
				using Stream stream = new GZipStream(fileStream, CompressionMode.Decompress);
				// Decompressed data is copied through a 1024000-byte buffer until Read returns 0.
				byte[] buffer = new byte[1024000];
				// This local memoryStream hides the static field for the rest of the method; the
				// lock above is taken on the static one.
				MemoryStream memoryStream = new MemoryStream(1024000);
				int num;
				do
				{
					num = stream.Read(buffer, 0, 1024000);
					memoryStream.Write(buffer, 0, num);
				}
				while (num > 0);
				memoryStream.Seek(0L, SeekOrigin.Begin);
				JsonReader jsonReader;
				// Versions 54 and lower were written as BSON; newer saves are JSON text.
				if (versionBeingLoaded <= 54)
				{
					Debug.LogWarning("Loading farm using older (pre-v54) format!");
					jsonReader = new Newtonsoft.Json.Bson.BsonReader(memoryStream);
					jsonReader.Read();
				}
				else
				{
					StreamReader input = new StreamReader(memoryStream, System.Text.Encoding.UTF8, false, 32768);
					jsonReader = new JsonTextReader(input);
					// With DateParseHandling None, string values that look like dates stay
					// strings.
					jsonReader.DateParseHandling = DateParseHandling.None;
					jsonReader.Read();
				}
				JsonLoadSettings settings = new JsonLoadSettings
				{
					LineInfoHandling = LineInfoHandling.Ignore,
					CommentHandling = CommentHandling.Ignore
				};
				JToken json = JToken.ReadFrom(jsonReader, settings);
				loadResult.Value = FromJson(json as JObject);
				memoryStream.Close();
				stream.Close();
			}
		}

		/// <summary>
		/// Reads only money, experience, save date and version into the header. JSON text is tried
		/// first; any failure there falls through to a second pass that reads the file as BSON. An
		/// exception from opening the file or from the BSON pass returns false.
		/// </summary>
		public static bool LoadHeader(LocalFarmHeader header, bool fromBackup, IStorageFile container, object parameters)
		{
			if (container != null)
			{
				string path = FARM_SAVE_PATH + FarmManager.GetSlotPath(header.Slot, fromBackup);
				Debug.Log(DateTime.Now.ToString() + " Loading Farm: " + path);
				bool flag = false;
				try
				{
					using (Stream stream = container.OpenFile(path, FileMode.Open))
					{
						try
						{
							using Stream input = new GZipStream(stream, CompressionMode.Decompress);
							StreamReader input2 = new StreamReader(input, System.Text.Encoding.UTF8, false, 32768);
							JsonReader jsonReader = new JsonTextReader(input2);
							jsonReader.Read();
							JToken json = JToken.ReadFrom(jsonReader);
							flag = true;
							GetHeader(json as JObject, out var money, out var experience, out var saveDate, out var version);
							header.SetLevel(experience.Level, experience.Progress, money, new DateTime(saveDate), version);
							jsonReader.Close();
							flag = true;
						}
						catch (Exception)
						{
							flag = false;
						}
					}
					// The file is reopened because the first stream has already been consumed by
					// the JSON attempt.
					using (Stream stream = container.OpenFile(path, FileMode.Open))
					{
						if (!flag)
						{
							using Stream input = new GZipStream(stream, CompressionMode.Decompress);
							Newtonsoft.Json.Bson.BsonReader bsonReader = new Newtonsoft.Json.Bson.BsonReader(input);
							bsonReader.Read();
							JToken json2 = JToken.ReadFrom(bsonReader);
							GetHeader(json2 as JObject, out var money2, out var experience2, out var saveDate2, out var version2);
							header.SetLevel(experience2.Level, experience2.Progress, money2, new DateTime(saveDate2), version2);
							bsonReader.Close();
							flag = true;
						}
						stream.Close();
					}
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
					return false;
				}
				if (flag)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Posts deletion of the main-slot file to the storage manager; errors are logged.
		/// </summary>
		public static void DeleteFarm(LocalFarmHeader header)
		{
			StorageManager.Instance.Post(header.Manager.PlayerIndex, DeleteFarm, header);
		}

		private static void DeleteFarm(IPlayerStorageFile container, object parameters, Future<string> debugInfo)
		{
			if (container != null)
			{
				LocalFarmHeader localFarmHeader = parameters as LocalFarmHeader;
				string path = FARM_SAVE_PATH + FarmManager.GetSlotPath(localFarmHeader.Slot, false);
				try
				{
					if (container.FileExists(path))
					{
						container.DeleteFile(path);
					}
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}
			}
		}

		/// <summary>
		/// The version number 126 is written first, outside the lock; everything else is written
		/// under it. Random seeds go out as strings, and each quest carries a flag marking the
		/// pinned one.
		/// </summary>
		private void ToJson2(JsonTextWriter writer)
		{
			writer.WriteStartObject();
			writer.AddProperty(PROPERTY_VERSION, 126);
			lock (this)
			{
				money.ToJson(writer, PROPERTY_MONEY);
				writer.AddProperty(PROPERTY_FARMSTYLE, farmStyle.FullId);
				experience.ToJson(writer, PROPERTY_EXPERIENCE);
				writer.AddProperty(PROPERTY_NEXTBUILDINGID, nextBuildingId);
				writer.AddProperty(PROPERTY_TICKS, worldTicks);
				long num = PlatformInterface.Instance.CurrentTime.Ticks;
				writer.AddProperty(PROPERTY_SAVEDATE, num);
				writer.AddProperty(PROPERTY_NEXTSEASONCHANGE, nextSeasonChange);
				writer.AddProperty(PROPERTY_SEASON, (int)currentSeason);
				writer.AddProperty(PROPERTY_WEATHER, (int)currentWeather);
				// Seeds are written as text; FromJson reads them back with ParseLongAttribute.
				writer.AddProperty(PROPERTY_WEATHERRANDOM, weatherRandom.CurrentSeed.ToString());
				writer.AddProperty(PROPERTY_LASTDAILYREWARD, lastDailyReward);
				writer.AddProperty(PROPERTY_LASTABANDONEDQUEST, lastAbandonedQuest);
				writer.AddProperty(PROPERTY_FARMRANDOM, farmRandom.CurrentSeed.ToString());
				writer.AddProperty(PROPERTY_CUSTOMPERMISSIONS, (int)customPermissions);
				welcomeMessage.ToJson(writer, PROPERTY_WELCOMEMESSAGE);
				writer.WritePropertyName(PROPERTY_QUESTS);
				writer.WriteStartArray();
				foreach (Quest activeQuest in activeQuests)
				{
					activeQuest.ToJson(writer, activeQuest == pinnedQuest);
				}
				writer.WriteEndArray();

				writer.WritePropertyName(PROPERTY_RESOURCES);
				writer.WriteStartArray();
				foreach (FarmResourceStorage resource in resources)
				{
					resource.ToJson(writer);
				}
				writer.WriteEndArray();

				writer.WritePropertyName(PROPERTY_ITEMEXPERIENCE);
				writer.WriteStartArray();
				foreach (KeyValuePair<HarvestItemDefinition, Experience> itemExp in itemExperience)
				{
					writer.WriteStartObject();
					writer.AddProperty(PROPERTY_ID, itemExp.Key.FullId);
					itemExp.Value.ToJson(writer, PROPERTY_EXPERIENCE);
					writer.WriteEndObject();
				}
				writer.WriteEndArray();

				writer.WritePropertyName(PROPERTY_RECIPEEXPERIENCE);
				writer.WriteStartArray();
				foreach (KeyValuePair<RecipeDefinition, Experience> recipeExp in recipeExperience)
				{
					writer.WriteStartObject();
					writer.AddProperty(PROPERTY_ID, recipeExp.Key.FullId);
					recipeExp.Value.ToJson(writer, PROPERTY_EXPERIENCE);
					writer.WriteEndObject();
				}
				writer.WriteEndArray();

				writer.WritePropertyName(PROPERTY_BUILDINGS);
				writer.WriteStartArray();
				foreach (BaseBuilding building in buildings)
				{
					building.ToJson(writer, true);
				}
				writer.WriteEndArray();

				writer.WritePropertyName(PROPERTY_ANIMALS);
				writer.WriteStartArray();
				foreach (AnimalField animalField in animalFields)
				{
					animalField.ToJson(writer);
				}
				writer.WriteEndArray();

				writer.WritePropertyName(PROPERTY_PONDS);
				writer.WriteStartArray();
				foreach (Pond pond in ponds)
				{
					pond.ToJson(writer);
				}
				writer.WriteEndArray();
				writer.WritePropertyName(PROPERTY_CHUNKS);
				writer.WriteStartArray();
				// Chunks are written with x in the outer loop; FromJson places each chunk by its
				// own ChunkPosition, so the order does not matter there.
				FarmChunk[,] array = chunks;
				int length = array.GetLength(0);
				int length2 = array.GetLength(1);
				for (int i = 0; i < length; i++)
				{
					for (int j = 0; j < length2; j++)
					{
						FarmChunk farmChunk = array[i, j];
						farmChunk.ToJson(writer);
					}
				}
				writer.WriteEndArray();
				writer.WritePropertyName(PROPERTY_VIEWED_ITEMS);
				writer.WriteStartArray();
				foreach (ItemDefinition key in viewedItems.Keys)
				{
					if (key != null)
					{
						writer.WriteValue(key.FullId);
					}
				}
				writer.WriteEndArray();
			}
			writer.WriteEndObject();
		}

		/// <summary>
		/// Fixed-order binary snapshot that FromBinary reads back in exactly the same order, so any
		/// change here must be mirrored there. Definitions are stored by FullIdHash, and the count
		/// fields vary in width: byte for quests, short for experience, buildings, fields, ponds
		/// and DLCs, int for resources and chunks.
		/// </summary>
		public byte[] ToBinary()
		{
			MemoryStream memoryStream;
			int length;
			lock (FarmData.memoryStream)
			{
				FarmData.memoryStream.SetLength(0L);
				lock (this)
				{
					writer.Write(farmStyle.FullIdHash);
					money.ToBinary(writer);
					experience.ToBinary(writer);
					writer.Write(nextBuildingId);
					writer.Write(worldTicks);
					writer.Write(lastAbandonedQuest);
					writer.Write(nextSeasonChange);
					writer.Write((byte)currentSeason);
					writer.Write((byte)currentWeather);
					writer.Write(weatherRandom.CurrentSeed);
					writer.Write(farmRandom.CurrentSeed);
					writer.Write((int)customPermissions);
					welcomeMessage.ToBinary(writer);
					// The quest count is written as a byte, so more than 255 quests would wrap.
					writer.Write((byte)activeQuests.Count);
					foreach (Quest activeQuest in activeQuests)
					{
						activeQuest.ToBinary(writer);
					}
					// The pin is stored as the pinned quest's length and restored by length.
					if (pinnedQuest != null)
					{
						writer.Write(true);
						writer.Write((byte)pinnedQuest.Length);
					}
					else
					{
						writer.Write(false);
					}
					writer.Write(resources.Count);
					foreach (FarmResourceStorage resource in resources)
					{
						resource.ToBinary(writer);
					}
					writer.Write((short)itemExperience.Count);
					foreach (KeyValuePair<HarvestItemDefinition, Experience> item in itemExperience)
					{
						writer.Write(item.Key.FullIdHash);
						item.Value.ToBinary(writer);
					}
					writer.Write((short)recipeExperience.Count);
					foreach (KeyValuePair<RecipeDefinition, Experience> recipe in recipeExperience)
					{
						writer.Write(recipe.Key.FullIdHash);
						recipe.Value.ToBinary(writer);
					}
					writer.Write((short)buildings.Count);
					foreach (BaseBuilding building in buildings)
					{
						building.ToBinary(writer);
					}
					writer.Write((short)animalFields.Count);
					foreach (AnimalField animalField in animalFields)
					{
						animalField.ToBinary(writer);
					}
					writer.Write((short)ponds.Count);
					foreach (Pond pond in ponds)
					{
						pond.ToBinary(writer);
					}
					writer.Write(chunks.GetLength(0) * chunks.GetLength(1));
					FarmChunk[,] array = chunks;
					int length2 = array.GetLength(0);
					int length3 = array.GetLength(1);
					for (int i = 0; i < length2; i++)
					{
						for (int j = 0; j < length3; j++)
						{
							FarmChunk farmChunk = array[i, j];
							farmChunk.ToBinary(writer);
						}
					}
					writer.Write((short)ownerDLCs.Count);
					foreach (GameDLCs ownerDLC in ownerDLCs)
					{
						writer.Write((byte)ownerDLC);
					}
				}
				// Compression runs while the static stream is still locked, because it reads that
				// stream's buffer.
				memoryStream = new MemoryStream((int)FarmData.memoryStream.Length);
				length = (int)FarmData.memoryStream.Length;
				using (GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
				{
					gZipStream.Write(FarmData.memoryStream.GetBuffer(), 0, (int)FarmData.memoryStream.Length);
					gZipStream.Close();
				}
			}
			byte[] array2 = memoryStream.ToArray();
			Debug.Log("Uncompressed data: " + length + ". Compressed data: " + array2.Length);
			return array2;
		}

		/// <summary>
		/// Builds a farm from a ToBinary snapshot, reading fields in the order they were written.
		/// It has no local header, so it cannot save. Any exception is logged and null returned.
		/// Offline simulation and version upgrades do not run here.
		/// </summary>
		public static FarmData FromBinary(Stream stream)
		{
			FarmData farmData = new FarmData();
			using GZipStream input = new GZipStream(stream, CompressionMode.Decompress);
			using BinaryReader binaryReader = new BinaryReader(input);
			try
			{
				farmData.farmStyle = ShopManager.GetFarmStyleByHash(binaryReader.ReadInt32());
				farmData.money = FarmMoney.FromBinary(binaryReader);
				farmData.experience = Experience.FromBinary(binaryReader, farmData.farmStyle.FarmExperienceFunction, 200u);
				farmData.nextBuildingId = binaryReader.ReadUInt32();
				farmData.worldTicks = binaryReader.ReadUInt32();
				farmData.lastAbandonedQuest = binaryReader.ReadUInt32();
				farmData.nextSeasonChange = binaryReader.ReadUInt32();
				farmData.currentSeason = (Season)binaryReader.ReadByte();
				farmData.currentWeather = (WeatherEffects)binaryReader.ReadByte();
				farmData.weatherRandom = new FastRandom(binaryReader.ReadInt64());
				farmData.farmRandom = new FastRandom(binaryReader.ReadInt64());
				farmData.customPermissions = (SpecificPermissionActions)binaryReader.ReadInt32();
				farmData.welcomeMessage = WelcomeMessage.FromBinary(binaryReader);
				byte b = binaryReader.ReadByte();
				for (int i = 0; i < b; i++)
				{
					Quest quest = Quest.FromBinary(binaryReader);
					farmData.activeQuests.Add(quest);
				}
				if (binaryReader.ReadBoolean())
				{
					// Must follow the quest loop, since the pin is found among the quests just
					// read.
					farmData.pinnedQuest = farmData.GetQuest((QuestLengths)binaryReader.ReadByte());
				}
				else
				{
					farmData.pinnedQuest = null;
				}
				int j = binaryReader.ReadInt32();
				for (int k = 0; k < j; k++)
				{
					FarmResourceStorage farmResourceStorage = FarmResourceStorage.FromBinary(binaryReader);
					// Entries are replaced by their own type, so types absent from the stream keep
					// the constructor's defaults.
					farmData.resources[(int)farmResourceStorage.Resource] = farmResourceStorage;
				}
				j = binaryReader.ReadInt16();
				for (int l = 0; l < j; l++)
				{
					int itemHash = binaryReader.ReadInt32();
					HarvestItemDefinition farmItemByHash = ShopManager.GetFarmItemByHash<HarvestItemDefinition>(itemHash);
					Experience value = Experience.FromBinary(binaryReader, farmData.farmStyle.ItemExperienceFunction(farmItemByHash.ExperienceFunction), farmItemByHash.LevelCap);
					farmData.itemExperience.Add(farmItemByHash, value);
				}
				j = binaryReader.ReadInt16();
				for (int m = 0; m < j; m++)
				{
					int recipeHash = binaryReader.ReadInt32();
					RecipeDefinition recipeByHash = ShopManager.GetRecipeByHash(recipeHash);
					Experience value2 = Experience.FromBinary(binaryReader, recipeByHash.ExperienceFunction, recipeByHash.LevelCap);
					farmData.recipeExperience.Add(recipeByHash, value2);
				}
				j = binaryReader.ReadInt16();
				for (int n = 0; n < j; n++)
				{
					BaseBuilding baseBuilding = BaseBuilding.FromBinary(farmData, binaryReader);
					if (baseBuilding != null)
					{
						farmData.buildings.Add(baseBuilding);
					}
				}
				j = binaryReader.ReadInt16();
				for (int num = 0; num < j; num++)
				{
					AnimalField animalField = AnimalField.FromBinary(farmData, binaryReader);
					if (animalField != null)
					{
						farmData.animalFields.Add(animalField);
					}
				}
				j = binaryReader.ReadInt16();
				for (int num2 = 0; num2 < j; num2++)
				{
					Pond pond = Pond.FromBinary(farmData, binaryReader);
					if (pond != null)
					{
						farmData.ponds.Add(pond);
					}
				}
				j = binaryReader.ReadInt32();
				for (int num3 = 0; num3 < j; num3++)
				{
					FarmChunk farmChunk = FarmChunk.FromBinary(farmData, binaryReader);
					farmData.chunks[farmChunk.ChunkPosition.x, farmChunk.ChunkPosition.y] = farmChunk;
				}
				j = binaryReader.ReadInt16();
				for (int num4 = 0; num4 < j; num4++)
				{
					GameDLCs gameDLCs = (GameDLCs)binaryReader.ReadByte();
					farmData.ownerDLCs.Add(gameDLCs);
				}
				// After reading, the derived state is rebuilt: irrigation, building centres, items
				// seen up to the farm level, and boost levels.
				farmData.LogOwnerDLCs();
				farmData.UpdateIrrigation();
				foreach (BaseBuilding building in farmData.buildings)
				{
					building.UpdateCenter();
				}
				farmData.InitVisitedItems(farmData.experience.Level);
				farmData.PostprocessLoad();
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				return null;
			}
			return farmData;
		}

		/// <summary>
		/// Writes one log line listing the owner DLCs, each followed by a comma, or None.
		/// </summary>
		private void LogOwnerDLCs()
		{
			string text = string.Empty;
			foreach (GameDLCs ownerDLC in ownerDLCs)
			{
				text = text + ownerDLC + ", ";
			}
			if (string.IsNullOrEmpty(text))
			{
				text = "None";
			}
			Debug.Log("Owner DLCs: " + text);
		}

		/// <summary>
		/// Experience here uses GameGlobals.FarmExperienceFunction, since no farm style is read for
		/// the header. A missing save date defaults to the current platform time.
		/// </summary>
		private static void GetHeader(JObject json, out FarmMoney money, out Experience experience, out long saveDate, out int version)
		{
			money = FarmMoney.FromJson(json.GetValue(PROPERTY_MONEY) as JObject);
			experience = Experience.FromJson(json.GetValue(PROPERTY_EXPERIENCE) as JObject, GameGlobals.FarmExperienceFunction, 200u);
			saveDate = json.ParseLongAttribute(PROPERTY_SAVEDATE, PlatformInterface.Instance.CurrentTime.Ticks);
			version = json.ParseIntAttribute(PROPERTY_VERSION, 0);
		}

		/// <summary>
		/// Rebuilds the farm from saved JSON. Versions newer than 126 are rejected before anything
		/// changes. Otherwise the collections are reset, fields are read with defaults, missing
		/// chunks are added, building tiles are checked, upgrade steps run, then offline time is
		/// simulated and the owner DLC list rebuilt.
		/// </summary>
		private bool FromJson(JObject json)
		{
			int num = json.ParseIntAttribute(PROPERTY_VERSION, 0);
			if (num > 126)
			{
				Debug.LogError("FarmData.FromJson: Version > DataVersion");
				return false;
			}
			// Resets everything this method fills, so fields absent from the save keep fresh
			// defaults rather than old values.
			activeQuests.Clear();
			for (int i = 0; i < 17; i++)
			{
				resources[i] = new FarmResourceStorage((FarmResourceType)i, 0L, 20L);
			}
			itemExperience.Clear();
			recipeExperience.Clear();
			buildings.Clear();
			animalFields.Clear();
			ponds.Clear();
			for (int j = 0; j < GameGlobals.FarmChunkSize.x; j++)
			{
				for (int k = 0; k < GameGlobals.FarmChunkSize.y; k++)
				{
					chunks[j, k] = null;
				}
			}
			viewedItems.Clear();
			versionBeingLoaded = num;
			money = FarmMoney.FromJson(json.GetValue(PROPERTY_MONEY) as JObject);
			// Any negative currency among the four types is logged and set to 0.
			for (MoneyTypes moneyTypes = MoneyTypes.Coins; (int)moneyTypes < 4; moneyTypes++)
			{
				if (money.Get(moneyTypes) < 0)
				{
					Debug.LogError("Money type " + moneyTypes + " was negative, setting to 0");
					money.Set(moneyTypes, 0L);
				}
			}
			// Saves of version 84 or lower have no farm style and get the default one; an unknown
			// style name also falls back to the default.
			if (versionBeingLoaded <= 84)
			{
				Debug.Log("Upgrading from v84");
				farmStyle = ShopManager.GetDefaultFarmStyle();
			}
			else
			{
				farmStyle = ShopManager.GetFarmStyle(json.GetAttribute(PROPERTY_FARMSTYLE, string.Empty));
			}
			if (farmStyle == null)
			{
				Debug.LogError("Farm Style not properly set!");
				farmStyle = ShopManager.GetDefaultFarmStyle();
			}
			// Version 72 or lower: experience stored on the old curve is converted to the style's
			// curve.
			if (versionBeingLoaded <= 72)
			{
				experience = Experience.FromJson_ReadaptLevelCap(json.GetValue(PROPERTY_EXPERIENCE) as JObject, GameGlobals.FarmExperienceFunction_Old, farmStyle.FarmExperienceFunction, 200u);
			}
			else
			{
				experience = Experience.FromJson(json.GetValue(PROPERTY_EXPERIENCE) as JObject, farmStyle.FarmExperienceFunction, 200u);
			}
			nextBuildingId = json.ParseUIntAttribute(PROPERTY_NEXTBUILDINGID, 1u);
			worldTicks = json.ParseUIntAttribute(PROPERTY_TICKS, 0u);
			nextSeasonChange = json.ParseUIntAttribute(PROPERTY_NEXTSEASONCHANGE, 0u);
			currentSeason = (Season)json.ParseIntAttribute(PROPERTY_SEASON, 0);
			currentWeather = (WeatherEffects)json.ParseIntAttribute(PROPERTY_WEATHER, 0);
			lastDailyReward = json.ParseUIntAttribute(PROPERTY_LASTDAILYREWARD, 0u);
			lastAbandonedQuest = json.ParseUIntAttribute(PROPERTY_LASTABANDONEDQUEST, 0u);
			// A missing or zero seed is replaced by the global generator's current seed, and the
			// same goes for the farm seed below.
			long num2 = json.ParseLongAttribute(PROPERTY_WEATHERRANDOM, 0L);
			if (num2 == 0L)
			{
				num2 = GameMath.Random.CurrentSeed;
			}
			weatherRandom = new FastRandom(num2);
			long num3;
			if (num <= 23)
			{
				num3 = json.ParseLongAttribute(PROPERTY_QUESTRANDOM_V23, 0L);
			}
			else
			{
				num3 = json.ParseLongAttribute(PROPERTY_FARMRANDOM, 0L);
			}
			if (num3 == 0L)
			{
				num3 = GameMath.Random.CurrentSeed;
			}
			farmRandom = new FastRandom(num3);
			// 1977 is the flag set used when the save has no CustomPermissions value.
			customPermissions = (SpecificPermissionActions)json.ParseIntAttribute(PROPERTY_CUSTOMPERMISSIONS, 1977);
			welcomeMessage = WelcomeMessage.FromJson(json.GetValue(PROPERTY_WELCOMEMESSAGE) as JObject);
			// Version 15 or lower stored one quest; if it cannot be read, a VeryShort quest is
			// generated instead.
			if (num <= 15)
			{
				Quest quest = Quest.FromJson(json.GetValue(PROPERTY_QUEST_V15) as JObject, this, out var _);
				if (quest == null)
				{
					quest = GenerateNewQuest(QuestLengths.VeryShort);
				}
				if (quest != null)
				{
					activeQuests.Add(quest);
				}
			}
			else
			{
				JArray jArray = json.GetValue(PROPERTY_QUESTS) as JArray;
				if (jArray != null)
				{
					bool flag = false;
					for (int l = 0; l < jArray.Count; l++)
					{
						Quest quest2 = Quest.FromJson(jArray[l] as JObject, this, out var isPinnedQuest);
						if (quest2 == null)
						{
							flag = true;
							continue;
						}
						activeQuests.Add(quest2);
						if (isPinnedQuest)
						{
							pinnedQuest = quest2;
						}
					}
					// If any quest could not be read, CheckNewQuests refills the slots up to the
					// level's quest count.
					if (flag)
					{
						CheckNewQuests(experience.Level);
					}
				}
			}
			JArray jArray2 = json.GetValue(PROPERTY_RESOURCES) as JArray;
			if (jArray2 != null)
			{
				for (int m = 0; m < jArray2.Count; m++)
				{
					FarmResourceStorage farmResourceStorage = FarmResourceStorage.FromJson(jArray2[m] as JObject);
					resources[(int)farmResourceStorage.Resource] = farmResourceStorage;
				}
			}
			JArray jArray3 = json.GetValue(PROPERTY_ITEMEXPERIENCE) as JArray;
			if (jArray3 != null)
			{
				for (int n = 0; n < jArray3.Count; n++)
				{
					JObject jObject = jArray3[n] as JObject;
					if (jObject == null)
					{
						continue;
					}
					JObject json2 = jObject.GetValue(PROPERTY_EXPERIENCE) as JObject;
					HarvestItemDefinition farmItem = ShopManager.GetFarmItem<HarvestItemDefinition>(jObject.GetAttribute(PROPERTY_ID, string.Empty));
					if (json2 != null && farmItem != null)
					{
						itemExperience.Add(farmItem, Experience.FromJson(json2, farmStyle.ItemExperienceFunction(farmItem.ExperienceFunction), farmItem.LevelCap));
					}
				}
			}
			JArray jArray4 = json.GetValue(PROPERTY_RECIPEEXPERIENCE) as JArray;
			if (jArray4 != null)
			{
				for (int num4 = 0; num4 < jArray4.Count; num4++)
				{
					JObject jObject2 = jArray4[num4] as JObject;
					if (jObject2 == null)
					{
						continue;
					}
					JObject json3 = jObject2.GetValue(PROPERTY_EXPERIENCE) as JObject;
					RecipeDefinition recipe = ShopManager.GetRecipe(jObject2.GetAttribute(PROPERTY_ID, string.Empty));
					if (json3 != null && recipe != null)
					{
						recipeExperience.Add(recipe, Experience.FromJson(json3, recipe.ExperienceFunction, recipe.LevelCap));
					}
				}
			}
			JArray jArray5 = json.GetValue(PROPERTY_BUILDINGS) as JArray;
			if (jArray5 != null)
			{
				for (int num5 = 0; num5 < jArray5.Count; num5++)
				{
					BaseBuilding baseBuilding = BaseBuilding.FromJson(this, jArray5[num5] as JObject);
					if (baseBuilding != null)
					{
						buildings.Add(baseBuilding);
					}
				}
			}
			JArray jArray6 = json.GetValue(PROPERTY_ANIMALS) as JArray;
			if (jArray6 != null)
			{
				for (int num6 = 0; num6 < jArray6.Count; num6++)
				{
					AnimalField animalField = AnimalField.FromJson(this, jArray6[num6] as JObject);
					if (animalField != null)
					{
						animalFields.Add(animalField);
					}
				}
			}
			JArray jArray7 = json.GetValue(PROPERTY_PONDS) as JArray;
			if (jArray7 != null)
			{
				for (int num7 = 0; num7 < jArray7.Count; num7++)
				{
					Pond pond = Pond.FromJson(this, jArray7[num7] as JObject);
					if (pond != null)
					{
						ponds.Add(pond);
					}
				}
			}
			// A chunk that fails to parse makes the whole load return false, so the caller falls
			// back to the backup slot.
			JArray jArray8 = json.GetValue(PROPERTY_CHUNKS) as JArray;
			for (int num8 = 0; num8 < jArray8.Count; num8++)
			{
				FarmChunk farmChunk = FarmChunk.FromJson(this, jArray8[num8] as JObject);
				if (farmChunk == null)
				{
					return false;
				}
				chunks[farmChunk.ChunkPosition.x, farmChunk.ChunkPosition.y] = farmChunk;
			}
			// When the save has fewer chunks than the grid, empty cells get random definitions,
			// with the existing ones passed to GetRandomChunks. Each new chunk gets default
			// content, plus an unlock marker on the edge of each unlocked neighbour; if a needed
			// marker cannot be placed, the chunk is unlocked outright.
			if (jArray8.Count < GameGlobals.FarmChunkSize.x * GameGlobals.FarmChunkSize.y)
			{
				List<ChunkDefinition> list = new List<ChunkDefinition>();
				Int2 farmChunkSize = GameGlobals.FarmChunkSize;
				for (int num9 = 0; num9 < farmChunkSize.x; num9++)
				{
					for (int num10 = 0; num10 < farmChunkSize.y; num10++)
					{
						if (chunks[num9, num10] != null)
						{
							list.Add(chunks[num9, num10].Definition);
						}
					}
				}
				List<ChunkDefinition> randomChunks = farmStyle.GetRandomChunks(farmChunkSize.x * farmChunkSize.y - jArray8.Count, list);
				int num11 = 0;
				for (int num9 = 0; num9 < farmChunkSize.x; num9++)
				{
					for (int num10 = 0; num10 < farmChunkSize.y; num10++)
					{
						if (chunks[num9, num10] == null && num11 < randomChunks.Count)
						{
							FarmChunk farmChunk2 = new FarmChunk(randomChunks[num11++], this, new Int2(num9, num10));
							chunks[num9, num10] = farmChunk2;
							farmChunk2.SetDefaultContent();
							// CheckUnlockBuildings sets this flag when it finds no spot for a
							// marker on at least one side.
							bool shouldUnlock = false;
							CheckUnlockBuildings(farmChunk2, GameMath.Direction.LEFT, ref shouldUnlock);
							CheckUnlockBuildings(farmChunk2, GameMath.Direction.RIGHT, ref shouldUnlock);
							CheckUnlockBuildings(farmChunk2, GameMath.Direction.TOP, ref shouldUnlock);
							CheckUnlockBuildings(farmChunk2, GameMath.Direction.BOTTOM, ref shouldUnlock);
							if (shouldUnlock)
							{
								farmChunk2.Unlock();
							}
						}
					}
				}
			}
			// Once chunks and buildings exist, irrigation is recomputed and every building's
			// footprint is checked against the tiles.
			UpdateIrrigation();
			foreach (BaseBuilding building in buildings)
			{
				building.UpdateCenter();
				GetBuildingBounds(building.Definition, building.TopLeftTile, building.Rotation, out var min, out var max);
				for (int num12 = min._TileX; num12 <= max._TileX; num12++)
				{
					for (int num13 = min._TileY; num13 <= max._TileY; num13++)
					{
						FarmTileId farmTileId = new FarmTileId(new Int2(num12, num13));
						FarmTile tile = GetTile(farmTileId);
						// Footprint tiles outside the grid, or held by something else, are logged;
						// empty tiles are linked back to the building.
						if (tile == null)
						{
							Debug.LogError("Building set on invalid tiles!" + building.Definition.FullId + " " + farmTileId.WorldTile);
						}
						else if (tile.IsEmpty)
						{
							Debug.LogError("Building set on empty tiles! Fixing " + farmTileId);
							tile.SetContent(building.CreateTile(tile));
						}
						else if (!tile.Contents.IsBaseBuilding || (tile.Contents as BaseBuildingTileContents).BaseBuilding != building)
						{
							Debug.LogError("Building set on invalid tile content!" + building.Definition.FullId + " " + farmTileId.WorldTile);
						}
					}
				}
			}
			JArray jArray9 = json.GetValue(PROPERTY_VIEWED_ITEMS) as JArray;
			if (jArray9 != null)
			{
				for (int num14 = 0; num14 < jArray9.Count; num14++)
				{
					string value = jArray9[num14].Value<string>();
					if (!string.IsNullOrEmpty(value))
					{
						SetVisitedItem(ShopManager.GetItem(value));
					}
				}
			}
			// Each step runs for every save at or below its version, in ascending order. Example:
			// a version 60 save runs the 66, 81, 82, 83, 86, 91, 111 and 122 steps in turn.
			if (num <= 8)
			{
				UpgradeFromVersion8();
			}
			if (num <= 9)
			{
				UpgradeFromVersion9();
			}
			if (num <= 12)
			{
				UpgradeFromVersion12();
			}
			if (num <= 13)
			{
				UpgradeFromVersion13();
			}
			if (num <= 15)
			{
				UpgradeFromVersion15();
			}
			if (num <= 22)
			{
				UpgradeFromVersion22();
			}
			if (num <= 35)
			{
				UpgradeFromVersion35();
			}
			if (num <= 50)
			{
				UpgradeFromVersion50();
			}
			if (num <= 51)
			{
				UpgradeFromVersion51();
			}
			if (num <= 57)
			{
				UpgradeFromVersion57();
			}
			if (num <= 66)
			{
				UpgradeFromVersion66();
			}
			if (num <= 81)
			{
				UpgradeFromVersion81();
			}
			if (num <= 82)
			{
				UpgradeFromVersion82();
			}
			if (num <= 83)
			{
				UpgradeFromVersion83();
			}
			if (num <= 86)
			{
				UpgradeFromVersion86();
			}
			if (num <= 91)
			{
				UpgradeFromVersion91();
			}
			if (num <= 111)
			{
				UpgradeFromVersion111();
			}
			if (num <= 122)
			{
				UpgradeFromVersion122();
			}
			// A platform clock earlier than the saved date triggers ApplyCheatPenalty. A missing
			// date defaults to now, which gives neither a penalty nor offline time.
			long num15 = json.ParseLongAttribute(PROPERTY_SAVEDATE, PlatformInterface.Instance.CurrentTime.Ticks);
			if (PlatformInterface.Instance.CurrentTime.Ticks < num15)
			{
				ApplyCheatPenalty();
			}
			PostprocessLoad();
			// Offline time: DateTime ticks divided by 10,000,000 give seconds, one world tick
			// each, and negative spans count as 0. Example: two hours away gives 7200 ticks, or
			// 3600 at Half speed.
			long num16 = PlatformInterface.Instance.CurrentTime.Ticks;
			long num17 = num16 - num15;
			if (num17 < 0)
			{
				num17 = 0L;
			}
			uint num18 = (uint)(num17 / 10000000);
			if (num18 > 0)
			{
				// The header's SimulationSpeed scales the offline ticks, and Stop cancels them.
				switch (localHeader.SimulationSpeed)
				{
				case SimulationSpeeds.Half:
					num18 /= 2u;
					break;
				case SimulationSpeeds.Quarter:
					num18 /= 4u;
					break;
				case SimulationSpeeds.ThreeQuarters:
					num18 = num18 * 3 / 4;
					break;
				case SimulationSpeeds.Stop:
					num18 = 0u;
					break;
				case SimulationSpeeds.Normal:
				default:
					break;
				}
				Debug.Log("Time passed since last save: " + num18 + " ticks");
				// Ticks beyond 2592000 are added to worldTicks without simulation, and Tick
				// receives at most that cap.
				if (num18 >= 2592000u)
				{
					Debug.Log("Skipping simulation for " + (num18 - 2592000u) + " ticks");
					worldTicks += num18 - 2592000u;
					num18 = 2592000u;
				}
				Tick(num18);
				// After the step, the next season change is held to at most one season ahead, and
				// the reward and abandon bases are held no later than the current tick.
				nextSeasonChange = Math.Min(nextSeasonChange, worldTicks + 1020);
				lastDailyReward = Math.Min(lastDailyReward, worldTicks);
				lastAbandonedQuest = Math.Min(lastAbandonedQuest, worldTicks);
				CheckQuestProgress();
			}
			UpdateOwnerDLCs(localHeader.Manager);
			return true;
		}

		/// <summary>
		/// Rebuilt from the local FarmManager's ownership, which for a local farm belongs to its
		/// owner.
		/// </summary>
		private void UpdateOwnerDLCs(FarmManager manager)
		{
			ownerDLCs.Clear();
			foreach (DLC dLC in DLCManager.DLCList)
			{
				if (manager.OwnsDLC(dLC))
				{
					ownerDLCs.Add(dLC.Dlc);
				}
			}
		}

		/// <summary>
		/// Lowers the farm level and each item level by 5, to no lower than 1, and halves money;
		/// recipe levels are left as they are. Example: level 12 goes to 7 and level 4 to 1.
		/// </summary>
		private void ApplyCheatPenalty()
		{
			uint num;
			if (experience.Level > 5)
			{
				num = experience.Level - 5;
			}
			else
			{
				num = 1u;
			}
			experience.Reset(num);
			foreach (KeyValuePair<HarvestItemDefinition, Experience> item in itemExperience)
			{
				uint num2;
				if (item.Value.Level > 5)
				{
					num2 = item.Value.Level - 5;
				}
				else
				{
					num2 = 1u;
				}
				item.Value.Reset(num2);
			}
			money *= 0.5f;
		}

		/// <summary>
		/// Rebuilds boost levels from the loaded buildings.
		/// </summary>
		private void PostprocessLoad()
		{
			RefreshBoostBuildings();
		}

		/// <summary>
		/// Rebuilds every capacity from scratch: 20 per type, plus each Building's Storage list,
		/// plus StorageCapacity for every type from Storage buildings, or the building's
		/// ExtraStorage amount for ExtraStorage buildings. The old amounts are then added into the
		/// new storages, and the new list replaces the old one.
		/// </summary>
		private void RecalculateStorage()
		{
			List<FarmResourceStorage> list = new List<FarmResourceStorage>(17);
			for (int i = 0; i < 17; i++)
			{
				list.Add(new FarmResourceStorage((FarmResourceType)i, 0L, 20L));
			}
			foreach (BaseBuilding building in buildings)
			{
				if (!(building is Building building2))
				{
					continue;
				}
				foreach (FarmResource item in building2.Definition.Storage)
				{
					list[(int)item.Type].IncreaseMaxValue(item.Amount);
				}
				if (building2.Definition.Interaction == BuildingDefinition.BuildingInteractions.Storage)
				{
					for (FarmResourceType farmResourceType = FarmResourceType.Unused; (int)farmResourceType < 17; farmResourceType++)
					{
						list[(int)farmResourceType].IncreaseMaxValue(building2.Definition.StorageCapacity);
					}
				}
				else
				{
					if (building2.Definition.Interaction != BuildingDefinition.BuildingInteractions.ExtraStorage)
					{
						continue;
					}
					for (int j = 0; j < 17; j++)
					{
						list[j].IncreaseMaxValue(building2.ExtraStorage);
					}
				}
			}
			for (int k = 0; k < 17; k++)
			{
				list[k].IncreaseAmount(resources[k].Amount);
			}
			resources = list;
		}

		/// <summary>
		/// For saves of version 8 or lower, recomputes storage capacity.
		/// </summary>
		private void UpgradeFromVersion8()
		{
			Debug.Log("Upgrading farm from version 8");
			RecalculateStorage();
		}

		private void UpgradeFromVersion9()
		{
			Debug.Log("Upgrading farm from version 9");
			RecalculateStorage();
		}

		/// <summary>
		/// Handles one side of a new chunk. If that neighbour exists and is unlocked, and no
		/// UnlockChunk marker with rotation 1 already targets the new chunk, it tries to place a
		/// marker on the neighbour's edge that faces the new chunk.
		/// </summary>
		private void CheckUnlockBuildings(FarmChunk newChunk, GameMath.Direction direction, ref bool shouldUnlock)
		{
			Int2 @int = direction.DirectionToInt2();
			FarmChunk chunk = GetChunk(newChunk.ChunkPosition + @int);
			if (chunk == null || !chunk.IsUnlocked)
			{
				return;
			}
			bool flag = false;
			foreach (BaseBuilding building in buildings)
			{
				if (!(building is InternalBuilding internalBuilding))
				{
					continue;
				}
				if (internalBuilding.InternalType != InternalBuildingTypes.UnlockChunk)
				{
					continue;
				}

				// Only markers with rotation 1 count as already present.
				if (internalBuilding.Rotation != 1)
				{
					continue;
				}

				if (!(internalBuilding.TargetChunk == newChunk.ChunkPosition))
				{
					continue;
				}

				flag = true;
			}
			if (flag)
			{
				return;
			}
			// The marker may sit in the new chunk's area while it is still locked, so chunk lock
			// checks are bypassed for these placements.
			bypassChunkUnlock = true;
			InternalBuildingDefinition farmItem = ShopManager.GetFarmItem<InternalBuildingDefinition>("InternalBuildingUnlockChunk");
			bool flag2 = false;
			int num = 1;
			int num2;
			int num3;
			int orientation;
			bool flipXY;
			switch (direction)
			{
			case GameMath.Direction.TOP:
			case GameMath.Direction.BOTTOM:
				num2 = (direction == GameMath.Direction.BOTTOM) ? (GameGlobals.ChunkSize.y - 1) : 0;
				num3 = GameGlobals.ChunkSize.x - 1;
				flipXY = false;
				orientation = (direction == GameMath.Direction.TOP) ? 0 : 2;
				break;
			default:
				orientation = (direction == GameMath.Direction.LEFT) ? 1 : 3;
				num2 = (direction == GameMath.Direction.LEFT) ? (GameGlobals.ChunkSize.x - 1) : 0;
				num3 = GameGlobals.ChunkSize.y - 1;
				flipXY = true;
				break;
			}
			// Positions run from 1 to the edge length minus 2, skipping both corners; the first
			// position that fits takes the marker.
			for (int i = num; i < num3; i++)
			{
				Int2 chunkTile = ((!flipXY) ? new Int2(i, num2) : new Int2(num2, i));
				FarmTileId tileId = new FarmTileId(newChunk.ChunkPosition + @int, chunkTile);
				if (CanPlaceBuilding(farmItem, tileId, orientation, out _))
				{
					PlaceBuilding(farmItem, tileId, orientation, GetNextBuildingId(), out _);
					flag2 = true;
					break;
				}
			}
			bypassChunkUnlock = false;
			if (!flag2)
			{
				shouldUnlock = true;
			}
		}

		private void UpgradeFromVersion12()
		{
			Debug.Log("Upgrading farm from version 12");
			RecalculateStorage();
		}

		/// <summary>
		/// Copies each pond's recorded waited time, by pond id, to all its tiles; ponds with no
		/// record get 0 from TryGetValue.
		/// </summary>
		private void UpgradeFromVersion13()
		{
			Debug.Log("Upgrading farm from version 13");
			if (upgrade_v13_pondWaitedTime != null)
			{
				foreach (Pond pond in ponds)
				{
					upgrade_v13_pondWaitedTime.TryGetValue(pond.Id, out var value);
					foreach (PondContents tile in pond.Tiles)
					{
						tile.SetWaitedTime(value);
					}
				}
			}
		}

		/// <summary>
		/// Records a pond's waited time by id for UpgradeFromVersion13.
		/// </summary>
		public void Upgrade_V13_PondWaitedTime_Set(uint id, uint waitedTime)
		{
			if (upgrade_v13_pondWaitedTime == null)
			{
				upgrade_v13_pondWaitedTime = new Dictionary<uint, uint>();
			}
			upgrade_v13_pondWaitedTime[id] = waitedTime;
		}

		private void UpgradeFromVersion15()
		{
			Debug.Log("Upgrading farm from version 15");
			CheckNewQuests(experience.Level);
		}

		/// <summary>
		/// For quest items whose shop item is disabled, progress is fed their full required amount,
		/// with no player, so those items count as done. A copy of the list is iterated because
		/// completing a quest replaces it.
		/// </summary>
		private void UpgradeFromVersion22()
		{
			Debug.Log("Upgrading farm from version 22");
			List<Quest> list = new List<Quest>(activeQuests);
			foreach (Quest item in list)
			{
				foreach (Quest.QuestItem questItem in item.QuestItems)
				{
					if (!questItem.ShopItem.IsEnabled)
					{
						CheckQuestProgress(null, questItem.ShopItem, questItem.RequiredAmount);
					}
				}
			}
		}

		private void UpgradeFromVersion35()
		{
			Debug.Log("Upgrading farm from version 35");
			CheckNewQuests(experience.Level);
		}

		/// <summary>
		/// Greenhouses: footprint tiles inside an old 2x2 bound but outside the current
		/// definition's bound that still belong to the greenhouse are cleared to grass.
		/// </summary>
		private void UpgradeFromVersion50()
		{
			Debug.Log("Upgrading farm from version 50");
			foreach (BaseBuilding building in buildings)
			{
				if (!(building.Definition is BuildingDefinition))
				{
					continue;
				}
				if (building.Definition.FullId != "BuildingGreenhouse")
				{
					continue;
				}
				// The first call gives the old 2x2 area; the second gives the current footprint,
				// whose tiles are kept.
				GetBuildingBounds(new Int2(2, 2), building.TopLeftTile, building.Rotation, out var min, out var max);
				GetBuildingBounds(building.Definition, building.TopLeftTile, building.Rotation, out var min2, out var max2);
				for (int i = min._TileX; i <= max._TileX; i++)
				{
					for (int j = min._TileY; j <= max._TileY; j++)
					{
						FarmTileId farmTileId = new FarmTileId(new Int2(i, j));
						if (GameMath.Between(min2._TileX, max2._TileX, i) && GameMath.Between(min2._TileY, max2._TileY, j))
						{
							continue;
						}
						FarmTile tile = GetTile(farmTileId);
						if (tile == null)
						{
							// A missing tile or a tile owned by something else ends the whole
							// upgrade, not just this building.
							return;
						}
						if (!(tile.Contents is BaseBuildingTileContents))
						{
							return;
						}
						if ((tile.Contents as BaseBuildingTileContents).BaseBuilding == building)
						{
							tile.ClearContents();
							tile.SetGrass();
						}
						else
						{
							return;
						}
					}
				}
			}
		}

		private void UpgradeFromVersion51()
		{
			RecalculateStorage();
		}

		private void UpgradeFromVersion57()
		{
			RecalculateStorage();
		}

		/// <summary>
		/// Refunds farmhand buildings the medals they were overcharged: the price sum under the old
		/// 1.2 factor minus the sum under the definition's current factor. The definition of the
		/// last farmhand found is used for every count.
		/// </summary>
		private void UpgradeFromVersion66()
		{
			Debug.Log("Upgrading from Version 66");
			BuildingDefinition buildingDefinition = null;
			int num = 0;
			foreach (BaseBuilding building in buildings)
			{
				if (!(building is Building building2))
				{
					continue;
				}
				if (building2.Definition.Interaction != BuildingDefinition.BuildingInteractions.Farmhand)
				{
					continue;
				}
				buildingDefinition = building2.Definition;
				num++;
			}
			FarmMoney farmMoney = new FarmMoney();
			FarmMoney farmMoney2 = new FarmMoney();
			for (int i = 0; i < num; i++)
			{
				// Example: 2 farmhands sum the prices for counts 0 and 1 under each factor.
				farmMoney += GameGlobals.GetVariablePrice(buildingDefinition.Price, 1.2f, i);
				farmMoney2 += GameGlobals.GetVariablePrice(buildingDefinition.Price, buildingDefinition.VariablePriceItemCountFactor, i);
			}
			if (farmMoney2.Medals < farmMoney.Medals)
			{
				FarmMoney amount = (FarmMoney)(farmMoney - farmMoney2);
				Debug.Log("Recovered " + amount + " medals from farmhands");
				EarnMoney(amount, null);
			}
		}

		/// <summary>
		/// DecorationBarn decorations become BuildingBarn buildings at the same anchor and rotation
		/// with a new id; storage is then recomputed. Errors are logged and the rest of loading
		/// continues.
		/// </summary>
		private void UpgradeFromVersion81()
		{
			try
			{
				List<Decoration> list = new List<Decoration>();
				foreach (BaseBuilding building in buildings)
				{
					if (building.Definition.FullId == "DecorationBarn")
					{
						list.Add(building as Decoration);
					}
				}
				foreach (Decoration item in list)
				{
					RemoveBuilding(item);
					PlaceBuilding(ShopManager.GetFarmItem<BuildingDefinition>("BuildingBarn"), item.TopLeftTile, item.Rotation, nextBuildingId++, out _);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Error upgrading from v81: " + ex.Message);
			}
			RecalculateStorage();
		}

		/// <summary>
		/// Water tile decorations are removed and their anchor tile becomes a RoadWaterRoad road.
		/// </summary>
		private void UpgradeFromVersion82()
		{
			try
			{
				List<Decoration> list = new List<Decoration>();
				foreach (BaseBuilding building in buildings)
				{
					if (building.Definition.FullId == "DecorationWaterTile")
					{
						list.Add(building as Decoration);
					}
				}
				foreach (Decoration item in list)
				{
					RemoveBuilding(item);
					FarmTile tile = GetTile(item.TopLeftTile);
					tile.SetContent(new FarmRoad(ShopManager.GetFarmItem<RoadDefinition>("RoadWaterRoad"), tile));
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Error upgrading from v81: " + ex.Message);
			}
		}

		private void UpgradeFromVersion83()
		{
			try
			{
				List<Decoration> list = new List<Decoration>();
				foreach (BaseBuilding building in buildings)
				{
					if (building.Definition.FullId == "DecorationBarn")
					{
						list.Add(building as Decoration);
					}
				}
				foreach (Decoration item in list)
				{
					RemoveBuilding(item);
					PlaceBuilding(ShopManager.GetFarmItem<BuildingDefinition>("BuildingBarn"), item.TopLeftTile, item.Rotation, nextBuildingId++, out _);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Error upgrading from v81: " + ex.Message);
			}
			RecalculateStorage();
		}

		/// <summary>
		/// Splits ponds and animal fields into connected parts. Copies of the lists are iterated
		/// because splitting adds entries, and entries no longer present are skipped.
		/// </summary>
		private void UpgradeFromVersion86()
		{
			Debug.Log("Upgrading from Version 86");
			try
			{
				List<Pond> list = new List<Pond>(ponds);
				foreach (Pond item in list)
				{
					if (ponds.Contains(item))
					{
						CheckPondAdjacency(item);
					}
				}
				List<AnimalField> list2 = new List<AnimalField>(animalFields);
				foreach (AnimalField item2 in list2)
				{
					if (animalFields.Contains(item2))
					{
						CheckAnimalFieldAdjacency(item2);
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Error upgrading from v86: " + ex.Message);
			}
		}

		private void UpgradeFromVersion91()
		{
			Debug.Log("Upgrading from Version 89");
			RecalculateStorage();
		}

		/// <summary>
		/// Drops ponds and animal fields with no tiles; the index steps back after each removal.
		/// </summary>
		private void UpgradeFromVersion111()
		{
			Debug.Log("Upgrading from Version 111");
			for (int i = 0; i < ponds.Count; i++)
			{
				if (ponds[i].Tiles.Count == 0)
				{
					RemovePond(ponds[i--]);
				}
			}
			for (int j = 0; j < animalFields.Count; j++)
			{
				if (animalFields[j].Tiles.Count == 0)
				{
					RemoveAnimal(animalFields[j--]);
				}
			}
		}

		private void UpgradeFromVersion122()
		{
			Debug.Log("Upgrading from Version 122");
			RecalculateStorage();
		}

		/// <summary>
		/// Records a pond definition by id, read back through Upgrade_V17_PondDefinitions_Get.
		/// </summary>
		public void Upgrade_V17_PondDefinitions_Set(uint id, PondDefinition def)
		{
			if (upgrade_v17_pondDefinitions == null)
			{
				upgrade_v17_pondDefinitions = new Dictionary<uint, PondDefinition>();
			}
			upgrade_v17_pondDefinitions[id] = def;
		}

		public PondDefinition Upgrade_V17_PondDefinitions_Get(uint id)
		{
			if (upgrade_v17_pondDefinitions == null)
			{
				return null;
			}
			upgrade_v17_pondDefinitions.TryGetValue(id, out var value);
			return value;
		}

		/// <summary>
		/// With performWork, per-tile state-change notifications are held back while the farm is
		/// cleared, then StateChanged(false) runs once on every tile. A dry run computes the refund
		/// only.
		/// </summary>
		public bool EmptyFarm(PlayerScript player, bool performWork, out FarmMoney money, out FailedActionReason failReason)
		{
			if (performWork)
			{
				lock (this)
				{
					FarmTile.SupressStateChanges = true;
					bool result = _EmptyFarm(player, performWork, out money, out failReason);
					FarmTile.SupressStateChanges = false;
					Int2 @int = GameGlobals.FarmChunkSize * GameGlobals.ChunkSize;
					for (int i = 0; i < @int.x; i++)
					{
						for (int j = 0; j < @int.y; j++)
						{
							FarmTileId tileId = new FarmTileId(new Int2(i, j));
							FarmTile tile = GetTile(tileId);
							if (tile != null)
							{
								tile.StateChanged(false);
							}
						}
					}
					return result;
				}
			}
			return _EmptyFarm(player, performWork, out money, out failReason);
		}

		/// <summary>
		/// Farm owner only. Removes buildings (except houses, internal buildings, guest books and
		/// important buildings), fences, plowed and gravel floors, and crops, trees, animals,
		/// ponds, roads and flowers in unlocked chunks, adding up their prices as a refund. The
		/// money is paid at the end, and only when work is performed.
		/// </summary>
		private bool _EmptyFarm(PlayerScript player, bool performWork, out FarmMoney money, out FailedActionReason failReason)
		{
			money = new FarmMoney();
			if (!player.IsFarmOwner)
			{
				failReason = FailedActionReason.NotPermitted;
				return false;
			}
			List<BaseBuilding> list = new List<BaseBuilding>();
			// Buildings are kept when their anchor tile is missing or lies in a locked chunk.
			foreach (BaseBuilding building in buildings)
			{
				switch (building.Definition.Category)
				{
				case ShopItemType.House:
				case ShopItemType.InternalBuilding:
					continue;
				case ShopItemType.Decoration:
					if (!(building is Decoration decoration))
					{
						continue;
					}
					if (decoration.Definition.Interaction == DecorationDefinition.DecorationInteractionTypes.GuestBook)
					{
						continue;
					}
					break;
				case ShopItemType.Building:
					if (!(building is Building building2))
					{
						continue;
					}
					if (building2.Definition.IsImportantBuilding)
					{
						continue;
					}
					break;
				}
				FarmTile tile = GetTile(building.TopLeftTile);
				if (tile != null && tile.Chunk.IsUnlocked)
				{
					list.Add(building);
				}
			}
			// Tracks, per variable-priced definition, the count after each removal, so each copy
			// is refunded one price step lower. Example: 3 copies are refunded at the prices for
			// counts 2, 1 and 0.
			Dictionary<FarmItemDefinition, int> dictionary = new Dictionary<FarmItemDefinition, int>();
			foreach (BaseBuilding item in list)
			{
				FarmMoney farmMoney = item.Definition.Price;
				if (item.Definition.VariablePrice)
				{
					if (!dictionary.TryGetValue(item.Definition, out var value))
					{
						value = CheckItemCount(item.Definition);
					}
					// The first removal uses the current count minus one; later removals keep
					// counting down from the stored value.
					value--;
					farmMoney = GameGlobals.GetVariablePrice(item.Definition.Price, item.Definition.VariablePriceItemCountFactor, value);
					dictionary[item.Definition] = value;
				}
				money += farmMoney;
				if (!performWork)
				{
					continue;
				}
				RemoveBuilding(item);
				// Removing a Building gives back its storage capacity and, for boost buildings,
				// refreshes boost levels.
				if (item is Building)
				{
					Building building3 = item as Building;
					DecreaseResourceCapacity(building3.Definition.Storage);
					switch (building3.Definition.Interaction)
					{
					case BuildingDefinition.BuildingInteractions.Storage:
						DecreaseAllResourceCapacity(building3.Definition.StorageCapacity);
						break;
					case BuildingDefinition.BuildingInteractions.BoostIncome:
						RefreshBoostBuildings();
						break;
					case BuildingDefinition.BuildingInteractions.ExtraStorage:
						DecreaseAllResourceCapacity(building3.ExtraStorage);
						break;
					}
				}
			}
			Int2 int2 = GameGlobals.FarmChunkSize * GameGlobals.ChunkSize;
			for (int i = 0; i < int2.x; i++)
			{
				for (int j = 0; j < int2.y; j++)
				{
					FarmTileId farmTileId = new FarmTileId(new Int2(i, j));
					FarmTile tile2 = GetTile(farmTileId);
					// Each tile visits its left border and its top border.
					for (int k = 0; k < 2; k++)
					{
						FarmFence fence = GetFence(farmTileId, (k == 0) ? Border.Left : Border.Top);
						if (fence == null)
						{
							continue;
						}
						if (!fence.Chunk.IsUnlocked)
						{
							continue;
						}
						FarmMoney farmMoney2 = fence.Definition.Price;
						if (fence.Definition.VariablePrice)
						{
							if (!dictionary.TryGetValue(fence.Definition, out var value2))
							{
								value2 = CheckItemCount(fence.Definition);
							}
							value2--;
							farmMoney2 = GameGlobals.GetVariablePrice(fence.Definition.Price, fence.Definition.VariablePriceItemCountFactor, value2);
							dictionary[fence.Definition] = value2;
						}
						money += farmMoney2;
						if (performWork)
						{
							RemoveFence(fence);
						}
					}
					if (tile2 == null)
					{
						continue;
					}
					if (!tile2.Chunk.IsUnlocked)
					{
						continue;
					}
					// Plowed floors refund PlowPrice; gravel is reset to grass with no refund.
					if (tile2.IsEmpty)
					{
						if (tile2.Floor == FarmTileState.Plow)
						{
							money += GameGlobals.PlowPrice;
							if (performWork)
							{
								tile2.SetGrass();
							}
						}
						else if (tile2.Floor == FarmTileState.Gravel && performWork)
						{
							tile2.SetGrass();
						}
					}
					else
					{
						switch (tile2.Contents.Category)
						{
						case FarmTileContentsType.Crop:
						case FarmTileContentsType.Tree:
						case FarmTileContentsType.Animal:
						case FarmTileContentsType.Pond:
						case FarmTileContentsType.Road:
						case FarmTileContentsType.Flower:
						{
							FarmMoney farmMoney3 = tile2.Contents.ShopItemDefinition.Price;
							if (tile2.Contents.ShopItemDefinition.VariablePrice)
							{
								if (!dictionary.TryGetValue(tile2.Contents.ShopItemDefinition, out var value3))
								{
									value3 = CheckItemCount(tile2.Contents.ShopItemDefinition);
								}
								value3--;
								farmMoney3 = GameGlobals.GetVariablePrice(tile2.Contents.ShopItemDefinition.Price, tile2.Contents.ShopItemDefinition.VariablePriceItemCountFactor, value3);
								dictionary[tile2.Contents.ShopItemDefinition] = value3;
							}
							money += farmMoney3;
							if (performWork)
							{
								// Animal and pond tiles are detached from their group before the
								// tile is cleared.
								switch (tile2.Contents.Category)
								{
								case FarmTileContentsType.Animal:
								{
									AnimalFieldContents animalFieldContents = tile2.Contents as AnimalFieldContents;
									animalFieldContents.Field.RemoveTile(animalFieldContents, false);
									break;
								}
								case FarmTileContentsType.Pond:
								{
									PondContents pondContents = tile2.Contents as PondContents;
									pondContents.Pond.RemoveTile(pondContents, false);
									break;
								}
								}
								tile2.ClearContents();
								tile2.SetGrass();
							}
							break;
						}
						}
					}
				}
			}
			if (performWork)
			{
				EarnMoney(money, player);
			}
			failReason = FailedActionReason.None;
			return true;
		}

		/// <summary>
		/// Wraps a single resource in the shared tempResourceList before raising OnActionPerformed.
		/// </summary>
		public void ActionPerformed(Vector3 worldPosition, uint xp, FarmMoney money, FarmResource resource, bool decreaseResources = false)
		{
			tempResourceList.Clear();
			tempResourceList.Add(resource);
			if (this.OnActionPerformed != null)
			{
				this.OnActionPerformed(worldPosition, xp, money, tempResourceList, decreaseResources);
			}
		}

		public void ActionPerformed(Vector3 worldPosition, uint xp, FarmMoney money = default(FarmMoney), List<FarmResource> resources = null, bool decreaseResources = false)
		{
			if (this.OnActionPerformed != null)
			{
				this.OnActionPerformed(worldPosition, xp, money, resources, decreaseResources);
			}
		}

		public void HouseActionPerformed(HouseData houseData, Vector3 worldPosition, uint xp, FarmMoney money, FarmResource resource, bool decreaseResources = false)
		{
			tempResourceList.Clear();
			tempResourceList.Add(resource);
			if (this.OnHouseActionPerformed != null)
			{
				this.OnHouseActionPerformed(houseData, worldPosition, xp, money, tempResourceList, decreaseResources);
			}
		}

		public void HouseActionPerformed(HouseData houseData, Vector3 worldPosition, uint xp, FarmMoney money = default(FarmMoney), List<FarmResource> resources = null, bool decreaseResources = false)
		{
			if (this.OnHouseActionPerformed != null)
			{
				this.OnHouseActionPerformed(houseData, worldPosition, xp, money, resources, decreaseResources);
			}
		}

		public void PondHarvested(Pond pond, PlayerScript player, int tileCount)
		{
			if (this.OnPondHarvested != null)
			{
				this.OnPondHarvested(pond, player, tileCount);
			}
		}

		/// <summary>
		/// True for event items or event rewards tied to a seasonal event that is currently among
		/// FarmManager's active events.
		/// </summary>
		public bool ItemMustBeHarvestedByPlayer(HarvestItemDefinition harvestItem)
		{
			if ((harvestItem.IsEventItem || harvestItem.IsEventReward) && harvestItem.SeasonalEvent != SeasonalEvents.None)
			{
				bool flag = false;
				foreach (Logic.Events.EventProgress activeEvent in FarmManager.Instance.ActiveEvents)
				{
					if (activeEvent.Event.Event == harvestItem.SeasonalEvent)
					{
						flag = true;
					}
				}
				if (flag)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Any overlapping bit allows the action, so passing several flags passes when one of them
		/// is set.
		/// </summary>
		public bool IsSpecificActionAllowed(SpecificPermissionActions specificAction)
		{
			return (customPermissions & specificAction) != 0;
		}

		public void SetCustomPermissions(SpecificPermissionActions customPermissions)
		{
			this.customPermissions = customPermissions;
			if (this.OnCustomPermissionsChanged != null)
			{
				this.OnCustomPermissionsChanged(this.customPermissions);
			}
		}

		/// <summary>
		/// Custom-permission players are judged only by the custom flags when an action flag is
		/// given; everyone else, or a zero flag, falls back to the level comparison.
		/// </summary>
		public bool CheckPermissions(PlayerScript player, PlayerPermissions desiredLevel, SpecificPermissionActions specificAction, out FailedActionReason failReason)
		{
			if (player != null && player.Permissions == PlayerPermissions.Custom && specificAction != 0)
			{
				if (IsSpecificActionAllowed(specificAction))
				{
					failReason = FailedActionReason.None;
					return true;
				}
				failReason = FailedActionReason.NotPermitted;
				return false;
			}
			return CheckPermissions(player, desiredLevel, out failReason);
		}

		/// <summary>
		/// A null player is treated as having Plant level. Levels are compared by their enum order.
		/// </summary>
		public bool CheckPermissions(PlayerScript player, PlayerPermissions desiredLevel, out FailedActionReason failReason)
		{
			PlayerPermissions playerPermissions = ((player != null) ? player.Permissions : PlayerPermissions.Plant);
			if (playerPermissions >= desiredLevel)
			{
				failReason = FailedActionReason.None;
				return true;
			}
			failReason = FailedActionReason.NotPermitted;
			return false;
		}

		/// <summary>
		/// Non-crops fail with NotReady. Otherwise normal planting permission is tried first.
		/// Failing that, quest crops still needed and event crops planted by non-owners during
		/// their event fall back to Quests level or the PlantQuestCrops flag.
		/// </summary>
		public bool CheckPlantCropPermissions(PlayerScript player, FarmItemDefinition item, out FailedActionReason failReason)
		{
			if (!(item is CropDefinition))
			{
				failReason = FailedActionReason.NotReady;
				return false;
			}
			if (CheckPermissions(player, PlayerPermissions.Plant, SpecificPermissionActions.PlantCrops, out failReason))
			{
				return true;
			}
			bool flag = false;
			if (IsQuestItem(item, out var questItem))
			{
				// Remaining need is the required amount minus progress. Example: required 10 with
				// progress 6 leaves 4; with 3 already planted planting is allowed, with 4 it is
				// refused.
				uint num = questItem.RequiredAmount - questItem.Progress;
				int num2 = CheckItemCount(item);
				if (num2 < num)
				{
					flag = true;
				}
			}
			// Event crops qualify only while their seasonal event is active and only for a player
			// who is not the farm owner.
			if (item.IsEventItem && item.Category == ShopItemType.Crop && FarmManager.Instance.IsEventActive(item.SeasonalEvent) && player != null && !player.IsFarmOwner)
			{
				flag = true;
			}
			if (flag)
			{
				return CheckPermissions(player, PlayerPermissions.Quests, SpecificPermissionActions.PlantQuestCrops, out failReason);
			}
			return false;
		}

		/// <summary>
		/// Permission setters change only local farms; the getters return None for non-local farms.
		/// </summary>
		public void SetPermissions(PlayerPermissions friendsPermissions, PlayerPermissions publicPermissions)
		{
			if (IsLocal)
			{
				localHeader.SetPermissions(friendsPermissions, publicPermissions);
				if (this.OnPermissionsChanged != null)
				{
					this.OnPermissionsChanged();
				}
			}
		}

		public PlayerPermissions GetPermissionsForPlayer(IGamer gamer, out bool specific)
		{
			specific = false;
			if (IsLocal)
			{
				return localHeader.GetPermissionsForPlayer(gamer, out specific);
			}
			return PlayerPermissions.None;
		}

		public PlayerPermissions GetPermissionsForPlayer(IGamer gamer)
		{
			if (IsLocal)
			{
				return localHeader.GetPermissionsForPlayer(gamer);
			}
			return PlayerPermissions.None;
		}

		/// <summary>
		/// The slot overloads also raise OnPlayerPermissionsChanged with the player's resulting
		/// permissions.
		/// </summary>
		public void SetPermissionsForPlayer(IGamer gamer, byte slot, PlayerPermissions permissions)
		{
			if (IsLocal)
			{
				localHeader.SetUserPermissions(gamer, permissions);
				if (this.OnPlayerPermissionsChanged != null)
				{
					this.OnPlayerPermissionsChanged(slot, GetPermissionsForPlayer(gamer));
				}
			}
		}

		public void SetPermissionsForPlayer(IGamer gamer, PlayerPermissions permissions)
		{
			if (IsLocal)
			{
				localHeader.SetUserPermissions(gamer, permissions);
			}
		}

		public void ClearPermissionsForPlayer(IGamer gamer)
		{
			if (IsLocal)
			{
				localHeader.ClearUserPermissions(gamer);
			}
		}

		public void ClearPermissionsForPlayer(IGamer gamer, byte slot)
		{
			if (IsLocal)
			{
				localHeader.ClearUserPermissions(gamer);
				if (this.OnPlayerPermissionsChanged != null)
				{
					this.OnPlayerPermissionsChanged(slot, GetPermissionsForPlayer(gamer));
				}
			}
		}

		/// <summary>
		/// Fills fixed session property keys: 1 with the encoded farm level and progress (level 1
		/// with no progress when experience is null), 3 to 5 with reduced Coins, Bills and Medals,
		/// and 6 with the current season.
		/// </summary>
		public void FillSessionProperties(ISessionProperties properties)
		{
			if (properties == null)
			{
				return;
			}
			if (experience != null)
			{
				properties[1] = FarmHelper.EncodeExperience(experience.Level, experience.Progress);
			}
			else
			{
				properties[1] = FarmHelper.EncodeExperience(1u, 0f);
			}
			properties[3] = money.ToReducedInt(MoneyTypes.Coins);
			properties[4] = money.ToReducedInt(MoneyTypes.Bills);
			properties[5] = money.ToReducedInt(MoneyTypes.Medals);
			properties[6] = (int)currentSeason;
		}

		public event Action<PlayerScript> OnSuperHarvest;

		/// <summary>
		/// Only raises OnSuperHarvest for listeners.
		/// </summary>
		public void SuperHarvestPerformed(PlayerScript player)
		{
			if (this.OnSuperHarvest != null)
			{
				this.OnSuperHarvest(player);
			}
		}
	}
}
