/*
 * Keeps a scrolling list of buttons for the players in an online session. The list is rebuilt when
 * this component is enabled and when a player joins or leaves. Each button shows a PlayerDetails
 * row. Clicking one stores its index and pushes the player details panel for the network player in
 * that slot. Only one rebuild runs at a time, because each start stops the previous coroutine.
 */
using System.Collections;
using Lorrevia;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;

public class PlayerListUI : MonoBehaviour
{
	public GameObject ButtonPrefab;

	private GameObject buttonDelete;
	private Transform buttonRoot;
	private UICenterOnSelected centerOnSelectedRef;
	private int lastSelectIndex = 0;
	private PlayerScript selected;

	public void Awake()
	{
		centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
		buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content", false, false).transform;
	}

	void OnEnable()
	{
		StopAllCoroutines();

		StartCoroutine(updateButtons(lastSelectIndex));

		StageScript.Instance.OnPlayerRemoved += Instance_OnPlayerRefresh;
		StageScript.Instance.OnPlayerAdded += Instance_OnPlayerRefresh;
	}

	void OnDisable()
	{
		// The stage may already be gone when this is disabled, so it is checked before
		// unsubscribing.
		if (BaseStageScript.HasInstance)
		{
			StageScript.Instance.OnPlayerRemoved -= Instance_OnPlayerRefresh;
			StageScript.Instance.OnPlayerAdded -= Instance_OnPlayerRefresh;
		}
	}

	private void Instance_OnPlayerRefresh(PlayerScript obj)
	{
		StopAllCoroutines();

		StartCoroutine(updateButtons(lastSelectIndex));
	}

	IEnumerator updateButtons(int selectIndex = 0)
	{
		// Unity defers object destruction to the end of the frame, so the wait after clearing
		// keeps old buttons out of the childCount read below.
		yield return null;

		buttonRoot.gameObject.DestroyChildren();

		yield return null;

		if (BaseStageScript.HasInstance && StageScript.Instance.IsOnline)
		{
			selectIndex = Mathf.Clamp(selectIndex, 0, Logic.Mode.FarmManager.Instance.Farms.Count - 1);

			var players = StageScript.Instance.Players;
			if (players.Count > 0)
			{
				for (int i = 0; i < players.Count; ++i)
				{
					var p = players[i];
					setButton(i, p);
				}

				// The navigation list takes every child of the root in order, so it matches the
				// buttons created above.
				var selectables = new Selectable[buttonRoot.childCount];
				for (int i = 0; i < selectables.Length; ++i)
				{
					selectables[i] = buttonRoot.GetChild(i).GetComponent<Button>();
				}

				centerOnSelectedRef.SetWidgets(selectables);
			}
		}
	}

	private void selectPlayer(PlayerScript player)
	{
		selected = player;
	}

	private void setButton(int index, PlayerScript player)
	{
		var buttonHolder = Instantiate(ButtonPrefab, buttonRoot);
		var details = buttonHolder.GetComponent<PlayerDetails>();
		details.SetPlayer(player);

		var button = buttonHolder.GetComponent<Button>();
		button.onClick.AddListener(() =>
		{
			lastSelectIndex = index;
			openPlayer(player);
		});

		var selectNotifier = button.gameObject.AddComponent<UISelectionNotifier>();
		selectNotifier.OnSelection += () => { selectPlayer(player); };
	}

	private void openPlayer(PlayerScript player)
	{
		if(player == null)
		{
			return;
		}

		var menu = PanelManager.Instance.Push("UI/Game/PlayerDetails");
		var details = menu.GetComponent<PlayerDetailsMenu>();
		details.SetPlayer(MilkNetworkManager.singleton.GetPlayerFromSlot(player.PlayerSlot));
	}
}
