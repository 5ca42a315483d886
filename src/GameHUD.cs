/*
 * Runs the in-game HUD: floating reward text for farm actions, name tags for other players, the
 * text chat opener and expert-mode hiding. Start finds the chat child by suffix, hooks farm action
 * and player add/remove events, and creates tags for players already present. It then binds the
 * local player and applies the expert-mode setting. Update opens chat on its input and, in expert
 * mode, shows the HUD only while the show-GUI input is held or the chat field is active. Chat
 * close and submit are handled at frame end, restoring push-to-talk when online and resuming the
 * stage.
 */
using Lorrevia.Utils;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UI.Game;
using UnityEngine;
using UnityEngine.UI;
using Logic.Farm;
using Logic.Farm.House;

public class GameHud : MilkPanel {

	public string ChatTagSuffix = "Chat";

	protected override bool IsHud {
		get {
			return true;
		}
	}


	private LocalPlayerScript player;

	private MilkUIChat chat;
	private CanvasGroup canvas;
	private List<PlayerName> playerNames = new List<PlayerName>();

	private bool expertMode = false;

	private StringBuilder actionPerformedBuilder = new StringBuilder();

	public override void Start() {
		base.Start();

		// Get canvas group.
		canvas = GetComponent<CanvasGroup>();

		// Get the chat.
		if (!string.IsNullOrEmpty(ChatTagSuffix)) {
			chat = SceneUtils.GetComponentInChildrenWithSuffix<MilkUIChat>(gameObject, ChatTagSuffix, true);
		}

		if (chat != null) {
			chat.OnSelected += chat_OnSelected;
			chat.OnSubmit += chat_OnSubmit;
		}

		// Hook OnActionPerformed to show feedback with money.
		StageScript.Instance.FarmData.OnActionPerformed += FarmData_OnActionPerformed;
		StageScript.Instance.FarmData.OnHouseActionPerformed += FarmData_OnHouseActionPerformed;

		// Create all player name tags
		foreach (PlayerScript player in StageScript.Instance.Players) {
			// Players already present go through the same handler as players who join later, so
			// every tag is made the same way.
			StageScript_OnPlayerAdded(player);
		}

		StageScript.Instance.OnPlayerAdded += StageScript_OnPlayerAdded;
		StageScript.Instance.OnPlayerRemoved += StageScript_OnPlayerRemoved;
		// Bind to player.
		player = StageScript.Instance.LocalPlayer;

		// Apply current settings.
		OnSettingsChanged();
	}

	private void StageScript_OnPlayerAdded(PlayerScript player) {
		// special case for local player
		if (player is LocalPlayerScript){
			// Local players are skipped, so tags exist only for other players.
			return;
		}

		// Show and setup player name tag.
		GameObject nameTagPrefab = Resources.Load<GameObject>("UI/Game/PlayerName");
		GameObject instance = Instantiate(nameTagPrefab);
		PlayerName name = instance.GetComponent<PlayerName>();

		playerNames.Add(name);
		name.Initialize(player);

		if (Interactable == false) {
			// Tags made while the HUD is not interactable start hidden, matching what
			// OnInteractable does to existing tags.
			instance.SetActive(false);
		}
	}

	private void StageScript_OnPlayerRemoved(PlayerScript player) {
		PlayerName remove = null;
		foreach (PlayerName other in playerNames) {
			if (other.Player == player) {
				remove = other;
				break;
			}
		}

		if (remove != null) {
			playerNames.Remove(remove);
			Destroy(remove.gameObject);
		}
	}

	private void FarmData_OnActionPerformed(Vector3 position, uint xpIncrease, FarmMoney money, List<FarmResource> resourceVariation, bool resourceDecrease) {
		// Outdoor action text is dropped while the local player is inside a house.
		if (player.IsInHouse) {
			return;
		}

		ShowActionPerformed(position + new Vector3(0, 0.2f, 0), xpIncrease, money, resourceVariation, resourceDecrease);
	}

