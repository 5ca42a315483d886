using System;
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// Text helpers for farm values: icons, times, seasons, winnings and session experience.
/// </summary>
public static class FarmHelper
{
    private static readonly Season[] seasons = { Season.Spring, Season.Summer, Season.Fall, Season.Winter };

    /// <summary>
    /// The icon of an enum value, named after it: ShopItemType.Crop gives "{Crop}".
    /// </summary>
    public static string GetSnippet(Enum value)
    {
        return Localization.GetSnippet("{" + value + "}");
    }

    public static string GetPingSnippet(int ping)
    {
        return Localization.GetSnippet(ping < 100 ? "{PingGood}" : (ping < 250 ? "{PingMedium}" : "{PingBad}"));
    }

    public static string Localize(FailedActionReason reason)
    {
        return Localization.Get("FailedActionReason_" + reason);
    }

    public static void SetLabelText(TextMeshProUGUI label, StringBuilder sb)
    {
        if (label != null)
        {
            label.text = sb.ToString();
        }
    }

    public static void SetLabelText(TextMeshProUGUI label, string text)
    {
        label.text = text;
    }

    /// <summary>
    /// Writes seconds (a tick is a second) as days, hours, minutes and seconds, skipping zero parts.
    /// </summary>
    public static void FormatTime(uint seconds, StringBuilder sb, bool showSeconds = true)
    {
        uint days = seconds / GameGlobals.TicksPerDay;
        uint hours = seconds % GameGlobals.TicksPerDay / GameGlobals.TicksPerHour;
        uint minutes = seconds % GameGlobals.TicksPerHour / GameGlobals.TicksPerMinute;
        uint secs = seconds % GameGlobals.TicksPerMinute;
        int start = sb.Length;
        AppendTimePart(sb, start, days, "d");
        AppendTimePart(sb, start, hours, "h");
        AppendTimePart(sb, start, minutes, "m");
        if (showSeconds)
        {
            AppendTimePart(sb, start, secs, "s");
        }
        if (sb.Length == start)
        {
            sb.Append(showSeconds ? "0s" : "0m");
        }
    }

    private static void AppendTimePart(StringBuilder sb, int start, uint value, string unit)
    {
        if (value == 0)
        {
            return;
        }
        if (sb.Length > start)
        {
            sb.Append(' ');
        }
        sb.Append(value).Append(unit);
    }

    public static void FormatSeasons(Season season, StringBuilder sb)
    {
        foreach (Season s in seasons)
        {
            if ((season & s) != 0)
            {
                sb.Append(GetSnippet(s));
            }
        }
    }

    /// <summary>
    /// Money, then experience; newLine puts the experience on its own line. This form has no
    /// resources, so includeResources changes nothing.
    /// </summary>
    public static void FormatWinnings(FarmMoney money, uint xp, StringBuilder sb, bool showPlusIcon = false, bool newLine = false, bool includeResources = true)
    {
        money.ToString(sb, showPlusIcon);
        if (xp == 0)
        {
            return;
        }
        sb.Append(newLine ? '\n' : ' ');
        FarmMoney.ToStringPretty(xp, sb, showPlusIcon);
        sb.Append(Localization.GetSnippet("{XP}"));
    }

    /// <summary>
    /// Packs a level and its progress (0..1) into one session value: level * 1000 + progress * 1000.
    /// </summary>
    public static int EncodeExperience(uint level, float progress)
    {
        return (int)level * 1000 + Mathf.Clamp((int)(progress * 1000f), 0, 999);
    }

    public static void DecodeExperience(int value, out uint level, out float progress)
    {
        level = (uint)(value / 1000);
        progress = value % 1000 / 1000f;
    }
}
