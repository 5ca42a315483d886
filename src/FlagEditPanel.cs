using Logic.Farm.Buildings;
using Lorrevia.Utils;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal class FlagEditPanel : MilkPanel {

	public GameObject ButtonPrefab;

	private Decoration decoration;
	private LocalPlayerScript player;
	private Button gridSelection;

	public void SetDecoration(Decoration decoration, LocalPlayerScript player) {
		this.decoration = decoration;
		this.player = player;
	}

	/// <summary>
	/// Builds one button per flag in the shop list. It selects the decoration's current flag, or
	/// otherwise the first button created.
	/// </summary>
	public override void Start() {
		base.Start();

		GridLayoutGroup root = GetComponentInChildren<GridLayoutGroup>();

		List<FlagDefinition> flags = ShopManager.FlagList;
		StringBuilder sb = new StringBuilder();

		foreach (FlagDefinition def in flags) {
			// create buttons in flag layer list.
			FlagDefinition sid = def; // Closure

			GameObject buttonInstance = Instantiate(ButtonPrefab, root.transform);
			Button button = buttonInstance.GetComponent<Button>();

			BaseShopHud.SetupShopButton(buttonInstance, sb, SpriteLibrary.GetSprite(sid.SpriteId), UnlockState.Unlocked, true, BaseShopHud.NotificationIcon.None, BaseShopHud.ExpansionPackage.Base);

			button.onClick.AddListener(() => selectItem(sid));

			// Every link in this chain can be null, for example when the decoration has no flag
			// yet.
			if (decoration != null && decoration.FlagContents != null && decoration.FlagContents.Flag != null && sid == decoration.FlagContents.Flag) {
				button.Select();
			}
			else if(root.transform.childCount <= 1) {
				button.Select();
			}
		}
	}

	private void selectItem(FlagDefinition item) {
		// The flag is applied and the game resumed at end of frame, after the panel has closed
		// through ActionBack.
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => {
			decoration.SetFlagData(player, item);
			StageScript.Instance.Resume();
		}));
		ActionBack();
	}

	public override void Update() {
		base.Update();

		// OK takes the focus when the arrows reach it, so the grid's last focused button is kept
		// for it.
		GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
		if (selected != null && selected.transform.parent != null && selected.transform.parent.GetComponent<GridLayoutGroup>() != null) {
			gridSelection = selected.GetComponent<Button>();
		}
	}

	public void ActionOK() {
		// Confirming triggers the grid's selected button's own click, so it follows the same path
		// as clicking it.
		if (gridSelection != null) {
			gridSelection.onClick.Invoke();
		} else {
			// Failsafe. There is always a selected option.
			StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => {
				StageScript.Instance.Resume();
			}));

			base.ActionBack();
		}
	}

	/// <summary>
	/// Resume is deferred to end of frame so the input that closed the panel is not also handled by
	/// gameplay.
	/// </summary>
	public override void ActionBack() {
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => {
			StageScript.Instance.Resume();
		}));

		base.ActionBack();
	}

}
