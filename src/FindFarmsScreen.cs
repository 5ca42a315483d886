/*
 * Searches online for farm sessions that can be joined, lists them as buttons, and lets the player
 * join one, mark a host as favorite, or change the filters. Start launches DoFindGames, which
 * picks its search calls from findParameters and waits on each one. It then merges the results
 * into gamesFound, skipping repeated host gamertags, sorts them with CompareGames, and builds a
 * button per session through setButton and updateButton. findCoroutine is non-null while a search
 * runs, and Refresh and WaitForRefresh use it together with stopSearch so that two searches never
 * overlap. Selecting a button records the session for ActionFavorite, and clicking it calls
 * joinSession.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Xml.Serialization;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Utils;
using Lorrevia.WishAPI.Network;
using Lorrevia.WishAPI.Session;
using Newtonsoft.Json;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Assertions;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using UnityEngine.Scripting;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
				
public class FindFarmsScreen : MilkPanel
{
	// ------> GameObject references <------
	/// <summary>
	/// Model for the button to generate for found farms
	/// </summary>
	public GameObject ButtonPrefab;
	/// <summary>
	/// Object with some info (e.g. games found)
	/// </summary>
	public GameObject infoLabel;
	/// <summary>
	/// Mesh for info
	/// </summary>
	public TextMeshProUGUI infoLabelText;

	/// <summary>
	/// Typewriter effect on the info label, looked up in Awake. It is null when infoLabelText or
	/// the component is missing, so each use checks it first.
	/// </summary>
	TMProTypewriter typewriter;

	/// <summary>
	/// Parameters for how farms should be found
	/// </summary>
	private FindParameters findParameters = new FindParameters();

	/// <summary>
	/// When this and joinAttempt are both true, OnInteractable empties the list once the panel
	/// becomes interactable again.
	/// </summary>
	private bool EmptyOnJoin;

	/// <summary>
	/// Parent of the generated farm buttons. Awake finds it as the "Content" child of the
	/// UICenterOnSelected object.
	/// </summary>
	private Transform buttonRoot;

	private UICenterOnSelected centerOnSelectedRef;

	/// <summary>
	/// The running search. It is set before StartCoroutine and reset to null at each exit of
	/// DoFindGames, so null means no search is in progress.
	/// </summary>
	private IEnumerator findCoroutine;
	/// <summary>
	/// A pending WaitForRefresh. While it is non-null, Refresh will not queue another one.
	/// </summary>
	private IEnumerator waitCoroutine;
	/// <summary>
	/// Merged and sorted results of the last finished search. It is null while a search is running
	/// or after the list is cleared.
	/// </summary>
	private List<IAvailableSession> gamesFound;
	/// <summary>
	/// Set by WaitForRefresh so that DoFindGames gives up its search once the current network call
	/// returns.
	/// </summary>
	private bool stopSearch;

	
	/// <summary>
	/// Session of the most recently selected button, used by ActionFavorite. It is cleared whenever
	/// the list is rebuilt.
	/// </summary>
	private IAvailableSession selectedSession;
	private GameObject selectedButtonInstance;
	/// <summary>
	/// Set when joinSession accepts a session. OnInteractable reads it to decide whether to empty
	/// the list.
	/// </summary>
	private bool joinAttempt;
	/// <summary>
	/// Search options handed to the filter screen by reference, so edits made there reach the next
	/// DoFindGames run.
	/// </summary>
	public class FindParameters
	{
		public enum SearchFilters
		{
			All,
			Friends,
			RecentPlayers,
			Favorites,
			Count
		}
		
		public SearchFilters SearchFilter;
		
		public PlayerPermissions MinimumPermissions;
		
		public enum SortModes
		{
			PlayersDesc,
			PlayersAsc,
			LevelDesc,
			LevelAsc,
			Count
		}
		/// <summary>
		/// Read only by CompareGames, and only after favorite and friend ordering have tied.
		/// </summary>
		public SortModes SortMode;
		/// <summary>
		/// When not empty, DoFindGames searches by this name and ignores the filter and the
		/// permission condition. ActionShowFilter clears it.
		/// </summary>
		public string Name;
	}
	public override void Awake()
	{
		base.Awake();

		// allows to 'center' in sub-panel
		centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
		buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content").transform;

		// FarmManager is created for player one if needed, because searching, sorting and button
		// filling all read favorites and recent players from FarmManager.Instance.
		if (FarmManager.Instance == null)
		{
			FarmManager.Initialize(Lorrevia.PlayerIndex.One);
		}

		typewriter = infoLabelText != null
			? infoLabelText.gameObject.GetComponent<TMProTypewriter>()
			: null;
	}

	public override void Start()
	{
		base.Start();

		// Keeping the enumerator in findCoroutine lets Refresh see that a search is already
		// running.
		findCoroutine = DoFindGames();
		StartCoroutine(findCoroutine);
	}

	private IEnumerator DoFindGames()
	{
		// Old buttons and selections are cleared first, so the selection never points at a
		// destroyed button.
		stopSearch = false;
		buttonRoot.gameObject.DestroyChildren();
		gamesFound = null;
		selectedSession = null;
		selectedButtonInstance = null;

		infoLabel.SetActive(true);
		infoLabelText.text = Localization.Get("FindGames");
		infoLabelText.alpha = 1f;

		if (typewriter != null)
		{
			typewriter.Play();
		}

		List<ISignedInGamer> searchers = new List<ISignedInGamer>();

		ISignedInGamer localGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

		// One result slot per possible search call. AddResults skips any slot whose Value or
		// Sessions is null, so slots that were never filled add nothing.
		Future<IAvailableSessionCollection> result = new Future<IAvailableSessionCollection>();
		Future<IAvailableSessionCollection> result2 = new Future<IAvailableSessionCollection>();
		Future<IAvailableSessionCollection> result3 = new Future<IAvailableSessionCollection>();
		// If online sessions are not allowed for the local gamer, no search runs and the empty
		// results lead to the "NoGamesFound" message.
		if (BaseGameInit.AllowOnlineSessions(localGamer))
		{
			searchers.Add(localGamer);
			SessionFindProperties csfp = new SessionFindProperties();
			// Condition slot 0 requires the value 126, the same value joinSession demands of the
			// WISH_KEY property.
			csfp[0] = new FindCondition(126, FindCondition.Conditions.Equals);
			if (!string.IsNullOrEmpty(findParameters.Name))
			{
				yield return SteamNetworkInterface.Instance.FindByName(SessionType.Remotely, SearchRange.Online, searchers, csfp, findParameters.Name, result);
			}
			else
			{
				// Slot 2 keeps only sessions whose value is at least the chosen minimum
				// permissions.
				csfp[2] = new FindCondition((int)findParameters.MinimumPermissions, FindCondition.Conditions.GreaterThanEquals);
				switch (findParameters.SearchFilter)
				{

					case FindParameters.SearchFilters.All:

						// Without a party, All runs three searches: general sessions, friends'
						// sessions and favorites' sessions, each into its own slot. With a party,
						// one party search fills result.
						if (!MilkParty.HasParty)
						{
							yield return NetworkInterface.Instance.Find(SessionType.Remotely, SearchRange.Online, searchers, csfp, result);
							// After each awaited call stopSearch is checked, and findCoroutine is
							// cleared so that a waiting WaitForRefresh can start a new search.
							if (stopSearch)
							{
								findCoroutine = null;
								yield break;
							}
							if (stopSearch)
							{
								findCoroutine = null;
								yield break;
							}
							yield return NetworkInterface.Instance.FindFriends(searchers, csfp, result2);
							if (stopSearch)
							{
								findCoroutine = null;
								yield break;
							}
							yield return NetworkInterface.Instance.FindUsers(searchers, csfp, FarmManager.Instance.FavoriteUniqueIds, result3);
							if (stopSearch)
							{
								findCoroutine = null;
								yield break;
							}
						}
						else
						{
							yield return NetworkInterface.Instance.FindAsParty(SessionType.Remotely, SearchRange.Online, MilkParty.Instance.Party, csfp, result);
							if (stopSearch)
							{
								findCoroutine = null;
								yield break;
							}
						}
						break;

					case FindParameters.SearchFilters.Friends:

						yield return NetworkInterface.Instance.FindFriends(searchers, csfp, result);
						if (stopSearch)
						{
							findCoroutine = null;
							yield break;
						}
						break;

					case FindParameters.SearchFilters.RecentPlayers:

						// The network call is skipped when the list is empty. result then stays
						// unfilled and the "NoGamesFound" branch follows.
						if (FarmManager.Instance.RecentPlayers.Count > 0)
						{
							yield return NetworkInterface.Instance.FindUsers(searchers, csfp, FarmManager.Instance.RecentPlayers, result);
						}
						if (stopSearch)
						{
							findCoroutine = null;
							yield break;
						}
						break;

					case FindParameters.SearchFilters.Favorites:

						if (FarmManager.Instance.FavoriteUniqueIds.Count > 0)
						{
							yield return NetworkInterface.Instance.FindUsers(searchers, csfp, FarmManager.Instance.FavoriteUniqueIds, result);
						}
						if (stopSearch)
						{
							findCoroutine = null;
							yield break;
						}
						break;
				}
			}
		}

		// Merge order matters: a session in result wins over a session with the same host gamertag
		// in result2 or result3, because AddResults drops later duplicates.
		gamesFound = new List<IAvailableSession>();

		AddResults(gamesFound, result);
		AddResults(gamesFound, result2);
		AddResults(gamesFound, result3);
		gamesFound.Sort(CompareGames);

		int countGames = gamesFound.Count;
		// If the panel is not interactable, no buttons are made and the no-games message is shown,
		// even when sessions were found.
		if (Interactable && countGames > 0)
		{
			for (int c = 0; c < countGames; c++)
			{
				IAvailableSession session = gamesFound[c];
				setButton(session);
			}
			infoLabel.SetActive(false);

			if (Interactable)
			{
				// The first button is selected so gamepad navigation starts at the top, and then
				// centerOnSelectedRef picks up the new buttons.
				Transform t = buttonRoot.transform.GetChild(0);
				if (t != null)
				{
					UnityEngine.UI.Button b = t.GetComponent<Button>();
					b.Select();
				}

				centerOnSelectedRef.SetWidgets();
			}
		}
		else
		{
			infoLabelText.text = Localization.Get("NoGamesFound");
			infoLabelText.alpha = 1f;
			infoLabel.SetActive(true);

			if (typewriter != null)
			{
				typewriter.Reset();
			}
		}

		// Marks the search as finished so Refresh or WaitForRefresh can start another one.
		findCoroutine = null;
	}

	/// <summary>
	/// Appends one result's sessions, skipping any whose host gamertag is already in the list. For
	/// example, a list holding host "A" and a result with "A" and "B" gains only "B".
	/// </summary>
	private void AddResults(List<IAvailableSession> list, Future<IAvailableSessionCollection> result)
	{
		if (result.Value == null || result.Value.Sessions == null)
			return;
		
		foreach (IAvailableSession session in result.Value.Sessions)
		{
			bool valid = true;
			for (int x = 0; x < list.Count; x++)
			{
				if (list[x].HostGamertag == session.HostGamertag)
				{
					valid = false;
					break;
				}
			}

			if (valid) list.Add(session);
		}
	}

	/// <summary>
	/// Puts favorites first, then friends of the local gamer, then orders by SortMode; a negative
	/// result puts s1 first. For PlayersDesc with s1 at 3 players and s2 at 5, b=3 and a=5, so
	/// 5.CompareTo(3) is positive and s2 comes first.
	/// </summary>
	private int CompareGames(IAvailableSession s1, IAvailableSession s2)
	{
		bool aFavorite = false;
		bool bFavorite = false;
		bool aFriend = false;
		bool bFriend = false;

		if (s1.HostGamer != null && FarmManager.Instance.ContainsFavorite(s1.HostGamer.UniqueId))
		{
			aFavorite = true;
		}
		if (s2.HostGamer != null && FarmManager.Instance.ContainsFavorite(s2.HostGamer.UniqueId))
		{
			bFavorite = true;
		}
		if (aFavorite != bFavorite)
		{
			return aFavorite ? -1 : 1;
		}

		ISignedInGamer localGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

		if (s1.HostGamer != null && localGamer.IsFriend(s1.HostGamer))
		{
			aFriend = true;
		}
		if (s2.HostGamer != null && localGamer.IsFriend(s2.HostGamer))
		{
			bFriend = true;
		}
		if (aFriend != bFriend)
		{
			return aFriend ? -1 : 1;
		}
		
		// Descending modes swap a and b, so the same CompareTo gives the reverse order.
		int a, b;
		switch (findParameters.SortMode)
		{
			case FindParameters.SortModes.LevelAsc:
				FarmHelper.DecodeExperience(s1.SessionProperties[(int)SessionProperty.Experience].GetValueOrDefault(),
					out uint levelA, out float progressA);
				FarmHelper.DecodeExperience(s2.SessionProperties[(int)SessionProperty.Experience].GetValueOrDefault(),
					out uint levelB, out float progressB);
				a = (int)levelA;
				b = (int)levelB;
				break;
			case FindParameters.SortModes.LevelDesc:
				FarmHelper.DecodeExperience(s1.SessionProperties[(int)SessionProperty.Experience].GetValueOrDefault(),
					out levelA, out progressA);
				FarmHelper.DecodeExperience(s2.SessionProperties[(int)SessionProperty.Experience].GetValueOrDefault(),
					out levelB, out progressB);
				b = (int)levelA;
				a = (int)levelB;
				break;
			case FindParameters.SortModes.PlayersAsc:
				a = s1.CurrentGamerCount;
				b = s2.CurrentGamerCount;
				break;
			case FindParameters.SortModes.PlayersDesc:
			// default also covers Count and any other value not listed.
			default:
				b = s1.CurrentGamerCount;
				a = s2.CurrentGamerCount;
				break;
		}

		return a.CompareTo(b);
	}

	/// <summary>
	/// Creates a button under buttonRoot and fills it through updateButton. Its click is wired to
	/// joinSession and its selection to selectSession, both capturing this session and button.
	/// </summary>
	private void setButton(IAvailableSession farm)
	{
		GameObject buttonInstance = Instantiate(ButtonPrefab, buttonRoot);
		updateButton(buttonInstance, farm);

		UnityEngine.UI.Button button = buttonInstance.GetComponent<UnityEngine.UI.Button>();
		button.onClick.AddListener(() =>
		{
			joinSession(farm);
		});
		
		UISelectionNotifier selectionNotifier = button.gameObject.AddComponent<UISelectionNotifier>();
		selectionNotifier.OnSelection += () =>
		{
			selectSession(farm, buttonInstance);
		};
	}

	/// <summary>
	/// Fills the name, level, favorite tag, permissions, player count, ping, money and season of a
	/// button by finding child texts through their name suffix. ActionFavorite calls it again to
	/// redraw a button, and one StringBuilder is reused by setting Length to 0 before each field.
	/// </summary>
	private void updateButton(GameObject buttonInstance, IAvailableSession farm)
	{
		TextMeshProUGUI nameText = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Name");
		nameText.text = farm.HostGamertag;

		StringBuilder sb = new StringBuilder();

		FarmHelper.DecodeExperience(farm.SessionProperties[(int)SessionProperty.Experience].GetValueOrDefault(), out uint level, out float progress);
		sb.Append(Localization.GetSnippet("{Level}"));
		sb.Append(level);

		TextMeshProUGUI levelText = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Level");
		levelText.SetText(sb);

		nameText = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Favorite", true);
		// The favorite tag is hidden first, so an un-favorited host loses it when ActionFavorite
		// redraws the button.
		nameText.transform.parent.gameObject.SetActive(false);
		if (farm.HostGamer != null &&
			FarmManager.Instance.IsFavorite(farm.HostGamer.UniqueId))
		{
			nameText.text = Localization.GetSnippet("{Favorite}");
			nameText.transform.parent.gameObject.SetActive(true);
		}

		sb.Length = 0;

		PlayerPermissions permissions = (PlayerPermissions)farm.SessionProperties[(int)SessionProperty.Permissions].GetValueOrDefault();
		// The localization key is "Permission" followed by the enum value's name.
		string permissionText = Localization.Get("Permission" + permissions);

		sb.Append(permissionText);

		nameText = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Permissions");
		nameText.SetText(sb);

		sb.Length = 0;
		sb.Append(Localization.GetSnippet("{Local}"));
		sb.AppendNumber(farm.CurrentGamerCount);
		sb.Append('/');
		// The player count is shown against a fixed 16, as in "3/16" after the local snippet.
		sb.AppendNumber(16);

		nameText = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Players");
		nameText.SetText(sb);

		sb.Length = 0;
		if (farm.IsAverageRoundtripTimeAvailable)
		{
			// Scaled by 1000, rounded and capped at 999: 0.0424 becomes 42 and 1.5 becomes 999.
			int ping = Mathf.Min(999, (Mathf.RoundToInt(farm.AverageRoundtripTime * 1000)));

			sb.Append(FarmHelper.GetPingSnippet(ping));
			sb.AppendNumber(ping);
		}
		nameText = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Ping", true);
		nameText.SetText(sb);
		// With no round-trip time, sb stays empty and the ping row is hidden.
		nameText.transform.parent.gameObject.SetActive(sb.Length > 0);

		sb.Length = 0;
		var money = new FarmMoney(
			FarmMoney.FromReducedInt(farm.SessionProperties[(int)SessionProperty.Quota].GetValueOrDefault()),
			FarmMoney.FromReducedInt(farm.SessionProperties[(int)SessionProperty.ProfitCurrent].GetValueOrDefault()),
			FarmMoney.FromReducedInt(farm.SessionProperties[(int)SessionProperty.Profit].GetValueOrDefault()),
			0);
		money.ToString(sb, false);

		nameText = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Money");
		nameText.SetText(sb);

		Season season = (Season)farm.SessionProperties[(int)SessionProperty.Seasons].GetValueOrDefault();
		sb.Length = 0;

		nameText = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Season");
		// Season.None hides the whole season row.
		if (season != Season.None)
		{
			nameText.transform.parent.gameObject.SetActive(true);
			FarmHelper.FormatSeasons(season, sb);
			nameText.SetText(sb);
		}
		else
		{
			nameText.transform.parent.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Starts a new search only when none is running; otherwise the call does nothing.
	/// </summary>
	public void ActionRefresh()
	{
		Refresh(false);
	}

	/// <summary>
	/// Restart search
	/// </summary>
	/// <param name="enqueue">If TRUE, waits for a current search to finish</param>
	private void Refresh(bool enqueue)
	{
		// Starts a search at once when idle. If a search is running and enqueue is true, it queues
		// at most one WaitForRefresh; otherwise it does nothing.
		if (findCoroutine == null)
		{
			findCoroutine = DoFindGames();
			StartCoroutine(findCoroutine);
		}
		else if(enqueue && waitCoroutine == null)
		{
			waitCoroutine = WaitForRefresh();
			StartCoroutine(waitCoroutine);
		}
	}

	private IEnumerator WaitForRefresh()
	{
		// Asks the running search to stop at its next check, then polls each frame until
		// DoFindGames clears findCoroutine.
		stopSearch = true;
		while (findCoroutine != null)
		{
			yield return new WaitForEndOfFrame();
		}
		if (findCoroutine == null)
		{
			findCoroutine = DoFindGames();
			StartCoroutine(findCoroutine);
		}
		// Cleared so that Refresh can queue again.
		waitCoroutine = null;
	}

	/// <summary>
	/// Toggles the favorite state of the selected host and redraws that button. The list is not
	/// re-sorted.
	/// </summary>
	public void ActionFavorite()
	{
		if (selectedSession != null && selectedSession.HostGamer != null)
		{
			FarmManager.Instance.ToggleFavorite(selectedSession.HostGamer.UniqueId, selectedSession.HostGamer.Gamertag);
			updateButton(selectedButtonInstance, selectedSession);
		}
	}

	public void ActionShowFilter()
	{
		GameObject instance = PanelManager.Instance.Push("UI/Menu/FindFarmsFilter");
		FindFarmsFilterScreen Screen = instance.GetComponent<FindFarmsFilterScreen>();

		// The name is cleared so the next search uses the filters, which the filter screen edits
		// on this same object.
		findParameters.Name = null;
		Screen.FindParameters = findParameters;	
		// Closing the filter screen queues a refresh, stopping any search in progress.
		Screen.OnBack += Ffs_OnBack;
	}

	private void Ffs_OnBack()
	{
		Refresh(true);
	}

	/// <summary>
	/// A session is accepted if it is open, its WISH_KEY equals 126, and it is not in progress or
	/// allows joining in progress. If online play is restricted, a message is shown and the join is
	/// retried from its callback once it is allowed. Otherwise a game setup is started and the
	/// network status panel is given the session to join.
	/// </summary>
	private void joinSession(IAvailableSession session)
	{
		bool valid = 
			session.IsOpen &&
			session.SessionProperties[(int)SessionProperty.WISH_KEY] == 126 &&
			(session.AllowJoinInProgress || session.SessionState != SessionState.InProgress);

		if (valid)
		{
			// Set before the online check, so a restricted attempt also counts for OnInteractable.
			joinAttempt = true;

			ISignedInGamer player = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
			if (player != null && !BaseGameInit.AllowOnlineSessions(player))
			{
				GameInit.Instance.ShowOnlineRestrictionMessage(player.PlayerIndex, () =>
				{
					if (BaseGameInit.AllowOnlineSessions(player))
					{
						joinSession(session);
					}
				});
				
				return;
			}
			GameSetup setup = new FarmWithFriendsGameSetup(GameManager.MainPlayerIndex.Value);
			GameManager.SetSetup(setup);
			GameManager.StartGame();

			GameObject instance = PanelManager.Instance.Push("UI/Menu/NetworkStatus");
			NetworkMenuScript menuScript = instance.GetComponent<NetworkMenuScript>();
			menuScript.SetJoinGame(session);
		}
		else
		{
			Debug.Log("Session not joinable");
		}
	}

	protected override void OnInteractable(bool value)
	{
		// The list is cleared only when no search is running. If one is, joinAttempt stays set and
		// the check repeats on the next change.
		if (value && joinAttempt && EmptyOnJoin)
		{
			if (findCoroutine == null)
			{
				joinAttempt = false;
				buttonRoot.gameObject.DestroyChildren();
				gamesFound = null;
				selectedSession = null;
				selectedButtonInstance = null;

				infoLabel.SetActive(true);
				infoLabelText.text = Localization.Get("NoGamesFound");
				infoLabelText.alpha = 1f;
				infoLabel.SetActive(true);

				if (typewriter != null)
				{
					typewriter.Reset();
				}
			}
		}

		base.OnInteractable(value);
	}

	/// <summary>
	/// Keeps the session and button for ActionFavorite.
	/// </summary>
	private void selectSession(IAvailableSession session, GameObject buttonInstance)
	{
		selectedSession = session;
		selectedButtonInstance = buttonInstance;
	}
}
