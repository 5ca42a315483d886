/*
 * Runs the game's network manager as a host in the test's domain and as a joining client in a
 * second domain, then checks slot assignment, gamer exchange, chat relay and a synchronized host
 * slot. The test calls the remote Peer through a proxy, so each Peer member runs against its own
 * domain's engine and statics. Both sides connect over a loopback port picked at run time, and
 * RunUntil advances both engines until each expected state shows up. Dispose stops the client
 * before the host, then removes the domain, the environment variables and the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Config;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Steam.Network;
using Lorrevia.GameUtils.Mode;
using UnityEngine;
using Xunit;

// A farm's host in the test's domain and a joining player in a second AppDomain (its own engine, statics and
// socket, as another process has), talking through the UNET stand-in over loopback TCP.
public class NetworkingTests : IDisposable
{
    readonly string resources = Path.Combine(Path.GetTempPath(), "NetworkingTests_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The remote domain reuses this domain's setup information so it can load the test assembly
    /// and create a Peer in it.
    /// </summary>
    readonly AppDomain remoteDomain = AppDomain.CreateDomain("Remote", null, AppDomain.CurrentDomain.SetupInformation);
    readonly Peer host = new Peer();
    readonly Peer remote;

    /// <summary>
    /// Because Peer is a MarshalByRefObject, the instance made in the remote domain stays there and
    /// every call on it runs against that domain's statics.
    /// </summary>
    public class Peer : MarshalByRefObject
    {
        MilkNetworkManager manager;
        FWFNetworkLogic logic;

        public void Start(bool asHost, int port)
        {
            Engine.Reset();
            SteamPlatformInterface.Init(null, 0);
            SteamNetworkInterface.Init();
            GameManager.SetMainPlayer(PlayerIndex.One);
            GameConfig.InitInstance(PlayerIndex.One);
            // The config loads over frames, so this allows up to 10 platform updates and stops
            // early once it is initialized; nothing asserts here, so Start goes on either way.
            for (int frame = 0; frame < 10 && !GameConfig.Initialized; frame++)
            {
                PlatformInterface.Instance.Update();
            }
            manager = new GameObject("NetworkManager").AddComponent<MilkNetworkManager>();
            // The Network/Player and Network/Server paths match the JSON files the test
            // constructor writes under the resources folder.
            manager.playerPrefab = Resources.Load<GameObject>("Network/Player");
            manager.ServerObjectPrefab = Resources.Load<GameObject>("Network/Server");
            manager.networkAddress = "127.0.0.1";
            manager.networkPort = port;
            logic = new FWFNetworkLogic(manager);
            if (asHost)
            {
                manager.StartHost();
            }
            else
            {
                manager.StartClient();
            }
        }

        public void Step()
        {
            Engine.Step();
        }

        public byte LocalSlot
        {
            get { return manager.LocalSlot; }
        }

        public bool HasGamer(byte slot)
        {
            var player = manager.GetPlayerFromSlot(slot);
            return player != null && player.HasGamer;
        }

        public byte HostSlot
        {
            get { return manager.ServerBehaviour.HostSlot; }
            set { manager.ServerBehaviour.SetHostSlot(value); }
        }

        public void Chat(string text)
        {
            logic.SendChat(text);
        }

        public string[] Chats()
        {
            // Only Text entries are returned, so the test's Contains checks compare against the
            // sent strings alone.
            return logic.ChatEntries.Where(e => e.msgType == FWFNetworkLogic.ChatMsgTypes.Text).Select(e => e.Text).ToArray();
        }

        public void Stop()
        {
            // Dispose calls Stop on both peers, so a Peer whose Start never ran returns here.
            if (manager == null)
            {
                return;
            }
            if (manager.IsHost)
            {
                manager.StopHost();
            }
            else
            {
                manager.StopClient();
            }
            // As PlatformTests shows, clearing the config and running one platform update is what
            // writes the config file out.
            GameConfig.ClearInstance();
            PlatformInterface.Instance.Update();
            Engine.Reset();
        }
    }

    public NetworkingTests()
    {
        Directory.CreateDirectory(Path.Combine(resources, "Network"));
        // The player object's NetworkIdentity has local player authority, which in UNET lets the
        // joining player's object send commands to the server.
        File.WriteAllText(Path.Combine(resources, "Network", "Player.json"), @"{ ""type"": ""GameObject"", ""components"": [
            { ""type"": ""UnityEngine.Networking.NetworkIdentity"", ""fields"": { ""m_LocalPlayerAuthority"": true } },
            { ""type"": ""MilkNetworkPlayerBehaviour"" } ] }");
        File.WriteAllText(Path.Combine(resources, "Network", "Server.json"), @"{ ""type"": ""GameObject"", ""components"": [
            { ""type"": ""UnityEngine.Networking.NetworkIdentity"" }, { ""type"": ""MilkNetworkServerBehaviour"" } ] }");
        // Environment variables belong to the process, so the remote domain created next reads the
        // same two paths.
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", resources);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", resources);
        remote = (Peer)remoteDomain.CreateInstanceAndUnwrap(typeof(Peer).Assembly.FullName, typeof(Peer).FullName);
    }

    public void Dispose()
    {
        // The client stops while the host is still up, and both stop before the domain is unloaded
        // because the proxy to the remote Peer stops working after that.
        remote.Stop();
        host.Stop();
        AppDomain.Unload(remoteDomain);
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        Directory.Delete(resources, true);
    }

    // Frames on both sides (the TCP reader threads need a moment) until the condition holds.
    void RunUntil(Func<bool> done)
    {
        for (int frame = 0; frame < 300 && !done(); frame++)
        {
            host.Step();
            remote.Step();
            // With at most 300 frames and a 5 ms sleep in each, a condition gets at least 1.5
            // seconds before the assertion fails.
            Thread.Sleep(5);
        }
        Assert.True(done());
    }

    [Fact]
    public void ChatFromTheJoiningPlayerGoesThroughTheHostAndBack()
    {
        // Port 0 makes the system pick a free loopback port. The listener is stopped once the port
        // is read, so the host can then listen on it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        host.Start(true, port);
        // The host takes slot 0, and the first joining client takes slot 1.
        RunUntil(() => host.LocalSlot == 0);
        remote.Start(false, port);
        RunUntil(() => remote.LocalSlot == 1);
        // Each player's gamer reaches the other side: the joining player's by its Cmd, the host's in its spawn state.
        RunUntil(() => host.HasGamer(1) && remote.HasGamer(0));

        // The joining player's chat goes to the host, which checks the sender's slot and relays it to every player.
        remote.Chat("hello from the remote farm");
        RunUntil(() => remote.Chats().Contains("hello from the remote farm"));

        host.Chat("welcome");
        RunUntil(() => remote.Chats().Contains("welcome"));
        Assert.Contains("welcome", host.Chats());

        // A SyncVar changed on the host (as a host migration does) reaches the client in the next state update.
        host.HostSlot = 3;
        RunUntil(() => remote.HostSlot == 3);
    }
}
