/*
 * Holds one player's save data in memory behind a single static instance and stores it as one JSON
 * document. Initialize replaces the instance and posts Load to the storage manager, which reads
 * the main file or else its backup and passes the result to FinishLoad; without a storage manager
 * FinishLoad runs at once with no data. Most changing methods call Save, which posts a write back
 * to the storage manager, where ToJson serializes the state under a lock on the manager. Event
 * progress is rebuilt from the events running now on each load, and a tier reached adds its reward
 * to the unlocked set that IsLockedEvent reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Logic.Events;
using Logic.Farm;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Storage;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Mode
{
    /// <summary>
    /// One player's saved state outside the farms themselves: the farm headers, presets, favourites,
    /// bans, recent players, visited and unlocked items, player experience and effort, and event
    /// progress. Kept in one JSON file of the player's storage; each farm is saved apart by FarmData.
    /// </summary>
    public class FarmManager
    {
        public const string PLAYER_SAVE_PATH = "Player.json";
        public const string PLAYER_BACKUP_PATH = "Player.bak";
        public const int MaxFarms = 10;
        public const int MaxPresets = 50;
        public const int MaxRecentPlayers = 50;
        /// <summary>
        /// Written into every save; VersionBeingLoaded reports a file's own version only while
        /// FinishLoad parses it.
        /// </summary>
        private const int Version = 126;

        /// <summary>
        /// Replaced on each Initialize, so a reference kept to an earlier manager keeps that
        /// manager's data.
        /// </summary>
        private static FarmManager instance;

        private readonly PlayerIndex playerIndex;
        private readonly List<LocalFarmHeader> farms = new List<LocalFarmHeader>();
        private readonly List<PlayerPreset> presetList = new List<PlayerPreset>();
        /// <summary>
        /// Index into presetList; FinishLoad clamps it into range after making sure the list has at
        /// least one preset.
        /// </summary>
        private int mainPresetIndex;
        private readonly List<string> favoriteUniqueIds = new List<string>();
        /// <summary>
        /// Only the keys matter: every value stored is true and only the keys are saved.
        /// </summary>
        private readonly Dictionary<string, bool> bannedPlayers = new Dictionary<string, bool>();
        private readonly List<string> recentPlayers = new List<string>();
        private readonly HashSet<string> visitedItems = new HashSet<string>();
        private readonly HashSet<string> unlockedItems = new HashSet<string>();
        private readonly List<EventProgress> activeEvents = new List<EventProgress>();
        private Experience playerExperience;
        private Effort playerEffort;
        private int versionBeingLoaded = Version;
        /// <summary>
        /// Volatile so that a thread polling Initialized sees the write made as the last step of
        /// FinishLoad.
        /// </summary>
        private volatile bool initialized;
        private bool dataCorrupted;

        private FarmManager(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
            // A new player's defaults; FinishLoad replaces both when the file has them, and effort
            // is always built on the current experience object.
            playerExperience = new Experience(GameGlobals.PlayerExperienceFunction, GameGlobals.PlayerLevelCap);
            playerEffort = new Effort(playerExperience);
        }

        public static FarmManager Instance => instance;

        public static bool HasInstance => instance != null;

        public event Action<EventProgress, List<EventProgress.EventTierProgress>> OnEventProgressChange;

        public PlayerIndex PlayerIndex => playerIndex;

        public bool Initialized => initialized;

        /// <summary>
        /// The player's file and its backup were there but neither could be read; the player
        /// goes on with new data.
        /// </summary>
        public bool DataCorrupted => dataCorrupted;

        public int VersionBeingLoaded => versionBeingLoaded;

        public List<LocalFarmHeader> Farms => farms;

        public List<PlayerPreset> PresetList => presetList;

        public int MainPresetIndex => mainPresetIndex;

        /// <summary>
        /// Valid only once loading has finished; before FinishLoad the list is empty and this
        /// indexer throws.
        /// </summary>
        public PlayerPreset MainPreset => presetList[mainPresetIndex];

        public List<string> FavoriteUniqueIds => favoriteUniqueIds;

        public Dictionary<string, bool> BannedPlayers => bannedPlayers;

        public List<string> RecentPlayers => recentPlayers;

        public Experience PlayerExperience => playerExperience;

        public Effort PlayerEffort => playerEffort;

        public List<EventProgress> ActiveEvents => activeEvents;

        /// <summary>
        /// Replaces the manager with one for this player and starts loading its file; Initialized
        /// turns true once the load has finished.
        /// </summary>
        public static void Initialize(PlayerIndex playerIndex)
        {
            // Assigned before loading starts, so Instance is non-null while Initialized is still
            // false.
            instance = new FarmManager(playerIndex);
            if (StorageManager.Instance == null)
            {
                // No storage: the manager finishes at once with defaults and a single empty
                // preset.
                instance.FinishLoad(null);
                return;
            }
            // Load does the reading; OnLoadComplete only acts when the posted work threw.
            StorageManager.Instance.Post(playerIndex, instance.Load, null, instance.OnLoadComplete);
        }

        public static string GetSlotPath(int slot, bool backup)
        {
            // For example slot 3 gives "Farm3.sav", or "Farm3.bak" for the backup.
            return "Farm" + slot + (backup ? ".bak" : ".sav");
        }

        #region Farms

        /// <summary>
        /// Takes the lowest free slot. The farm plays the tutorial when the Tutorial setting is on.
        /// </summary>
        public bool CreateFarm(string name, FarmStyleDefinition farmStyle, out LocalFarmHeader farm)
        {
            farm = null;
            // An empty name, a null style or a full list of 10 farms returns false with farm left
            // null.
            if (string.IsNullOrEmpty(name) || farmStyle == null || farms.Count >= MaxFarms)
            {
                return false;
            }
            farm = AddFarm(FreeSlot(), name, farmStyle, Config.GameConfig.GameConfigSection.ShowTutorial);
            return true;
        }

        public LocalFarmHeader GetOrCreateFarm(int slot)
        {
            // A missing slot is created on the spot, named for example "Farm 4" for slot 4, with
            // the default style and no tutorial; this also saves the player file.
            LocalFarmHeader farm = farms.Find(f => f.Slot == slot);
            return farm ?? AddFarm(slot, "Farm " + slot, ShopManager.GetDefaultFarmStyle(), false);
        }

        private LocalFarmHeader AddFarm(int slot, string name, FarmStyleDefinition farmStyle, bool playTutorial)
        {
            LocalFarmHeader farm = new LocalFarmHeader(slot, name, PlayMode.Local, this, playTutorial, farmStyle);
            farms.Add(farm);
            // Re-sorted and saved on each add, so Farms stays in save order and the new header is
            // persisted.
            SortFarms();
            Save();
            return farm;
        }

        private int FreeSlot()
        {
            // Lowest non-negative slot no farm uses: with slots 0, 1 and 3 taken this returns 2.
            int slot = 0;
            while (farms.Exists(f => f.Slot == slot))
            {
                slot++;
            }
            return slot;
        }

        public void DeleteFarm(LocalFarmHeader farm)
        {
            // The farm's own files are deleted first; the following Save writes the player file
            // without its header.
            farm.Delete();
            farms.Remove(farm);
            Save();
        }

        /// <summary>
        /// Most recently saved first, so the first farm is the one to continue.
        /// </summary>
        public void SortFarms()
        {
            // Compares b to a, giving descending order by LastSave.
            farms.Sort((a, b) => b.LastSave.CompareTo(a.LastSave));
        }

        #endregion

        #region Presets

        public void SetMainPreset(PlayerPreset preset)
        {
            // An unknown preset, or the one already main, changes nothing and skips the save.
            int index = presetList.IndexOf(preset);
            if (index >= 0 && index != mainPresetIndex)
            {
                mainPresetIndex = index;
                Save();
            }
        }

        /// <summary>
        /// A new preset starts as a copy of the main one.
        /// </summary>
        public bool CreatePlayerPreset(string name)
        {
            if (presetList.Count >= MaxPresets)
            {
                return false;
            }
            // Copies MainPreset, which the load guarantees exists.
            presetList.Add(new PlayerPreset(MainPreset, name));
            Save();
            return true;
        }

        #endregion

        #region Other players

        public bool IsFavorite(string uniqueId)
        {
            return favoriteUniqueIds.Contains(uniqueId);
        }

        public bool ContainsFavorite(string uniqueId)
        {
            return favoriteUniqueIds.Contains(uniqueId);
        }

        /// <summary>
        /// Only the id is kept; the gamertag is read again from the network when needed.
        /// </summary>
        public void ToggleFavorite(string uniqueId, string gamertag)
        {
            // Remove returns false when the id was absent, so the same call adds or removes.
            if (!favoriteUniqueIds.Remove(uniqueId))
            {
                favoriteUniqueIds.Add(uniqueId);
            }
            Save();
        }

        public void BanPlayer(IGamer gamer)
        {
            // The indexer makes a repeated ban keep a single entry.
            bannedPlayers[gamer.UniqueId] = true;
            Save();
        }

        public void ClearBannedPlayers()
        {
            bannedPlayers.Clear();
            Save();
        }

        /// <summary>
        /// Most recent first; an id met again moves to the front.
        /// </summary>
        public void AddRecentPlayer(string uniqueId)
        {
            // Removing first moves a repeated id to the front: [a, b, c] plus b gives [b, a, c];
            // anything past 50 is dropped. Not saved here, so the list reaches the file with the
            // next Save.
            recentPlayers.Remove(uniqueId);
            recentPlayers.Insert(0, uniqueId);
            if (recentPlayers.Count > MaxRecentPlayers)
            {
                recentPlayers.RemoveRange(MaxRecentPlayers, recentPlayers.Count - MaxRecentPlayers);
            }
        }

        #endregion

        #region Items, unlocks and DLC

        public bool IsItemVisited(ItemDefinition item)
        {
            return visitedItems.Contains(item.FullId);
        }

        public void SetVisitedItem(ItemDefinition item)
        {
            // Not saved here; kept with the next Save.
            visitedItems.Add(item.FullId);
        }

        /// <summary>
        /// With a farm, the DLCs of the farm's owner count too.
        /// </summary>
        public UnlockState IsUnlocked(CustomizationItemDefinition item, FarmData farm = null)
        {
            // Checks run in this order, so an item that needs a DLC and a higher level reports
            // Locked_DLC.
            if (item.IsDefault)
            {
                return UnlockState.Unlocked;
            }
            // With a farm its CheckDLC decides; without one only the local OwnsDLC does.
            if (item.RequiresDLC && !(farm != null ? farm.CheckDLC(item.RequiredDLC) : OwnsDLC(item.RequiredDLC)))
            {
                return UnlockState.Locked_DLC;
            }
            if (IsLockedEvent(item))
            {
                return UnlockState.Locked_Event;
            }
            if (playerExperience.Level < item.RequiredLevel)
            {
                return UnlockState.Locked_Level;
            }
            return UnlockState.Unlocked;
        }

        /// <summary>
        /// An event reward stays locked until its tier is reached; an event item is locked while
        /// its event is not running.
        /// </summary>
        public bool IsLockedEvent(ItemDefinition item)
        {
            if (item.IsEventReward)
            {
                // A reward depends only on having been unlocked, whether or not its event is still
                // running.
                return !unlockedItems.Contains(item.FullId);
            }
            // An item that is neither an event reward nor an event item is never event-locked.
            return item.IsEventItem && !IsEventActive(item.SeasonalEvent);
        }

        /// <summary>
        /// No DLC is sold here, so only the base game is owned.
        /// </summary>
        public bool OwnsDLC(GameDLCs dlc)
        {
            return dlc == GameDLCs.None;
        }

        public bool OwnsDLC(DLC dlc)
        {
            return OwnsDLC(dlc.Dlc);
        }

        public void TryPurchaseDLC(DLC dlc)
        {
            Debug.Log("DLC purchases are not available: " + dlc.FullId);
        }

        /// <summary>
        /// Drops the player five levels (to no less than level 1).
        /// </summary>
        public void ApplyCheatPenalty()
        {
            uint level = playerExperience.Level;
            // The new level goes to Reset: level 12 gives 7, while 6 and 5 both give 1 since only
            // levels above 5 subtract.
            playerExperience.Reset(level > 5 ? level - 5 : 1u);
            Save();
        }

        #endregion

        #region Events

        public bool IsEventActive(SeasonalEvents seasonalEvent)
        {
            // Running means the event is in activeEvents, which RefreshActiveEvents fills at load.
            return activeEvents.Exists(e => e.Event.Event == seasonalEvent);
        }

        /// <summary>
        /// Counts a harvest towards the tiers of the running events; a tier reached unlocks its
        /// reward.
        /// </summary>
        public void CheckEventProgress(HarvestItemDefinition item, uint amount)
        {
            foreach (EventProgress progress in activeEvents)
            {
                // AddItems returns the tiers this harvest changed; an event with none raises
                // nothing.
                List<EventProgress.EventTierProgress> updated = progress.AddItems(item, amount);
                if (updated.Count == 0)
                {
                    continue;
                }
                foreach (EventProgress.EventTierProgress tier in updated)
                {
                    // Tiers without a reward unlock nothing; the set makes a reward met twice
                    // harmless.
                    if (tier.Complete && tier.Tier.Reward != null)
                    {
                        unlockedItems.Add(tier.Tier.Reward.FullId);
                    }
                }
                // Raised once per changed event with its changed tiers; this method does not save.
                OnEventProgressChange?.Invoke(progress, updated);
            }
        }

        private void RefreshActiveEvents(JArray saved)
        {
            // Rebuilt from the event definitions at the current local time: events that have ended
            // drop out with their saved progress, and newly started ones begin fresh.
            activeEvents.Clear();
            foreach (EventDefinition definition in EventManager.Events)
            {
                if (definition.IsActive(DateTime.Now))
                {
                    activeEvents.Add(new EventProgress(definition));
                }
            }
            if (saved == null)
            {
                return;
            }
            foreach (JObject json in saved)
            {
                // Saved entries are matched by their "event" number; a missing number reads as -1,
                // and entries for events not running now find nothing and are skipped.
                EventProgress progress = activeEvents.Find(e => (int)e.Event.Event == json.ParseIntAttribute("event", -1));
                progress?.FromJson(json);
            }
        }

        #endregion

        #region Storage

        /// <summary>
        /// Writes the player file in the storage's own turn.
        /// </summary>
        public void Save(bool doBackup = true)
        {
            // Without a storage manager nothing is written.
            if (StorageManager.Instance != null)
            {
                // Posts the private overload below, which unboxes doBackup from the object
                // parameter.
                StorageManager.Instance.Post(playerIndex, Save, doBackup);
            }
        }

        private void Save(IPlayerStorageFile container, object parameters, Future<string> debugInfo)
        {
            Save(container, (bool)parameters, debugInfo);
        }

        public void Save(IPlayerStorageFile container, bool doBackup, Future<string> debugInfo)
        {
            if (container == null)
            {
                return;
            }
            string text;
            // Serializing under the same lock that Load holds around FinishLoad keeps a save from
            // reading half-loaded data; the file writes happen outside the lock.
            lock (this)
            {
                text = ToJson().ToString(Formatting.None);
            }
            // The same text goes to the main file and, unless doBackup is false, to the backup.
            WriteFile(container, PLAYER_SAVE_PATH, text);
            if (doBackup)
            {
                WriteFile(container, PLAYER_BACKUP_PATH, text);
            }
        }

        private static void WriteFile(IPlayerStorageFile container, string path, string text)
        {
            // FileMode.Create replaces any earlier contents of the file.
            using (Stream stream = container.OpenFile(path, FileMode.Create))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.Write(text);
            }
        }

        private void Load(IPlayerStorageFile container, object parameters, Future<string> debugInfo)
        {
            JObject json = null;
            // Tries the main file, then the backup; once one parses, the check below skips the
            // rest.
            foreach (string path in new[] { PLAYER_SAVE_PATH, PLAYER_BACKUP_PATH })
            {
                // A missing file is skipped without counting as corrupt.
                if (json != null || container == null || !container.FileExists(path))
                {
                    continue;
                }
                try
                {
                    using (Stream stream = container.OpenFile(path, FileMode.Open))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        json = JObject.Parse(reader.ReadToEnd());
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    // A failed read marks corruption but still lets the backup be tried.
                    dataCorrupted = true;
                }
            }
            lock (this)
            {
                // Cleared when a later file parsed, so the flag stays set only if every file
                // present failed: bad main with a good backup gives false, both bad gives true,
                // neither present gives false.
                dataCorrupted &= json == null;
                FinishLoad(json);
            }
        }

        private void OnLoadComplete(object parameters, Exception exception)
        {
            // Without an exception Load has already finished the manager, so nothing more is
            // needed.
            if (exception != null)
            {
                Debug.LogException(exception);
                FinishLoad(null);
            }
        }

        private JObject ToJson()
        {
            JObject json = new JObject();
            json.Add("version", Version);
            json.Add("mainPreset", mainPresetIndex);
            JArray presets = new JArray();
            presetList.ForEach(p => presets.Add(p.ToJson()));
            json.Add("presets", presets);
            JArray farmArray = new JArray();
            farms.ForEach(f => farmArray.Add(f.ToJson()));
            json.Add("farms", farmArray);
            json.Add("favorites", new JArray(favoriteUniqueIds));
            // Only the ids are written; loading marks each one banned again.
            json.Add("banned", new JArray(bannedPlayers.Keys));
            json.Add("recent", new JArray(recentPlayers));
            json.Add("visited", new JArray(visitedItems));
            json.Add("unlocked", new JArray(unlockedItems));
            json.Add("experience", playerExperience.ToJson());
            json.Add("effort", playerEffort.ToJson());
            JArray events = new JArray();
            activeEvents.ForEach(e => events.Add(e.ToJson()));
            json.Add("events", events);
            return json;
        }

        /// <summary>
        /// Fills the manager from the player file, or leaves it new when there is none; a player
        /// always has at least one preset.
        /// </summary>
        private void FinishLoad(JObject json)
        {
            // Runs first and even without a file, so the events running now are always listed.
            RefreshActiveEvents(json?.GetValue("events") as JArray);
            if (json != null)
            {
                // Visible through VersionBeingLoaded while the farms and presets below parse.
                versionBeingLoaded = json.ParseIntAttribute("version", Version);
                // Entries are appended, so this relies on the lists of a newly constructed manager
                // being empty.
                foreach (JObject farm in ArrayOf(json, "farms"))
                {
                    farms.Add(LocalFarmHeader.ParseJson(farm, this));
                }
                favoriteUniqueIds.AddRange(ArrayOf(json, "favorites").Values<string>());
                foreach (string id in ArrayOf(json, "banned").Values<string>())
                {
                    bannedPlayers[id] = true;
                }
                recentPlayers.AddRange(ArrayOf(json, "recent").Values<string>());
                visitedItems.UnionWith(ArrayOf(json, "visited").Values<string>());
                unlockedItems.UnionWith(ArrayOf(json, "unlocked").Values<string>());
                // A file without experience keeps the constructor's fresh one; effort is rebuilt
                // either way so it points at the experience in use.
                if (json.GetValue("experience") is JObject experience)
                {
                    playerExperience = Experience.FromJson(experience, GameGlobals.PlayerExperienceFunction, GameGlobals.PlayerLevelCap);
                }
                playerEffort = json.GetValue("effort") is JObject effort ? Effort.FromJson(effort, playerExperience) : new Effort(playerExperience);
                // Read last: a preset's parts are checked against the level, unlocks and events above.
                foreach (JObject preset in ArrayOf(json, "presets"))
                {
                    presetList.Add(PlayerPreset.ParseJson(preset));
                }
            }
            // Guarantees the preset that MainPreset and CreatePlayerPreset read.
            if (presetList.Count == 0)
            {
                presetList.Add(new PlayerPreset());
            }
            // Clamped into the list: a saved 7 with three presets becomes 2, and a missing or
            // negative value becomes 0.
            mainPresetIndex = Mathf.Clamp(json?.ParseIntAttribute("mainPreset", 0) ?? 0, 0, presetList.Count - 1);
            versionBeingLoaded = Version;
            // Saved order is not trusted; the farms are put back in LastSave order.
            SortFarms();
            // Set last, so Initialized turns true only once every field is filled.
            initialized = true;
        }

        private static JArray ArrayOf(JObject json, string name)
        {
            // A missing or non-array value yields an empty array, so the loops above simply run
            // zero times.
            return json.GetValue(name) as JArray ?? new JArray();
        }

        #endregion
    }
}
