/*
 * Loads and runs one game stage, then tears it down when the player leaves. Awake stores the
 * static instance and starts SetGameStage. That coroutine waits for the farm data to load, then
 * builds the farm, the players, the UI and the network link, marks the stage as loaded and raises
 * OnGameStart. After that the class keeps the player lists and forwards permission changes to the
 * network logic. It also pauses and resumes local players, either all together or one at a time
 * depending on unifiedBusy. It routes menu input to one gamepad until the panel stack shrinks back
 * to one panel, and keeps house views alive while they have visitors. ExitGame saves a local farm
 * and returns to the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Logic;
using Logic.Mode;
using Logic.Farm;
using Logic.Farm.Buildings;
using Config;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Utils;

//The game is initialized in this script by calling methods 
//to load all the elements: farm, players... 
//It also updates the UI, interacts with menus, saves the data...
public class StageScript : BaseStageScript {

	//FarmScript used for managing the farm
	private FarmScript farmScript;
	/// <summary>
	/// Null until LoadFarm runs during SetGameStage.
	/// </summary>
	public FarmScript FarmScript { get { return farmScript; } }

	/// <summary>
	/// Every local player, in the order LoadPlayer received them; index 0 gets the original
	/// split-screen HUD in LoadOthers.
	/// </summary>
	private List<LocalPlayerScript> localPlayers = new List<LocalPlayerScript>();
	/// <summary>
	/// Set only for the local selection marked IsMainPlayer, so HasLocalPlayer stays false before
	/// players load or if no selection is marked main.
	/// </summary>
	private LocalPlayerScript localPlayerScript;
	public LocalPlayerScript LocalPlayer { get { return localPlayerScript; } }
	public bool HasLocalPlayer { get { return localPlayerScript != null; } }

	public List<LocalPlayerScript> LocalPlayers { get { return localPlayers; } }

	/// <summary>
	/// One entry per house view currently built by ShowHouse, with a count of how many callers are
	/// showing it.
	/// </summary>
	private List<HouseInfo> houses = new List<HouseInfo>();
    
    /// <summary>
    /// Local and remote players alike; RemovePlayer takes entries out and destroys their objects.
    /// </summary>
    private List<PlayerScript> playerList = new List<PlayerScript>();
	public List<PlayerScript> Players { get { return playerList; } }

	/// <summary>
	/// Entries are added only on the host and are never removed; PlayerLeft just marks them as
	/// left.
	/// </summary>
	private List<RecentPlayer> recentPlayers = new List<RecentPlayer>();
	public List<RecentPlayer> RecentPlayers { get { return recentPlayers; } }

	//Stores farm data
	private FarmData farmData;
	public FarmData FarmData { get { return farmData; } }

	private bool isOnline;
	public bool IsOnline { get { return isOnline; } }
    
	/// <summary>
	/// Starts true and is replaced by the SplitScreenBigUI setting in LoadOthers; while true, Busy
	/// pauses every local player instead of one.
	/// </summary>
	private bool unifiedBusy = true;

	/// <summary>
	/// An offline game counts as host, so offline farmhands get the local behaviour.
	/// </summary>
	public bool IsHost {
		get {
			return !isOnline || MilkNetworkManager.singleton.IsHost;
		}
	}

	//Stores network logic script
	private FWFNetworkLogicBehaviour networkLogic;
	public FWFNetworkLogicBehaviour NetworkLogic { get { return networkLogic; } }
	/// <summary>
	/// Assigned in SetGameStage only when online; the permission handlers check for null so offline
	/// play skips network updates.
	/// </summary>
	public void SetNetworkLogic(FWFNetworkLogicBehaviour value) { networkLogic = value; }

	/// <summary>
	/// The int argument is the message id built in QuickChatReceived.
	/// </summary>
	public event Action<PlayerScript, int> OnQuickChatReceived;
	public event Action OnPlayersLoaded;
	public event Action<PlayerScript> OnPlayerAdded;
    public event Action<PlayerScript> OnPlayerRemoved;
	public event Action<Lorrevia.GamepadIndex?> OnPanelManagerGamepadIndexChange;
	public event Action OnStageFinished;
	public event Action<bool> OnPhotoMode;
	public event Action OnGameStart;
	public event Action<StageScript> OnDestroyed;
	public event Action OnTutorialComplete;
	public event Action OnSkipTutorial;

	//PhotoMode script
	private bool photoMode;
	public bool PhotoMode { get { return photoMode; } }
	private PhotoMode photoModeBehaviour;
	public PhotoMode PhotoModeBehaviour { get { return photoModeBehaviour; } }

	private static StageScript instance;
	public static StageScript Instance { get { return instance; } }

	private GameAnalytics analytics;
	public GameAnalytics Analytics { get { return analytics; } }

	protected override void Awake()
	{
		base.Awake();

		//Set stage instance
		instance = this;

		//Sets all the elements
		StartCoroutine(SetGameStage());
    }

	/// <summary>
	/// Set to true only after SetGameStage finishes loading without error.
	/// </summary>
	private bool loaded = false;
	public bool Loaded {
		get {
			return loaded;
		}
		set {
			loaded = value;
		}
	}

	//Game initialization
	private IEnumerator SetGameStage() {
		// Runs the load in stages, yielding frames while the farm data loads asynchronously; any
		// failure sends the game back to the main menu with the load error panel.
		if(!GameManager.TryGetCurrentRound(out FarmWithFriendsGameRound fwfGameRound)) {
			Debug.LogError("Game not properly set up!");
		}

		fwfGameRound.SetStage(this);
		isOnline = fwfGameRound.GameData.IsOnline;
		
		bool farmLoaded = false;
		bool farmError = false;
		Debug.Log("Load Farm Data - Frame: " + Time.frameCount);
		// The callback may run on a later frame, so it only sets flags that the loop below polls.
		farmData = fwfGameRound.StageParameters.Farm.LoadFarm((FarmData f, bool success) => {
			farmLoaded = true;
			farmError = !success;
		});

		// Subscribing right after LoadFarm returns, before the wait, means changes raised during
		// the load also reach the handlers.
		farmData.OnPlayerPermissionsChanged += FarmData_OnPlayerPermissionsChanged;
		farmData.OnPermissionsChanged += FarmData_OnPermissionsChanged;
		farmData.OnCustomPermissionsChanged += FarmData_OnCustomPermissionsChanged;
		FarmData.OnSaveError += FarmData_OnSaveError;

		yield return new WaitForEndOfFrame();

		//Wait until farm has loaded
		while(!farmLoaded) {
			yield return new WaitForEndOfFrame();
		}

		// A failed load leaves BaseState untouched and loaded false, and exits to the main menu.
		if(farmError) {
			FarmLoadError();
			yield break;
		}

		//Load level elements
		Debug.Log("Load Level - Frame: " + Time.frameCount);
		try {
			// Counts the local selections to size the split-screen slots; for example, two local
			// players and one network player give 2.
			int farmInitSlots = 0;
			foreach(PlayerSelection playerSelection in fwfGameRound.StageParameters.Players) {
				if(playerSelection.Type == PlayerSelection.PlayerType.Local) {
					farmInitSlots++;
				}
			}

			LoadFarm(farmInitSlots);

			// LoadPlayer can skip network selections, so playerList may hold fewer entries than
			// the selections.
			foreach(PlayerSelection player in fwfGameRound.StageParameters.Players) {
				LoadPlayer(player);
			}

			//Invoke OnPlayersLoaded
			if(OnPlayersLoaded != null) {
				OnPlayersLoaded();
			}

			LoadOthers();

			//If online then assign network logic
			if(IsOnline) {
				if(!MilkNetworkManager.singleton.IsHost) {
					SetNetworkLogic(MilkNetworkManager.singleton.LocalPlayer.GetComponent<FWFNetworkLogicBehaviour>());
				} else {
					SetNetworkLogic(MilkNetworkManager.singleton.ServerBehaviour.GetComponent<FWFNetworkLogicBehaviour>());
				}
			}
		} catch(Exception e) {
			Debug.LogError(e.Message + " " + e.StackTrace);
			FarmLoadError();
			yield break;
		}

		BaseState = BaseStageState.Playing;

		loaded = true;

		// Online, the network logic is told the game has loaded now, and InGameplay is delayed by
		// one frame.
		if(IsOnline) {
			fwfGameRound.GameData.NetworkLogic.GameLoaded();
			StartCoroutine(Coroutines.DelayOneFrame(() => {
				//Call "InGameplay" one frame later to workaround bug where after joining host hadn't yet registered us on the network
				if(fwfGameRound != null && fwfGameRound.GameData != null && fwfGameRound.GameData.NetworkLogic != null) {
					fwfGameRound.GameData.NetworkLogic.InGameplay(true);
				}
				if(MilkNetworkManager.singleton != null) {
					MilkNetworkManager.singleton.IsOnGameplay = true;
				}
			}, false));
		}

		// A local farm may offer a daily reward and a visited farm may show its welcome message.
		// Either dialog opens only if no other local player is busy, marks players busy with
		// Dialog, and resumes everyone at end of frame after it closes.
		if(farmData.IsLocal) {
			//Check if farm has reward to claim
			if(farmData.CheckRewards(out FarmMoney rewards) && CanOpenDialogs(LocalPlayer, out _)) {
				Busy(LocalPlayer, LocalPlayerScript.BusyStates.Dialog);
				PanelManager.Instance.ShowMessageBox(
					Localization.Get("WelcomeBack"),
					string.Format(Localization.Get("DailyReward{0}"), rewards.ToString()),
					b => {
						StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => {
							Instance.Resume();
						}));
					});
			}
		} else {
			if(farmData.WelcomeMessage.IsValid && CanOpenDialogs(LocalPlayer, out _)) {
				Busy(LocalPlayer, LocalPlayerScript.BusyStates.Dialog);
				PanelManager.Instance.ShowMessageBox(
					"UI/Game/WelcomeMessageDialog",
					Localization.Get("Welcome"),
					farmData.WelcomeMessage.GetText(),
					b => {
						StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => {
							Resume();
						}));
					});
			}
		}
		
		//Create the analytics
		analytics = new GameAnalytics();

        Debug.Log("Load Finished - Frame: " + Time.frameCount);

		
		if(OnGameStart != null) {
			OnGameStart();
		}

		SetRichPresence();
    }

	/// <summary>
	/// Does nothing when GameManager has no main player index.
	/// </summary>
	private void SetRichPresence() {
		if(!GameManager.MainPlayerIndex.HasValue) {
			return;
		}
		Lorrevia.Game.PlatformInterface.Instance.SetPresence(GameManager.MainPlayerIndex.Value, "Playing");
	}

	/// <summary>
	/// Returns silently when there is no panel manager, no main player, or another local player is
	/// busy. A true answer resumes play, and a false answer exits to the main menu without the save
	/// done by the public ExitGame.
	/// </summary>
	public void ShowFarmError() {
		if(PanelManager.Instance == null) { return; }
		if(localPlayerScript == null) { return; }

		if(CanOpenDialogs(LocalPlayer, out _)) {
			Busy(LocalPlayer, LocalPlayerScript.BusyStates.Dialog);
			ShowDialogPanel(LocalPlayer, Localization.Get("FarmSaveErrorTitle"), Localization.Get("FarmSaveErrorText"), true, (bool b) => {
				if(b) {
					StartCoroutine(Lorrevia.Utils.Coroutines.DelayUntilEndOfFrame(() => {
						Resume();
					}));
				} else {
					ExitGame(StageLoader.Sections.MainMenu, MenuScreenScript.MainMenuStartPanels.MainMenu);
				}
			});
		}
	}

	private void FarmData_OnSaveError(Exception obj) {
		ShowFarmError();
	}

	/// <summary>
	/// Applies a permission change to the player in that slot and sends the result to the network
	/// logic. Slots with no loaded player are ignored.
	/// </summary>
	private void FarmData_OnPlayerPermissionsChanged(byte slot, PlayerPermissions permissions) {
		var ps = GetPlayerFromSlot(slot);
		if(ps != null) {
			var before = ps.Permissions;
			ps.SetPermissions(permissions);

			if(networkLogic != null) {
				networkLogic.SetPermissions(ps.PlayerSlot, ps.Permissions);
			}
		}
	}

	/// <summary>
	/// Recomputes every player's permissions from the farm data by gamer and sends each result to
	/// the network logic when online.
	/// </summary>
	private void FarmData_OnPermissionsChanged() {
		foreach(var p in playerList) {
			p.SetPermissions(farmData.GetPermissionsForPlayer(p.PlayerSelection.Gamer));

			if(networkLogic != null) {
				networkLogic.SetPermissions(p.PlayerSlot, p.Permissions);
			}
		}
	}

	private void FarmData_OnCustomPermissionsChanged(SpecificPermissionActions customPermissions) {
		if(networkLogic != null) {
			networkLogic.SetCustomPermissions(customPermissions);
		}
	}

	/// <summary>
	/// Posts a chat line only for non-remote players whose permission value really changed; the
	/// localization key is built from the permission's name.
	/// </summary>
	public void PlayerPermissionsChanged(PlayerScript ps, PlayerPermissions before, PlayerPermissions current) {
		if(!ps.IsRemote && before != current) {
			MilkUIChat.PostMessage(string.Format(Localization.Get("Chat_PlayerPermissionsChanged"), Localization.Get("Permission" + current.ToString())), 1);
		}
	}

	/// <summary>
	/// Linear search that returns the first player in the slot, or null.
	/// </summary>
	public PlayerScript GetPlayerFromSlot(byte slot) {
		if(playerList == null) {
			return null;
		}

		foreach(PlayerScript ps in playerList) {
			if(ps != null) {
				if(ps.PlayerSlot == slot) {
					return ps;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// The HasValue check keeps players without a gamepad from matching.
	/// </summary>
	public LocalPlayerScript GetPlayerFromGamepadIndex(Lorrevia.GamepadIndex gamepadIndex) {
		if(localPlayers == null) {
			return null;
		}

		foreach(LocalPlayerScript ps in localPlayers) {
			if(ps != null) {
				var sel = ps.PlayerSelection;
				if(sel.GamepadIndex == gamepadIndex && sel.GamepadIndex.HasValue) {
					return ps;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Players without a gamer are skipped, and null is returned when no id matches.
	/// </summary>
	public PlayerScript GetPlayerFromUniqueId(string uniqueId) {
		if(playerList == null) {
			return null;
		}

		foreach(PlayerScript ps in playerList) {
			if(ps != null && ps.PlayerSelection.Gamer != null && ps.PlayerSelection.Gamer.UniqueId == uniqueId) {
				return ps;
			}
		}

		return null;
	}

	//Creates farm GameObject
	private void LoadFarm(int splitScreenSlots) {
		GameObject farmGameObject = new GameObject("Farm");
		FarmScript farmScript = farmGameObject.AddComponent<FarmScript>();
		farmScript.Initialize(farmData, splitScreenSlots);
		this.farmScript = farmScript;
	}

	//Spawns a player
	public void AddPlayer(PlayerSelection player) {
		LoadPlayer(player);
	}

	private void LoadPlayer(PlayerSelection player) {
		// Online, a network selection is dropped when the network manager has no player in that
		// slot.
		if(player.Type == PlayerSelection.PlayerType.Network && IsOnline && MilkNetworkManager.singleton.GetPlayerFromSlot(player.Slot) == null) {
			Debug.Log("Ignoring selection for player " + player.Gamertag + " because it's not present in the NetworkManager!");
			return;
		}

		// Any network selection is dropped when ShareDeviceFarm is off, whether or not the game is
		// online.
		if(!GameConfig.ShareDeviceFarm && player.Type == PlayerSelection.PlayerType.Network) {
			Debug.Log("Ignoring network player " + player.Gamertag + " because split-screen is disabled!");
			return;
		}

		GameObject playerGameObject = ShopManager.LoadResourceGameObject("base", "Player", "Characters/");
		PlayerScript playerScript = null;

		GameObject playerInstance = UnityEngine.Object.Instantiate(playerGameObject);

		//Add Player behaviour
		if(player.Type == PlayerSelection.PlayerType.Local) {
			playerScript = playerInstance.AddComponent<LocalPlayerScript>();
		} else {
			playerScript = playerInstance.AddComponent<RemotePlayerScript>();
		}

		//Set player position
		MilkThirdPersonController tpc = playerInstance.GetComponent<MilkThirdPersonController>();

		// Spawn rotations are stored in radians and converted to degrees, so π/2 becomes 90.
		// Selections without a spawn position use the farm's default start.
		if(player.SpawnInfo.HasPosition) {
			tpc.SetPosition(player.SpawnInfo.StartPosition, false);
			tpc.SetRotation(player.SpawnInfo.StartRotation * Mathf.Rad2Deg);
		} else {
			farmData.GetDefaultStartPosition(out Vector3 startPosition, out float startRotation);
			tpc.SetPosition(startPosition, false);
			tpc.SetRotation(startRotation * Mathf.Rad2Deg);
		}

		//If pet selected
		if(player.Avatar.PetSelection != null && !player.Avatar.PetSelection.Body.IsDefault) {
			GameObject petObj = ShopManager.LoadResourceGameObject("base", "Pet", "Pets/");

			GameObject petInstance = UnityEngine.Object.Instantiate(petObj);

			PetScript petScript = null;

			//Add pet behaviour
			if(player.Type == PlayerSelection.PlayerType.Local) {
				petScript = petInstance.AddComponent<LocalPetScript>();
			} else {
				petScript = petInstance.AddComponent<RemotePetScript>();
			}

			PetBody petBody = petInstance.GetComponent<PetBody>();
			petBody.SetPet(player.Avatar.PetSelection, true);

			// The pet is linked to its player before Respawn so that it respawns relative to that
			// player.
			petScript.Player = playerScript;
			petScript.Respawn();

			playerScript.SetPet(petScript);
		}

		playerInstance.GetComponent<CharacterBody>().SetAvatar(player.Avatar.Selection, true);

		playerInstance.GetComponent<VehicleBody>().SetVehicle(player.Avatar.VehicleSelection);

		playerScript.SetSelection(player);

		// Every local player joins localPlayers. A selection marked main also becomes Player and
		// LocalPlayer, and a later main selection would replace an earlier one.
		if(player.Type == PlayerSelection.PlayerType.Local) {
			localPlayers.Add(playerScript as LocalPlayerScript);
			if(((LocalPlayerSelection)player).IsMainPlayer) {
				Player = playerInstance;
				localPlayerScript = playerScript as LocalPlayerScript;
			}
		}

		// Network players are recorded as recent in FarmManager when the network manager has their
		// gamer. Only the host also keeps a RecentPlayer entry.
		if(player.Type == PlayerSelection.PlayerType.Network && MilkNetworkManager.singleton != null) {
			MilkNetworkPlayerBehaviour netPlayer = MilkNetworkManager.singleton.GetPlayerFromSlot(playerScript.PlayerSlot);
			if(netPlayer != null && netPlayer.HasGamer) {
				FarmManager.Instance.AddRecentPlayer(netPlayer.Gamer.UniqueId);
			}

			if(IsHost) {
				//Add recent player
				AddRecentPlayer(netPlayer);
			}
		}

		// The player joins playerList only after it is fully set up, so OnPlayerAdded listeners
		// see a complete player.
		playerList.Add(playerScript);

		if(OnPlayerAdded != null) {
			OnPlayerAdded(playerScript);
		}
	}

	private void AddRecentPlayer(MilkNetworkPlayerBehaviour mpb) {
		recentPlayers.Add(new RecentPlayer(mpb));
	}

	/// <summary>
	/// Searches from the newest entry and marks only the first entry with the same UniqueId that
	/// has not yet left, so a player who rejoins has each visit closed in turn.
	/// </summary>
	private void PlayerLeft(PlayerScript playerScript) {
		for(int i = recentPlayers.Count - 1; i >= 0; i--) {
			var recentPlayer = recentPlayers[i];
			if(recentPlayer.HasLeft) { continue; }
			if(recentPlayer.UniqueId != playerScript.PlayerSelection.Gamer.UniqueId) { continue; }

			recentPlayer.Leave();
			break;
		}
	}

	//Loads other elements needed for game such us the panel manager or the stage and player items for each device
	private void LoadOthers() {
		//Panel manager
		GameObject panelManager = Resources.Load<GameObject>("UI/PanelManager");
		GameObject panelGameObject = Instantiate(panelManager);
		panelGameObject.name = panelManager.name;

		//We do not load any UI if it's a dedicated server
		if(!GameInit.Instance.DedicatedServer) {
			//Stage items
			GameObject stageItemsResource = ShopManager.LoadResourceGameObject("base", "StageItems", string.Empty);
			Instantiate(stageItemsResource, transform);

			//Player items
			GameObject playerItemsResource = ShopManager.LoadResourceGameObject("base", "PlayerItems", string.Empty);
			// One PlayerItems object per local player, named after the player's slot.
			foreach(var player in localPlayers) {
				GameObject playerItemsGo = Instantiate(playerItemsResource, transform);
				playerItemsGo.name = "Player " + player.PlayerSlot;
				
				var itemBehaviour = playerItemsGo.GetComponent<LocalPlayerItemsBehaviour>();
				itemBehaviour.SetPlayer(player);
			}

			//Push HUD
			if(localPlayers.Count > 1) {
				GameObject hud = PanelManager.Instance.Push("UI/Game/GameHudSplitscreen");
				// Each local player has its own HUD parts and pad's disconnected panel.
				Transform playerHud = hud.GetComponentInChildren<SplitScreenGamepadDisconnectedPanel>().transform.parent;
				for(int i = 1; i < localPlayers.Count; i++) {
					foreach(HudOwner owner in Instantiate(playerHud, playerHud.parent).GetComponentsInChildren<HudOwner>()) {
						owner.SetPlayer(localPlayers[i]);
					}
				}
				foreach(HudOwner owner in playerHud.GetComponentsInChildren<HudOwner>()) {
					owner.SetPlayer(localPlayers[0]);
				}
			} else {
				PanelManager.Instance.Push("UI/Game/GameHud");
			}
        }

		unifiedBusy = GameConfig.GameConfigSection.SplitScreenBigUI;
	}
    
	/// <summary>
	/// Reports whether menu input is tied to one gamepad and, if so, which one.
	/// </summary>
	public bool IsForcingGamepadIndex(out Lorrevia.GamepadIndex forcedGamepadIndex) {
		forcedGamepadIndex = this.forcedGamepadIndex;
		return forcingGamepadIndex;
	}

	//Shows a dialog panel on the UI
	public void ShowDialogPanel(LocalPlayerScript player, string title, string text, bool delayInteraction, Action<bool> callback) {
		LocalPlayerSelection ls = player.PlayerSelection;
		if(ls.GamepadIndex.HasValue) {
			SetPanelManagerGamepadIndex(ls.GamepadIndex.Value);
		}
		PanelManager.Instance.ShowDialog(DefaultDialogPanel, title, text, delayInteraction, callback);
	}

	//Pushes a panel on the UI
	public GameObject PushPanel(string resourcePath, LocalPlayerScript player) {
		LocalPlayerSelection ls = player.PlayerSelection;
		if(ls.GamepadIndex.HasValue) {
			SetPanelManagerGamepadIndex(ls.GamepadIndex.Value);
		}
		return PanelManager.Instance.Push(resourcePath);
	}

	public GameObject PushPanel(GameObject panel, LocalPlayerScript player) {
		LocalPlayerSelection ls = player.PlayerSelection;
		if(ls.GamepadIndex.HasValue) {
			SetPanelManagerGamepadIndex(ls.GamepadIndex.Value);
		}
		return PanelManager.Instance.Push(panel);
	}

	public const string DefaultDialogPanel = "UI/Menu/DialogStage";

	/// <summary>
	/// The gamepad indices saved when forcing starts, restored by ClearPanelManagerGamepadIndex.
	/// </summary>
	List<Lorrevia.GamepadIndex> gamepadIndicesList = new List<Lorrevia.GamepadIndex>();
	Lorrevia.GamepadIndex forcedGamepadIndex;
	bool forcingGamepadIndex = false;
	/// <summary>
	/// Created on first use and kept for later forced panels.
	/// </summary>
	SplitScreenZoomer splitScreenZoomer;

	/// <summary>
	/// The first call while not forcing saves the current input indices, watches panel changes and
	/// sets forcing. If the pad belongs to a local player, it also parents panels to a full-screen
	/// zoomer under the canvas. Later calls only switch the index. Every call resets the menu input
	/// group and raises OnPanelManagerGamepadIndexChange.
	/// </summary>
	private void SetPanelManagerGamepadIndex(Lorrevia.GamepadIndex gamepadIndex) {
		if(!forcingGamepadIndex) {
			gamepadIndicesList.Clear();
			gamepadIndicesList.AddRange(InputManager.PlayerIndices);
			PanelManager.Instance.OnPanelChange += PanelManager_OnChange;

			forcedGamepadIndex = gamepadIndex;
			forcingGamepadIndex = true;

			// Passes whether the index's numeric value is non-negative.
			BaseGameInit.Instance.UpdateMenuSprites((int)gamepadIndex >= 0);
			var player = GetPlayerFromGamepadIndex(gamepadIndex);
			if(player != null) {
				if(splitScreenZoomer == null) {
					var go = new GameObject("SplitScreenZoom");
					go.transform.parent = PanelManager.Instance.Canvas.transform;
					var rt = go.AddComponent<RectTransform>();
					rt.localPosition = Vector3.zero;
					rt.localScale = Vector3.one;
					rt.anchorMax = Vector2.one;
					rt.anchorMin = Vector2.zero;
					rt.offsetMin = Vector2.zero;
					rt.offsetMax = Vector2.zero;
					splitScreenZoomer = go.AddComponent<SplitScreenZoomer>();
				}
				splitScreenZoomer.Refresh();
				PanelManager.Instance.PanelTransform = splitScreenZoomer.transform;
			}

			Localization.RefreshWidgets();
		}
		InputManager.SetIndex(gamepadIndex);
		InputManager.Instance.MenuGroup.Reset();
		InputManager.Instance.MenuGroup.Reset();

		if(OnPanelManagerGamepadIndexChange != null) {
			OnPanelManagerGamepadIndexChange(gamepadIndex);
		}
	}

	/// <summary>
	/// Undoes SetPanelManagerGamepadIndex: restores the saved indices, stops watching panel
	/// changes, detaches panels from the zoomer and raises the event with null.
	/// </summary>
	private void ClearPanelManagerGamepadIndex() {
		InputManager.SetIndices(gamepadIndicesList);
		PanelManager.Instance.OnPanelChange -= PanelManager_OnChange;
		PanelManager.Instance.PanelTransform = null;

		forcingGamepadIndex = false;
		BaseGameInit.Instance.UpdateMenuSprites(BaseGameInit.Instance.GamepadInput);
		Localization.RefreshWidgets();

		if(OnPanelManagerGamepadIndexChange != null) {
			OnPanelManagerGamepadIndexChange(null);
		}
	}

	/// <summary>
	/// Forcing ends once the panel stack is back to a single panel.
	/// </summary>
	private void PanelManager_OnChange(MilkPanel obj) {
		if(PanelManager.Instance.PanelStack.Count == 1 && forcingGamepadIndex) {
			ClearPanelManagerGamepadIndex();
		}
	}

	//Returns true if any player is in the house instance
	public bool IsHouseOccupied(HouseBuilding house) {
		for(int i = 0; i < playerList.Count; i++) {
			if(playerList[i] == null) { continue; }
			if(playerList[i].IsInHouse && ReferenceEquals(playerList[i].House, house)) {
				return true;
			} else if(playerList[i].State == PlayerScript.PlayerState.HouseTransition && ReferenceEquals(playerList[i].House, house)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// When busy is not unified, entering photo mode pauses every other local player and leaving it
	/// resumes them. The resume branch reads the stored behaviour before it is replaced below, so
	/// the order matters. In unified mode nobody is paused or resumed here.
	/// </summary>
	public void SetPhotoMode(bool value, PhotoMode photoModeBehaviour = null) {
		if(!unifiedBusy) {
			if(value) {
				if(photoModeBehaviour != null) {
					foreach(var player in localPlayers) {
						if(player != photoModeBehaviour.Player) {
							Busy(player, LocalPlayerScript.BusyStates.Pause);
						}
					}
				}
			} else {
				if(this.photoModeBehaviour != null) {
					foreach(var player in localPlayers) {
						if(player != this.photoModeBehaviour.Player) {
							player.Resume();
						}
					}
				}
			}
		}
		photoMode = value;
		this.photoModeBehaviour = photoModeBehaviour;
		
		if(OnPhotoMode != null) {
			OnPhotoMode(value);
		}
	}

	public void TutorialComplete() {
		if(OnTutorialComplete != null) {
			OnTutorialComplete();
		}
	}

	public void SkipTutorial() {
		if(OnSkipTutorial != null) {
			OnSkipTutorial();
		}
	}

	/// <summary>
	/// The host gets the local farmhand behaviour and clients get the remote one. Clothes come from
	/// the building's random value and the farm's farmhand selection. Placement adds an offset of
	/// length 0.5 in a random direction to the building position. Only an online host spawns the
	/// network view.
	/// </summary>
	public FarmhandScript LoadFarmhand(Building building) {
		//Farmhand behaiours
		GameObject farmhandGameObject = ShopManager.LoadResourceGameObject("base", "Farmhand", "Characters/");

		FarmhandClothesDefinition farmhandClothesDefinition = Resources.Load<FarmhandClothesDefinition>("FarmhandClothes");

		GameObject farmhandInstance = Instantiate(farmhandGameObject);
		FarmhandScript farmhandScript = null;
		// Add farmhand behaviour
		if(IsHost) {
			farmhandScript = farmhandInstance.AddComponent<LocalFarmhandScript>();
		} else {
			farmhandScript = farmhandInstance.AddComponent<RemoteFarmhandScript>();
		}

		CharacterBody farmhandCharacterBody = farmhandInstance.GetComponent<CharacterBody>();
		farmhandCharacterBody.SetAvatar(farmhandClothesDefinition.GetSelection(building.FarmhandRandom, farmData.FarmHeader.FarmhandSelection), true);
		farmhandScript.Building = building;

		farmhandInstance.transform.position = building.WorldPosition + GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), 0.5f));

		if(IsOnline && IsHost) {
			GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.SpawnFarmhandNetworkView(farmhandScript);
		}

		return farmhandScript;
	}

	/// <summary>
	/// Combines category and message as category*4+msg, so category 2, message 3 gives 11. Unknown
	/// slots are ignored.
	/// </summary>
	public void QuickChatReceived(byte slot, byte category, byte msg) {
		var ps = GetPlayerFromSlot(slot);
		if(ps != null && OnQuickChatReceived != null) {
			OnQuickChatReceived(ps, category * 4 + msg);
		}
	}

	/// <summary>
	/// Returns early once the stage is Disabled, so repeated calls do nothing. A local farm runs
	/// its tick check before it is saved, then the game goes to the main menu or the disconnected
	/// panel.
	/// </summary>
	public void ExitGame(bool disconnected = false) {
		if(BaseState == BaseStageState.Disabled) {
			return;
		}

		//Check tick and save
		if(farmScript != null && farmScript.FarmData != null && farmScript.FarmData.IsLocal) {
			farmScript.CheckTickBeforeExit();

			farmScript.FarmData.Save(false);
		}

		ExitGame(StageLoader.Sections.MainMenu, disconnected ? MenuScreenScript.MainMenuStartPanels.Disconnected : MenuScreenScript.MainMenuStartPanels.MainMenu);
	}

	/// <summary>
	/// Resets time scale in case the game was paused, stops the farm and any online session, saves
	/// config, raises OnStageFinished and disables the stage. Only then does it set the menu
	/// section and panel, release forced gamepad input and push the loading panel.
	/// </summary>
	private void ExitGame(StageLoader.Sections loadSection, MenuScreenScript.MainMenuStartPanels startPanel) {
		Debug.Log("Exiting Game");
		
		//Clear time scale just in case we are paused
		Time.timeScale = 1;

		//Stop farm rendering
		if(farmScript != null) {
			farmScript.Stop();
		}

		//Stop network logic
		if(IsOnline) {
			if(GameManager.TryGetGameData(out FarmWithFriendsGameData gameData)) {
				gameData.StopOnline();
			}
		}

		GameConfig.SaveConfig();

		if(OnStageFinished != null) {
			OnStageFinished();
		}

		Disable();

		//Store settings (after new stage is loaded because Update() can be called after this method)
		StageLoader.LoadSection = loadSection;
		MenuScreenScript.StartPanel = startPanel;

		GameObject audioListener = new GameObject();
		audioListener.AddComponent<AudioListener>();

		if(forcingGamepadIndex) {
			ClearPanelManagerGamepadIndex();
		}

		//Load menu
		if(PanelManager.Instance != null) {
			PanelManager.Instance.Push("UI/Menu/Loading");
		}
	}

	/// <summary>
	/// Skips saving and opens the main menu on the load error panel.
	/// </summary>
	public void FarmLoadError() {
		ExitGame(StageLoader.Sections.MainMenu, MenuScreenScript.MainMenuStartPanels.LoadError);
	}

	//Removes a player from the game
	public void RemovePlayer(byte slot) {
		Debug.Log("Removing player with slot: " + slot);

		var ps = GetPlayerFromSlot(slot);
		if(ps != null) {
			playerList.Remove(ps);

			PlayerLeft(ps);

			if(OnPlayerRemoved != null) {
				OnPlayerRemoved(ps);
			}

			//Remove player
			Destroy(ps.gameObject);
		}
	}

	/// <summary>
	/// When the big-UI setting flips while input is forced to a busy player, the other local
	/// players follow. Switching to unified copies that player's busy state to them, for example
	/// Dialog, and switching away resumes them.
	/// </summary>
	private void OnSettingsChanged() {
		bool prevUnifiedBusy = unifiedBusy;
		unifiedBusy = GameConfig.GameConfigSection.SplitScreenBigUI;

		if(prevUnifiedBusy != unifiedBusy && IsForcingGamepadIndex(out Lorrevia.GamepadIndex forced)) {
			var player = GetPlayerFromGamepadIndex(forced);
			if(!player.IsBusy) {
				return;
			}
			var prevState = player.BusyState;

			for(int i = 0; i < localPlayers.Count; i++) {
				if(localPlayers[i] == player) {
					continue;
				}
				if(unifiedBusy) {
					localPlayers[i].Busy(prevState);
				} else {
					localPlayers[i].Resume();
				}
			}
		}
	}

	/// <summary>
	/// Fails with CantOpenUI when any other local player is busy; the asking player's own state is
	/// ignored.
	/// </summary>
	public bool CanOpenDialogs(LocalPlayerScript player, out FailedActionReason failReason) {
		for(int i = 0; i < localPlayers.Count; i++) {
			LocalPlayerScript p = localPlayers[i];
			if(p != player) {
				if(p.IsBusy) {
					failReason = FailedActionReason.CantOpenUI;
					return false;
				}
			}
		}
		failReason = FailedActionReason.None;
		return true;
	}

	/// <summary>
	/// In unified mode every local player gets the state; otherwise only the given player does.
	/// </summary>
	public void Busy(LocalPlayerScript localPlayer, LocalPlayerScript.BusyStates busyState) {
		if(unifiedBusy) {
			for(int i = 0; i < localPlayers.Count; i++) {
				LocalPlayerScript p = localPlayers[i];
				if(p != null) {
					p.Busy(busyState);
				}
			}
		} else {
			localPlayer.Busy(busyState);
		}
	}

	/// <summary>
	/// Marks players busy with Pause and always returns false.
	/// </summary>
	public override bool Pause() {
		Busy(LocalPlayer, LocalPlayerScript.BusyStates.Pause);
		return false;
	}

	/// <summary>
	/// Resumes every local player whether or not busy is unified.
	/// </summary>
	public void Resume() {
		for(int i = 0; i < localPlayers.Count; i++) {
			LocalPlayerScript p = localPlayers[i];
			if(p != null) {
				p.Resume();
			}
		}
	}

	/// <summary>
	/// Reuses the view already showing this house's data and adds a visitor. Otherwise it builds a
	/// new view at the lowest free slot, starting at one visitor.
	/// </summary>
	public int ShowHouse(HouseBuilding house) {
		for(int i = 0; i < houses.Count; i++) {
			if(houses[i].View.House == house.HouseData) {
				houses[i].Visitors++;
				return houses[i].Slot;
			}
		}
		int slot = GetFreeHouseSlot();
		//Create HouseView
		GameObject go = new GameObject("House");
		go.transform.position = GameGlobals.House_BaseChunkPosition(slot);
		HouseDataView newHouse = go.AddComponent<HouseDataView>();
		houses.Add( new HouseInfo(house, newHouse, slot));
		newHouse.Initialize(house.HouseData, slot);
		return slot;
	}

	/// <summary>
	/// Returns 0 when the house has no view, which is also a valid slot number.
	/// </summary>
	public int GetHouseSlot(HouseBuilding house) {
		for(int i = 0; i < houses.Count; i++) {
			if(houses[i].View.House.Building == house) {
				return houses[i].Slot;
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns the smallest slot not in use; with slots 0, 1 and 3 taken it returns 2.
	/// </summary>
	private int GetFreeHouseSlot() {
		int slot = 0;
		while(true) {
			bool occupied = false;
			for(int i = 0; i < houses.Count; i++) {
				if(slot == houses[i].Slot) {
					occupied = true;
					break;
				}
			}
			if(occupied) {
				slot++;
			} else {
				return slot;
			}
		}
	}

	/// <summary>
	/// Drops one visitor from the matching entry and destroys its view and entry only when the
	/// count reaches zero.
	/// </summary>
	public void HideHouse(HouseBuilding house) {
		for(int i = 0; i < houses.Count; i++) {
			if(houses[i].House == house) {
				houses[i].Visitors--;
				if(houses[i].Visitors == 0) {
					Destroy(houses[i].View.gameObject);
					houses.RemoveAt(i);
					return;
				}
			}
		}
	}

	protected override void OnDestroy() {
		// OnDestroyed is raised before the base class cleanup runs.
		if(OnDestroyed != null) {
			OnDestroyed(this);
		}

		base.OnDestroy();
	}

	/// <summary>
	/// Tracks one shown house view, the slot its view was placed at and how many ShowHouse calls
	/// are still open for it.
	/// </summary>
	private class HouseInfo {
		public HouseBuilding House;
		public HouseDataView View;
		public int Visitors;
		public int Slot;

		public HouseInfo(HouseBuilding house, HouseDataView view, int slot) {
			this.House = house;
			this.Slot = slot;
			this.View = view;
			this.Visitors = 1;
		}
	}
}
