/*
 * Holds the summary record of one locally saved farm: name, slot, level and progress, money, play
 * mode, sharing permissions, tutorial step, fuel, likes and save times. A new farm gets its header
 * from the public constructor, which fills starting values and then asks FarmData to set up the
 * farm. CreateRecovery, ParseXml and ParseJson instead build on the private constructor and assign
 * fields directly. ToJson writes the keys that ParseJson reads back. GetPermissionsForPlayer
 * decides a visitor's access from the owner check, per-user overrides, then friend or public
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Logic.Farm;
using Lorrevia.Game;
using Lorrevia.Utils;
using Lorrevia.Game.Network;
using UnityEngine;

using Newtonsoft.Json.Linq;

namespace Logic.Mode
{
	public class LocalFarmHeader : FarmHeader
	{
        #region storage

        private string name;
        private int slot;
        protected int likes;
        protected PlayMode playMode;
        protected float levelProgress;
        
		private FarmStyleDefinition farmStyle; 

		private FarmManager farmManager;

		private DateTime lastSave;
		private int version;
		private DateTime creationTime;

		private uint playerFuel;

		private Logic.Farm.FarmTutorial.TutorialSteps tutorialStep;

		/// <summary>
		/// The public and recovery paths assign this again. The parsers replace it with the stored
		/// value, or 4 when none is stored.
		/// </summary>
		protected SimulationSpeeds simulationSpeed = SimulationSpeeds.Normal;

		protected PlayerPermissions friendPermissions;

		protected PlayerPermissions publicPermissions;

		/// <summary>
		/// Per-visitor overrides keyed by the gamer's UniqueId. Each value keeps the serialized
		/// gamer next to the permission, and ToJson writes both out.
		/// </summary>
		private Dictionary<string, UserPermission> userPermissions = new Dictionary<string, UserPermission>();

        #endregion
        /// <summary>
        /// The playMode passed here can be replaced by Initialize, which runs afterwards and
        /// switches the farm to Public when the signed-in gamer can go online.
        /// </summary>
        public LocalFarmHeader(int slot, string name, PlayMode playMode, FarmManager farmManager, bool playTutorial, FarmStyleDefinition farmStyle)
		{
			this.slot = slot;
			this.farmManager = farmManager;
			this.name = name;
			this.playMode = playMode;
			this.farmStyle = farmStyle;
			// Choosing to play the tutorial starts at the first step; declining marks it skipped,
			// which TutorialInProgress treats the same as finished.
			this.tutorialStep = ((!playTutorial) ? Logic.Farm.FarmTutorial.TutorialSteps.TutorialSkipped : Logic.Farm.FarmTutorial.TutorialSteps.Step1_MoveAround);
			// Runs after the fields above are assigned, because it finishes by handing this header
			// to FarmData.InitializeFarm.
			this.Initialize(farmStyle);
		}
		
		/// <summary>
		/// Bare instance for the factory methods below. They assign fields themselves, and none of
		/// the starting values from Initialize are applied.
		/// </summary>
		private LocalFarmHeader(FarmManager farmManager)
		{
			this.farmManager = farmManager;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public int Slot
		{
			get
			{
				return this.slot;
			}
		}

		public int Likes
		{
			get
			{
				return this.likes;
			}
		}

		public PlayMode PlayMode
		{
			get
			{
				return this.playMode;
			}
		}

		public float LevelProgress
		{
			get
			{
				return this.levelProgress;
			}
		}

		public FarmStyleDefinition FarmStyle
		{
			get
			{
				return this.farmStyle;
			}
		}

		public bool IsOnline
		{
			get
			{
				return this.playMode == global::PlayMode.Private || this.playMode == global::PlayMode.Public;
			}
		}

		public override FarmhandSelection FarmhandSelection
		{
			get
			{
				// Read from the manager's main preset on every access; the header stores no
				// farmhand of its own.
				return this.farmManager.MainPreset.Farmhand;
			}
		}

		public FarmManager Manager
		{
			get
			{
				return this.farmManager;
			}
		}

		public DateTime LastSave
		{
			get
			{
				return this.lastSave;
			}
		}

		public int Version
		{
			get
			{
				return this.version;
			}
		}

		public DateTime CreationTime
		{
			get
			{
				return this.creationTime;
			}
		}

		public SimulationSpeeds SimulationSpeed
		{
			get
			{
				return this.simulationSpeed;
			}
			set
			{
				this.simulationSpeed = value;
			}
		}

		public uint PlayerFuel
		{
			get
			{
				return this.playerFuel;
			}
		}

		public Logic.Farm.FarmTutorial.TutorialSteps TutorialStep
		{
			get
			{
				return this.tutorialStep;
			}
		}

		public bool TutorialComplete
		{
			get
			{
				return this.tutorialStep == Logic.Farm.FarmTutorial.TutorialSteps.TutorialComplete;
			}
		}

		public bool TutorialInProgress
		{
			get
			{
				// Any other step counts as in progress, including Step1_MoveAround, which a new
				// farm that plays the tutorial starts on.
				return this.tutorialStep != Logic.Farm.FarmTutorial.TutorialSteps.TutorialComplete && this.tutorialStep != Logic.Farm.FarmTutorial.TutorialSteps.TutorialSkipped;
			}
		}

		public void SetTutorialStep(Logic.Farm.FarmTutorial.TutorialSteps tutorialStep)
		{
			this.tutorialStep = tutorialStep;
		}

        public PlayerPermissions FriendPermissions
		{
			get
			{
				return this.friendPermissions;
			}
		}

		public PlayerPermissions PublicPermissions
		{
			get
			{
				return this.publicPermissions;
			}
		}

		public Dictionary<string, UserPermission> UserPermissions
		{
			get
			{
				return this.userPermissions;
			}
		}

		public PlayerPermissions GetPermissionsForPlayer(IGamer gamer)
		{
			bool flag;
			return this.GetPermissionsForPlayer(gamer, out flag);
		}

		/// <summary>
		/// Resolves in a fixed order. The owner, meaning the signed-in gamer at the manager's
		/// player index, gets Full. Otherwise a per-user override wins and sets specific to true.
		/// Otherwise the owner's friends get FriendPermissions and everyone else gets
		/// PublicPermissions.
		/// </summary>
		public PlayerPermissions GetPermissionsForPlayer(IGamer gamer, out bool specific)
		{
			specific = false;
			ISignedInGamer gamer2 = PlatformInterface.Instance.GetGamer(this.farmManager.PlayerIndex);
			// Both operands are interface types, so == compares references: the owner is
			// recognised only when the same gamer object is passed in.
			if (gamer == gamer2)
			{
				return PlayerPermissions.Full;
			}
			UserPermission userPermission;
			if (this.userPermissions.TryGetValue(gamer.UniqueId, out userPermission))
			{
				specific = true;
				return userPermission.Permissions;
			}
			return (!gamer2.IsFriend(gamer)) ? this.PublicPermissions : this.FriendPermissions;
		}

		/// <summary>
		/// Leaves playMode unchanged; the three-argument overload below also sets it.
		/// </summary>
		public void SetPermissions(PlayerPermissions friendPermissions, PlayerPermissions publicPermissions)
		{
			this.friendPermissions = friendPermissions;
			this.publicPermissions = publicPermissions;
		}

		public void SetName(string name)
		{
			this.name = name;
		}

		public void SetPlayMode(PlayMode playMode)
		{
			this.playMode = playMode;
		}

		public void SetPermissions(PlayMode playMode, PlayerPermissions friendPermissions, PlayerPermissions publicPermissions)
		{
			this.playMode = playMode;
			this.friendPermissions = friendPermissions;
			this.publicPermissions = publicPermissions;
		}

		/// <summary>
		/// Adds or replaces the override for this gamer. The indexer overwrites an existing
		/// UniqueId entry instead of throwing. The stored data is the platform's WriteGamer output,
		/// which ToJson later saves.
		/// </summary>
		public void SetUserPermissions(IGamer gamer, PlayerPermissions permissions)
		{
			string gamerData = PlatformInterface.Instance.WriteGamer(gamer);
			this.userPermissions[gamer.UniqueId] = new UserPermission(gamerData, permissions);
		}

		/// <summary>
		/// Removing a gamer with no override leaves the dictionary unchanged.
		/// </summary>
		public void ClearUserPermissions(IGamer gamer)
		{
			this.userPermissions.Remove(gamer.UniqueId);
		}

		/// <summary>
		/// Fills fixed keys 1 to 6. Level and progress are packed into one value by
		/// EncodeExperience, public permissions go in as an int, the three money types are each
		/// reduced to an int, and key 6 is always 0. Friend and per-user permissions are not
		/// published.
		/// </summary>
		public void FillSessionProperties(ISessionProperties properties)
		{
			properties[1] = FarmHelper.EncodeExperience(this.level, this.levelProgress);
			properties[2] = (int)this.publicPermissions;
			properties[3] = this.money.ToReducedInt(MoneyTypes.Coins);
			properties[4] = this.money.ToReducedInt(MoneyTypes.Bills);
			properties[5] = this.money.ToReducedInt(MoneyTypes.Medals);
			properties[6] = 0;
		}

		/// <summary>
		/// Builds a header without Initialize, so FarmData.InitializeFarm is not called. farmStyle
		/// stays null, so ToJson omits "style", and the tutorial counts as finished. The version is
		/// 1 rather than the 126 that Initialize gives.
		/// </summary>
		public static LocalFarmHeader CreateRecovery(int slot, string name, PlayMode playMode, FarmManager manager)
		{
			LocalFarmHeader localFarmHeader = new LocalFarmHeader(manager);
			localFarmHeader.slot = slot;
			localFarmHeader.name = name;
			localFarmHeader.playMode = playMode;
			localFarmHeader.version = 1;
			localFarmHeader.simulationSpeed = SimulationSpeeds.Normal;
			localFarmHeader.money = new FarmMoney(2000u, 10u, 0u, 0u);
			// One chained assignment, so both fields hold exactly the same instant.
			localFarmHeader.lastSave = (localFarmHeader.creationTime = PlatformInterface.Instance.CurrentTime);
			localFarmHeader.tutorialStep = Logic.Farm.FarmTutorial.TutorialSteps.TutorialComplete;
			localFarmHeader.playerFuel = 0u;
			return localFarmHeader;
		}

		/// <summary>
		/// Stores the values as given and does not re-sort; the three-argument overload below adds
		/// the sort.
		/// </summary>
		public void SetLevel(uint level, float progress, FarmMoney money, DateTime saveDate, int version)
		{
			this.level = level;
			this.levelProgress = progress;
			this.money = money;
			this.version = version;
			this.lastSave = saveDate;
		}

		public void SetLevel(uint level, float progress, FarmMoney money)
		{
			// Stamps the current time and version 126, the same version Initialize gives new
			// farms, then calls Manager.SortFarms.
			this.SetLevel(level, progress, money, PlatformInterface.Instance.CurrentTime, 126);
			this.Manager.SortFarms();
		}

		public void SetPlayerFuel(uint fuel)
		{
			this.playerFuel = fuel;
		}

		private void Initialize(FarmStyleDefinition farmStyle)
		{
			this.level = 1U;
			this.likes = 0;
			this.playerFuel = 0u;
			this.version = 126;
			ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(FarmManager.Instance.PlayerIndex);
			// The farm becomes Public with Harvest for friends and public only when a gamer
			// exists, is signed in to the service, is allowed online sessions and a
			// NetworkInterface exists. Otherwise playMode and both permissions keep their earlier
			// values.
			if (gamer != null && gamer.IsSignedInToService && BaseGameInit.AllowOnlineSessions(gamer) && NetworkInterface.Instance != null)
			{
				this.playMode = global::PlayMode.Public;
				this.friendPermissions = PlayerPermissions.Harvest;
				this.publicPermissions = PlayerPermissions.Harvest;
			}
			this.simulationSpeed = SimulationSpeeds.Normal;
			this.money = new FarmMoney(2000u, 10u, 0u, 0u);
			// Creation and last-save times start as the same instant.
			this.lastSave = (this.creationTime = PlatformInterface.Instance.CurrentTime);
			// Called last, after every header field is set.
			FarmData.InitializeFarm(this, farmStyle);
		}

		public void Delete()
		{
			FarmData.DeleteFarm(this);
		}

		public override FarmData LoadFarm(Action<FarmData, bool> onFarmLoaded)
		{
			return FarmData.LoadFarm(this, onFarmLoaded);
		}

		/// <summary>
		/// Enums are stored as ints and DateTimes as tick counts. "style" is written only when a
		/// style is set; ParseJson otherwise falls back to FarmStyleDefault.
		/// </summary>
		public JObject ToJson()
		{
			JObject jObject = new JObject();
			jObject.Add("name", this.name);
			jObject.Add("version", this.version);
			jObject.Add("slot", this.slot);
			jObject.Add("level", this.level);
			jObject.SetFloatAttribute("levelProgress", this.levelProgress);
			if (this.farmStyle != null)
			{
				jObject.Add("style", this.farmStyle.FullId);
			}
			jObject.Add("money", this.money.ToJson());
			jObject.Add("playMode", (int)this.playMode);
			jObject.Add("friendPermissions", (int)this.friendPermissions);
			jObject.Add("publicPermissions", (int)this.publicPermissions);
			JArray jArray = new JArray();
			// Each override becomes an object with id (the dictionary key), data (the serialized
			// gamer) and level (the permission as an int), the same keys ParseJson reads.
			foreach (KeyValuePair<string, UserPermission> current in this.userPermissions)
			{
				JObject gamer = new JObject();
				gamer.Add("id", current.Key);
				gamer.Add("data", current.Value.GamerData);
				gamer.Add("level", (int)current.Value.Permissions);
				jArray.Add(gamer);
			}
			jObject.Add("UserPermissions", jArray);
			jObject.Add("simulationSpeed", (int)this.simulationSpeed);
			jObject.Add("tutorialStep", (int)this.tutorialStep);
			jObject.Add("fuel", this.playerFuel);
			jObject.Add("last_save", this.lastSave.Ticks);
			jObject.Add("creation_time", this.creationTime.Ticks);
			jObject.Add("likes", this.likes);
			return jObject;
		}

		/// <summary>
		/// Follows the same steps as ParseJson, but for an XML element. Permissions go through
		/// ParsePermissions with the manager's VersionBeingLoaded, so the same stored number can
		/// convert differently for different save versions.
		/// </summary>
		public static LocalFarmHeader ParseXml(XElement xe, FarmManager manager)
		{
			LocalFarmHeader localFarmHeader = new LocalFarmHeader(manager);
			localFarmHeader.name = XDocHelper.GetAttribute(xe, "name");
			localFarmHeader.version = XDocHelper.ParseIntAttribute(xe, "version");
			localFarmHeader.slot = XDocHelper.ParseIntAttribute(xe, "slot");
			localFarmHeader.level = XDocHelper.ParseUIntAttribute(xe, "level");
			localFarmHeader.levelProgress = XDocHelper.ParseFloatAttribute(xe, "levelProgress");
			// A missing attribute asks for FarmStyleDefault. A name the shop cannot resolve also
			// falls back to it.
			localFarmHeader.farmStyle = ShopManager.GetFarmStyle(XDocHelper.GetAttribute(xe, "style", "FarmStyleDefault"));
			if (localFarmHeader.farmStyle == null)
			{
				localFarmHeader.farmStyle = ShopManager.GetFarmStyle("FarmStyleDefault");
			}
			localFarmHeader.playMode = (PlayMode)XDocHelper.ParseIntAttribute(xe, "playMode");
			localFarmHeader.friendPermissions = PlayerPermissionsHelper.ParsePermissions(XDocHelper.ParseIntAttribute(xe, "friendPermissions"), manager.VersionBeingLoaded);
			localFarmHeader.publicPermissions = PlayerPermissionsHelper.ParsePermissions(XDocHelper.ParseIntAttribute(xe, "publicPermissions"), manager.VersionBeingLoaded);
			// Caps public permissions at numeric value 4 after conversion: a converted value of 6
			// becomes (PlayerPermissions)4. Friend permissions are not capped.
			localFarmHeader.publicPermissions = (PlayerPermissions)Math.Min((int)localFarmHeader.publicPermissions, 4);
			localFarmHeader.userPermissions.Clear();
			XElement xElement = xe.Element("UserPermissions");
			if (xElement != null)
			{
				foreach (XElement current in ((XContainer)xElement).Elements())
				{
					// A duplicate id makes Dictionary.Add throw. A missing data attribute reuses
					// the id, and a missing level uses the already capped public permissions, so
					// the cap must come before this loop.
					localFarmHeader.userPermissions.Add(XDocHelper.GetAttribute(current, "id"), new UserPermission(XDocHelper.GetAttribute(current, "data", XDocHelper.GetAttribute(current, "id")), PlayerPermissionsHelper.ParsePermissions(XDocHelper.ParseIntAttribute(current, "level", (int)localFarmHeader.publicPermissions), manager.VersionBeingLoaded)));
				}
			}
			// A missing simulationSpeed reads as 4 and a missing tutorialStep as 0.
			localFarmHeader.simulationSpeed = (SimulationSpeeds)XDocHelper.ParseIntAttribute(xe, "simulationSpeed", 4);
			localFarmHeader.tutorialStep = (Logic.Farm.FarmTutorial.TutorialSteps)XDocHelper.ParseIntAttribute(xe, "tutorialStep", 0);
			localFarmHeader.playerFuel = XDocHelper.ParseUIntAttribute(xe, "fuel");
			localFarmHeader.money = FarmMoney.FromXml(xe);
			localFarmHeader.lastSave = new DateTime(XDocHelper.ParseLongAttribute(xe, "last_save"));
			localFarmHeader.creationTime = new DateTime(XDocHelper.ParseLongAttribute(xe, "creation_time"));
			localFarmHeader.likes = XDocHelper.ParseIntAttribute(xe, "likes");
			return localFarmHeader;
		}

		/// <summary>
		/// Same steps as ParseXml with explicit defaults: an empty name and 0 for version, slot and
		/// level, so a header without "level" loads at level 0.
		/// </summary>
		public static LocalFarmHeader ParseJson(JObject json, FarmManager manager)
		{
			LocalFarmHeader localFarmHeader = new LocalFarmHeader(manager);
			localFarmHeader.name = json.GetAttribute("name", string.Empty);
			localFarmHeader.version = json.ParseIntAttribute("version", 0);
			localFarmHeader.slot = json.ParseIntAttribute("slot", 0);
			localFarmHeader.level = json.ParseUIntAttribute("level", 0u);
			localFarmHeader.levelProgress = json.ParseFloatAttribute("levelProgress", 0f);
			localFarmHeader.farmStyle = ShopManager.GetFarmStyle(json.GetAttribute("style", "FarmStyleDefault"));
			if (localFarmHeader.farmStyle == null)
			{
				localFarmHeader.farmStyle = ShopManager.GetFarmStyle("FarmStyleDefault");
			}
			localFarmHeader.playMode = (PlayMode)json.ParseIntAttribute("playMode", 0);
			localFarmHeader.friendPermissions = PlayerPermissionsHelper.ParsePermissions(json.ParseIntAttribute("friendPermissions", 0), manager.VersionBeingLoaded);
			localFarmHeader.publicPermissions = PlayerPermissionsHelper.ParsePermissions(json.ParseIntAttribute("publicPermissions", 0), manager.VersionBeingLoaded);
			// Same cap as in ParseXml, applied before the loop so entries without a level get the
			// capped value.
			localFarmHeader.publicPermissions = (PlayerPermissions)Math.Min((int)localFarmHeader.publicPermissions, 4);
			localFarmHeader.userPermissions.Clear();
			JArray jArray = json.GetValue("UserPermissions") as JArray;
			if (jArray != null)
			{
				for (int i = 0; i < jArray.Count; i++)
				{
					JObject gamer = jArray[i] as JObject;
					// A duplicate id makes Dictionary.Add throw. Missing data falls back to the
					// id, and a missing level falls back to the capped public permissions.
					localFarmHeader.userPermissions.Add(gamer.GetAttribute("id", string.Empty), new UserPermission(gamer.GetAttribute("data", gamer.GetAttribute("id", string.Empty)), PlayerPermissionsHelper.ParsePermissions(gamer.ParseIntAttribute("level", (int)localFarmHeader.publicPermissions), manager.VersionBeingLoaded)));
				}
			}
			localFarmHeader.simulationSpeed = (SimulationSpeeds)json.ParseIntAttribute("simulationSpeed", 4);
			localFarmHeader.tutorialStep = (Logic.Farm.FarmTutorial.TutorialSteps)json.ParseIntAttribute("tutorialStep", 0);
			localFarmHeader.playerFuel = json.ParseUIntAttribute("fuel", 0u);
			// Money sits in the nested "money" object that ToJson writes. When that object is
			// absent, default(FarmMoney) is stored instead.
			JObject jObject = json.GetValue("money") as JObject;
			if (jObject != null)
			{
				localFarmHeader.money = FarmMoney.FromJson(jObject);
			}
			else
			{
				localFarmHeader.money = default(FarmMoney);
			}
			// The ticks rebuild the exact DateTime that ToJson saved; a missing value gives 0
			// ticks, which is DateTime.MinValue.
			localFarmHeader.lastSave = new DateTime(json.ParseLongAttribute("last_save", 0L));
			localFarmHeader.creationTime = new DateTime(json.ParseLongAttribute("creation_time", 0L));
			localFarmHeader.likes = json.ParseIntAttribute("likes", 0);
			return localFarmHeader;
		}

		/// <summary>
		/// Pairs a serialized gamer with the permissions granted to them; only the constructor sets
		/// the fields.
		/// </summary>
		public class UserPermission
		{
			private string gamerData;
			private PlayerPermissions permissions;

			public UserPermission(string gamerData, PlayerPermissions permissions)
			{
				this.gamerData = gamerData;
				this.permissions = permissions;
			}
			public string GamerData
			{
				get
				{
					return this.gamerData;
				}
			}
			public PlayerPermissions Permissions
			{
				get
				{
					return this.permissions;
				}
			}
		}
	}
}
