/*
 * Lets the player choose a farm style from ShopManager.FarmStyleList and name a new farm based on
 * it. Each time the panel becomes interactable, it rebuilds one tilted button per style and
 * selects the last clicked one. Clicking a style suggests a random localized name and opens the
 * platform text input, or the in-game one if the platform reports an issue. A confirmed name
 * closes this panel and asks FarmManager to create the farm. The outcome goes to the callback
 * stored by Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


using Lorrevia;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;

using TMPro;

using Logic.Mode;

public class FarmTemplateScreen : MilkPanel
{
    public GameObject ButtonPrefab;
	Transform buttonRoot;
	UICenterOnSelected centerOnSelectedRef;

	/// <summary>
	/// Supplied through Init by the opener and called once a name is confirmed, with true and the
	/// new header or false and null.
	/// </summary>
	Action<bool, Logic.Mode.LocalFarmHeader> farmCreatedCallback;
	int lastSelectIndex;

	public override void Awake()
	{
		base.Awake();
		centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
		buttonRoot = SceneUtils.GetChild(centerOnSelectedRef.gameObject, "Content", false, false).transform;
		if (Logic.Mode.FarmManager.Instance == null)
		{
			Logic.Mode.FarmManager.Initialize(PlayerIndex.One);
		}
	}

	public void Init(Action<bool, Logic.Mode.LocalFarmHeader> farmCreatedCallback)
    {
		this.farmCreatedCallback = farmCreatedCallback;
    }

	protected override void OnInteractable(bool value)
	{
		if (value)
		{
			StopAllCoroutines();
			StartCoroutine(updateButtons(lastSelectIndex));
		}
	}

	IEnumerator updateButtons(int selectIndex = 0)
	{
		// One frame is waited before and after clearing, so the rebuilt buttons are the only
		// children counted below.
		yield return null;
		Lorrevia.Utils.SceneUtils.DestroyChildren(buttonRoot.gameObject, false, false);
		yield return null;

		if (Logic.Mode.FarmManager.Instance != null)
		{
			selectIndex = Mathf.Clamp(selectIndex, 0, 10);

			int styleCount = ShopManager.FarmStyleList.Count;
			int i = 0;
			for (int styleIter = 0; styleIter < styleCount; ++styleIter)
            {
				FarmStyleDefinition style = ShopManager.FarmStyleList[styleIter];
				// The index passed equals the style's position in FarmStyleList, which is what
				// lastSelectIndex stores on click.
				setButton(i++, style);
			}

            if (ShopManager.FarmStyleList.Count > 0)
            {
				EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

				Button[] buttons = new Button[buttonRoot.childCount];
				for (int iter = 0; iter < buttons.Length; ++iter)
				{
					buttons[iter] = buttonRoot.GetChild(iter).GetComponent<Button>();
				}

				centerOnSelectedRef.SetWidgets(buttons);
			}
		}
	}

	private void setButton(int index, FarmStyleDefinition dlc)
	{
		GameObject button = Instantiate(ButtonPrefab, buttonRoot);

		// Gives each card a random tilt between -2 and 2 degrees around Z; Random.value 0.5 gives
		// 0.
		button.transform.GetChild(0).localEulerAngles = new Vector3(0, 0, Mathf.Lerp(-2, 2, UnityEngine.Random.value));

		TextMeshProUGUI name = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(button, "Name", false);
		// The style's FullId is the localization key for its title, and the same key with "Desc"
		// appended is the key for its description.
		name.text = Localization.Get(dlc.FullId);

        TextMeshProUGUI desc = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(button, "Description", false);
        desc.text = Localization.Get(dlc.FullId + "Desc");

        RawImage image = SceneUtils.GetComponentInChildrenWithSuffix<RawImage>(button, "Image", false);
		Texture farmTexture = ShopManager.GetFarmStyleTexture(dlc);
		image.texture = farmTexture;

		Button click = button.GetComponent<Button>();
		click.onClick.AddListener(
			() =>
			{
				lastSelectIndex = index;
				selectStyle(dlc);
			});
	}

	private void selectStyle(FarmStyleDefinition dlc)
    {
		string suggestion = GetRandomFarmName();
		PlatformInterface.TextInputResult resultCallback = ((bool confirm, PlayerIndex player, string text) =>
		{
			// Only a confirmed name closes this screen; cancelling keeps the style list open, and
			// createFarm then returns without calling the callback.
			if (confirm)
			{
				PanelManager.Instance.Pop();
			}
			createFarm(confirm, player, text, dlc, farmCreatedCallback);
		});

		// The platform dialog receives a 40-character limit; the in-game fallback below is opened
		// with the same suggestion and callback but without that limit.
		InputResult result = PlatformInterface.Instance.ShowTextInput(GameManager.MainPlayerIndex.Value, Localization.Get("CreateFarmTitle"), Localization.Get("FarmNameBody"), suggestion, resultCallback, 40);
		if(result == InputResult.Error_PlatformIssue)
        {
			PanelManager.Instance.ShowTextInput(Localization.Get("CreateFarmTitle"), Localization.Get("FarmNameBody"), suggestion, resultCallback);
		}
	}

	static void createFarm(bool confirm, PlayerIndex player, string text, FarmStyleDefinition farmStyle, Action<bool, Logic.Mode.LocalFarmHeader> farmCreatedCallback)
	{
		// Without confirmation or a farm manager, the callback is never invoked.
		if (!confirm || Logic.Mode.FarmManager.Instance == null)
		{
			return;
		}

		Logic.Mode.LocalFarmHeader farm;
		if (Logic.Mode.FarmManager.Instance.CreateFarm(text, farmStyle, out farm))
		{
			farmCreatedCallback(true, farm);
		}
		else
		{
			farmCreatedCallback(false, null);
		}
	}

	public override void ActionBack()
    {
		base.ActionBack();
    }
    
    /// <summary>
    /// Adds one to each random draw to build the keys, so a draw of 0 yields "FarmNameTemplate1".
    /// The localized template is a format string whose {0} receives the localized name part.
    /// </summary>
    public static string GetRandomFarmName()
    {
		string templateName = "FarmNameTemplate" + (1 + Lorrevia.Utils.GameMath.Random.Next(0, 8));
		string template = Localization.Get(templateName);
		string namePart = Localization.Get("FarmName" + (1 + Lorrevia.Utils.GameMath.Random.Next(0, 27)));

		return string.Format(template, namePart);
    }
}
