using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Config;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The farm HUD's tutorial and chat, the music, the pet, the permission, ban and bind panels and the
// corrupted-data panel, run from the host's scenes with the keys a player presses. Each start of the
// game runs in an AppDomain of its own, which has the statics of a new process.
public class HudTests : IDisposable
{
    private readonly string data = Path.Combine(Path.GetTempPath(), "hud-" + Guid.NewGuid().ToString("N"));

    public HudTests()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
    }

    private static void Start(CrossAppDomainDelegate scenario)
    {
        AppDomain domain = AppDomain.CreateDomain("HudTests", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.DoCallBack(scenario);
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    private static string PlayerFile => Path.Combine(Application.persistentDataPath, Steamworks.SteamUser.GetSteamID().ToString(), FarmManager.PLAYER_SAVE_PATH);

    private static string Panel => PanelManager.Instance.CurrentPanel.name;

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

    // Down, then up, to the widget of that name, and Return on it.
    private static void Choose(string name)
    {
        foreach (KeyCode key in new[] { KeyCode.DownArrow, KeyCode.UpArrow })
        {
            for (int i = 0; i < 12 && EventSystem.current.currentSelectedGameObject.name != name; i++)
            {
                Press(key);
            }
        }
        Press(KeyCode.Return);
    }

    // The boot scene to the title, and Return (or the pad's A) signs in to the main menu.
    private static void SignIn(GamepadDevice pad = null)
    {
        Scenes.PrepareWindowsFolders();
        Scenes.Register();
        SceneManager.LoadScene("GameInit");
        for (int i = 0; i < 60 && PanelManager.Instance?.CurrentPanel?.name != MenuScreenScript.TitlePanel; i++)
        {
            Engine.Run(0.5f, 0.1f);
        }
        if (pad == null)
        {
            Press(KeyCode.Return);
            return;
        }
        pad.Press((int)Lorrevia.Input.Buttons.A);
        Engine.Step();
        pad.Release((int)Lorrevia.Input.Buttons.A);
        Engine.Run(0.5f, 0.1f);
    }

    // From the main menu: a new farm on the first template with the proposed name.
    private static void PlayNewFarm()
    {
        Choose("NewFarm");
        Press(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
        Engine.Run(3f, 0.1f);
        Assert.True(StageScript.Instance.Loaded);
    }

    // A player file with one preset and its pet, the level and the banned players.
    private static void WritePlayer(string pet, int level, string banned = "")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(PlayerFile));
        File.WriteAllText(PlayerFile, "{\"presets\":[{\"name\":\"Farmer\",\"Avatar\":{\"Pet\":{\"body\":\"" + pet + "\"}}}],\"banned\":[" + banned
            + "],\"experience\":{\"Level\":" + level + ",\"Progress\":0}}");
    }

    [Fact]
    public void NewFarmsTutorialAdvancesAsThePlayerWalksAndSavesItsStep() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        LocalFarmHeader header = StageScript.Instance.FarmData.LocalFarmHeader;
        TextMeshProUGUI label = Object.FindObjectOfType<FarmTutorialPanel>().TutorialLabel;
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
        Assert.Contains("\"tutorialStep\":1,", File.ReadAllText(PlayerFile));
    });

    [Fact]
    public void TutorialTurnedOffOnTheFarmIsSkippedAndOnAgainANewFarmPlaysIt() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        LocalFarmHeader first = StageScript.Instance.FarmData.LocalFarmHeader;
        Press(KeyCode.Escape);
        Choose("Settings");
        Choose("Game");
        Press(KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.Escape, KeyCode.Escape, KeyCode.Escape);
        Assert.Null(Object.FindObjectOfType<FarmTutorialPanel>());
        Assert.Equal(FarmTutorial.TutorialSteps.TutorialComplete, first.TutorialStep);

        Press(KeyCode.Escape);
        Choose("ExitFarm");
        Press(KeyCode.Return);
        Engine.Run(3f, 0.1f);
        // Turned on again in the menu, the player's second farm plays it.
        Choose("Settings");
        Choose("Game");
        Press(KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.Escape, KeyCode.Escape);
        Choose("Farms");
        Choose("Create");
        Press(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
        Assert.True(FarmManager.Instance.Farms.Single(f => f != first).TutorialInProgress);
    });

    [Fact]
    public void QuestLogListsTheQuestsPinsUnpinsAndAbandonsOneADay() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        FarmData farm = StageScript.Instance.FarmData;
        // Level 6 brings a second quest, of the next length.
        while (farm.Experience.Level < 6)
        {
            farm.EarnXp(100, null);
        }
        Press(KeyCode.J);
        Assert.Equal("UI/Game/QuestLog", Panel);
        // A row a quest by length: its title, its items with progress.
        Transform rows = PanelManager.Instance.CurrentPanel.transform.Find("List/Viewport/Content");
        Quest[] quests = farm.ActiveQuests.OrderBy(q => q.Length).ToArray();
        Assert.Equal(quests.Select(q => q.Lore.Title), rows.Cast<Transform>().Select(r => r.Find("Title").GetComponent<TextMeshProUGUI>().text));
        Quest.QuestItem item = quests[1].QuestItems[0];
        Assert.Contains(Localization.Get(item.ShopItem.FullId) + ": 00/" + item.RequiredAmount, rows.GetChild(1).Find("Items").GetComponent<TextMeshProUGUI>().text);

        // Return pins the selected quest (the HUD keeps it shown), LeftControl unpins it.
        Press(KeyCode.DownArrow, KeyCode.Return);
        Assert.Same(quests[1], farm.PinnedQuest);
        Assert.Equal(quests[1].Lore.Title, Object.FindObjectOfType<QuestProgress>().Title.text);
        Press(KeyCode.LeftControl);
        Assert.Null(farm.PinnedQuest);

        // LeftAlt asks, Return abandons: a new quest of that length; the second the same day is refused.
        Press(KeyCode.LeftAlt);
        Assert.Equal("UI/Menu/DialogStage", Panel);
        Engine.Run(0.5f, 0.1f);
        Press(KeyCode.Return);
        Assert.DoesNotContain(quests[1], farm.ActiveQuests);
        Assert.Equal(quests.Select(q => q.Length), farm.ActiveQuests.Select(q => q.Length).OrderBy(l => l));
        Quest[] left = farm.ActiveQuests.ToArray();
        Press(KeyCode.LeftAlt);
        Assert.Equal("UI/Menu/Dialog", Panel);
        Press(KeyCode.Return);
        Assert.Equal(left, farm.ActiveQuests);
        Application.Quit();
        Engine.Step();
    });

    [Fact]
    public void InterfaceSizeAndSafeAreaBigOnTheFarmScaleTheCanvasAndInsetTheHud() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        Press(KeyCode.Escape);
        Choose("Settings");
        Choose("UI");
        Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.Escape, KeyCode.Escape);
        // Big: the canvas' reference is 0.95 of 1920x1080, and the HUD's 5% inset a quarter of it
        // across and three quarters up and down.
        Assert.Equal(1920f / 1824f, PanelManager.Instance.Canvas.scaleFactor, 4);
        Assert.Equal("(11.4, 19.2)", Object.FindObjectOfType<GameHud>().GetComponent<RectTransform>().offsetMin.ToString());
    });

    [Fact]
    public void TutorialTurnedOffInTheMenuIsNotPlayedOnAFarmWhoseTutorialIsUnderWay() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        Press(KeyCode.Escape);
        Choose("ExitFarm");
        Press(KeyCode.Return);
        Engine.Run(3f, 0.1f);
        Choose("Settings");
        Choose("Game");
        Press(KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.Escape, KeyCode.Escape);
        Choose("Resume");
        Engine.Run(3f, 0.1f);
        Assert.True(StageScript.Instance.FarmData.LocalFarmHeader.TutorialInProgress);
        Assert.Null(Object.FindObjectOfType<FarmTutorialPanel>());
        Application.Quit();
        Engine.Step();
    });

    [Fact]
    public void ChatLineTypedOnTheFarmGoesOverTheNetworkIntoTheChat() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        // Return opens the chat field; the typed line is sent with Return and shows once it comes
        // back from the network.
        Press(KeyCode.Return, KeyCode.H, KeyCode.I, KeyCode.Return);
        Engine.Run(1f, 0.1f);
        Assert.Equal("hi", GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.ChatEntries.Single().Text);
        Assert.Contains("Player</color>: hi", Object.FindObjectOfType<MilkUIChat>().Text.text);
        Application.Quit();
        Engine.Step();
    });

    [Fact]
    public void HostLogsEachChatLineOnceOnTheSecondOnlineFarmOfARun() => Start(() =>
    {
        var lines = new List<string>();
        Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("Chat: ")) lines.Add(text); };
        SignIn();
        PlayNewFarm();
        for (int farm = 0; farm < 2; farm++)
        {
            Press(KeyCode.Return, KeyCode.H, KeyCode.I, KeyCode.Return);
            Engine.Run(1f, 0.1f);
            Assert.Equal(farm + 1, lines.Count);
            // Exit to the main menu, whose Return plays the farm again.
            Press(KeyCode.Escape);
            Choose("ExitFarm");
            Press(KeyCode.Return);
            Engine.Run(3f, 0.1f);
            Press(KeyCode.Return);
            Engine.Run(3f, 0.1f);
        }
        Assert.Equal("Chat: Text Player: hi", lines.Distinct().Single());
        Application.Quit();
        Engine.Step();
    });

    // What the jukebox's object plays: its channels and the farm's music.
    private static string[] Playing()
    {
        return JukeboxScript.Instance.GetComponentsInChildren<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name).OrderBy(n => n).ToArray();
    }

    [Fact]
    public void JukeboxPlaysTheMenuMusicThenTheFarmsAmbienceAndMusicAtTheConfiguredVolume() => Start(() =>
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "global_config.xml"), "<Config><Sound><Music>0.1</Music></Sound></Config>");
        SignIn();
        Assert.Equal(new[] { "Menu" }, Playing());
        Assert.True(JukeboxScript.MainMixer.GetFloat("MusicVolume", out float music));
        Assert.Equal(-20f, music, 3);

        // The farm's ambience at once, its music after a pause of 5 to 15 seconds.
        PlayNewFarm();
        Engine.Run(16f, 0.5f);
        Assert.Equal(new[] { "Day", "Farm" }, Playing());
        Application.Quit();
        Engine.Step();
    });

    [Fact]
    public void DogPresetBringsItsPetToTheFarm() => Start(() =>
    {
        WritePlayer("PetDog", 1);
        SignIn();
        PlayNewFarm();
        Assert.Equal("PetDog", FarmManager.Instance.MainPreset.Avatar.PetSelection.Body.FullId);
        Assert.NotNull(StageScript.Instance.LocalPlayer.Pet);
        Application.Quit();
        Engine.Step();
    });

    [Fact]
    public void PetUnlockedAtTheSavedLevelStaysInThePresetOnLoad() => Start(() =>
    {
        // The cat needs level 3: the preset keeps it only if the level is read before it.
        WritePlayer("PetCat", 3);
        SignIn();
        Assert.Equal("PetCat", FarmManager.Instance.MainPreset.Avatar.PetSelection.Body.FullId);
    });

    [Fact]
    public void CustomPermissionsOpenTheTogglesAndAToggleChangesTheFarm() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        FarmData farm = StageScript.Instance.FarmData;
        Assert.True(farm.IsSpecificActionAllowed(SpecificPermissionActions.PlowGravel));
        // Pause, Farm settings; guests set to Custom bring up its button, which opens the toggles.
        Press(KeyCode.Escape);
        Choose("FarmSettings");
        Assert.Equal("GuestPermissions", EventSystem.current.currentSelectedGameObject.name);
        Press(KeyCode.RightArrow);
        Assert.Equal(PlayerPermissions.Custom, (PlayerPermissions)EventSystem.current.currentSelectedGameObject.GetComponent<MilkUISelector>().Value);
        Choose("CustomPermissions");
        Assert.Equal("UI/Game/CustomPermissions", Panel);
        Assert.Equal(Localization.Get("SpecificPermission_PlowGravel"), Object.FindObjectOfType<CustomPermissionSettingsScreen>().GetComponentInChildren<TextMeshProUGUI>().text);
        // The first toggle (plowing) turned off, and Escape leaves with it.
        Press(KeyCode.RightArrow, KeyCode.Escape);
        Assert.Equal("UI/Game/FarmSettings", Panel);
        Assert.False(farm.IsSpecificActionAllowed(SpecificPermissionActions.PlowGravel));
        Assert.True(farm.IsSpecificActionAllowed(SpecificPermissionActions.Water));
        Application.Quit();
        Engine.Step();
    });

    [Fact]
    public void ClearContentsAsksTwiceToClearTheFarmNamingWhatItPaysBack() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        FarmData farm = StageScript.Instance.FarmData;
        farm.EmptyFarm(StageScript.Instance.LocalPlayer, false, out FarmMoney back, out _);
        long coins = farm.Money.Coins;
        // Pause, Farm settings, Clear contents; Yes to both questions clears the farm and pays back.
        Press(KeyCode.Escape);
        Choose("FarmSettings");
        Choose("ClearContents");
        Func<string> body = () => PanelManager.Instance.CurrentPanel.transform.Find("Body").GetComponent<TextMeshProUGUI>().text;
        Assert.Equal("Clear the farm's contents? You get " + back + " back.", body());
        // Each question takes no answer in its first half second.
        Engine.Run(0.5f, 0.1f);
        Press(KeyCode.Return);
        Assert.StartsWith("Are you sure you want to clear the farm?", body());
        Engine.Run(0.5f, 0.1f);
        Press(KeyCode.Return);
        Assert.Equal(coins + back.Coins, farm.Money.Coins);
        Application.Quit();
        Engine.Step();
    });

    [Fact]
    public void ClearBansEmptiesTheBannedList() => Start(() =>
    {
        WritePlayer("PetNone", 1, "\"42\"");
        SignIn();
        Assert.Single(FarmManager.Instance.BannedPlayers);
        // Settings, Game: the button shows for a ban, and its click clears and saves the list.
        Choose("Settings");
        Choose("Game");
        Button clear = PanelManager.Instance.CurrentPanel.GetComponentsInChildren<Button>().Single(b => b.name == "ClearBans");
        Assert.True(clear.gameObject.activeInHierarchy);
        clear.onClick.Invoke();
        Engine.Run(1f, 0.1f);
        Assert.Empty(FarmManager.Instance.BannedPlayers);
        Assert.Contains("\"banned\":[]", File.ReadAllText(PlayerFile));
    });

    [Fact]
    public void ClearedBindKeepsItsRowOnTheNextStart() => Start(() =>
    {
        SignIn();
        // Settings, Controls: the first row is Move; Escape in its input-map dialog clears it and
        // only closes the dialog, and the controls are saved on the way out.
        Choose("Settings");
        Choose("Controls");
        int rows = Object.FindObjectOfType<InputMappings>().GetComponentsInChildren<Button>().Length;
        Press(KeyCode.Return);
        Assert.Equal("UI/Menu/InputMapDialog", Panel);
        Press(KeyCode.Escape);
        Assert.Equal("UI/Menu/SettingsControls", Panel);
        Press(KeyCode.Escape);

        // As on the next start: the binds read back from the player's file.
        Lorrevia.Input.Controller.GameControllerManager.Init();
        Choose("Controls");
        InputMappings mappings = Object.FindObjectOfType<InputMappings>();
        Assert.Equal(rows, mappings.GetComponentsInChildren<Button>().Length);
        TextMeshProUGUI[] move = mappings.GetComponentsInChildren<Button>().Select(b => b.GetComponentsInChildren<TextMeshProUGUI>())
            .Single(t => t[0].text == Localization.Get("BIND_MOVE"));
        Assert.Equal(string.Empty, move[1].text);
    });

    [Fact]
    public void UnreadablePlayerFileAndBackupShowDataCorruptedThenTheMenu() => Start(() =>
    {
        Directory.CreateDirectory(Path.GetDirectoryName(PlayerFile));
        File.WriteAllText(PlayerFile, "{\"presets\":[");
        File.WriteAllText(Path.ChangeExtension(PlayerFile, ".bak"), "{\"presets\":[");
        SignIn();
        Assert.Equal("UI/Menu/DataCorrupted", Panel);
        Press(KeyCode.Return);
        Engine.Run(1f, 0.1f);
        Assert.Equal(MenuScreenScript.MainMenuPanel, Panel);
    });

    [Fact]
    public void PanelsFindEveryTextTheyAskFor() => Start(() =>
    {
        var missing = new List<string>();
        Application.logMessageReceived += (text, stack, type) =>
        {
            if (text.StartsWith("Localization key not found"))
                missing.Add(text);
        };
        SignIn();
        // Find farms and its filter (searches and sorts), back to the menu.
        Choose("FindFarms");
        Choose("Filter");
        Assert.Equal("UI/Menu/FindFarmsFilter", Panel);
        Press(KeyCode.Escape, KeyCode.Escape);
        // The farm's shop, through its categories: none shows a key for its name.
        PlayNewFarm();
        Press(KeyCode.Tab);
        for (int i = 0; i < 9; i++)
        {
            Assert.DoesNotContain(PanelManager.Instance.CurrentPanel.GetComponentsInChildren<TextMeshProUGUI>(), t => t.text.StartsWith("Category"));
            Press(KeyCode.PageDown);
        }
        Assert.Empty(missing);
        Application.Quit();
        Engine.Step();
    });

    [Fact]
    public void Show3DIconsOffInInterfaceSettingsTurnsOffTheTileIcons() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        // The icons' camera draws only the layer of the player's tile icons.
        FarmTileIconDisplayer icons = Object.FindObjectOfType<FarmTileIconDisplayer>();
        Camera camera = Camera.allCameras.Single(c => c.cullingMask == 1 << icons.gameObject.layer);
        Assert.True(camera.enabled);
        Press(KeyCode.Escape);
        Choose("Settings");
        Choose("UI");
        Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.Escape, KeyCode.Escape, KeyCode.Escape);
        Assert.False(camera.enabled);
        Application.Quit();
        Engine.Step();
    });

    // The device library's pads, keeping each vibration asked of them.
    private class VibrationPads : Lorrevia.Input.SDL2.SDL2GamepadManager
    {
        public readonly List<float> Left = new List<float>();

        public override void Vibrate(int slot, float left, float right, float time) => Left.Add(left);
    }

    [Fact]
    public void TakingTheVehicleVibratesThePadWhileVibrationIsOn() => Start(() =>
    {
        SignIn(InputDevices.ConnectGamepad());
        var pads = new VibrationPads();
        PlayNewFarm();
        // Fuel as the fuel depot gives it (tests/ShopItemsTests takes it there by keys).
        StageScript.Instance.LocalPlayer.FillFuel(10);
        Press(KeyCode.V);
        Assert.Contains(pads.Left, left => left > 0f);

        // The setting off (as config.xml's Vibration False applies it) keeps the pad still.
        Press(KeyCode.V);
        GameConfig.GameConfigSection.VibrationEnabled = false;
        GameConfig.GameConfigSection.Apply();
        pads.Left.Clear();
        Press(KeyCode.V);
        Assert.Empty(pads.Left);
        Application.Quit();
        Engine.Step();
    });

    [Fact]
    public void LevelGaugeOfTheHudFollowsALevelGained() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        LocalPlayerScript player = StageScript.Instance.LocalPlayer;
        HudRoundProgress gauge = Object.FindObjectOfType<HudPlayer>().LevelProgress;
        uint level = player.Experience.Level;
        Assert.Equal(level.ToString(), gauge.Label.text);
        player.EarnXp(player.Experience.ExperienceToNextLevel);
        Assert.Equal((level + 1).ToString(), gauge.Label.text);
    });

    [Fact]
    public void CompassTurnedOnInTheInterfaceSettingsShowsItAndOffHidesIt() => Start(() =>
    {
        SignIn();
        PlayNewFarm();
        CanvasGroup compass = Object.FindObjectOfType<HudCompass>().GetComponent<CanvasGroup>();
        // Off by default.
        Assert.Equal(0f, compass.alpha);
        foreach (float alpha in new[] { 1f, 0f })
        {
            // Interface, its ninth row (Compass) changed, and back to the farm.
            Press(KeyCode.Escape);
            Choose("Settings");
            Choose("UI");
            Press(Enumerable.Repeat(KeyCode.DownArrow, 8).Concat(new[] { KeyCode.RightArrow, KeyCode.Escape, KeyCode.Escape, KeyCode.Escape }).ToArray());
            Assert.Equal("UI/Game/GameHud", Panel);
            Assert.Equal(alpha, compass.alpha);
        }
    });
}
