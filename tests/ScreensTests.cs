using UnityEngine;
using Xunit;

public class ScreensTests
{
    [Fact]
    public void MainMenuSceneOpensItsStartPanelThroughPanelManager()
    {
        Engine.Reset();
        // As the scenes hold them: the boot scene's GameInit (kept across loads), then the main
        // menu's root with its canvas, panel manager and menu script.
        new GameObject("GameInit").AddComponent<GameInit>();
        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Title;
        // On a machine whose graphics were tuned once (AutoConfig comes first otherwise).
        Config.GlobalConfig.Instance.DoInitialConfig = false;

        var menu = new GameObject("Menu");
        new GameObject("Canvas").AddComponent<Canvas>().transform.SetParent(menu.transform, false);
        menu.AddComponent<PanelManager>();
        menu.AddComponent<MenuScreenScript>();
        Engine.Step();

        var title = PanelManager.Instance.CurrentPanel;
        Assert.Equal(MenuScreenScript.TitlePanel, title.name);
        Assert.NotNull(title.GetComponent<PressAToStart>());
        Assert.True(title.Interactable);
        Assert.Same(menu.GetComponentInChildren<Canvas>().transform, title.transform.parent);
        // The next load of the menu decides again, unless the code asks for a panel.
        Assert.Equal(MenuScreenScript.MainMenuStartPanels.Title, MenuScreenScript.PreviousStartPanel);
        Assert.Equal(MenuScreenScript.MainMenuStartPanels.Default, MenuScreenScript.StartPanel);
    }
}
