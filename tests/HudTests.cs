using System;
using System.IO;
using System.Linq;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The farm HUD's tutorial and chat, the music, the pet, the permission, ban and bind panels and the
// corrupted-data panel, run from the host's scenes with the keys a player presses.
public class HudTests : IDisposable
{
    private readonly string data = Path.Combine(Path.GetTempPath(), "hud-" + Guid.NewGuid().ToString("N"));

    public HudTests()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
        Engine.Reset();
        Scenes.PrepareWindowsFolders();
        Scenes.Register();
    }

    public void Dispose()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
    }

    private string PlayerFolder => Path.Combine(data, Steamworks.SteamUser.GetSteamID().ToString());

    private static void Press(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            Input.Press(key);
            Engine.Step();
            Input.Release(key);
            Engine.Run(0.5f, 0.1f);
        }
    }

    private static string Panel => PanelManager.Instance.CurrentPanel.name;

    // The boot scene to the title, and Return signs in to the main menu.
    private static void SignIn()
    {
        SceneManager.LoadScene("GameInit");
        Engine.Run(3f, 0.1f);
        Press(KeyCode.Return);
    }

    // From the main menu: Farms, Create, the first template, OK on the name, then play it.
    private static void PlayNewFarm()
    {
        Press(KeyCode.DownArrow, KeyCode.Return, KeyCode.Return, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return, KeyCode.Return);
        Engine.Run(3f, 0.1f);
        Assert.True(StageScript.Instance.Loaded);
    }

    [Fact]
    public void NewFarmsTutorialAdvancesAsThePlayerWalksAndSavesItsStep()
    {
        SignIn();
        PlayNewFarm();
        LocalFarmHeader header = StageScript.Instance.FarmData.LocalFarmHeader;
        var label = Object.FindObjectOfType<FarmTutorialPanel>().TutorialLabel;
        Assert.Equal(Localization.Get("Tutorial_MoveAround"), label.text);

        // Walking about 10 m completes the first step and shows the next.
        for (int i = 0; i < 200 && header.TutorialStep == FarmTutorial.TutorialSteps.Step1_MoveAround; i++)
        {
            Input.Press(KeyCode.W);
            Engine.Step(0.1f);
            Input.Release(KeyCode.W);
            Engine.Step(0.1f);
        }
        Assert.Equal(FarmTutorial.TutorialSteps.Step2_Sprint, header.TutorialStep);
        Assert.Equal(Localization.Get("Tutorial_Sprint"), label.text);

        Application.Quit();
        Engine.Step();
        Assert.Contains("\"tutorialStep\":1,", File.ReadAllText(Path.Combine(PlayerFolder, FarmManager.PLAYER_SAVE_PATH)));
    }

    [Fact]
    public void ChatLineTypedOnTheFarmGoesOverTheNetworkIntoTheChat()
    {
        SignIn();
        PlayNewFarm();
        // Return opens the chat field; the typed line is sent with Return and shows once it comes
        // back from the network.
        Press(KeyCode.Return, KeyCode.H, KeyCode.I, KeyCode.Return);
        Engine.Run(1f, 0.1f);
        var entry = GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.ChatEntries.Single();
        Assert.Equal("hi", entry.Text);
        Assert.Contains("Player</color>: hi", Object.FindObjectOfType<MilkUIChat>().Text.text);
    }

    // What the jukebox's object plays, its channels and the farm's music.
    private static string[] Playing()
    {
        return JukeboxScript.Instance.GetComponentsInChildren<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name).OrderBy(n => n).ToArray();
    }

    [Fact]
    public void JukeboxPlaysTheMenuMusicThenTheFarmsAmbienceAndMusicAtTheConfiguredVolume()
    {
        Directory.CreateDirectory(data);
        File.WriteAllText(Path.Combine(data, "global_config.xml"), "<Config><Sound><Music>0.1</Music></Sound></Config>");
        SignIn();
        Assert.Equal(new[] { "Menu" }, Playing());
        Assert.True(JukeboxScript.MainMixer.GetFloat("MusicVolume", out float music));
        Assert.Equal(-20f, music, 3);

        // The farm's ambience at once, its music after a pause of 5 to 15 seconds.
        PlayNewFarm();
        Engine.Run(16f, 0.5f);
        Assert.Equal(new[] { "Day", "Farm" }, Playing());
    }

    // A player file with one preset whose pet is the given one, at the given level.
    private void WritePlayer(string pet, int level, string banned = "")
    {
        Directory.CreateDirectory(PlayerFolder);
        File.WriteAllText(Path.Combine(PlayerFolder, FarmManager.PLAYER_SAVE_PATH),
            "{\"presets\":[{\"name\":\"Farmer\",\"Avatar\":{\"Pet\":{\"body\":\"" + pet + "\"}}}],\"banned\":[" + banned + "],\"experience\":{\"Level\":" + level + ",\"Progress\":0}}");
    }

    [Fact]
    public void DogPresetBringsItsPetToTheFarm()
    {
        WritePlayer("PetDog", 1);
        SignIn();
        PlayNewFarm();
        Assert.Equal("PetDog", FarmManager.Instance.MainPreset.Avatar.PetSelection.Body.FullId);
        Assert.NotNull(StageScript.Instance.LocalPlayer.Pet);
    }

    [Fact]
    public void PetUnlockedAtTheSavedLevelStaysInThePresetOnLoad()
    {
        // The cat needs level 3: the preset keeps it only if the level is read before it.
        WritePlayer("PetCat", 3);
        SignIn();
        Assert.Equal("PetCat", FarmManager.Instance.MainPreset.Avatar.PetSelection.Body.FullId);
    }

    [Fact]
    public void CustomPermissionsOpenTheTogglesAndAToggleChangesTheFarm()
    {
        SignIn();
        PlayNewFarm();
        FarmData farm = StageScript.Instance.FarmData;
        Assert.True(farm.IsSpecificActionAllowed(SpecificPermissionActions.PlowGravel));
        // Pause, Farm settings; guests set to Custom bring up its button, which opens the toggles.
        Press(KeyCode.Escape, KeyCode.DownArrow, KeyCode.Return, KeyCode.RightArrow);
        Assert.Equal(PlayerPermissions.Custom, (PlayerPermissions)Object.FindObjectOfType<FarmSettingsScreen>().GetComponentInChildren<MilkUISelector>().Value);
        Press(KeyCode.DownArrow, KeyCode.Return);
        Assert.Equal("UI/Game/CustomPermissions", Panel);
        Assert.NotNull(Object.FindObjectOfType<CustomPermissionSettingsScreen>());
        // The first toggle (plowing) turned off, and Escape leaves with it.
        Press(KeyCode.RightArrow, KeyCode.Escape);
        Assert.Equal("UI/Game/FarmSettings", Panel);
        Assert.False(farm.IsSpecificActionAllowed(SpecificPermissionActions.PlowGravel));
        Assert.True(farm.IsSpecificActionAllowed(SpecificPermissionActions.Water));
    }

    [Fact]
    public void ClearBansEmptiesTheBannedList()
    {
        WritePlayer("PetNone", 1, "\"42\"");
        SignIn();
        Assert.Single(FarmManager.Instance.BannedPlayers);
        // Settings, Game: the button shows the count and its click clears and saves the list.
        Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.Return);
        var clear = PanelManager.Instance.CurrentPanel.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name == "ClearBans");
        Assert.True(clear.gameObject.activeInHierarchy);
        clear.onClick.Invoke();
        Engine.Run(1f, 0.1f);
        Assert.Empty(FarmManager.Instance.BannedPlayers);
        Assert.Contains("\"banned\":[]", File.ReadAllText(Path.Combine(PlayerFolder, FarmManager.PLAYER_SAVE_PATH)));
    }

    [Fact]
    public void ClearedBindKeepsItsRowOnTheNextStart()
    {
        SignIn();
        // Settings, Controls: the first row is Move; Escape in its input-map dialog clears it,
        // and the controls are saved on the way out.
        Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
        int rows = Object.FindObjectOfType<InputMappings>().GetComponentsInChildren<UnityEngine.UI.Button>().Length;
        Press(KeyCode.Return);
        Assert.Equal("UI/Menu/InputMapDialog", Panel);
        Press(KeyCode.Escape);
        while (Panel != "UI/Menu/Settings")
        {
            Press(KeyCode.Escape);
        }

        // As on the next start: the binds read back from the player's file.
        Lorrevia.Input.Controller.GameControllerManager.Init();
        Press(KeyCode.Return);
        var mappings = Object.FindObjectOfType<InputMappings>();
        Assert.Equal(rows, mappings.GetComponentsInChildren<UnityEngine.UI.Button>().Length);
        var move = mappings.GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.GetComponentsInChildren<TMPro.TextMeshProUGUI>())
            .Single(t => t[0].text == Localization.Get("BIND_MOVE"));
        Assert.Equal(string.Empty, move[1].text);
    }

    [Fact]
    public void UnreadablePlayerFileAndBackupShowDataCorruptedThenTheMenu()
    {
        Directory.CreateDirectory(PlayerFolder);
        File.WriteAllText(Path.Combine(PlayerFolder, FarmManager.PLAYER_SAVE_PATH), "{\"presets\":[");
        File.WriteAllText(Path.Combine(PlayerFolder, FarmManager.PLAYER_BACKUP_PATH), "{\"presets\":[");
        SignIn();
        Assert.Equal("UI/Menu/DataCorrupted", Panel);
        Press(KeyCode.Return);
        Engine.Run(1f, 0.1f);
        Assert.Equal(MenuScreenScript.MainMenuPanel, Panel);
    }

    [Fact]
    public void PanelsFindEveryTextTheyAskFor()
    {
        var missing = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (text, stack, type) => { if (text.StartsWith("Localization key not found")) missing.Add(text); };
        Application.logMessageReceived += log;
        try
        {
            SignIn();
            // Find farms, its filter (searches and sorts), back to the menu.
            Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
            Assert.Equal("UI/Menu/FindFarmsFilter", Panel);
            Press(KeyCode.Escape, KeyCode.Escape);
            // The farm's shop, through its categories: none shows a key for its name.
            Press(KeyCode.UpArrow, KeyCode.UpArrow);
            PlayNewFarm();
            Press(KeyCode.Tab);
            for (int i = 0; i < 9; i++)
            {
                Assert.DoesNotContain(PanelManager.Instance.CurrentPanel.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text.StartsWith("Category"));
                Press(KeyCode.PageDown);
            }
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
        Assert.Empty(missing);
    }
}
