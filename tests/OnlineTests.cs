using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lorrevia.GameUtils.Mode;
using Logic.Mode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Online play as two programs play it: a dedicated host and a player who finds its farm and joins it by keys,
// each in its own AppDomain (its own engine and statics, as another process has).
// Each side's save folder and player name are set while it runs its frames (both read them as they go).
public class OnlineTests : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), "OnlineTests_" + Guid.NewGuid().ToString("N"));
    readonly AppDomain hostDomain = AppDomain.CreateDomain("Host", null, AppDomain.CurrentDomain.SetupInformation);
    readonly AppDomain joinerDomain = AppDomain.CreateDomain("Joiner", null, AppDomain.CurrentDomain.SetupInformation);
    readonly Peer host, joiner;

    public class Peer : MarshalByRefObject
    {
        string data, user;
        readonly List<string> errors = new List<string>(), log = new List<string>();

        void Use()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
            Environment.SetEnvironmentVariable("STEAM_USER_NAME", user);
        }

        public void Start(string data, string user, bool dedicated)
        {
            this.data = data;
            this.user = user;
            Use();
            Engine.Reset();
            Application.logMessageReceived += (text, stack, type) =>
            {
                log.Add(text);
                if (type == LogType.Exception || type == LogType.Error || text.StartsWith("Did not find target"))
                {
                    errors.Add(text + "\n" + stack);
                }
            };
            Scenes.PrepareWindowsFolders();
            Scenes.Register();
            SceneManager.LoadScene("GameInit");
            Engine.Step();
            if (dedicated)
            {
                GameInit.Instance.StartDedicated();
            }
        }

        public void Step()
        {
            Use();
            Engine.Step(0.05f);
        }

        public void Press(KeyCode key)
        {
            Input.Press(key);
            Step();
            Input.Release(key);
        }

        public string Panel
        {
            get { return PanelManager.Instance != null && PanelManager.Instance.CurrentPanel != null ? PanelManager.Instance.CurrentPanel.name : ""; }
        }

        // The names on the rows of the pause menu's player list.
        public string[] PlayerRows
        {
            get
            {
                var list = UnityEngine.Object.FindObjectOfType<PlayerListUI>();
                return list == null ? new string[0] : list.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Where(text => text.name == "Gamertag").Select(text => text.text).ToArray();
            }
        }

        public bool StageLoaded
        {
            get { return BaseStageScript.HasInstance && StageScript.Instance.Loaded; }
        }

        public bool OnRemoteFarm
        {
            get { return StageLoaded && !StageScript.Instance.FarmData.IsLocal; }
        }

        public bool ToldDisconnected
        {
            get { return SceneManager.GetActiveScene().name == "MainMenu" && MenuScreenScript.PreviousStartPanel == MenuScreenScript.MainMenuStartPanels.Disconnected && Panel == "UI/Menu/Dialog"; }
        }

        public string[] Errors
        {
            get { return errors.ToArray(); }
        }

        public bool Logged(string start)
        {
            return log.Exists(line => line.StartsWith(start));
        }

        public int Count(string start)
        {
            return log.FindAll(line => line.StartsWith(start)).Count;
        }

        public void Kick(byte slot)
        {
            Use();
            MilkNetworkManager.singleton.KickPlayer(slot);
        }

        // As the host's player details ban a connected player: kicked, then banned on the farm.
        public void Ban(byte slot)
        {
            Use();
            var player = MilkNetworkManager.singleton.GetPlayerFromSlot(slot);
            MilkNetworkManager.singleton.KickPlayer(slot);
            FarmManager.Instance.BanPlayer(player.Gamer);
        }

        public void Quit()
        {
            Application.Quit();
            Step();
        }

        public void Stop()
        {
            if (!Engine.QuitRequested)
            {
                Quit();
            }
            Engine.Reset();
        }
    }

    public OnlineTests()
    {
        Environment.SetEnvironmentVariable("STEAM_LOBBY_PATH", Path.Combine(root, "lobbies"));
        host = (Peer)hostDomain.CreateInstanceAndUnwrap(typeof(Peer).Assembly.FullName, typeof(Peer).FullName);
        joiner = (Peer)joinerDomain.CreateInstanceAndUnwrap(typeof(Peer).Assembly.FullName, typeof(Peer).FullName);
    }

    public void Dispose()
    {
        joiner.Stop();
        host.Stop();
        AppDomain.Unload(hostDomain);
        AppDomain.Unload(joinerDomain);
        foreach (var name in new[] { "STEAM_LOBBY_PATH", "UNITY_PERSISTENT_DATA_PATH", "STEAM_USER_NAME" })
        {
            Environment.SetEnvironmentVariable(name, null);
        }
        Directory.Delete(root, true);
    }

    // Frames on both sides (the TCP reader threads need a moment) until the condition holds.
    void RunUntil(Func<bool> done, int frames = 400)
    {
        for (int frame = 0; frame < frames && !done(); frame++)
        {
            host.Step();
            joiner.Step();
            Thread.Sleep(2);
        }
        Assert.True(done());
    }

    void Keys(params KeyCode[] keys)
    {
        Keys(joiner, keys);
    }

    // Each key to the one side, then ten frames on both sides (none: just the frames).
    void Keys(Peer peer, params KeyCode[] keys)
    {
        for (int i = 0; i <= keys.Length; i++)
        {
            for (int frame = 0; frame < 10; frame++)
            {
                host.Step();
                joiner.Step();
            }
            if (i < keys.Length)
            {
                peer.Press(keys[i]);
            }
        }
    }

    // The joiner signs in, opens Find farms from the main menu and joins the first listed farm with one Return.
    void HostAndJoin()
    {
        host.Start(Path.Combine(root, "host"), "Host", true);
        RunUntil(() => host.StageLoaded);
        Join();
    }

    void Join()
    {
        joiner.Start(Path.Combine(root, "joiner"), "Joiner", false);
        RunUntil(() => joiner.Panel == "UI/Menu/Title");
        Keys(KeyCode.Return);
        RunUntil(() => joiner.Panel == "UI/Menu/MainMenu");
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
        RunUntil(() => joiner.Panel == "UI/Menu/FindGames");
        Keys(KeyCode.Return);
        RunUntil(() => joiner.OnRemoteFarm && joiner.Panel == "UI/Game/GameHud");
        Keys();
    }

    [Fact]
    public void JoinerFindsTheHostedFarmJoinsWithOneReturnAndIsToldWhenTheHostQuits()
    {
        HostAndJoin();
        // The map shows the other players too.
        Keys(KeyCode.M);
        Assert.Equal("UI/Game/Teleport", joiner.Panel);
        Keys(KeyCode.Escape);

        host.Quit();
        RunUntil(() => joiner.ToldDisconnected);
        // A farm whose host left is no longer listed.
        Assert.Empty(Directory.GetFiles(Path.Combine(root, "lobbies")));
        Assert.Empty(joiner.Errors);
        Assert.Empty(host.Errors);
    }

    // A host playing its new farm keeps its pause menu open: the player list shows the joiner as they join and drops them as they leave.
    [Fact]
    public void ThePauseMenusPlayerListShowsAJoinerAndDropsThemWhenTheyLeave()
    {
        host.Start(Path.Combine(root, "host"), "Host", false);
        foreach (var panel in new[] { "UI/Menu/Title", "UI/Menu/MainMenu", "UI/Menu/FarmTemplate", "UI/Menu/DialogTextInput" })
        {
            RunUntil(() => host.Panel == panel);
            Keys();
            host.Press(KeyCode.Return);
        }
        RunUntil(() => host.StageLoaded && host.Panel == "UI/Game/GameHud");
        Keys();
        host.Press(KeyCode.Escape);
        RunUntil(() => host.PlayerRows.Length == 1);
        Join();
        RunUntil(() => host.PlayerRows.Length == 2);
        Assert.Equal(new[] { "Host", "Joiner" }, host.PlayerRows);
        joiner.Quit();
        RunUntil(() => host.PlayerRows.Length == 1);
        Assert.Equal(new[] { "Host" }, host.PlayerRows);
    }

    // A joiner banned during the session is sent off and its next join is refused.
    [Fact]
    public void ABannedJoinerIsRefusedOnTheNextJoin()
    {
        HostAndJoin();
        host.Ban(1);
        RunUntil(() => joiner.ToldDisconnected);
        Keys(KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.Return);
        RunUntil(() => host.Logged("Kicking banned player"));
        // The refused joiner is told at once, not after the join timeout.
        RunUntil(() => joiner.Panel == "UI/Menu/Dialog", 100);
        Assert.False(joiner.OnRemoteFarm);
        Assert.Empty(host.Errors);
    }

    // A program's second online farm: only the running session's logic answers, so the farm goes out once and a departure is handled once.
    [Fact]
    public void ASecondOnlineFarmInOneRunSendsTheFarmOnceAndHandlesADepartureOnce()
    {
        host.Start(Path.Combine(root, "host"), "Host", false);
        RunUntil(() => host.Panel == "UI/Menu/Title");
        Keys(host, KeyCode.Return);
        RunUntil(() => host.Panel == "UI/Menu/MainMenu");
        // A new farm is hosted; Exit Farm, Yes, and Resume hosts it again.
        Keys(host, KeyCode.Return, KeyCode.Return, KeyCode.Return);
        RunUntil(() => host.StageLoaded && host.Panel == "UI/Game/GameHud");
        Keys(host, KeyCode.Escape, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.Return);
        RunUntil(() => host.Panel == "UI/Menu/MainMenu");
        Keys(host, KeyCode.Return);
        RunUntil(() => host.StageLoaded && host.Panel == "UI/Game/GameHud");
        Join();
        host.Kick(1);
        RunUntil(() => joiner.ToldDisconnected);
        Assert.Equal(1, host.Count("Sending data"));
        Assert.Equal(1, host.Count("Removing player with slot: 1"));
        Assert.Empty(host.Errors);
    }

    // A second host on the port that the first one hosts gets the error dialog, and its farm is not listed.
    [Fact]
    public void ASecondHostOnTheHostedPortIsRefusedAndListsNoFarm()
    {
        host.Start(Path.Combine(root, "host"), "Host", true);
        RunUntil(() => host.StageLoaded);
        joiner.Start(Path.Combine(root, "dave"), "Dave", true);
        RunUntil(() => joiner.Panel == "UI/Menu/Dialog");
        Assert.Single(Directory.GetFiles(Path.Combine(root, "lobbies")));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public void KickedJoinerLandsOnTheMenuWithTheMessage()
    {
        HostAndJoin();
        // The joiner's moves wait at the host as it kicks: a dropped connection's messages go with it.
        for (int frame = 0; frame < 4; frame++)
        {
            joiner.Step();
        }
        Thread.Sleep(50);
        host.Kick(1);
        RunUntil(() => joiner.ToldDisconnected);
        // Once the message is closed, the menu answers the arrows again.
        Keys(KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
        Assert.Equal("UI/Menu/FindGames", joiner.Panel);
        Assert.Empty(joiner.Errors);
        Assert.Empty(host.Errors);
    }
}
