/*
 * Shows a fading on-screen notification of quest or event progress, and keeps a pinned quest's
 * progress on screen afterwards. Farm data and farm manager events reach handlers that rebuild a
 * shared StringBuilder with one line per item and call showLabel, which sets the text, restarts
 * the fade timer and enables the component. Update then sets the CanvasGroup alpha from the time
 * since lastProgress: a 0.15 s fade-in, a 6 s hold and a 0.6 s fade-out. Once the notification has
 * faded, a pinned quest stays at full alpha and its text is rebuilt when the pinned quest changes
 * or after the refresh interval; with nothing pinned, the component disables itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Logic;
using Logic.Events;
using Logic.Farm;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;

internal class QuestProgress : MonoBehaviour {
    public TextMeshProUGUI Label;

    public TextMeshProUGUI Title;
    /// <summary>
    /// Seconds a notification stays fully visible after its fade-in, before the fade-out begins.
    /// </summary>
    private const float WaitTime = 6.0f;

    private const float FadeInTime = 0.15f;

    private const float FadeOutTime = 0.6f;

    private CanvasGroup canvasGroup;

    /// <summary>
    /// Realtime at which the current notification started; Update measures both fades from this
    /// value.
    /// </summary>
    private float lastProgress;

    /// <summary>
    /// Realtime of the last pinned-quest text rebuild, compared against RefreshInterval.
    /// </summary>
    private float lastUpdate;

    /// <summary>
    /// Quest whose text FillQuestText built last; when it differs from the pinned quest, Update
    /// rebuilds the text at once.
    /// </summary>
    private Quest lastQuest;
    private const float RefreshInterval = 1.0f;

    /// <summary>
    /// Buffer shared by every handler and by Update; each user clears it by setting Length to 0
    /// before filling it.
    /// </summary>
    private StringBuilder sb = new StringBuilder();

    private void Start() {
        // Needs a CanvasGroup on this object; alpha starts at 0 so nothing shows before the first
        // notification.
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        StageScript.Instance.FarmData.OnQuestProgress += FarmData_OnQuestProgress;
        StageScript.Instance.FarmData.OnNewQuest += FarmData_OnNewQuest;
        StageScript.Instance.FarmData.OnQuestPinned += FarmData_OnQuestPinned;
        StageScript.Instance.FarmData.OnQuestUnpinned += FarmData_OnQuestUnpinned;
        FarmManager.Instance.OnEventProgressChange += FarmManager_OnEventProgressChange;

        // An already pinned quest is shown at once as a notification; otherwise Update stays off
        // until a handler calls showLabel.
        if (StageScript.Instance.FarmData.PinnedQuest != null) {
            FarmData_OnQuestProgress(StageScript.Instance.FarmData.PinnedQuest, null);
        }
        else {
            //nothing to show, disable this code
            this.enabled = false;
        }
    }

    private void OnDestroy() {
        // The singletons may already be gone during teardown, so each unsubscribe is guarded by
        // HasInstance.
        if (BaseStageScript.HasInstance) {
            StageScript.Instance.FarmData.OnQuestProgress -= FarmData_OnQuestProgress;
            StageScript.Instance.FarmData.OnNewQuest -= FarmData_OnNewQuest;
            StageScript.Instance.FarmData.OnQuestPinned -= FarmData_OnQuestPinned;
            StageScript.Instance.FarmData.OnQuestUnpinned -= FarmData_OnQuestUnpinned;
        }

        if (FarmManager.HasInstance) {
            FarmManager.Instance.OnEventProgressChange -= FarmManager_OnEventProgressChange;
        }
    }

    /// <summary>
    /// Lists each distinct tier item once, using the amounts of the first updated tier for that
    /// item, and highlights every line because every entry is an update.
    /// </summary>
    private void FarmManager_OnEventProgressChange(EventProgress evt, List<EventProgress.EventTierProgress> updatedTiers) {
        sb.Length = 0;
        HashSet<FarmItemDefinition> addedItems = new HashSet<FarmItemDefinition>();
        for (int i = 0; i < updatedTiers.Count; i++) {
            EventProgress.EventTierProgress tier = updatedTiers[i];
            if (!addedItems.Contains(tier.Tier.Item)) {
                addedItems.Add(tier.Tier.Item);
                addLine(sb, tier.Tier.Item, tier.CurrentAmount, (uint) tier.Tier.RequiredItemCount, true);
                if (i < updatedTiers.Count - 1) {
                    sb.AppendLine();
                }
            }
        }

        //set to null to force text updates, because we don't pass which event to the method
        lastQuest = null;
       
        showLabel(sb, QuestLogScreen.GetEventTitle(evt));
    }

    /// <summary>
    /// A completed quest raises no notification; otherwise only the line for newItem is
    /// highlighted, and none when newItem is null.
    /// </summary>
    private void FarmData_OnQuestProgress(Quest quest, FarmItemDefinition newItem) {
        if (quest.Complete) {
            //quest completed, do no longer show it
            return;
        }

        sb.Length = 0;
        FillQuestText(quest, newItem, sb);
        showLabel(sb, quest.Lore.Title);
    }



    /// <summary>
    /// Records the quest as lastQuest so Update knows the label already matches it; lines are
    /// separated by newlines, with none after the last.
    /// </summary>
    private void FillQuestText(Quest quest, FarmItemDefinition newItem, StringBuilder sb) {
        lastQuest = quest;
        for (int i = 0; i < quest.QuestItems.Count; i++) {
            Quest.QuestItem qItem = quest.QuestItems[i];
            addLine(sb, qItem.ShopItem, qItem.Progress, qItem.RequiredAmount, newItem == qItem.ShopItem);
            if (i < quest.QuestItems.Count - 1) {
                sb.AppendLine();
            }
        }
    }

    /// <summary>
    /// Pinning and new quests both go through the progress handler, so a completed quest is skipped
    /// and the notification timer restarts.
    /// </summary>
    private void FarmData_OnQuestPinned(Quest newQuest) {
        FarmData_OnQuestProgress(newQuest, null);
    }

    private void FarmData_OnNewQuest(Quest newQuest) {
        FarmData_OnQuestProgress(newQuest, null);
    }

    /// <summary>
    /// Unpinning hides the label immediately, even in the middle of a notification.
    /// </summary>
    private void FarmData_OnQuestUnpinned() {
        canvasGroup.alpha = 0;
        this.enabled = false;
    }

    void Update() {

        Quest pinned = StageScript.Instance.FarmData.PinnedQuest;

        float t = Time.realtimeSinceStartup;
        // Example: passed = 0.075 gives fade-in 0.5; passed = 6.3 gives fade-out 1 − (0.3 / 0.6) =
        // 0.5; from passed = 6.75 on, the product is 0.
        float passed = Time.realtimeSinceStartup - lastProgress;
        float visFadeIn = Mathf.Clamp01(passed / FadeInTime);
        float visFadeOut = 1.0f - Mathf.Clamp01((passed - WaitTime) / FadeOutTime);
        float vis = visFadeIn * visFadeOut;
        // The small threshold treats the tail of the fade-out as finished, handing control to the
        // pinned or disable logic.
        if (vis <= 0.001f) {
            //handle visibility
            if (pinned != null) {
                //quest pinned, always visible
                canvasGroup.alpha = 1;

                //also check text refresh
                if (lastQuest != pinned || t - lastUpdate > RefreshInterval) {
                    // With the refresh interval at 1 s, counts for a quest that stays pinned, such
                    // as backpack amounts, are rebuilt about once a second.
                    lastUpdate = t;
                    sb.Length = 0;
                    FillQuestText(pinned, null, sb);
                    Title.text = pinned.Lore.Title;
                    FarmHelper.SetLabelText(Label, sb);
                }
            }
            else {
                //hide notification and disable
                canvasGroup.alpha = 0;
                this.enabled = false;
            }
        }
        else {
            //notification overrides everything, pinning doesn't exist then
            if (pinned != null) {
                //quest still pinned, show the pinned quest
                canvasGroup.alpha = 1;
            }
            else {
                // Only an unpinned notification fades; a pinned quest keeps full alpha during a
                // notification.
                canvasGroup.alpha = vis;
            }
        }
    }

    /// <summary>
    /// Both branches restart the 6 s hold. If a notification is already showing, lastProgress is
    /// moved back by FadeInTime, so passed starts at 0.15 and the fade-in is already complete, and
    /// the visible label does not flicker back to zero. A fresh show fades in from 0.
    /// </summary>
    private void showLabel(StringBuilder content, string title) {

        Title.text = title;

        FarmHelper.SetLabelText(Label, content);

        if (enabled) {
            lastProgress = Time.realtimeSinceStartup - FadeInTime; //extend life time
        }
        else {
            lastProgress = Time.realtimeSinceStartup;
        }
        this.enabled = true;
    }

    /// <summary>
    /// Builds one line in the form icon, localized name, optional backpack count, then ":
    /// current/required", wrapped in a colour tag when isModified is set.
    /// </summary>
    private void addLine(StringBuilder sb, FarmItemDefinition shopDef, uint currentAmount, uint requiredAmount, bool isModified = false) {
        if (isModified) {
            sb.Append("<color=#AB1836>");
        }

        string radicalIcon = string.Empty;
        radicalIcon = FarmHelper.GetSnippet(shopDef.Category);
        if (!string.IsNullOrEmpty(radicalIcon)) {
            // Adds tint=1 inside the snippet's self-closing tag so the icon takes the surrounding
            // text colour.
            radicalIcon = radicalIcon.Replace("/>", " tint=1/>");
            sb.Append(radicalIcon);
            sb.Append(' ');
        }

        sb.Append(Localization.Get(shopDef.FullId, true));

        //append amount in backpack, i.e. count which is not yet on the field
        if (currentAmount < requiredAmount && shopDef.Category == ShopItemType.Crop ) {
            // Only crops whose requirement is not yet met show this count, and only when it is
            // positive.
            int amountInBackpack = StageScript.Instance.FarmData.CheckItemCount(shopDef);
            if (amountInBackpack > 0) {
                sb.Append("(x");
                sb.AppendNumber(amountInBackpack);
                sb.Append(")");
            }
        }

        sb.Append(": ");
        sb.AppendNumber(currentAmount, AppendNumberOptions.AddLeadingZero);
        sb.Append("/");
        sb.AppendNumber(requiredAmount, AppendNumberOptions.AddLeadingZero);


        if (isModified) {
            sb.Append("</color>");
        }
    }
}
