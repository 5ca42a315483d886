/*
 * Builds the quest log's rows and event text from the farm data. Awake finds the scroll content
 * and event label, and Start subscribes to quest changes. Those changes, and becoming
 * interactable, call refresh, which restarts a coroutine that rebuilds every row, reselects the
 * last index and rewrites event progress. Selecting a row records its quest for ActionPin and
 * ActionAbandon, and clicking a row also pins it. One StringBuilder serves every label and is
 * emptied before each use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Logic.Events;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The farm's quest log: a row per active quest (its title, items with progress and reward) and the
/// running events' progress. The selected quest is pinned, unpinned or abandoned from here; tells
/// who opened it when it closes.
/// </summary>
public class QuestLogScreen : MilkPanel
{
    public event Action OnBack;

    public GameObject ButtonPrefab;

    private Transform buttonRoot;

    private UICenterOnSelected centerOnSelectedRef;

    private TextMeshProUGUI eventLabel;

    /// <summary>
    /// Indexes the sorted list, not a quest, so after a rebuild that reorders quests the highlight
    /// can land on a different one.
    /// </summary>
    private int lastSelectIndex;

    private Quest selected;

    /// <summary>
    /// Shared by updateButtons and setButton; setButton runs inside updateButtons before the event
    /// text is built, so each writer must reset Length first.
    /// </summary>
    private StringBuilder sb = new StringBuilder();

    public override void Awake()
    {
        base.Awake();

        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        buttonRoot = SceneUtils.GetChild(centerOnSelectedRef.gameObject, "Content", false, false).transform;
        eventLabel = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(gameObject, "EventProgress", false);
    }

    public override void Start()
    {
        base.Start();

        StageScript.Instance.FarmData.OnNewQuest += FarmData_OnQuestChanged;
        StageScript.Instance.FarmData.OnQuestPinned += FarmData_OnQuestChanged;
        StageScript.Instance.FarmData.OnQuestUnpinned += FarmData_OnQuestUnpinned;
    }

    private void OnDestroy()
    {
        // When the stage is already gone at teardown, unsubscribing is skipped.
        if (BaseStageScript.HasInstance)
        {
            StageScript.Instance.FarmData.OnNewQuest -= FarmData_OnQuestChanged;
            StageScript.Instance.FarmData.OnQuestPinned -= FarmData_OnQuestChanged;
            StageScript.Instance.FarmData.OnQuestUnpinned -= FarmData_OnQuestUnpinned;
        }
    }

    public override void ActionBack()
    {
        // Listeners hear about the close before the base panel handles it.
        OnBack?.Invoke();
        base.ActionBack();
    }

    public static string GetEventTitle(EventProgress evt)
    {
        return Localization.Get(evt.Event.name);
    }

    /// <summary>
    /// Rebuilds the rows each time the panel becomes interactable (a closed dialog too), keeping
    /// the selected row.
    /// </summary>
    protected override void OnInteractable(bool value)
    {
        base.OnInteractable(value);
        if (value)
        {
            refresh();
        }
    }

    // Pins, new quests and unpins may come from the network while the log is open.
    private void FarmData_OnQuestChanged(Quest quest)
    {
        refresh();
    }

    private void FarmData_OnQuestUnpinned()
    {
        refresh();
    }

    private void refresh()
    {
        // Changes while not interactable are dropped; the rebuild in OnInteractable(true) picks
        // them up.
        if (Interactable)
        {
            // Stops every coroutine on this component, so a half-finished rebuild never runs
            // beside a new one.
            StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
        }
    }

    /// <summary>
    /// Waits a frame after destroying the rows so the old ones are gone before the new are
    /// counted. The quests are listed by length.
    /// </summary>
    private IEnumerator updateButtons(int selectIndex)
    {
        yield return null;

        SceneUtils.DestroyChildren(buttonRoot.gameObject, false, false);

        yield return null;

        List<Quest> quests = new List<Quest>(StageScript.Instance.FarmData.ActiveQuests);
        // Ascending by Length; List.Sort is unstable, so quests of equal length may swap places
        // between rebuilds.
        quests.Sort((q1, q2) => q1.Length.CompareTo(q2.Length));
        if (quests.Count > 0)
        {
            // For example, a last index of 4 with three quests becomes 2. With no quests, nothing
            // is selected and the widgets are left as they are.
            selectIndex = Mathf.Clamp(selectIndex, 0, quests.Count - 1);
            for (int i = 0; i < quests.Count; i++)
            {
                setButton(i, quests[i]);
            }

            // GetChild relies on the new rows being the only children, in creation order.
            EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);
            centerOnSelectedRef.SetWidgets(buttonRoot);
        }

        // Each event gets its title, then one line per tier, and ends with a line break, so the
        // next title starts on its own line.
        sb.Length = 0;
        foreach (EventProgress evt in FarmManager.Instance.ActiveEvents)
        {
            sb.Append(GetEventTitle(evt));
            foreach (EventProgress.EventTierProgress tier in evt.Tiers)
            {
                sb.AppendLine();
                appendItem(sb, tier.Tier.Item, tier.CurrentAmount, (uint) tier.Tier.RequiredItemCount);
            }
            sb.AppendLine();
        }
        FarmHelper.SetLabelText(eventLabel, sb);
    }

    private void setButton(int index, Quest quest)
    {
        var button = Instantiate(ButtonPrefab, buttonRoot);

        SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(button, "Title").text = quest.Lore.Title;

        sb.Length = 0;
        for (int i = 0; i < quest.QuestItems.Count; i++)
        {
            Quest.QuestItem item = quest.QuestItems[i];
            appendItem(sb, item.ShopItem, item.Progress, item.RequiredAmount);
            // No break after the last item, so the label has no trailing blank line.
            if (i < quest.QuestItems.Count - 1)
            {
                sb.AppendLine();
            }
        }
        FarmHelper.SetLabelText(SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(button, "Items"), sb);

        sb.Length = 0;
        sb.Append(Localization.Get("Reward", false));
        sb.Append(": ");
        FarmHelper.FormatWinnings(quest.RewardMoney, quest.RewardExperience, sb, false, false);
        FarmHelper.SetLabelText(SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(button, "Reward"), sb);

        // The pin marker shows only on the row whose quest equals FarmData.PinnedQuest.
        SceneUtils.GetChildWithSuffix(button, "Pinned").SetActive(quest == StageScript.Instance.FarmData.PinnedQuest);

        Button buttonRef = button.GetComponent<Button>();
        // Captures this row's index and quest; a click records them and then pins, because
        // ActionPin reads selected.
        buttonRef.onClick.AddListener(delegate
        {
            lastSelectIndex = index;
            selected = quest;
            ActionPin();
        });
        // Moving focus records the quest without pinning it, which decides what Abandon acts on.
        UISelectionNotifier selectNotifier = buttonRef.gameObject.AddComponent<UISelectionNotifier>();
        selectNotifier.OnSelection += delegate
        {
            lastSelectIndex = index;
            selected = quest;
        };
    }

    // One line: category icon, name, then current/required.
    private static void appendItem(StringBuilder sb, FarmItemDefinition item, uint currentAmount, uint requiredAmount)
    {
        // Categories without a snippet get no icon and no separating space.
        string radicalIcon = FarmHelper.GetSnippet(item.Category);
        if (!string.IsNullOrEmpty(radicalIcon))
        {
            sb.Append(radicalIcon);
            sb.Append(' ');
        }
        sb.Append(Localization.Get(item.FullId, true));
        sb.Append(": ");
        sb.AppendNumber(currentAmount, AppendNumberOptions.AddLeadingZero);
        sb.Append("/");
        sb.AppendNumber(requiredAmount, AppendNumberOptions.AddLeadingZero);
    }

    public void ActionPin()
    {
        if (selected != null)
        {
            StageScript.Instance.LocalPlayer.PinQuest(selected);
        }
    }

    public void ActionUnpin()
    {
        // Needs no selection; it acts on whatever quest is pinned.
        StageScript.Instance.LocalPlayer.DoUnpinQuest();
    }

    /// <summary>
    /// Asks before abandoning the selected quest; a refusal (one abandon a day) is told instead.
    /// </summary>
    public void ActionAbandon()
    {
        if (selected == null)
        {
            return;
        }

        // Taken into a local so the callback abandons the quest named in the dialog even if the
        // selection moves while the dialog is open.
        Quest quest = selected;
        LocalPlayerScript player = StageScript.Instance.LocalPlayer;
        // The refusal is checked before asking, so the player never confirms an abandon that
        // cannot happen.
        if (!StageScript.Instance.FarmData.CanAbandonQuest(player, out FailedActionReason failReason))
        {
            PanelManager.Instance.ShowMessageBox(Localization.Get("AbandonQuestTitle"), FarmHelper.Localize(failReason));
            return;
        }

        // The quest title is formatted into the localized confirmation text. Only a true answer
        // abandons.
        StageScript.Instance.ShowDialogPanel(player, Localization.Get("AbandonQuestTitle"), string.Format(Localization.Get("AbandonQuestConfirm"), quest.Lore.Title), true, abandon =>
        {
            if (abandon)
            {
                player.AbandonQuest(quest);
            }
        });
    }
}