	private void ShowActionPerformed(Vector3 position, uint xpIncrease, FarmMoney money, List<FarmResource> resourceVariation, bool resourceDecrease) {

		// Clearing the shared builder lets it be reused for every action without a new allocation.
		actionPerformedBuilder.Length = 0;

		FarmHelper.FormatWinnings(money, xpIncrease, actionPerformedBuilder, true, true);

		if (resourceVariation != null && resourceVariation.Count > 0) {
			for (int i = 0; i < resourceVariation.Count; i++) {
				FarmResource variation = resourceVariation[i];

				if (variation.Amount == 0) {
					continue;
				}

				// Each resource after earlier text gets a space. When the list has more than one
				// entry, it also gets a line break, so money followed by two resources stacks as
				// three lines, while a single resource stays on the money line.
				if (actionPerformedBuilder.Length > 0) {
					actionPerformedBuilder.Append(' ');
					if (resourceVariation.Count > 1) {
						actionPerformedBuilder.AppendLine();
					}
				}

				variation.ToString(actionPerformedBuilder, true, resourceDecrease, true);
			}
		}

		// If nothing was appended, FloatingText.Log ignores the empty string.
		FloatingText.Log(actionPerformedBuilder.ToString(), position);
	}

	private void FarmData_OnHouseActionPerformed(HouseData houseData, Vector3 position, uint xpIncrease, FarmMoney money, List<FarmResource> resourceVariation, bool resourceDecrease) {

		// House action text shows only for the house the local player is currently in.
		if (!player.IsInHouse || player.House.HouseData != houseData) {
			return;
		}

		// The base chunk position of the player's house slot is added to place the text where that
		// house sits.
		position += GameGlobals.House_BaseChunkPosition(player.HouseSlot);

		ShowActionPerformed(position + new Vector3(0, 0.5f, 0), xpIncrease, money, resourceVariation, resourceDecrease);
	}

	protected override void OnInteractable(bool value) {
		base.OnInteractable(value);

		foreach (PlayerName name in playerNames) {
			if (name != null) {
				name.gameObject.SetActive(value);
			}
		}

		if(value && canvas != null) {
			// Becoming interactable restores the alpha for the expert-mode state, since expert
			// mode may have left it at 0.
			canvas.alpha = expertMode ? 0 : 1;
		}
	}
	private void chat_OnSubmit() {
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => {
			if (StageScript.Instance.IsOnline) {
				MilkNetworkManager.singleton.EnablePushToTalkVoiceInput = true;
			}
			StageScript.Instance.Resume();
		}));
	}

	private void chat_OnSelected(bool obj) {
		if (!obj) {
			StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => {
				if (StageScript.Instance.IsOnline) {
					MilkNetworkManager.singleton.EnablePushToTalkVoiceInput = true;
				}
				// The field closes on the key's press; its release is forgotten, so the Escape
				// that cancelled the chat does not also pause.
				player.Input.InputGroup.Reset();
				StageScript.Instance.Resume();
			}));
		}
	}

	private void OnSettingsChanged() {
		expertMode = Config.GameConfig.GameConfigSection.ExpertMode;

		if(Interactable && canvas != null) {
			canvas.alpha = expertMode ? 0 : 1;
		}
	}

	public override void Update() {
		base.Update();

		if (Interactable) {

			if (StageScript.Instance.IsOnline && player.Input.InputGroup.IsPressed(InputGroups.UI_Chat) && chat != null && !player.IsBusy) {
				if (Config.GameConfig.GameConfigSection.TextChatSettings != Config.GameConfigSection.TextChatSettingsValues.Disabled) {
					// Marking the player busy with Chat keeps floating text showing for them, as
					// FloatingText.Log lets that busy state through.
					StageScript.Instance.Busy(player, LocalPlayerScript.BusyStates.Chat);
					if (StageScript.Instance.IsOnline) {
						// Push-to-talk stays off while the field is open; the submit and deselect
						// handlers turn it back on.
						MilkNetworkManager.singleton.EnablePushToTalkVoiceInput = false;
					}
					chat.Click();
				}
			}

			if (expertMode) {
				bool show = StageScript.Instance.LocalPlayer.Input.InputGroup.GetButtonValue(InputGroups.Action_ShowGameGUI);
				if (chat != null && chat.InputActive) {
					canvas.alpha = 1;
				}
				else {
					canvas.alpha = show ? 1 : 0;
				}
			}
		}
	}
}
