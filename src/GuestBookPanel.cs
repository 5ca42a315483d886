/*
 * Shows a decoration's guestbook as pages of entry buttons, one page at a time. SetDecoration has
 * to run before Start, since it fills the page selector and sets the decoration that Refresh
 * reads. Refresh fills the fixed child buttons under ButtonRoot from a reversed copy of the
 * entries and hides unused slots. Each entry button shows the text, the date, and the signer's
 * gamertag and avatar, and opens that signer's details. Signing opens the text dialog, whose close
 * triggers another Refresh.
 */
using Logic.Farm;
using Logic.Farm.Buildings;
using Lorrevia.Game;
using Lorrevia.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class GuestBookPanel : MilkPanel {

	[Header("Guestbook Properties")]
	public GameObject ButtonRoot;
	public GameObject PageRoot;

	public MilkUISelector PageSelector;

	private Decoration decoration;
	private LocalPlayerScript player;

	private List<IGamer> gamerCache = new List<IGamer>();

	public void SetDecoration(Decoration decoration, LocalPlayerScript player) {
		this.decoration = decoration;
		this.player = player;

		PageSelector.Options.Clear();
		int pageCount = 1;
		if (decoration.GuestBookContents != null) {
			// Pages are the entry count divided by the number of slot buttons, rounded up: 7
			// entries in 3 slots give 3 pages labelled 1 / 3 to 3 / 3, and no entries give no
			// pages.
			pageCount = Mathf.CeilToInt((float)decoration.GuestBookContents.Entries.Count / (float)ButtonRoot.transform.childCount);
		}
		for (int i = 1; i <= pageCount; i++) {
			PageSelector.Options.Add(i + " / " + pageCount);
		}
		PageSelector.Refresh();
		PageSelector.Value = 0;
		PageSelector.onValueChanged.AddListener(pageChanged);

	}

	private void pageChanged(int newValue) {
		Refresh();
	}

	public override void Awake() {
		base.Awake();

		// Disable sign button for host.
		if (StageScript.Instance.IsHost) {
			// The Sign child is hidden when this machine is the host.
			GameObject go = SceneUtils.GetChildWithSuffix(gameObject, "Sign");
			if(go != null) {
				go.SetActive(false);
			}
		}

	}

	public override void Start() {
		base.Start();
		Refresh();
	}

	private void SetupButton(GameObject buttonInstance, StringBuilder sb, Decoration.GuestBookData.GuestBookEntry entry) {
		TextMeshProUGUI label = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Text", false);
		label.SetText(entry.GetText());

		TextMeshProUGUI gamertagLabel = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Name", false);

		IGamer gamer = PlatformInterface.Instance.ReadGamer(StageScript.Instance.LocalPlayer.PlayerSelection.PlayerIndex, entry.GamerData, (IGamer g) => {
			// The gamertag may arrive later through this callback; the check skips it once the
			// panel or label has been destroyed.
			if (this != null && gamertagLabel != null) {
				gamertagLabel.SetText(g.Gamertag);
			}
		});
		// Every gamer read is kept so OnDestroy can dispose it.
		gamerCache.Add(gamer);
		gamertagLabel.SetText(gamer.Gamertag);

		Texture2D avatar = gamer.GetTexture(GamerTextureSize.Medium) as Texture2D;

		if (avatar != null) {
			Image img = SceneUtils.GetComponentInChildrenWithSuffix<Image>(buttonInstance, "Avatar", false);
			img.sprite = Sprite.Create(avatar, new Rect(0, 0, avatar.width, avatar.height), new Vector2(0.5f, 0.5f), 100);
		}

		sb.Length = 0;
		sb.Append(entry.Date.ToString(Localization.Get("DateFormat", true)));
		sb.Append(" ");
		sb.Append(entry.Date.ToString(Localization.Get("TimeFormat", true)));

		label = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(buttonInstance, "Date", false);
		label.SetText(sb.ToString());

		Button button = buttonInstance.GetComponent<Button>();
		// Buttons are reused across pages, so old listeners are removed before the current entry's
		// listener is added.
		button.onClick.RemoveAllListeners();

		// Setup event.
		if (gamer != null) {
			button.onClick.AddListener(() => {
				GameObject root = PanelManager.Instance.Push("UI/Game/PlayerDetails");
				root.GetComponent<PlayerDetailsMenu>().SetPlayer(gamer);
			});
		}
	}

	public void ActionPagePrev() {
		// Paging wraps: going back from the first page leads to the last, and going next from the
		// last returns to the first.
		int index = PageSelector.Value - 1;
		if (index < 0) {
			index = PageSelector.Options.Count - 1;
		}
		PageSelector.Value = index;
		Refresh();
	}

	public void ActionPageNext() {
		int index = PageSelector.Value + 1;
		if (index >= PageSelector.Options.Count) {
			index = 0;
		}
		PageSelector.Value = index;
		Refresh();
	}

	public void ActionSign() {
		StartCoroutine(Coroutines.DelayOneFrame(() => {
			// Spawn sign panel.
			GameObject root = PanelManager.Instance.Push("UI/Game/GuestBookTextDialog");

			GuestBookTextDialog dlg = root.GetComponent<GuestBookTextDialog>();
			dlg.OnDialogClose += OnDialogClose;
			dlg.SetDecoration(decoration, player);

			// The view returns to the first page once the dialog is open.
			PageSelector.Value = 0;
			Refresh();
		}, false));
	}

	private void OnDialogClose() {
		Refresh();
	}

	private void Refresh() {
		StringBuilder sb = new StringBuilder();

		FarmData data = StageScript.Instance.FarmData;

		GameObject scrollbar = SceneUtils.GetChildWithSuffix(gameObject, "Scrollbar", true);

		int pageLength = ButtonRoot.transform.childCount;
		// Make sure it exists.
		if (decoration.GuestBookContents != null) {

			// Reversing a copy leaves the decoration's own entry list in its stored order.
			List<Decoration.GuestBookData.GuestBookEntry> entries = new List<Decoration.GuestBookData.GuestBookEntry>(decoration.GuestBookContents.Entries);

			// Reverse = start in the top left corner
			entries.Reverse();

			for (int i = 0; i < pageLength; i++) {

				// Example: with 4 slots on page 1, slot i shows reversed entry 4 + i; with 6
				// entries, slots 2 and 3 are hidden.
				int index = pageLength * PageSelector.Value + i;
				GameObject buttonInstance = ButtonRoot.transform.GetChild(i).gameObject;

				if (index >= 0 && index < entries.Count) {
					buttonInstance.SetActive(true);
					SetupButton(buttonInstance, sb, entries[index]);
				}
				else {
					buttonInstance.SetActive(false);
				}
			}

			Button first = ButtonRoot.transform.GetChild(0).GetComponent<Button>();
			first.Select();
		}
		else {
			for (int i = 0; i < pageLength; i++) {
				GameObject buttonInstance = ButtonRoot.transform.GetChild(i).gameObject;
				buttonInstance.SetActive(false);
			}
		}
		// The page controls show only when there is more than one page.
		PageRoot.SetActive(PageSelector.Options.Count > 1);
	}

	private void OnDestroy() {

		if (gamerCache != null) {
			foreach (IGamer gamer in gamerCache) {
				IDisposable d = gamer as IDisposable;

				if (d != null) {
					d.Dispose();
				}
			}
		}
	}

	public override void ActionBack() {
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => {
			StageScript.Instance.Resume();
		}));
		base.ActionBack();
	}
}
