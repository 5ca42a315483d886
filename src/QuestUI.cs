/*
 * Fills a quest summary panel once at startup from the first active quest: a title, then one
 * rich-text row per quest item, then a reward row. Each row places a category icon and localized
 * name left-aligned, then "<line-height=1px>\n<align=right>" moves to a new line that advances
 * almost no height, so the right-aligned progress or reward appears on the same visual row.
 * "<line-height=39px>" restores the spacing before the next row. GenerateQuestName returns an
 * empty string, so the title ends up empty and no leading blank line is added.
 */
using System;
using Logic.Farm;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;
using System.Text;
using Logic;

public class QuestUI : MonoBehaviour
{
    public TextMeshProUGUI QuestTitle;

    public TextMeshProUGUI ValuesLabel;

    void Start()
    {
        FarmData farmData = StageScript.Instance.FarmData;
        // Only the first active quest is shown, and the code needs at least one to exist.
        Quest activeQuest = farmData.ActiveQuests[0];

        StringBuilder sb = new StringBuilder();

        string questname = GenerateQuestName(activeQuest);
        // A blank line before the rows is added only when there is a name to show above them.
        if (!string.IsNullOrEmpty(questname))
        {
            QuestTitle.SetText(questname);
            sb.AppendLine();
        }

        // Set again unconditionally, so an empty name also clears the title.
        QuestTitle.SetText(questname);

        foreach (Quest.QuestItem item in activeQuest.QuestItems)
        {
            string radicalIcon = string.Empty;
            // Categories other than these four get no icon.
            switch (item.ShopItem.Category)
            {
                case ShopItemType.Animal:
                    radicalIcon = Localization.GetSnippet("{Animal}");
                    break;
                case ShopItemType.Tree:
                    radicalIcon = Localization.GetSnippet("{Tree}");
                    break;
                case ShopItemType.Crop:
                    radicalIcon = Localization.GetSnippet("{Crop}");
                    break;
                case ShopItemType.Pond:
                    radicalIcon = Localization.GetSnippet("{Pond}");
                    break;
            }
            sb.Append("<align=left>");
            if (!string.IsNullOrEmpty(radicalIcon))
            {
                sb.Append(radicalIcon);
            }
            sb.Append(Localization.Get(item.ShopItem.FullId, true));

            sb.Append("<line-height=1px>\n<align=right>");
            // A completed item's count is shown in green.
            if (item.Complete)
            {
                sb.Append("<color=#227722>");
            }
            sb.AppendNumber(item.Progress, AppendNumberOptions.AddLeadingZero);
            sb.Append("/");
            sb.AppendNumber(item.RequiredAmount, AppendNumberOptions.AddLeadingZero);

            if (item.Complete)
            {
                sb.Append("</color>");
            }
            sb.Append("<line-height=39px>");
            sb.AppendLine();
        }

        sb.AppendLine();
        sb.Append("<align=left>");
        sb.Append(Localization.GetSnippet("{Decoration}"));
        sb.Append(Localization.Get("Reward", false));
        sb.Append("<line-height=1px>\n<align=right>");
        // Applies to the whole builder at this point, tinting every item icon and the decoration
        // icon; tags that FormatWinnings appends afterwards are not affected.
        sb.Replace("/>", " tint=1/>");
        FarmHelper.FormatWinnings(activeQuest.RewardMoney, activeQuest.RewardExperience, sb, false, false);
        sb.Append("<line-height=39px>");

        FarmHelper.SetLabelText(ValuesLabel, sb);
    }

    /// <summary>
    /// Always returns an empty string.
    /// </summary>
    public static string GenerateQuestName(Quest quest)
    {
        return string.Empty;
    }
}
