/*
 * Shows the player's saved farms as a scrolling list of buttons and opens, creates or starts farms
 * from it. Each time the panel becomes interactable, a coroutine clears the list and rebuilds one
 * button per header in FarmManager.Instance.Farms, then restores the selection. Clicking or
 * selecting a button records its index in lastSelectIndex, so the next rebuild selects the same
 * row again. Selection also stores the farm header that ActionDetails opens. Creating a farm goes
 * through the template screen, whose callback triggers a rebuild at index 0. Loading passes along
 * the split-screen slots set by SetSplitScreen, which stay null if it was never called.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Utils;


using TMPro;


using Logic.Mode;

public class FarmListScreen : MilkPanel
{
	List<SplitScreenScreen.SplitScreenSlotSelection> splitScreenSlots;
	public GameObject ButtonPrefab;
	public GameObject DetailsButton;
	public GameObject OnlineInteractions;
	GameObject buttonDelete;
	Transform buttonRoot;
	UICenterOnSelected centerOnSelectedRef;
	int lastSelectIndex;
	Logic.Mode.LocalFarmHeader selected;

	public override void Awake()
	{
		base.Awake();
		// The list root must be a child named "Content" under the UICenterOnSelected component, so
		// both lookups fail together if the prefab is laid out differently.
		centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
		buttonRoot = SceneUtils.GetChild(centerOnSelectedRef.gameObject, "Content", false, false).transform;
		buttonDelete = SceneUtils.GetChildWithSuffix(gameObject, "Delete");
		// The screen can open before any farm manager exists, so one is created for the first
		// player to give updateButtons something to list.
		if (Logic.Mode.FarmManager.Instance == null)
		{
			Logic.Mode.FarmManager.Initialize(PlayerIndex.One);
		}
    }

    public void SetSplitScreen(List<SplitScreenScreen.SplitScreenSlotSelection> slots)
    {
        splitScreenSlots = slots;
		if(OnlineInteractions != null)
		{
			OnlineInteractions.SetActive(true);
		}
    }

	protected override void OnInteractable(bool value)
	{
		if(value)
		{
			// Stopping earlier runs keeps two overlapping rebuilds from both adding buttons under
			// the same root.
			StopAllCoroutines();
			StartCoroutine(updateButtons(lastSelectIndex));
		}
    }

	IEnumerator updateButtons(int selectIndex = 0)
	{
		// The yields put one frame before and one after the old buttons are removed, so childCount
		// and GetChild below are meant to see only the newly built buttons.
		yield return null;
		Lorrevia.Utils.SceneUtils.DestroyChildren(buttonRoot.gameObject, false, false);
		yield return null;

		if (Logic.Mode.FarmManager.Instance != null)
		{
			// Keeps a stale index inside the current list, for example 5 with three farms becomes
			// 2; with no farms the result is unused because the selection code below is skipped.
			selectIndex = Mathf.Clamp(selectIndex, 0, Logic.Mode.FarmManager.Instance.Farms.Count - 1);

            List<Logic.Mode.LocalFarmHeader> farms = Logic.Mode.FarmManager.Instance.Farms;

			if(buttonDelete != null)
			{
				buttonDelete.SetActive(farms.Count > 0);
			}

			if (farms.Count > 0)
			{
				for (int i = 0; i < Logic.Mode.FarmManager.Instance.Farms.Count; ++i)
				{
                    Logic.Mode.LocalFarmHeader farm = Logic.Mode.FarmManager.Instance.Farms[i];
					setButton(i, farm);
				}

				// Selecting through the EventSystem also fires that button's UISelectionNotifier,
				// which updates selected and lastSelectIndex.
				EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

				Button[] buttons = new Button[buttonRoot.childCount];
				for (int i = 0; i < buttons.Length; ++i)
				{
					buttons[i] = buttonRoot.GetChild(i).GetComponent<Button>();
				}

				// The buttons are passed in child order, which matches farm order, so the scroll
				// helper can center on the selected one.
				centerOnSelectedRef.SetWidgets(buttons);
			}

			DetailsButton.gameObject.SetActive(farms.Count > 0);
		}
	}

	private void selectFarm(Logic.Mode.LocalFarmHeader farm)
    {
		selected = farm;
    }

	private void setButton(int index, Logic.Mode.LocalFarmHeader farm)
	{
		GameObject button = Instantiate(ButtonPrefab, buttonRoot);

		TextMeshProUGUI name = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(button, "Name", false);
		name.text = farm.Name;

        // One builder is reused for every text field and is emptied with Length = 0 after each
        // SetText.
        StringBuilder sb = new StringBuilder();

        switch (farm.PlayMode)
        {
            // Any unknown play mode is shown as local.
            default:
            case PlayMode.Local:
                sb.Append(Localization.GetSnippet("{Local}"));
                sb.Append(Localization.Get("VisibilityLocal"));
                break;
            case PlayMode.Private:
                sb.Append(Localization.GetSnippet("{Private}"));
                sb.Append(Localization.Get("VisibilityPrivate"));
                break;
            case PlayMode.Public:
                sb.Append(Localization.GetSnippet("{Public}"));
                sb.Append(Localization.Get("VisibilityPublic"));
                break;
        }

        TextMeshProUGUI visibility = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(button, "Visibility", false);
        visibility.SetText(sb);
        sb.Length = 0;
        
        System.DateTime now = Lorrevia.Game.PlatformInterface.Instance.CurrentTime;
		System.TimeSpan dt = now - farm.LastSave;

		uint elapsedTime;

		// A save time later than the platform clock would give a negative span, so it is treated
		// as zero elapsed time.
		if(dt.TotalSeconds < 0)
		{
			elapsedTime = 0U;
		} 
		else
		{
			elapsedTime = (uint)Mathf.RoundToInt((float)dt.TotalSeconds);
		} 

		// Both zero and under-half-second spans round to 0, for example 0.4 s, and show "--" with
		// the clock snippet instead of a formatted duration.
		if(elapsedTime > 0U)
		{
			FarmHelper.FormatTime(elapsedTime, sb, false);
		} 
		else
		{
			sb.Append("--");
			sb.Append(Localization.GetSnippet("{Clock}"));
		}

		TextMeshProUGUI time = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(button, "Time", false);
		time.SetText(sb);
		sb.Length = 0;

		farm.Money.ToString(sb, false);
        TextMeshProUGUI money = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(button, "Money", false);
		money.SetText(sb);
		sb.Length = 0;

		sb.Append(Localization.GetSnippet("{Level}"));
		sb.Append(farm.Level.ToString());
        TextMeshProUGUI level = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(button, "Level", false);
        level.SetText(sb);

        Button click = button.GetComponent<Button>();
		// Each lambda captures this call's own index and farm, so every button remembers its row.
		click.onClick.AddListener(
			() =>
			{
				lastSelectIndex = index;
				loadFarm(farm);
			});

		UISelectionNotifier notifier = click.gameObject.AddComponent<UISelectionNotifier>();
		notifier.OnSelection += () =>
		{
			lastSelectIndex = index;
			selectFarm(farm);
		};
	}

	public void ActionCreate()
    {
		CreateFarm(farmCreated);
    }

	/// <summary>
	/// On success the list is rebuilt with the first row selected; on failure only an error box is
	/// shown and the list stays as it is.
	/// </summary>
	private void farmCreated(bool success, Logic.Mode.LocalFarmHeader createdCallback)
	{
		if (success)
		{
			StopAllCoroutines();
			lastSelectIndex = 0;
			StartCoroutine(updateButtons(0));
		}
		else
		{
			PanelManager.Instance.ShowMessageBox(Localization.Get("CreateFarmErrorTitle"), Localization.Get("CreateFarmErrorBody"));
        }
    }

	/// <summary>
	/// The template screen only reports a result through the callback given to Init, so Init must
	/// follow Push.
	/// </summary>
	public static void CreateFarm(Action<bool, Logic.Mode.LocalFarmHeader> createdCallback)
    {
		GameObject createFarmScreen = PanelManager.Instance.Push("UI/Menu/FarmTemplate");
		FarmTemplateScreen farmTemplateScreen = createFarmScreen.GetComponent<FarmTemplateScreen>();
		farmTemplateScreen.Init(createdCallback);
    }

	public void ActionDetails()
    {
		// selected is set only by a button's selection notifier, so Details does nothing until
		// some row has been selected.
		if(selected == null)
        {
			return;
        }
        GameObject createFarmScreen = PanelManager.Instance.Push("UI/Menu/FarmDetails");
        FarmDetailsScreen farmDetailsScreen = createFarmScreen.GetComponent<FarmDetailsScreen>();
        farmDetailsScreen.SetFarm(selected);
    }

	private void loadFarm(Logic.Mode.LocalFarmHeader farm)
    {
		if(farm == null)
        {
			return;
        }

		MainScreen.PlayFarm(farm, false, splitScreenSlots);
    }
}
