using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The game's texts in the current language, from Resources/Localization/ (one file per language:
/// its name, whether it reads right to left, its texts by key and its snippets by alias). A text
/// may hold aliases in braces, such as {Interact}: each is replaced by the snippet set for it at
/// run time, the sprite set for it, or the language's snippet, in that order.
/// </summary>
public static class Localization
{
    private class Language
    {
        public string Name;
        public bool RightToLeft;
        public Dictionary<string, string> Texts = new Dictionary<string, string>();
        public Dictionary<string, string> Snippets = new Dictionary<string, string>();
    }

    private static readonly Regex aliasPattern = new Regex(@"\{[A-Za-z_][A-Za-z0-9_]*\}");
    private static readonly Dictionary<string, string> spriteAliases = new Dictionary<string, string>();
    private static readonly Dictionary<string, string> snippetAliases = new Dictionary<string, string>();
    private static List<Language> languages;
    private static Language current;

    public static event Action onLocalize;

    private static List<Language> Languages
    {
        get
        {
            if (languages == null)
            {
                languages = new List<Language>();
                foreach (TextAsset asset in Resources.LoadAll<TextAsset>("Localization"))
                {
                    JObject json = JObject.Parse(asset.text);
                    var language = new Language
                    {
                        Name = (string)json["language"],
                        RightToLeft = (bool?)json["rtl"] ?? false,
                        Texts = json["texts"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>(),
                        Snippets = json["snippets"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>(),
                    };
                    languages.Add(language);
                }
            }
            return languages;
        }
    }

    private static Language Current
    {
        get
        {
            if (current == null)
                current = Languages.Find(l => l.Name == "English") ?? (Languages.Count > 0 ? Languages[0] : new Language { Name = "English" });
            return current;
        }
    }

    public static string[] knownLanguages => Languages.ConvertAll(l => l.Name).ToArray();

    /// <summary>
    /// The current language's name; setting a known one switches to it and refreshes the texts.
    /// </summary>
    public static string language
    {
        get => Current.Name;
        set
        {
            Language found = Languages.Find(l => l.Name == value);
            if (found == null || found == current)
                return;
            current = found;
            RefreshWidgets();
        }
    }

    public static bool IsRTL => Current.RightToLeft;

    /// <summary>
    /// The text of a key with its aliases replaced; a missing key gives the key itself.
    /// </summary>
    public static string Get(string key, bool warnIfMissing = true)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;
        string text;
        if (!Current.Texts.TryGetValue(key, out text))
        {
            if (warnIfMissing)
                Debug.LogWarning("Localization key not found: '" + key + "' for language " + Current.Name);
            return key;
        }
        return GetTags(text, warnIfMissing);
    }

    /// <summary>
    /// The text given with its aliases replaced.
    /// </summary>
    public static string GetTags(string text, bool warnIfMissing = true)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0)
            return text;
        return aliasPattern.Replace(text, m => GetSnippet(m.Value));
    }

    /// <summary>
    /// What an alias (with its braces) stands for, or the alias itself when nothing is set.
    /// </summary>
    public static string GetSnippet(string alias)
    {
        string value;
        if (snippetAliases.TryGetValue(alias, out value))
            return value;
        if (spriteAliases.TryGetValue(alias, out value))
            return GetSpriteText(value);
        if (Current.Snippets.TryGetValue(alias, out value))
            return value;
        return alias;
    }

    public static string GetSpriteText(string spriteName)
    {
        return "<sprite name=\"" + spriteName + "\"/>";
    }

    public static void SetSpriteAlias(string alias, string spriteName)
    {
        spriteAliases[alias] = spriteName;
    }

    public static void SetSnippetAlias(string alias, string text)
    {
        snippetAliases[alias] = text;
    }

    /// <summary>
    /// Tells every localized label to take its text again.
    /// </summary>
    public static void RefreshWidgets()
    {
        onLocalize?.Invoke();
    }
}
