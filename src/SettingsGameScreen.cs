/*
 * Shows and saves gameplay preferences. Awake finds each selector and the clear-bans button among
 * the panel's children by tag suffix, and Start fills them from GameConfig.GameConfigSection and
 * the localization tables. ActionBack writes every value back, applies and saves both config
 * files, then broadcasts OnSettingsChanged. The language and chat-mode lists are rebuilt on each
 * Start, so a selector index maps straight to a Localization.knownLanguages entry or a
 * TextChatSettingsValues value. The clear-bans button shows only when a FarmManager exists and
 * holds at least one banned player.
 */
using Logic.Mode;
using Config;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using static Lorrevia.Utils.SceneUtils;

public class SettingsGameScreen : MilkPanel
{
    private MilkUISelector languageSelector;
    private MilkUISelector tutorialToggle;
    private MilkUISelector chatModeSelector;
    private GameObject clearBansButton;
    private MilkUISelector gameplayStatsSelector;
    private MilkUISelector resetCameraToggle;
    private TextMeshProUGUI clearBansText;
    public string LanguageSelectorTag = "Language";
    public string TutorialTag = "Tutorial";
    public string ClearBansTag = "ClearBans";
    public string ChatModeTag = "ChatMode";
    public string GameplayStatsTag = "GameplayStats";
    public string ResetCamera = "ResetCamera";
    public override void Awake()
    {
        base.Awake();
        // Awake only resolves references, so Start, which Unity runs after every Awake, can rely
        // on them being set.
        languageSelector = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, LanguageSelectorTag);
        tutorialToggle = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, TutorialTag);
        chatModeSelector = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, ChatModeTag);
        gameplayStatsSelector = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, GameplayStatsTag);
        clearBansButton = GetChildWithSuffix(gameObject, ClearBansTag, true);
        // The label is searched inside the clear-bans button, so this lookup depends on the button
        // found on the line above.
        clearBansText = SceneUtils.GetComponentInChildren<TextMeshProUGUI>(clearBansButton, true);
        resetCameraToggle = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, ResetCamera);
    }
    public override void Start()
    {
        base.Start();
        GetLanguages();
        // Each boolean setting goes through MakeToggle before its state is loaded from config, and
        // ActionBack reads it back through AsToggle.
        tutorialToggle.MakeToggle();
        tutorialToggle.Toggle = GameConfig.GameConfigSection.ShowTutorial;
        resetCameraToggle.MakeToggle();
        resetCameraToggle.Toggle = GameConfig.GameConfigSection.ResetCameraOnTeleport;
        GetChatMode();
        gameplayStatsSelector.MakeToggle();
        gameplayStatsSelector.Toggle = GameConfig.GameConfigSection.EnableStats;
        // The button appears only for an existing FarmManager with one or more bans, and the ban
        // count is passed as the first format argument of the localized text.
        if (FarmManager.HasInstance && FarmManager.Instance.BannedPlayers.Count > 0)
        {
            clearBansButton.SetActive(true);
            clearBansText.text = string.Format(Localization.Get("ClearBannedPlayers"), FarmManager.Instance.BannedPlayers.Count);
        }
        else
        {
            clearBansButton.SetActive(false);
        }
    }
    private void GetLanguages()
    {
        if (languageSelector == null)
            return;
        languageSelector.Options.Clear();
        // Options follow the order of Localization.knownLanguages, so index i is the array index
        // that ActionBack reads back. The entry equal to the current language is selected, and if
        // none matches, Value keeps whatever it already held.
        for (var i = 0; i < Localization.knownLanguages.Length; i++)
        {
            var lang = Localization.knownLanguages[i];
            languageSelector.Options.Add(lang);
            if (lang == Localization.language)
            {
                languageSelector.Value = i;
            }
        }

        languageSelector.Refresh();
    }
    private void GetChatMode()
    {
        if (chatModeSelector == null)
            return;
        chatModeSelector.Options.Clear();
        // Three entries are built from TextChatSettingsValues 0, 1 and 2, each keyed as "Chat_"
        // plus the enum name. Index therefore equals enum value, and the casts here and in
        // ActionBack match.
        for (var i = 0; i <3; i++)
        {
            chatModeSelector.Options.Add(Localization.Get("Chat_"+((GameConfigSection.TextChatSettingsValues)i).ToString()));
        }
        chatModeSelector.Value = (int)GameConfig.GameConfigSection.TextChatSettings;
        chatModeSelector.Refresh();
    }
    public override void ActionBack()
    {
        // The language changes only when the selected index falls between 0 and the last index of
        // knownLanguages.
        if (GameMath.Between(0, Localization.knownLanguages.Length - 1, languageSelector.Value))
            Localization.language = Localization.knownLanguages[languageSelector.Value];
        GameConfig.GameConfigSection.ShowTutorial = tutorialToggle.AsToggle;
        // Turned off on the farm, the tutorial in progress is skipped.
        if (!tutorialToggle.AsToggle && StageScript.Instance != null)
            StageScript.Instance.SkipTutorial();
        GameConfig.GameConfigSection.ResetCameraOnTeleport = resetCameraToggle.AsToggle;
        GameConfig.GameConfigSection.TextChatSettings = (GameConfigSection.TextChatSettingsValues)chatModeSelector.Value;
        GameConfig.GameConfigSection.EnableStats = gameplayStatsSelector.AsToggle;
        // Apply runs after every field is assigned and before saving, so the running game and the
        // saved files get the same values; base.ActionBack comes last.
        GameConfig.Instance.Apply();
        GameConfig.SaveConfig();
        GlobalConfig.SaveConfig();
        BroadcastAll("OnSettingsChanged");
        base.ActionBack();
    }

    /// <summary>
    /// Clears bans on the farm when one exists, then rewrites the button label with the count read
    /// after that call.
    /// </summary>
    public void ClearBannedPlayers()
    {
        if (FarmManager.HasInstance)
        {
            FarmManager.Instance.ClearBannedPlayers();
        }
        clearBansText.text = string.Format(Localization.Get("ClearBannedPlayers"), FarmManager.Instance.BannedPlayers.Count);
    }
}
