using System.Collections;
using Lorrevia.GameUtils.Mode;
using UnityEngine;

/// <summary>
/// The main menu scene's start: opens the panel that the code asked for before loading the scene
/// (the title on first arrival, the main menu after a farm, the dedicated server's panel, ...).
/// </summary>
public class MenuScreenScript : MonoBehaviour
{
    public enum MainMenuStartPanels
    {
        Default,
        Title,
        MainMenu,
        Disconnected,
        LoadError,
        JoinInvited,
        Dedicated
    }

    public const string TitlePanel = "UI/Menu/Title";
    public const string MainMenuPanel = "UI/Menu/MainMenu";
    public const string DedicatedPanel = "UI/Menu/Dedicated";
    public const string AutoConfigPanel = "UI/Menu/AutoConfig";

    /// <summary>The panel the next load of the menu opens; the intro leads to the title.</summary>
    public static MainMenuStartPanels StartPanel = MainMenuStartPanels.Title;

    /// <summary>The panel this menu was opened with.</summary>
    public static MainMenuStartPanels PreviousStartPanel { get; private set; } = MainMenuStartPanels.Default;

    private IEnumerator Start()
    {
        PreviousStartPanel = StartPanel;
        StartPanel = MainMenuStartPanels.Default;

        var panelManager = PanelManager.Instance;
        switch (PreviousStartPanel)
        {
            case MainMenuStartPanels.Dedicated:
                panelManager.Switch(DedicatedPanel);
                break;
            case MainMenuStartPanels.Default:
            case MainMenuStartPanels.Title:
                // Until the graphics were tuned once, AutoConfig tunes them and then shows the title.
                panelManager.Switch(Config.GlobalConfig.Instance.DoInitialConfig ? AutoConfigPanel : TitlePanel);
                break;
            default:
                // Without a signed-in player there is no menu to return to.
                panelManager.Switch(GameManager.MainPlayerIndex.HasValue ? MainMenuPanel : TitlePanel);
                // A message waits a frame for the menu's Start to select its first widget, which the menu
                // keeps while the message covers it and gets back when the message closes.
                yield return null;
                if (PreviousStartPanel == MainMenuStartPanels.Disconnected)
                {
                    panelManager.ShowMessageBox(Localization.Get("DisconnectedTitle"), Localization.Get("DisconnectedText"));
                }
                else if (PreviousStartPanel == MainMenuStartPanels.LoadError)
                {
                    panelManager.ShowMessageBox(Localization.Get("FarmLoadErrorTitle"), Localization.Get("FarmLoadErrorText"));
                }
                break;
        }
    }
}
