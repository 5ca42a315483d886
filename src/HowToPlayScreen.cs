using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Xml.Serialization;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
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
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using UnityEngine.Scripting;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using UnityEngine.EventSystems;

/// <summary>
/// Topic browser: one button per item, and selecting a button shows its text, with or without a
/// photo.
/// </summary>
public class HowToPlayScreen : MilkPanel
{
	[Header("How to Play Properties")]

	/// <summary>
	/// Template for a button
	/// </summary>
	public GameObject ButtonPrefab;
	/// <summary>
	/// Root for parenting those buttons
	/// </summary>
	public Transform ButtonRoot;

	[Header("Content Properties")]
	public CanvasGroup PhotoPanelRoot;
	/// <summary>
	/// This is where the photo goes
	/// </summary>
	public Image Photo;
	/// <summary>
	/// Title and paragraphs shown with Photo
	/// </summary>
	public TextMeshProUGUI BriefText;

	public TextMeshProUGUI AfterPhotoText;
	/// <summary>
	/// Title and paragraphs shown without Photo
	/// </summary>
	public TextMeshProUGUI NoPhotoText;
	/// <summary>
	/// Use for animation on photo change
	/// </summary>
	public Animation ChangeAnimation;

	[Header("Item List")]
	/// <summary>
	/// Different topics to switch between
	/// </summary>
	public List<HowToPlayItem> Items;

	private UICenterOnSelected centerOnSelectedRef;

	public override void Awake()
	{
		base.Awake();
		centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();

		// Refreshes the control bindings, likely used by the topic texts.
		ControllerBindsText.RefreshIfNeeded();
	}

	public override void Start()
	{
		base.Start();
		updateButtons();
	}
	
	/// <summary>
	/// Fill gaps, show menu
	/// </summary>
	private void updateButtons()
	{
		// With no items, nothing is selected and the centering widgets are not set.
		if (Items != null && Items.Count > 0)
		{
			for (int x = 0; x < Items.Count; x++)
			{
				HowToPlayItem item = Items[x];
				setButton(x, item);
			}
			
			// Selecting the first button fires its notifier, so the first topic is shown on open.
			EventSystem.current.SetSelectedGameObject(ButtonRoot.GetChild(0).gameObject);

			// Assumes ButtonRoot holds only these buttons, one per item in the same order.
			Selectable[] selectables = new Selectable[ButtonRoot.childCount];
			for (int c = 0; c < selectables.Length; c++)
			{
				selectables[c] = ButtonRoot.GetChild(c).GetComponent<Button>();
			}

			centerOnSelectedRef.SetWidgets(selectables);
		}
	}
	
	/// <summary>
	/// Create new button object
	/// </summary>
	private void setButton(int index, HowToPlayItem item)
	{
		GameObject buttonInstance = Instantiate(ButtonPrefab, ButtonRoot);

		TextMeshProUGUI nameText = buttonInstance.GetComponentInChildren<TextMeshProUGUI>();
		// Localization keys are derived from Id: Id + "_Title", Id + "_Brief", and Id itself for
		// the body.
		nameText.text = Localization.Get(item.Id + "_Title");

		Button button = buttonInstance.GetComponent<Button>();

		UISelectionNotifier selectionNotifier = button.gameObject.AddComponent<UISelectionNotifier>();
		selectionNotifier.OnSelection += () =>
		{
			selectItem(item);
		};
	}
	
	/// <summary>
	/// Show the content of the selected topic
	/// </summary>
	/// <param name="item">Topic of button</param>
	private void selectItem(HowToPlayItem item)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("<size=120%><color=#AB1836><b>");
		sb.Append(Localization.Get(item.Id + "_Title"));
		sb.Append("</b></color></size>");
		sb.AppendLine();
		sb.AppendLine();
		sb.Append(Localization.Get(item.Id + "_Brief"));

		// With a photo, the title and brief go beside it and the body below; without one, all
		// three go into a single text block.
		if (item.Image != null)
		{
			PhotoPanelRoot.alpha = 1.0f;
			NoPhotoText.alpha = 0.0f;

			BriefText.SetText(sb);
			AfterPhotoText.SetText(Localization.Get(item.Id));
			Photo.sprite = item.Image;
		}
		else
		{
			PhotoPanelRoot.alpha = 0.0f;
			NoPhotoText.alpha = 1.0f;

			sb.AppendLine();
			sb.AppendLine();

			sb.Append(Localization.Get(item.Id));
			NoPhotoText.SetText(sb);
		}
		if (ChangeAnimation != null)
		{
			// Rewinding first makes rapid selections restart the animation from the beginning.
			if (ChangeAnimation.isPlaying)
			{
				ChangeAnimation.Rewind();
			}
			ChangeAnimation.Play();
		}
	}
	
	/// <summary>
	/// Topic with: id for localization, a photo to manage for button/update
	/// </summary>
	[Serializable]
	public class HowToPlayItem
	{
		public string Id;
		public Sprite Image;
	}
}
