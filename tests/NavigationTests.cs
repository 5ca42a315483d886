/*
 * Menu and HUD navigation checks driven only by simulated key presses, each game booted from the
 * GameInit scene in a fresh save folder. Every scenario is a public method of Game, a
 * MarshalByRefObject made inside a new AppDomain, so its engine and game statics start empty and
 * go away when the domain is unloaded. The single-game facts name a scenario by nameof and get
 * back null or the failure text. The multiplayer fact holds a host and a joiner in two domains at
 * once and steps them in turns. Start must come before Game's other members, and Stop ends each
 * game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// The panels' widgets reached by the keys alone, from the start as the host runs it (Scenes), with fresh save
// folders. Each game runs in its own AppDomain: its own engine and game statics, as a new start of the program has.
public class NavigationTests
{
    /// <summary>
    /// The domain is made with this domain's setup, so it loads the same assemblies, and the
    /// unwrapped Game is a proxy whose calls all run inside it. Unloading in finally drops the
    /// game's statics even when use throws.
    /// </summary>
    static void InDomain(string name, Action<Game> use)
    {
        AppDomain domain = AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            use((Game)domain.CreateInstanceAndUnwrap(typeof(Game).Assembly.FullName, typeof(Game).FullName));
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    /// <summary>
    /// The scenario runs and reports inside the other domain. A failure comes back as text, so the
    /// assertion message carries the full exception from there, and null passes.
    /// </summary>
    static void Run(string test)
    {
        InDomain(test, game =>
        {
            string failure = game.Run(test);
            Assert.True(failure == null, failure);
        });
    }

    /// <summary>
    /// Each fact names its Game method by nameof, so a rename on one side without the other does
    /// not compile.
    /// </summary>
    [Fact]
    public void FarmListPlaysTheOlderOfTwoFarms() => Run(nameof(Game.FarmListPlaysTheOlderOfTwoFarms));

    [Fact]
    public void FarmDetailsRenamesTheFarmAndSetsBothPermissions() => Run(nameof(Game.FarmDetailsRenamesTheFarmAndSetsBothPermissions));

    [Fact]
    public void AFarmWithAnEmptyNameIsRefusedWithTheMessage() => Run(nameof(Game.AFarmWithAnEmptyNameIsRefusedWithTheMessage));

    [Fact]
    public void EveryRowOfTheGameAndInterfaceSettingsIsReachedAndSaved() => Run(nameof(Game.EveryRowOfTheGameAndInterfaceSettingsIsReachedAndSaved));

    [Fact]
    public void EveryControlsRowIsReachedAndARebindSaved() => Run(nameof(Game.EveryControlsRowIsReachedAndARebindSaved));

    [Fact]
    public void VideoSettingsApply() => Run(nameof(Game.VideoSettingsApply));

    [Fact]
    public void TheShopReachesTheSecondRowAndAnotherCategory() => Run(nameof(Game.TheShopReachesTheSecondRowAndAnotherCategory));

    [Fact]
    public void EscapeOnPauseResumesAndStaysResumedAndTheFarmPanelsAreLogged() => Run(nameof(Game.EscapeOnPauseResumesAndStaysResumedAndTheFarmPanelsAreLogged));

    [Fact]
    public void ReturnSendsAChatLineAndEscapeOnlyClosesTheChat() => Run(nameof(Game.ReturnSendsAChatLineAndEscapeOnlyClosesTheChat));

    // A host who had a visitor: its farm settings open the recent players, and the details of the player who
    // has left, where the permissions are reached and set.
    [Fact]
    public void FarmSettingsOpensTheRecentPlayersAndADepartedPlayersDetailsToSetPermissions()
    {
        string root = Path.Combine(Path.GetTempPath(), "nav-" + Guid.NewGuid().ToString("N"));
        // Environment variables belong to the process, so host and joiner read this one lobby
        // folder from their separate domains.
        Environment.SetEnvironmentVariable("STEAM_LOBBY_PATH", Path.Combine(root, "lobbies"));
        try
        {
            // The joiner's domain is made inside the host's callback, so both live at once and the
            // joiner's is unloaded first.
            InDomain("Host", host => InDomain("Joiner", joiner =>
            {
                try
                {
                    host.Start(Path.Combine(root, "host"), "Host");
                    // Public, so the farm can appear in the joiner's Find games list.
                    host.PlayNewFarm(PlayMode.Public);
                    joiner.Start(Path.Combine(root, "joiner"), "Joiner");
                    joiner.Open("UI/Menu/FindGames");
                    // Both games are stepped until the list has a row, then Return joins the
                    // selected one.
                    Both(host, joiner, () => joiner.ListedFarms > 0);
                    joiner.Press(KeyCode.Return);
                    Both(host, joiner, () => joiner.OnRemoteFarm);
                    // The joiner leaves, so the host's recent players hold someone who is no
                    // longer on the farm.
                    joiner.Stop();
                    host.Keys(KeyCode.Escape);
                    host.Open("UI/Game/FarmSettings");
                    // The permission selectors, then Recent players; its first row.
                    host.Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
                    Assert.Equal("UI/Game/RecentPlayers", host.Panel);
                    host.Keys(KeyCode.Return);
                    Assert.Equal("UI/Game/PlayerDetails", host.Panel);
                    // The panel starts on Profile: Favorite, then Permissions, one to the right; Escape sets it.
                    host.Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.RightArrow, KeyCode.Escape);
                    // UserPermissions counts the farm header's per-player entries, and one is
                    // expected once the departed player's permission is set.
                    Assert.Equal(1, host.UserPermissions);
                }
                finally
                {
                    // Both games are stopped even when an assertion fails, before their domains
                    // are unloaded.
                    joiner.Stop();
                    host.Stop();
                }
            }));
        }
        finally
        {
            Environment.SetEnvironmentVariable("STEAM_LOBBY_PATH", null);
            // Removes the host's and joiner's data folders and the lobbies in one call.
            Directory.Delete(root, true);
        }
    }

    // Frames on both sides (the TCP reader threads need a moment) until the condition holds.
    static void Both(Game host, Game joiner, Func<bool> done)
    {
        // At most 400 rounds, each with 2 ms of sleep, so at least 0.8 s of wall time before
        // giving up. The message names the joiner's panel.
        for (int frame = 0; frame < 400 && !done(); frame++)
        {
            host.Step();
            joiner.Step();
            System.Threading.Thread.Sleep(2);
        }
        Assert.True(done(), "joiner on " + joiner.Panel);
    }

    /// <summary>
    /// One game inside its own domain, reached through a proxy. Its public members return only
    /// strings, ints and bools, which cross the domain boundary as values.
    /// </summary>
    public class Game : MarshalByRefObject
    {
        /// <summary>
        /// Set by Start and written back by Use before each frame.
        /// </summary>
        string data, user;
        /// <summary>
        /// Every message logged in this domain, in order. RunUntil quotes its tail, and the pause
        /// scenario searches it.
        /// </summary>
        readonly List<string> log = new List<string>();

        void Use()
        {
            // All domains of the process share these variables. With two games running, each
            // writes back its own data folder and user name before it steps, quits or boots.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
            Environment.SetEnvironmentVariable("STEAM_USER_NAME", user);
        }

        // From the boot scene to the main menu, signed in with Return.
        public void Start(string data, string user)
        {
            this.data = data;
            this.user = user;
            Use();
            // Subscribed before the scene loads, so boot messages are caught too.
            Application.logMessageReceived += (text, stack, type) => log.Add(text);
            Scenes.PrepareWindowsFolders();
            Scenes.Register();
            SceneManager.LoadScene("GameInit");
            // Each wait fails with the panel and the recent log if its panel never appears.
            RunUntil(() => Panel == "UI/Menu/Title");
            Keys(KeyCode.Return);
            RunUntil(() => Panel == "UI/Menu/MainMenu");
        }

        public void Stop()
        {
            Use();
            Application.Quit();
            Engine.Step();
            // Resets the engine of this domain after the quit has had one frame.
            Engine.Reset();
        }

        public string Run(string test)
        {
            try
            {
                // Every scenario gets a new folder named by a GUID, and the user Player.
                Start(Path.Combine(Path.GetTempPath(), "nav-" + Guid.NewGuid().ToString("N")), "Player");
                // A method called by reflection wraps what it throws in another exception, so the
                // catch reports the inner one when there is one.
                GetType().GetMethod(test).Invoke(this, null);
                return null;
            }
            catch (Exception e)
            {
                return (e.InnerException ?? e).ToString();
            }
            finally
            {
                // Stopping, clearing the variables and deleting the folder all run whether the
                // scenario passed or not.
                Stop();
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
                Environment.SetEnvironmentVariable("STEAM_USER_NAME", null);
                Directory.Delete(data, true);
            }
        }

        public void Step()
        {
            Use();
            // Each frame is 0.05 s of game time, the unit RunUntil counts in.
            Engine.Step(0.05f);
        }

        public string Panel
        {
            // Empty instead of null while the panel manager or its panel is not there yet, so
            // waits can poll it during boot.
            get { return PanelManager.Instance != null && PanelManager.Instance.CurrentPanel != null ? PanelManager.Instance.CurrentPanel.name : ""; }
        }

        public int ListedFarms
        {
            // The rows under the list's content are counted only while Find games is on screen.
            // Any other panel reads as zero.
            get { return Panel == "UI/Menu/FindGames" ? PanelManager.Instance.CurrentPanel.transform.Find("List/Viewport/Content").childCount : 0; }
        }

        public int UserPermissions
        {
            get { return StageScript.Instance.FarmData.LocalFarmHeader.UserPermissions.Count; }
        }

        public bool OnRemoteFarm
        {
            // Stage existence is checked first. A loaded stage whose farm is not local means this
            // game has joined another's farm.
            get { return BaseStageScript.HasInstance && StageScript.Instance.Loaded && !StageScript.Instance.FarmData.IsLocal; }
        }

        void RunUntil(Func<bool> done, float seconds = 30f)
        {
            // With the default 30 s this is at most 600 frames. On failure the message gives the
            // panel and the last six log lines joined by bars, or fewer when the log is shorter.
            for (float t = 0; t < seconds && !done(); t += 0.05f)
            {
                Step();
            }
            Assert.True(done(), "on " + Panel + ": " + string.Join(" | ", log.Skip(Math.Max(0, log.Count - 6))));
        }

        // A key pressed for one frame, as a host line does.
        public void Press(KeyCode key)
        {
            // Down for exactly one frame and up before the next, so the input sees a single press.
            Input.Press(key);
            Step();
            Input.Release(key);
        }

        // Each key, then a few frames.
        public void Keys(params KeyCode[] keys)
        {
            foreach (KeyCode key in keys)
            {
                Press(key);
                // Six more frames, 0.3 s of game time, let each press's panel change or selection
                // move settle before the next key.
                for (int frame = 0; frame < 6; frame++)
                {
                    Step();
                }
            }
        }

        void RunFrames(int frames)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                Step();
            }
        }

        void Type(string text)
        {
            // Unity's letter KeyCodes equal the lowercase character codes, so 'h' maps to
            // KeyCode.H. Upper case is lowered first, and a space becomes Space.
            Keys(text.Select(c => c == ' ' ? KeyCode.Space : (KeyCode)char.ToLower(c)).ToArray());
        }

        // A panel opened as its button opens it (ActionPush), given its first frames.
        public void Open(string panel)
        {
            // Ten frames give the pushed panel time to open before any key reaches it.
            PanelManager.Instance.Push(panel);
            RunFrames(10);
        }

        // A new farm, played from the farm list.
        public void PlayNewFarm(PlayMode mode)
        {
            // A fresh folder starts with no farms, as the empty-name scenario checks, so this farm
            // is the one Return plays from the list.
            FarmManager.Instance.CreateFarm("Farm", ShopManager.GetDefaultFarmStyle(), out LocalFarmHeader farm);
            farm.SetPlayMode(mode);
            Open("UI/Menu/FarmList");
            Keys(KeyCode.Return);
            RunUntil(() => Panel == "UI/Game/GameHud");
        }

        // The player's saved game settings (config.xml), by name.
        Dictionary<string, string> GameSettings()
        {
            // The storage manager writes on the following frames.
            RunFrames(20);
            // Searches every subfolder and expects exactly one config.xml. The Game element's
            // children become a map from name to value.
            string file = Directory.GetFiles(data, "config.xml", SearchOption.AllDirectories).Single();
            return XDocument.Load(file).Root.Element("Game").Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
        }

        public void FarmListPlaysTheOlderOfTwoFarms()
        {
            // Created in this order. One Down from the first row reaches Older, so the list is
            // expected to show Newer first.
            FarmManager.Instance.CreateFarm("Older", ShopManager.GetDefaultFarmStyle(), out LocalFarmHeader older);
            FarmManager.Instance.CreateFarm("Newer", ShopManager.GetDefaultFarmStyle(), out _);
            Open("UI/Menu/FarmList");
            Keys(KeyCode.DownArrow, KeyCode.Return);
            RunUntil(() => BaseStageScript.HasInstance && StageScript.Instance.Loaded);
            Assert.Same(older, StageScript.Instance.FarmData.LocalFarmHeader);
        }

        public void FarmDetailsRenamesTheFarmAndSetsBothPermissions()
        {
            FarmManager.Instance.CreateFarm("Old name", ShopManager.GetDefaultFarmStyle(), out LocalFarmHeader farm);
            PlayerPermissions friends = farm.FriendPermissions, guests = farm.PublicPermissions;
            Open("UI/Menu/FarmList");
            // Details stands below Create, right of the list.
            Keys(KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.Return);
            Assert.Equal("UI/Menu/FarmDetails", Panel);
            // Visibility, friends (one right), guests (one left), then Rename.
            Keys(KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.Return);
            Assert.Equal("UI/Menu/DialogTextInput", Panel);
            // One Backspace for each of the 8 characters of Old name.
            Keys(Enumerable.Repeat(KeyCode.Backspace, "Old name".Length).ToArray());
            Type("new name");
            Keys(KeyCode.Return);
            Assert.Equal("UI/Menu/FarmDetails", Panel);
            Keys(KeyCode.Escape);
            Assert.Equal("UI/Menu/FarmList", Panel);
            Assert.Equal("new name", farm.Name);
            Assert.NotEqual(friends, farm.FriendPermissions);
            Assert.NotEqual(guests, farm.PublicPermissions);
        }

        public void AFarmWithAnEmptyNameIsRefusedWithTheMessage()
        {
            Open("UI/Menu/FarmList");
            Keys(KeyCode.Return);
            RunUntil(() => Panel == "UI/Menu/FarmTemplate");
            Keys(KeyCode.Return);
            var dialog = PanelManager.Instance.CurrentPanel.GetComponent<UITextInputContainer>();
            // Backspace empties the name and does not cancel the dialog.
            Keys(Enumerable.Repeat(KeyCode.Backspace, dialog.InputField.text.Length).ToArray());
            Assert.Equal("", dialog.InputField.text);
            Assert.Equal("UI/Menu/DialogTextInput", Panel);
            Keys(KeyCode.Return);
            Assert.Equal("UI/Menu/Dialog", Panel);
            Assert.Equal(Localization.Get("CreateFarmErrorTitle"), PanelManager.Instance.CurrentPanel.GetComponent<UIMessageBoxContainer>().Title.text);
            // The name was refused, so no farm was created.
            Assert.Empty(FarmManager.Instance.Farms);
        }

        public void EveryRowOfTheGameAndInterfaceSettingsIsReachedAndSaved()
        {
            // The settings as they stand, before any change (the file is first written by a change).
            Config.GameConfig.SaveConfig();
            Dictionary<string, string> before = GameSettings();
            // Language (left as it is), then each row changed.
            Open("UI/Menu/Settings");
            Keys(KeyCode.Return);
            Assert.Equal("UI/Menu/SettingsGame", Panel);
            Keys(KeyCode.DownArrow);
            // Four rows after Language, each changed with Right and left with Down.
            for (int row = 0; row < 4; row++)
            {
                Keys(KeyCode.RightArrow, KeyCode.DownArrow);
            }
            // Clear bans is hidden without bans: Back.
            Keys(KeyCode.Return);
            Assert.Equal("UI/Menu/Settings", Panel);
            Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
            Assert.Equal("UI/Menu/SettingsUI", Panel);
            // Nine interface rows changed, so 4 + 9 = 13 settings differ, the 13 names expected
            // below.
            for (int row = 0; row < 9; row++)
            {
                Keys(KeyCode.RightArrow, KeyCode.DownArrow);
            }
            Keys(KeyCode.Return);
            Assert.Equal("UI/Menu/Settings", Panel);
            Dictionary<string, string> after = GameSettings();
            // Compared by name between the two saves, over the keys of the first save.
            var changed = before.Keys.Where(k => before[k] != after[k]).OrderBy(k => k);
            Assert.Equal(new[] { "Compass", "EnableStats", "ExpertMode", "InterfaceSize", "PreferredPoI", "ResetCameraTeleport", "SafeArea", "Show3DIcons", "ShowRecycleConfirm", "ShowTutorial", "SplitScreenBigUI", "SplitScreenMode", "TextChatSettings" }, changed);
        }

        public void EveryControlsRowIsReachedAndARebindSaved()
        {
            Open("UI/Menu/SettingsControls");
            // Run, the third row, takes T, the key of the voice chat, whose row is hidden.
            Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.T);
            Assert.Equal("UI/Menu/SettingsControls", Panel);
            // Past the last row (the map's key), which takes N.
            Keys(Enumerable.Repeat(KeyCode.DownArrow, 23).ToArray());
            Keys(KeyCode.Return);
            Assert.Equal("UI/Menu/InputMapDialog", Panel);
            Keys(KeyCode.N);
            Assert.Equal("UI/Menu/SettingsControls", Panel);
            Keys(KeyCode.Escape);
            // Written when Escape leaves the panel, as one controls file at the top of the data
            // folder. Its properties are action numbers, each holding a list of binds whose Id is
            // a key code.
            string saved = File.ReadAllText(Directory.GetFiles(data, "controls_*.json").Single());
            var map = JObject.Parse(saved)[((int)CharacterInput.InputActions.Map).ToString()];
            Assert.Contains(map, bind => (int)bind["Id"] == (int)KeyCode.N);
            Assert.Contains(JObject.Parse(saved)[((int)CharacterInput.InputActions.Run).ToString()], bind => (int)bind["Id"] == (int)KeyCode.T);
        }

        public void VideoSettingsApply()
        {
            // Read before the change, to compare with what the file holds after Apply.
            int quality = Config.GlobalConfig.GraphicsConfig.Quality;
            bool vSync = Config.GlobalConfig.GraphicsConfig.VSync;
            Open("UI/Menu/SettingsVideo");
            // Quality and VSync switched, then Apply: the row above Back, the last.
            Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.RightArrow);
            // Six Downs reach the last row, Back, and the Up that follows rests on Apply.
            Keys(Enumerable.Repeat(KeyCode.DownArrow, 6).ToArray());
            Keys(KeyCode.UpArrow, KeyCode.Return);
            RunFrames(20);
            XElement graphics = XDocument.Load(Path.Combine(data, "global_config.xml")).Root.Element("Graphics");
            Assert.NotEqual(quality.ToString(), graphics.Element("Quality").Value);
            // bool.ToString gives True or False, the form the file is expected to hold.
            Assert.Equal((!vSync).ToString(), graphics.Element("VSync").Value);
            // Applied: leaving asks nothing.
            Keys(KeyCode.Escape);
            Assert.Equal("UI/Menu/MainMenu", Panel);
        }

        public void TheShopReachesTheSecondRowAndAnotherCategory()
        {
            PlayNewFarm(PlayMode.Local);
            Keys(KeyCode.Tab);
            Assert.Equal("UI/Game/Shop", Panel);
            Transform items = PanelManager.Instance.CurrentPanel.GetComponent<FarmShopHud>().ButtonRoot.transform;
            Keys(KeyCode.DownArrow);
            // One Down is expected to land on the third child, the first item of the second row.
            Assert.Same(items.GetChild(2).gameObject, EventSystem.current.currentSelectedGameObject);
            // Up past the first row to the categories, then the next one (trees) and its first item.
            Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.RightArrow, KeyCode.Return, KeyCode.Return);
            Assert.Equal("UI/Game/GameHud", Panel);
            Assert.Equal(ShopItemType.Tree, StageScript.Instance.LocalPlayer.SelectedShopItem.Category);
        }

        public void EscapeOnPauseResumesAndStaysResumedAndTheFarmPanelsAreLogged()
        {
            PlayNewFarm(PlayMode.Local);
            Keys(KeyCode.Escape);
            Assert.Equal("UI/Game/Pause", Panel);
            Keys(KeyCode.Escape);
            // Twenty frames show the HUD stays up: the second Escape does not open the pause
            // again.
            RunFrames(20);
            Assert.Equal("UI/Game/GameHud", Panel);
            Assert.False(StageScript.Instance.LocalPlayer.IsBusy);
            // The log keeps the pause panel's line after the panel has closed.
            Assert.Contains("Panel on screen: UI/Game/Pause", log);
        }

        public void ReturnSendsAChatLineAndEscapeOnlyClosesTheChat()
        {
            PlayNewFarm(PlayMode.Public);
            // Public play mode is expected to put the stage online, where the chat is tested.
            Assert.True(StageScript.Instance.IsOnline);
            RunUntil(() => !StageScript.Instance.LocalPlayer.IsBusy);
            var chat = PanelManager.Instance.CurrentPanel.GetComponentInChildren<MilkUIChat>();
            var field = chat.GetComponentInChildren<TMPro.TMP_InputField>();
            Keys(KeyCode.Return);
            Assert.True(chat.InputActive);
            Type("hi");
            Assert.Equal("hi", field.text);
            // Return sends the line (not a cancel) and closes the chat.
            Keys(KeyCode.Return);
            Assert.False(chat.InputActive);
            Assert.False(field.wasCanceled);
            Assert.False(StageScript.Instance.LocalPlayer.IsBusy);
            // Escape cancels a new line, and does not pause as well.
            Keys(KeyCode.Return, KeyCode.Escape);
            RunFrames(20);
            Assert.True(field.wasCanceled);
            Assert.Equal("UI/Game/GameHud", Panel);
            Assert.False(StageScript.Instance.LocalPlayer.IsBusy);
        }
    }
}
