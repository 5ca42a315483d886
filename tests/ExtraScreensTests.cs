/*
 * Plays the main menu, Extras, settings, split-screen and pause screens through key and pad
 * presses, each scenario in a new AppDomain booted from the GameInit scene to the title panel.
 * Start creates the domain, passes the data folder and the scenario's method name as domain data,
 * and runs Play inside it. Play records every log message, boots the game, invokes the scenario by
 * name and hands any failure back as text. The key helpers hold a key for one frame and then let
 * time run, so panel transitions finish before the next assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Input;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The screens that the main menu, its Extras and the pause menu open, run as Host.exe runs them: the
// host's scenes, each key pressed for one frame. Each start of the game runs in a new AppDomain, which
// has the statics of a new process.
public class ExtraScreensTests : IDisposable
{
    /// <summary>
    /// This is a unique folder per test instance, used as the persistent data path in every domain
    /// that this instance starts, so two starts in one test share saves and config while other
    /// tests never see them.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "ExtraScreens_" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The delete is recursive because saves land in subfolders of the data path.
    /// </summary>
    public void Dispose()
    {
        if (Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
    }

    void Start(Action scenario)
    {
        // The domain takes the current domain's setup information so that it loads the same
        // assemblies.
        var domain = AppDomain.CreateDomain(scenario.Method.Name, null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.SetData("data", data);
            domain.SetData("scenario", scenario.Method.Name);
            // Only strings cross the domain boundary: the scenario goes in as its method name, and
            // the outcome comes back as the failure text, which is null when the scenario passed.
            domain.DoCallBack(Play);
            var failure = (string)domain.GetData("failure");
            Assert.True(failure == null, failure);
        }
        finally
        {
            // Unloading in finally drops the domain's statics and engine world even when the
            // scenario failed.
            AppDomain.Unload(domain);
        }
    }

    /// <summary>
    /// These statics belong to the domain that runs Play, so each scenario starts with both lists
    /// empty.
    /// </summary>
    static readonly List<string> log = new List<string>();
    static readonly List<string> exceptions = new List<string>();

    static void Play()
    {
        var domain = AppDomain.CurrentDomain;
        try
        {
            // This is set before any scene loads, so the game's files under
            // Application.persistentDataPath go to the test folder.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", (string)domain.GetData("data"));
            // The handler is subscribed before boot so that start-up messages, such as the
            // auto-config panel notice, are captured too; exceptions keep their stack trace.
            Application.logMessageReceived += (message, stack, type) =>
            {
                log.Add(message);
                if (type == LogType.Exception)
                {
                    exceptions.Add(message + stack);
                }
            };
            // The boot scene up to the title, as Host.exe starts.
            Scenes.PrepareWindowsFolders();
            Scenes.Register();
            SceneManager.LoadScene("GameInit");
            RunUntil(MenuScreenScript.TitlePanel);
            // The scenario is found as a private static method of this class; reflection wraps
            // anything it throws in a TargetInvocationException, which the catch unwraps.
            typeof(ExtraScreensTests).GetMethod((string)domain.GetData("scenario"), BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // An exception that was logged fails the run even when every assertion passed.
            Assert.Empty(exceptions);
        }
        catch (Exception e)
        {
            domain.SetData("failure", (e is TargetInvocationException ? e.InnerException : e).ToString());
        }
        finally
        {
            Engine.Reset();
        }
    }

    /// <summary>
    /// This throws while PanelManager or its current panel is null, so RunUntil checks both before
    /// reading it.
    /// </summary>
    static string Panel => PanelManager.Instance.CurrentPanel.name;

    static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    /// <summary>
    /// The key is held for exactly one Step so the game sees a single press, then time runs for
    /// wait seconds in 0.1 s steps.
    /// </summary>
    static void Key(KeyCode key, float wait = 0.5f)
    {
        Input.Press(key);
        Engine.Step();
        Input.Release(key);
        Engine.Run(wait, 0.1f);
    }

    static void Pad(GamepadDevice pad, Buttons button)
    {
        pad.Press((int)button);
        Engine.Step();
        pad.Release((int)button);
        Engine.Run(0.5f, 0.1f);
    }

    // Down (then up) to the widget of that name, as a player looks for it.
    static void Select(string name)
    {
        // Up to 12 Down presses stop once the named widget is selected; if it still is not, up to
        // 12 Up presses search the other way, and the assert fails the scenario when neither
        // reaches it.
        foreach (var key in new[] { KeyCode.DownArrow, KeyCode.UpArrow })
        {
            for (int i = 0; i < 12 && Selected.name != name; i++)
            {
                Key(key, 0.2f);
            }
        }
        Assert.Equal(name, Selected.name);
    }

    static void Press(string name)
    {
        Select(name);
        Key(KeyCode.Return);
    }

    // Title, sign-in, main menu.
    static void SignIn()
    {
        // The 2 s wait lets sign-in carry the title through to the main menu.
        Key(KeyCode.Return, 2f);
        Assert.Equal(MenuScreenScript.MainMenuPanel, Panel);
    }

    // A new farm from the main menu: the first template and the proposed name.
    static void PlayNewFarm()
    {
        Press("NewFarm");
        Key(KeyCode.Return);
        Key(KeyCode.Return);
        RunUntil("UI/Game/GameHud");
    }

    static void RunUntil(string panel)
    {
        // This waits at most 30 rounds of 0.5 s, which is 15 s of game time; the null checks let
        // it wait through scene loads before any panel exists.
        for (int i = 0; i < 30 && (PanelManager.Instance == null || PanelManager.Instance.CurrentPanel == null || Panel != panel); i++)
        {
            Engine.Run(0.5f, 0.1f);
        }
        Assert.Equal(panel, Panel);
    }

    [Fact]
    public void ACustomisedAvatarIsSavedUnlocksItsAwardAndIsPlayedOnTheFarm() => Start(CustomiseAvatar);

    static void CustomiseAvatar()
    {
        SignIn();
        Press("Customize");
        Press("Avatar");
        Assert.Equal("UI/Menu/CustomizeAvatar", Panel);
        // The body type is kept so the test can prove that Apply changed it.
        var was = FarmManager.Instance.MainPreset.Avatar.Selection.Features.BodyType;
        // Gender has focus when the screen opens, so the Right arrow changes it without a Select.
        Assert.Equal("Gender", Selected.name);
        Key(KeyCode.RightArrow);
        Select("Height");
        Key(KeyCode.RightArrow);
        Select("HairColor");
        Key(KeyCode.LeftArrow);
        Press("Apply");
        // The extra second lets the save finish before the file is read.
        Engine.Run(1f);

        var body = FarmManager.Instance.MainPreset.Avatar.Selection.Features.BodyType;
        Assert.NotEqual(was, body);
        Assert.Equal("UI/Menu/Customize", Panel);
        // The player save can sit in any subfolder of the data path; the first match must hold the
        // new body type as JSON.
        var player = File.ReadAllText(Directory.GetFiles(Application.persistentDataPath, FarmManager.PLAYER_SAVE_PATH, SearchOption.AllDirectories)[0]);
        Assert.Contains("\"bodyType\":\"" + body + "\"", player);
        Assert.Contains("Steam: achievement unlocked: " + GameAwardIds.CustomizeAvatar, log);

        // Escape goes back to the main menu, where PlayNewFarm looks for NewFarm.
        Key(KeyCode.Escape);
        PlayNewFarm();
        var farmer = StageScript.Instance.LocalPlayer;
        Assert.Equal(body, farmer.PlayerSelection.Avatar.Selection.Features.BodyType);
        // Height 0.6 of the range; the hair colour before the default (7) in the list's order.
        Assert.Equal(1.02f, farmer.transform.localScale.y, 4);
        Assert.Equal(CharacterManager.HairColorList[6].ColorA, Array.Find(farmer.GetComponentsInChildren<Renderer>(), r => r.name == "Hair").material.color);
    }

    [Fact]
    public void PhotoModeOpensFromThePauseMenuUnlocksItsAwardAndLeavesOnEscape() => Start(EnterPhotoMode);

    static void EnterPhotoMode()
    {
        SignIn();
        PlayNewFarm();
        Key(KeyCode.Escape);
        Assert.Equal("UI/Game/Pause", Panel);
        Press("PhotoMode");
        Assert.Equal("UI/Game/PhotoMode", Panel);
        Assert.True(StageScript.Instance.PhotoMode);
        Assert.Contains("Steam: achievement unlocked: " + GameAwardIds.EnterPhotoMode, log);
        // Return writes a blank picture where the notice says.
        Key(KeyCode.Return);
        // The notice holds the localized label, one character, then the picture's path, so the
        // path starts at the label's length plus one.
        string notice = PanelManager.Instance.CurrentPanel.transform.Find("PictureTaken").GetComponent<TMP_Text>().text;
        Assert.StartsWith(Localization.Get("PictureTaken") + " /", notice);
        string path = notice.Substring(Localization.Get("PictureTaken").Length + 1);
        Assert.Equal(0x89, File.ReadAllBytes(path)[0]);
        File.Delete(path);

        Key(KeyCode.Escape);
        Assert.False(StageScript.Instance.PhotoMode);
        // Leaving photo mode destroys its PhotoMode component as well as clearing the flag.
        Assert.Null(UnityEngine.Object.FindObjectOfType<PhotoMode>());
    }

    [Fact]
    public void TheDlcListShowsTheAddOnUnownedAndChoosingItBuysNothing() => Start(DlcList);

    static void DlcList()
    {
        SignIn();
        Press("Extras");
        Press("DLC");
        Assert.Equal("UI/Menu/DLCList", Panel);
        // The first DLC card has focus when the list opens.
        var card = Selected;
        Assert.Equal("Supporters pack", card.GetComponentInChildren<TextMeshProUGUI>().text);
        // An alpha of 0 on the Owned marker keeps it hidden, showing the add-on as unowned.
        Assert.Equal(0f, card.transform.Find("Owned").GetComponent<Image>().color.a);

        Key(KeyCode.Return);
        // Choosing the card only logs the refusal and the list stays open.
        Assert.Contains("DLC purchases are not available: DLCSupportersPack", log);
        Assert.Equal("UI/Menu/DLCList", Panel);
    }

    [Fact]
    public void ExtrasShowThePlayersStatsAndTheHowToPlayTopics() => Start(Extras);

    static void Extras()
    {
        SignIn();
        Press("Extras");
        Press("Stats");
        var rows = PanelManager.Instance.CurrentPanel.GetComponent<StatsScreen>().LabelRoot;
        // A new player's stats show 22 rows, the first being quests completed at 0.
        Assert.Equal(22, rows.childCount);
        Assert.Equal("Quests completed", rows.GetChild(0).Find("Label").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("0", rows.GetChild(0).Find("Value").GetComponent<TextMeshProUGUI>().text);

        // Escape returns to Extras so that HowToPlay can be found.
        Key(KeyCode.Escape);
        Press("HowToPlay");
        var topics = PanelManager.Instance.CurrentPanel.GetComponent<HowToPlayScreen>();
        Assert.Equal(4, topics.ButtonRoot.childCount);
        Assert.Contains("Moving around", topics.NoPhotoText.text);
    }

    [Fact]
    public void TheFirstStartTunesTheGraphicsAndAnAdvancedVideoValueIsAppliedOnTheNextStart()
    {
        // Both starts share this instance's folder, and the second domain has fresh statics, so
        // its framerate can only come from what the first start saved.
        Start(FirstStartSetsFramerate);
        Start(NextStartHasFramerate);
    }

    static void FirstStartSetsFramerate()
    {
        // Only a first start shows the auto-config panel before the title.
        Assert.Contains("Panel on screen: " + MenuScreenScript.AutoConfigPanel, log);
        Assert.Equal(MenuScreenScript.TitlePanel, Panel);

        SignIn();
        Press("Settings");
        Press("Video");
        Press("Advanced");
        Assert.Equal("UI/Menu/SettingsVideoAdvanced", Panel);
        // A changed motion blur alone is not left unasked.
        Select("MotionBlur");
        Key(KeyCode.RightArrow);
        Key(KeyCode.Escape);
        Assert.Equal("UI/Menu/Dialog", Panel);
        // The second Escape closes the dialog and leaves Advanced open, so Framerate can still be
        // selected.
        Key(KeyCode.Escape);
        Select("Framerate");
        Key(KeyCode.LeftArrow);
        Press("Apply");
        Assert.Equal(195, Application.targetFrameRate);
    }

    static void NextStartHasFramerate()
    {
        // The saved result of the first start's tuning keeps the auto-config panel from showing
        // again.
        Assert.DoesNotContain("Panel on screen: " + MenuScreenScript.AutoConfigPanel, log);
        Assert.Equal(MenuScreenScript.TitlePanel, Panel);
        Assert.Equal(195, Application.targetFrameRate);
    }

    [Fact]
    public void ASecondPadOpensSplitScreenAndBothPlayOneFarm() => Start(SplitScreen);

    static void SplitScreen()
    {
        SignIn();
        PlaySplitScreen();
    }

    static void PlaySplitScreen()
    {
        // A newly connected pad's X opens split screen from the main menu.
        var pad = InputDevices.ConnectGamepad();
        Pad(pad, Buttons.X);
        Assert.Equal("UI/Menu/SplitScreen", Panel);
        Key(KeyCode.Space);
        Assert.Equal("UI/Menu/FarmList", Panel);
        Press("Create");
        Key(KeyCode.Return);
        Key(KeyCode.Return);
        // After Create and its two Returns the list is shown again; the next Return plays the new
        // farm.
        Assert.Equal("UI/Menu/FarmList", Panel);
        Key(KeyCode.Return);
        RunUntil("UI/Game/GameHudSplitscreen");
        var players = StageScript.Instance.LocalPlayers;
        Assert.Equal(2, players.Count);
        // The keyboard player comes first with no pad, and the pad player uses pad 0.
        Assert.Equal(GamepadIndex.Invalid, players[0].PlayerSelection.GamepadIndex);
        Assert.Equal((GamepadIndex)0, players[1].PlayerSelection.GamepadIndex);
    }

    [Fact]
    public void WithTheSmallSplitScreenUiPlayerTwosPadOpensTheShop() => Start(SmallUiShop);

    static void SmallUiShop()
    {
        SignIn();
        // This is set before split screen starts, so the game opens with the small UI.
        Config.GameConfig.GameConfigSection.SplitScreenBigUI = false;
        PlaySplitScreen();
        Pad(InputDevices.Gamepads[0], Buttons.Y);
        Assert.Equal("UI/Game/Shop", Panel);
    }

    [Fact]
    public void PlayerTwosPadShowsAndHidesItsOwnDisconnectedPanel() => Start(SplitScreenPadDisconnected);

    static void SplitScreenPadDisconnected()
    {
        // SplitScreen already signs in, so this scenario starts with it.
        SplitScreen();
        var panels = PanelManager.Instance.CurrentPanel.GetComponentsInChildren<SplitScreenGamepadDisconnectedPanel>();
        InputDevices.Disconnect(InputDevices.Gamepads[0]);
        Engine.Run(1f, 0.1f);
        // Only the second panel shows, so it is the one that belongs to the pad player.
        Assert.Equal(new[] { 0f, 1f }, Array.ConvertAll(panels, p => p.GetComponent<CanvasGroup>().alpha));
        InputDevices.ConnectGamepad();
        Engine.Run(1f, 0.1f);
        // A reconnected pad hides both panels.
        Assert.Equal(new[] { 0f, 0f }, Array.ConvertAll(panels, p => p.GetComponent<CanvasGroup>().alpha));
    }

    [Fact]
    public void ThePadsDisconnectedPanelShowsOnceAndLeavesWhenThePadIsBack() => Start(PadDisconnected);

    static void PadDisconnected()
    {
        // There is no SignIn here: the pad's A leaves the title, and 2 s more reach the main menu.
        var pad = InputDevices.ConnectGamepad();
        Pad(pad, Buttons.A);
        Engine.Run(2f, 0.1f);
        Assert.Equal(MenuScreenScript.MainMenuPanel, Panel);

        InputDevices.Disconnect(pad);
        Engine.Run(3f, 0.1f);
        Assert.Equal("UI/Menu/GamepadDisconnected", Panel);
        // Over 3 s the panel is loaded once, not once per frame.
        Assert.Single(log, m => m.StartsWith("Loading Gamepad disconnected panel"));

        pad = InputDevices.ConnectGamepad();
        // The reconnected pad's A closes the panel and returns to the main menu.
        Pad(pad, Buttons.A);
        Assert.Equal(MenuScreenScript.MainMenuPanel, Panel);
    }
}
