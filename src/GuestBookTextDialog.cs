/*
 * Lets the player pick one of 20 preset guestbook texts and signs the decoration with it. Awake
 * locates the centring component and its Content child. Start builds one button per text index and
 * hands all of them to that component. Choosing a text and backing out both raise OnDialogClose,
 * so the guestbook panel refreshes either way.
 */
using Lorrevia.Utils;
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Logic.Farm;
using Logic.Farm.Buildings;

internal class GuestBookTextDialog : MilkPanel {

	public GameObject ButtonPrefab;

	private Transform buttonRoot;
	private UICenterOnSelected centerOnSelectedRef;

	private LocalPlayerScript player;
	private Decoration decoration;

	public event Action OnDialogClose;

	public override void Awake() {
		base.Awake();
		centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
		buttonRoot = SceneUtils.GetChild(centerOnSelectedRef.gameObject, "Content").transform;
	}

	public override void Start() {
		base.Start();
		updateButtons();
	}

	public void SetDecoration(Decoration decoration, LocalPlayerScript player) {
		this.decoration = decoration;
		this.player = player;
	}

	private void updateButtons() {
		for (int i = 0; i < 20; i++) {
			setButton(i);
		}

		Button[] buttons = new Button[buttonRoot.childCount];
		for (int i = 0; i < buttons.Length; i++) {
			buttons[i] = buttonRoot.GetChild(i).GetComponent<Button>();
		}

		// Every child under Content is collected, and the first one is selected.
		buttons[0].Select();
		centerOnSelectedRef.SetWidgets(buttons);
	}


	private void setButton(int index) {
		GameObject buttonInstance = Instantiate(ButtonPrefab, buttonRoot);

		TextMeshProUGUI label;
		
		GameObject nameLabel = SceneUtils.GetChildWithSuffix(buttonInstance, "Name");
		label = nameLabel.GetComponentInChildren<TextMeshProUGUI>();
		label.text = Decoration.GuestBookData.GuestBookEntry.GetText(index);
		
		Button button = buttonInstance.GetComponent<Button>();
		button.onClick.AddListener(() => selectText(index));
	}

	private void selectText(int index) {
		player.GuestbookSigned();
		decoration.SignGuestbook(player, index);

		// The dialog is popped before OnDialogClose runs.
		PanelManager.Instance.Pop();
		if (OnDialogClose != null) {
			OnDialogClose();
		}
	}

	public override void ActionBack() {
		base.ActionBack();
		if (OnDialogClose != null) {
			OnDialogClose();
		}
	}
}
