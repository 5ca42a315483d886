using Lorrevia;
using Lorrevia.GameUtils.Mode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DataTests
{
    static Button FindButton(MilkPanel panel, string name)
    {
        foreach (var button in panel.GetComponentsInChildren<Button>(true))
        {
            if (button.name == name)
            {
                return button;
            }
        }
        return null;
    }

    [Fact]
    public void ShippedMainMenuExitButtonAsksThroughTheShippedDialogThenQuits()
    {
        Engine.Reset();
        // The main menu scene as the host builds it, for a signed-in player coming back to the menu.
        new GameObject("GameInit").AddComponent<GameInit>();
        GameManager.SetMainPlayer(PlayerIndex.One);
        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.MainMenu;
        var menu = new GameObject("Menu");
        new GameObject("Canvas").AddComponent<Canvas>().transform.SetParent(menu.transform, false);
        menu.AddComponent<PanelManager>();
        menu.AddComponent<MenuScreenScript>();
        Engine.Step();

        var main = Assert.IsType<MainScreen>(PanelManager.Instance.CurrentPanel);
        Assert.Equal(MenuScreenScript.MainMenuPanel, main.name);

        // The prefab's Exit button names MainScreen.ActionExit, which asks in the default dialog.
        FindButton(main, "Exit").onClick.Invoke();
        Engine.Step();
        var dialog = Assert.IsType<UIMessageBoxContainer>(PanelManager.Instance.CurrentPanel);
        Assert.Equal(PanelManager.DefaultDialog, dialog.name);
        Assert.False(FindButton(dialog, "OK").gameObject.activeSelf);
        Assert.False(Engine.QuitRequested);

        // Its Yes button names ActionYes: the dialog closes and the answer quits the game.
        FindButton(dialog, "Yes").onClick.Invoke();
        Assert.Same(main, PanelManager.Instance.CurrentPanel);
        Assert.True(Engine.QuitRequested);
        Engine.Reset();
    }
}
