/*
 * Runs a lobby of up to maxPlayers players on top of UNET's NetworkManager. Each player object is
 * kept in a fixed slots array indexed by its slot byte, and also in a playerList ordered by join.
 * The server assigns slots in OnServerAddPlayer, checks and rebroadcasts each player's ready and
 * in-gameplay flags, and recomputes the cached readyToBegin after every change. StartGame and
 * EndGame switch sessionState between Lobby and InGameplay and send custom message ids that client
 * handlers mirror. An optional ISession supplies a custom transport, voice data and game start/end
 * notices; under that transport, connections get hostId -1 before being dropped. Update sends
 * voice and keepalives, and BecameHost with EndHostMigration hands the server role to this peer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Config;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Network.Transport;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;

public class MilkNetworkManager : NetworkManager
{
    /// <summary>
    /// Reused buffer for bool messages read by the server handlers; each read overwrites its
    /// fields, so they describe only the latest message.
    /// </summary>
    private static LobbyBoolMessage s_BoolMessage = new LobbyBoolMessage();
    /// <summary>
    /// Shared by the client-side handlers and by the reset broadcast in OnServerRemovePlayer, so
    /// its contents are only meaningful right after it is filled.
    /// </summary>
    private static LobbyBoolMessage s_LobbyBoolMessage = new LobbyBoolMessage();
    /// <summary>
    /// Empty payload reused for keepalives and for the disconnect messages sent under the custom
    /// transport.
    /// </summary>
    private static EmptyMessage s_emptyMessage = new EmptyMessage();

    /// <summary>
    /// Lobby or InGameplay; set by StartGame/EndGame on the server, by the start/end handlers on
    /// clients, and by the session info a client receives on connecting.
    /// </summary>
    private SessionState sessionState;
    /// <summary>
    /// realtimeSinceStartup at the last state change made through Start, StartGame, EndGame or the
    /// client start/end handlers; OnSessionInfoReceived leaves it untouched.
    /// </summary>
    private float sessionStateTime;

    /// <summary>
    /// Channel indices passed to the SendByChannel calls; keepalives go on channel 1 and voice on
    /// channel 2.
    /// </summary>
    public const int UnreliableChannel = 1;
    public const int VoiceChannel = 2;
    /// <summary>
    /// Bind id looked up on the main player's controller to find the push-to-talk inputs.
    /// </summary>
    public const int VoiceInput = 11;
    /// <summary>
    /// Seconds of realtimeSinceStartup that Update lets pass before it sends the next empty
    /// keepalive.
    /// </summary>
    public const float KEEPALIVE_INTERVAL = 25f;
    /// <summary>
    /// Sizes slots when that array is first created and bounds the capacity checks. FindSlot and
    /// LocalSlot use 255 to mean no slot, so real slots run from 0 to maxPlayers-1.
    /// </summary>
    public int maxPlayers = 4;
    /// <summary>
    /// CheckReadyToBegin needs at least this many filled slots; zero or below turns that check off.
    /// </summary>
    public int minPlayers = 1;

    /// <summary>
    /// When false, ready, add-player and connect requests during InGameplay are refused, and
    /// StartGame stops the server listening.
    /// </summary>
    public bool AllowJoinInProgress;
    /// <summary>
    /// Spawned once per server by CheckServerBehaviour and registered as a spawnable prefab on both
    /// server and client.
    /// </summary>
    public GameObject ServerObjectPrefab;

    private MilkNetworkServerBehaviour serverBehaviour;

    /// <summary>
    /// Indexed by each player's slot byte. It is created with maxPlayers entries in OnStartServer
    /// or OnStartClient and kept afterwards, and most lookups index it without a null check, so one
    /// of those must have run first.
    /// </summary>
    private MilkNetworkPlayerBehaviour[] slots;
    /// <summary>
    /// Join-ordered list filled only through AddPlayer; OnServerAddPlayer writes slots directly and
    /// does not touch it.
    /// </summary>
    private List<MilkNetworkPlayerBehaviour> playerList = new List<MilkNetworkPlayerBehaviour>();

    private MilkNetworkPlayerBehaviour localPlayer;

    /// <summary>
    /// Cached result of CheckReadyToBegin, refreshed through UpdateReadyToBegin and cleared when a
    /// game ends.
    /// </summary>
    private bool readyToBegin;

    private bool isHost;
    private bool isDedicated;

    private bool isStarted;
    /// <summary>
    /// True from BeginMigratingToNewHost or BecameHost until MigratedHost or EndHostMigration
    /// clears it; OnServerConnect uses it to let expected peers rejoin mid-game.
    /// </summary>
    private bool migratingHosts;

    /// <summary>
    /// Copy of the peer list handed to BecameHost; incoming addresses are matched against it during
    /// migration.
    /// </summary>
    private List<PeerInfoMessage> migrationPeers;

    /// <summary>
    /// Keys are gamer UniqueIds. Only the presence of a key is checked, and the bool value is never
    /// read.
    /// </summary>
    private Dictionary<string, bool> bannedPlayers;

    private ISession session;
    private InputGroup voiceInput;

    /// <summary>
    /// realtimeSinceStartup of the last keepalive sent; it is also reset when a connection becomes
    /// ready on the server or connects as a client.
    /// </summary>
    private float lastKeepAlive;

    private bool stopped;

    public SessionState SessionState => sessionState;

    public float SessionStateTime => sessionStateTime;
    
    /// <summary>
    /// Null whenever the base singleton is some other NetworkManager type.
    /// </summary>
    public static MilkNetworkManager singleton => NetworkManager.singleton as MilkNetworkManager;

    /// <summary>
    /// Stores the server object. On the host, if the local player is already known, the host slot
    /// is pushed to that object at once; BecameHost later moves it to the new host's slot.
    /// </summary>
    public void SetServerBehaviour(MilkNetworkServerBehaviour go)
    {
        serverBehaviour = go;

        if (isHost && localPlayer != null)
        {
            go.SetHostSlot(localPlayer.slot);
        }
    }
    
    public MilkNetworkServerBehaviour ServerBehaviour => serverBehaviour;

    public MilkNetworkPlayerBehaviour[] Slots => slots;
    public List<MilkNetworkPlayerBehaviour> PlayerList => playerList;

    public int PlayerCount => playerList.Count;

    /// <summary>
    /// Contains guards against duplicates, so a repeat call leaves both the list and the slot
    /// unchanged. player.slot must be a valid index into slots.
    /// </summary>
    public void AddPlayer(MilkNetworkPlayerBehaviour player)
    {
        if (!playerList.Contains(player))
        {
            playerList.Add(player);
            slots[player.slot] = player;
        }
    }

    /// <summary>
    /// Clears the slot entry whether or not the player was in the list.
    /// </summary>
    public void RemovePlayer(MilkNetworkPlayerBehaviour player)
    {
        playerList.Remove(player);
        slots[player.slot] = null;
    }

    public MilkNetworkPlayerBehaviour LocalPlayer => localPlayer;
    /// <summary>
    /// 255 stands for no local player; this value is stamped into outgoing voice messages and
    /// skipped by EndHostMigration.
    /// </summary>
    public byte LocalSlot => localPlayer != null ? localPlayer.slot : (byte) 255;

    public bool ReadyToBegin => readyToBegin;

    public bool IsHost => isHost;

    public bool IsDedicated => isDedicated;
    public bool IsStarted => isStarted;
    public bool MigratingHost => migratingHosts;

    /// <summary>
    /// The dictionary is held by reference, so later edits by the caller take effect on the next
    /// PlayerGamerInfoReceived.
    /// </summary>
    public void SetBannedPlayers(Dictionary<string, bool> bannedPlayers)
    {
        this.bannedPlayers = bannedPlayers;
    }
    public event Action<NetworkMessage> OnStartGame;
    public event Action<MessageBase> OnServerStartGame;

    public event Action<NetworkMessage> OnEndGame;
    public event Action<MessageBase> OnServerEndGame;

    public event Action<NetworkConnection> Client_OnConnected;
    public event Action<NetworkClient> Client_OnStartClient;

    public event Action<NetworkConnection, int> Client_OnDisconnected;
    public event Action<bool, MatchInfo> Match_OnMatchCreated;
    public event Action<NetworkConnection, int> Client_OnError;

    public event Action<NetworkConnection> Server_OnServerReady;

    public event Action<MilkNetworkPlayerBehaviour> OnPlayerDisconnected;
    public event Action<MilkNetworkPlayerBehaviour> OnPlayerConnected;
    public event Action<MilkNetworkPlayerBehaviour, IGamer> OnPlayerGamerInfoReceived;

    public event Action<MilkNetworkManager> OnShutdown;
    public event Action<MilkNetworkManager> OnSessionLeft;
    public event Action<bool> OnHostMigration;

    public ISession Session => session;

    /// <summary>
    /// Subscribes the voice and leave handlers on the new session. Removing them is left to
    /// ClearSession and _Shutdown; this method does not detach an earlier session.
    /// </summary>
    public void SetSession(ISession session)
    {
        this.session = session;

        if (session != null)
        {
            session.OnVoiceAvailable += OnVoiceAvailable;
            session.OnLeave += OnLeaveSession;
        }
    }

    /// <summary>
    /// Detaches the leave handler and disposes the session, then drops the reference so later calls
    /// see no session.
    /// </summary>
    public void ClearSession()
    {
        if (session != null)
        {
            session.OnLeave -= OnLeaveSession;
            session.Dispose(); 
        }
        session = null;
    }

    /// <summary>
    /// Returns the first entry in join order whose IsHost is set, or null if there is none.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetHostPlayer()
    {
        if (playerList != null && playerList.Count > 0)
        {
            for (var i = 0; i < playerList.Count; i++)
            {
                if (playerList[i] != null && playerList[i].IsHost)
                {
                    return playerList[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Raised by the session's OnLeave. The session is torn down before OnSessionLeft fires, so
    /// listeners already see Session as null.
    /// </summary>
    private void OnLeaveSession(ISession session)
    {
        ClearSession();
        if (OnSessionLeft != null)
        {
            OnSessionLeft(this);
        }
    }

    /// <summary>
    /// Only asks the session to leave; the cleanup happens later, when the session raises OnLeave.
    /// </summary>
    public void LeaveSession()
    {
        if (session != null)
        {
            session.Leave();
        }
    }

    public void Start()
    {
        // Keeps the player loop running while the application is unfocused, so messages and
        // keepalives keep flowing.
        runInBackground = true;

        // Reads the voice setting and builds the push-to-talk input group before any voice data
        // arrives.
        OnSettingsChanged();

        sessionStateTime = Time.realtimeSinceStartup;
    }

    public void SetLocalPlayer(MilkNetworkPlayerBehaviour player)
    {
        localPlayer = player;
    }

    public void InitVoice()
    {
        if (session != null)
        {
            session.InitVoice();
        }
    }

    public void PlayerConnected(MilkNetworkPlayerBehaviour player)
    {
        Debug.Log(DateTime.Now + " Player connected: " + player.slot + " " + player.playerControllerId + " " + player.netId.Value);
        if (OnPlayerConnected != null)
        {
            OnPlayerConnected(player);
        }
    }

    /// <summary>
    /// A banned gamer is kicked one frame later and OnPlayerGamerInfoReceived is not raised for
    /// them. KickPlayer does nothing unless this peer is the host.
    /// </summary>
    public void PlayerGamerInfoReceived(MilkNetworkPlayerBehaviour player, IGamer gamer)
    {
        if (bannedPlayers != null && gamer != null && bannedPlayers.ContainsKey(gamer.UniqueId))
        {
            Debug.Log("Kicking banned player " + gamer.UniqueId);
            StartCoroutine(Coroutines.DelayOneFrame(() =>
            {
                KickPlayer(player.slot);
            }));
            return;
        }
        if (OnPlayerGamerInfoReceived != null)
        {
            OnPlayerGamerInfoReceived(player, gamer);
        }
    }

    /// <summary>
    /// Server-side removal of a leaving player: it clears the slot and destroys the connection's
    /// player objects. session must be set here, because HasCustomTransport is read without a null
    /// check. The player stays in playerList until PlayerDisconnected runs.
    /// </summary>
    public void PlayerLeaving(MilkNetworkPlayerBehaviour player)
    {
        if (player.connectionToClient != null)
        {
            Debug.Log(DateTime.Now + " Player Leaving - IP:" + player.connectionToClient.address + " - Id:" + player.connectionToClient.connectionId);
        }
        slots[player.slot] = null;

        NetworkServer.DestroyPlayersForConnection(player.connectionToClient);

        if (session.HasCustomTransport)
        {
            // The connection is marked with hostId -1 before it is handed to the transport and the
            // server for removal.
            player.connectionToClient.hostId = -1;
            session.Transport.RemoveConnection(player.connectionToClient);
            NetworkServer.RemoveExternalConnection(player.connectionToClient.connectionId);
        }
        
        UpdateReadyToBegin();
    }

    public void PlayerDisconnected(MilkNetworkPlayerBehaviour player)
    {
        // Disconnects arriving before this manager has started are ignored. The local player's own
        // object goes only when its client stops (the host left or kicked it), after the shutdown,
        // and is always told.
        if (!isStarted && player != localPlayer)
        {
            return;
        }
        
        // Clears both the playerList entry and the slot entry.
        RemovePlayer(player);
        Debug.Log(DateTime.Now + " Player disconnected: " + player.slot + " " + player.playerControllerId);
        
        if (OnPlayerDisconnected != null)
        {
            OnPlayerDisconnected(player);
        }

        UpdateReadyToBegin();
    }

    /// <summary>
    /// The base marks the connection ready, and the keepalive timer restarts. The server object is
    /// then spawned if it does not exist yet.
    /// </summary>
    public override void OnServerReady(NetworkConnection conn)
    {
        Debug.Log("OnServerReady: " + conn.connectionId);
        base.OnServerReady(conn);
        lastKeepAlive = Time.realtimeSinceStartup;
        if (Server_OnServerReady != null)
        {
            Server_OnServerReady(conn);
        }

        CheckServerBehaviour();
    }

    /// <summary>
    /// Instantiates and spawns ServerObjectPrefab only while serverBehaviour is null, so repeated
    /// calls after the first spawn, or after SetServerBehaviour, do nothing.
    /// </summary>
    private void CheckServerBehaviour()
    {
        if (serverBehaviour == null)
        {
            var go = Instantiate(ServerObjectPrefab);
            serverBehaviour = go.GetComponent<MilkNetworkServerBehaviour>();
            NetworkServer.Spawn(go);
        }
    }

    public override void OnStartHost()
    {
        base.OnStartHost();
    }

    /// <summary>
    /// Sets up the server side. It also runs again from BecameHost, where the existing slots array
    /// is kept because it is not null.
    /// </summary>
    public override void OnStartServer()
    {
        isHost = true;

        Debug.Log("OnStartServer");
        base.OnStartServer();

        if (slots == null)
        {
            slots = new MilkNetworkPlayerBehaviour[maxPlayers];
        }

        ClientScene.RegisterPrefab(ServerObjectPrefab);

        NetworkServer.RegisterHandler(MsgType.LobbyReadyToBegin, OnServerReadyToBeginMessage);
        // Custom ids are offsets from MsgType.Highest and must match on both sides: +1 start game,
        // +2 end game, +4 voice, +5 keepalive, +6 session info, +7 in-gameplay flag.
        NetworkServer.RegisterHandler(MsgType.Highest + 7, OnServerPlayerInGameplayMessage);
        // Replaces the default Ready handler with _OnServerReady, which adds capacity and
        // join-in-progress checks.
        NetworkServer.RegisterHandler(MsgType.Ready, _OnServerReady);

        NetworkServer.RegisterHandler(MsgType.Highest + 4, OnServerVoiceReceived);
        NetworkServer.RegisterHandler(MsgType.Highest + 5, OnKeepAliveReceived);

        if (session != null)
        {
            session.AllowJoinInProgress = AllowJoinInProgress;
        }

        isStarted = true;

        UpdateReadyToBegin();

        // Deferred to the end of the frame; if SetServerBehaviour has supplied an object by then,
        // nothing is spawned.
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(CheckServerBehaviour));
    }

    /// <summary>
    /// Custom Ready handler. A refused message returns early, so base OnServerReady never runs for
    /// that connection. For example, with maxPlayers 4 and numPlayers 4, the ready message is
    /// dropped.
    /// </summary>
    private void _OnServerReady(NetworkMessage netMsg)
    {
        if (LogFilter.logDebug)
        {
            Debug.Log("Custom handler for ready message from " + netMsg.conn);
        }

        if (!AllowJoinInProgress && sessionState == SessionState.InGameplay)
        {
            Debug.Log("Game already in progress, kicking player");
            return;
        }

        if (numPlayers >= maxPlayers)
        {
            Debug.Log("Game full, kicking player");
            return;
        }

        OnServerReady(netMsg.conn);
    }

    /// <summary>
    /// Client-side setup: it registers the handlers for the custom ids, tells the migration manager
    /// about the client, creates slots if needed and marks the manager started.
    /// </summary>
    public override void OnStartClient(NetworkClient client)
    {
        Debug.Log("OnStartClient");

        base.OnStartClient(client);

        client.RegisterHandler(MsgType.LobbyReadyToBegin, OnClientReadyToBegin);
        client.RegisterHandler(MsgType.Highest + 1, OnClientStartGame);
        client.RegisterHandler(MsgType.Highest + 2, OnClientEndGame);
        client.RegisterHandler(MsgType.Highest + 4, OnClientVoiceReceived);
        client.RegisterHandler(MsgType.Highest + 5, OnKeepAliveReceived);
        client.RegisterHandler(MsgType.Highest + 6, OnSessionInfoReceived);
        client.RegisterHandler(MsgType.Highest + 7, OnClientInGameplayMessage);

        if (migrationManager != null)
        {
            // A direct cast, so any migrationManager assigned here has to be a
            // MilkMigrationManager.
            MilkMigrationManager mm = (MilkMigrationManager) migrationManager;
            mm.ClientStarted(client);
        }

        ClientScene.RegisterPrefab(ServerObjectPrefab);

        if (slots == null)
        {
            slots = new MilkNetworkPlayerBehaviour[maxPlayers];
        }

        isStarted = true;

        if (Client_OnStartClient != null)
        {
            Client_OnStartClient(client);
        }
    }

    /// <summary>
    /// Refuses the same two cases as _OnServerReady, then gives the player the lowest free slot.
    /// For example, with slots holding [A, null, C, null], the new player gets slot 1.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        Debug.Log(DateTime.Now + " OnServerAddPlayer: " + playerControllerId + " " + conn.address + " " + conn.connectionId);
        if (!AllowJoinInProgress && sessionState == SessionState.InGameplay)
        {
            Debug.Log("Game already in progress, kicking player");
            return;
        }

        if (numPlayers >= maxPlayers)
        {
            Debug.Log("Game full, kicking player");
            return;
        }

        var slot = FindSlot();

        // 255 is FindSlot's no-free-slot result; unlike the earlier checks, this path disconnects
        // the connection.
        if (slot == 255)
        {
            if (LogFilter.logWarn)
            {
                Debug.LogWarning("NetworkLobbyManager no space for more players");
            }

            conn.Disconnect();
            return;
        }

        Debug.Log("Assigning slot " + slot);

        var gamePlayerObject = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);

        var mpb = gamePlayerObject.GetComponent<MilkNetworkPlayerBehaviour>();

        // The slot is written on the instance before AddPlayerForConnection, so the spawned object
        // already carries it.
        mpb.slot = slot;

        slots[slot] = mpb;

        NetworkServer.AddPlayerForConnection(conn, gamePlayerObject, playerControllerId);
        
        UpdateReadyToBegin();
    }

    /// <summary>
    /// Removing any player clears every remaining player's ready flag and broadcasts false for each
    /// one, so everyone has to confirm again.
    /// </summary>
    public override void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
    {
        var cid = player.playerControllerId;
        var slot = player.gameObject.GetComponent<MilkNetworkPlayerBehaviour>().slot;

        slots[slot] = null;

        base.OnServerRemovePlayer(conn, player);

        foreach (var t in slots)
        {
            if (t != null)
            {
                t.GetComponent<MilkNetworkPlayerBehaviour>().readyToBegin = false;

                s_LobbyBoolMessage.slotId = t.slot;
                s_LobbyBoolMessage.boolValue = false;

                NetworkServer.SendToReady(null, MsgType.LobbyReadyToBegin, s_LobbyBoolMessage);
            }
        }
        UpdateReadyToBegin();
    }

    /// <summary>
    /// Waits until the end of the frame before disconnecting the connection.
    /// </summary>
    private IEnumerator RejectConnection(NetworkConnection conn)
    {
        yield return new WaitForEndOfFrame();
        Debug.Log("Rejecting connection " + conn.connectionId);
        conn.Disconnect();
    }

    public override void OnServerConnect(NetworkConnection conn)
    {
        // Re-registers the custom Ready handler on each connect, replacing whatever handler holds
        // that id at this point.
        NetworkServer.RegisterHandler(MsgType.Ready, _OnServerReady);

        // Zero max delay makes sends on this connection go out without waiting to be batched.
        conn.SetMaxDelay(0f);
        if (!AllowJoinInProgress && sessionState == SessionState.InGameplay)
        {
            var kick = true;
            // During host migration, a connection is let through mid-game if its address matches a
            // non-host peer other than this one.
            if (MigratingHost && migrationManager!=null && migrationPeers!=null)
            {
                //when migrating host, make sure its an expected player
                string addr = conn.address;
                // Strips the IPv4-mapped IPv6 prefix so the address can match a peer address
                // stored without it.
                string cleanAddr = conn.address.Replace("::ffff:", string.Empty);
                foreach (var peerInfo in migrationPeers)
                {
                    if (peerInfo == null)
                    {
                        continue;
                    }

                    if (peerInfo.isYou)
                    {
                        continue;
                    }

                    if (peerInfo.isHost)
                    {
                        continue;
                    }
                    
                    if (peerInfo.address == cleanAddr)
                    {
                        kick = false;
                        break;
                    }
                }
            }
            
            if (kick)
            {
                Debug.Log("Game already in progress, kicking player");
                // The disconnect is deferred, but the connection is removed from the transport and
                // from the server's external connections right away.
                StartCoroutine(RejectConnection(conn));

                if (session.HasCustomTransport)
                {
                    session.Transport.RemoveConnection(conn);
                }
                NetworkServer.RemoveExternalConnection(conn.connectionId);
                return;
            }
        }

        if (numPlayers >= maxPlayers)
        {
            Debug.Log("Game full, kicking player");
            StartCoroutine(RejectConnection(conn));
            if (session.HasCustomTransport)
            {
                session.Transport.RemoveConnection(conn);
            }
            NetworkServer.RemoveExternalConnection(conn.connectionId);
            return;
        }

        Debug.Log(DateTime.Now + " Client connected to server - IP:" + conn.address + " - Id:" + conn.connectionId);

        base.OnServerConnect(conn);

        // When the reconnecting connection is the one ClientScene expects, a player with
        // controller id 0 is added for it.
        if (MigratingHost && conn.connectionId == ClientScene.reconnectId)
        {
            Debug.Log("Adding player");	
            ClientScene.AddPlayer(conn, 0);
        }
        UpdateReadyToBegin();

        // The local host connection shares this manager's state, so only remote clients are sent
        // the current sessionState.
        if (!NetworkServer.localConnections.Contains(conn))
        {
            NetworkServer.SendToClient(conn.connectionId, MsgType.Highest + 6, new SessionInfoMessage(sessionState));
        }
    }

    /// <summary>
    /// After the base handling, destroys every slot object whose connection is the one that dropped
    /// and clears its slot.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        Debug.Log("OnServerDisconnect - IP:" + conn.address + " - Id:" + conn.connectionId);
        var destroyGameObject = false;

        base.OnServerDisconnect(conn);
        
        if (!destroyGameObject)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                var player = slots[i];

                if (player == null)
                {
                    continue;
                }

                if (player.connectionToClient == conn)
                {
                    slots[i] = null;
                    NetworkServer.Destroy(player.gameObject);
                }
            }
        }

        UpdateReadyToBegin();
    }

    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        base.OnClientError(conn, errorCode);
        if (Client_OnError != null)
        {
            Client_OnError(conn, errorCode);
        }
        Debug.Log("OnClientError: " + (conn != null ? conn.connectionId : -1) + " " + errorCode);
    }

    public override void OnServerError(NetworkConnection conn, int errorCode)
    {
        base.OnServerError(conn, errorCode);
        Debug.Log("OnServerError: " + (conn != null ? conn.connectionId : -1) + " " + errorCode);
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        Debug.Log(DateTime.Now + " OnClientConnect: " + (conn != null ? conn.connectionId : -1) + " " + (conn != null ? conn.address : string.Empty));
        conn.SetMaxDelay(0f);
        lastKeepAlive = Time.realtimeSinceStartup;

        base.OnClientConnect(conn);

        if (Client_OnConnected != null)
        {
            Client_OnConnected(conn);
        }
    }

    /// <summary>
    /// Under the custom transport, hostId is set to -1 before base handling runs. GetRTT and
    /// DebugConnections treat -1 as having no NetworkTransport host.
    /// </summary>
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        Debug.Log("OnClientDisconnect: " + conn.lastError);
        if (session != null && session.HasCustomTransport)
        {
            conn.hostId = -1;
        }
        
        base.OnClientDisconnect(conn);
        if (Client_OnDisconnected != null)
        {
            Client_OnDisconnected(conn, (int)conn.lastError);
        }
    }

    /// <summary>
    /// Logs one line per server connection. Null entries still advance the index, and hostId -1
    /// connections are logged as the host.
    /// </summary>
    private void DebugConnections()
    {
        var i = 0;
        foreach (var nc in NetworkServer.connections)
        {
            if (nc == null)
            {
                i++;
                continue;
            }

            if (nc.hostId == -1)
            {
                Debug.Log("Connection " + (i++) + "- Host");
                continue;
            }

            var transportConnectionId = GetTransportConnectionId(nc);

            var err = nc.lastError;
            byte nerr;
            int port;
            NetworkID network;
            string connectionAddr;
            NodeID dstNode;
            NetworkTransport.GetConnectionInfo(
                nc.hostId, transportConnectionId,
                out connectionAddr,
                out port,
                out network,
                out dstNode,
                out nerr);

            var rtt = GetRTT(nc);

            var player = GetPlayerFromConnection(nc);
            var slot = (byte) 255;
            if (player != null)
            {
                slot = player.slot;
            }

            Debug.Log("Connection " + (i++) + "- Connected: " + nc.isConnected + " LastError: " + err + " Address: " + nc.address + " Host:" + nc.hostId + " Connection:" + nc.connectionId + " Address2: " + connectionAddr + " Port:" + port + " Network:" + network + " DstNode: " + dstNode + " Error:" + nerr + " Slot: " + slot + " RTT: " + rtt);
        }
    }
    
    /// <summary>
    /// Host only. TargetKicked is sent first so the client's Kicked runs. Under the custom
    /// transport, a Disconnect message is queued and flushed before the player objects are
    /// destroyed and the connection is detached; otherwise the connection is simply disconnected.
    /// </summary>
    public void KickPlayer(byte slot)
    {
        //This is only a request to kick someone.  nothing is guaranteed.  
        if (!isHost)
        {
            return;
        }

        var player = GetPlayerFromSlot(slot);
        if (player != null && player.connectionToClient != null)
        {
            player.CallTargetKicked(player.connectionToClient);

            if (session != null && session.HasCustomTransport)
            {
                NetworkServer.SendToClient(player.connectionToClient.connectionId, MsgType.Disconnect, s_emptyMessage);
                player.connectionToClient.FlushChannels();
                NetworkServer.DestroyPlayersForConnection(player.connectionToClient);
                player.connectionToClient.hostId = -1;
                session.Transport.RemoveConnection(player.connectionToClient);
                NetworkServer.RemoveExternalConnection(player.connectionToClient.connectionId);
            }
            else
            {
                player.connectionToClient.Disconnect();
            }
        }
    }

    /// <summary>
    /// Ignores any object other than the local player. Under the custom transport, hostId -1 is set
    /// before StopClient, as on other detach paths.
    /// </summary>
    public void Kicked(MilkNetworkPlayerBehaviour mpb)
    {
        if (localPlayer != mpb)
        {
            return;
        }

        Debug.Log("Kicked!");
        if (session != null && session.HasCustomTransport)
        {
            client.connection.hostId = -1;
        }
        
        StopClient();
    }

    /// <summary>
    /// Returns null on non-hosts; otherwise spawns the object with server authority.
    /// </summary>
    public GameObject ServerSpawn(GameObject prefab)
    {
        if (!isHost)
        {
            return null;
        }

        var obj = Instantiate(prefab);

        NetworkServer.Spawn(obj);

        return obj;
    }

    /// <summary>
    /// The owner slot is recorded on the object before Spawn, while authority stays with the
    /// server. Returns null on non-hosts.
    /// </summary>
    public GameObject ServerSpawnWithHostAuthority(GameObject prefab, byte ownerSlot)
    {
        if (!isHost)
        {
            return null;
        }

        var obj = Instantiate(prefab);
        var behaviour = obj.GetComponent<MilkNetworkBehaviour>();
        if (behaviour != null)
        {
            behaviour.OnSetOwner(ownerSlot);
        }

        NetworkServer.Spawn(obj);

        return obj;
    }

    /// <summary>
    /// With instantiate false, prefab is the scene object that gets spawned. If the owner slot is
    /// empty, that object is destroyed, and with instantiate false it is the caller's own object
    /// that goes.
    /// </summary>
    public void ServerSpawnWithClientAuthority(GameObject prefab, byte ownerSlot, bool instantiate = true)
    {
        if (!isHost)
        {
            return;
        }

        GameObject obj;
        if (instantiate)
        {
            obj = Instantiate(prefab);
        }
        else
        {
            obj = prefab;
        }

        if (obj == null)
        {
            Debug.LogError("ServerSpawnWithClientAuthority: Prefab is null!");
            return;
        }
        
        var behaviour = obj.GetComponent<MilkNetworkBehaviour>();
        if (behaviour != null)
        {
            behaviour.OnSetOwner(ownerSlot);
        }
        
        var p = GetPlayerFromSlot(ownerSlot);
        if (p == null)
        {
            Debug.LogError("ServerSpawnWithClientAuthority: MilkNetworkPlayerBehaviour not found!");
            Destroy(obj);
            return;
        }
        
        NetworkServer.SpawnWithClientAuthority(obj, p.connectionToClient);
    }

    /// <summary>
    /// Spawns one copy per filled slot, the host's included, each with authority given to its
    /// owner's connection. Non-hosts get an empty list.
    /// </summary>
    public List<GameObject> ServerSpawnForAllPlayers(GameObject prefab)
    {
        List<GameObject> spawned = new List<GameObject>();

        if (!isHost)
        {
            return spawned;
        }

        for (var i = 0; i < slots.Length; i++)
        {
            var p = slots[i];

            if (p == null)
            {
                continue;
            }


            var obj = Instantiate(prefab);
            var behaviour = obj.GetComponent<MilkNetworkBehaviour>();
            if (behaviour != null)
            {
                behaviour.OnSetOwner(p.slot);
            }
            NetworkServer.SpawnWithClientAuthority(obj, p.connectionToClient);

            spawned.Add(obj);
        }


        return spawned;
    }

    public void DestroySpawned(GameObject instance)
    {
        if (!isHost)
        {
            return;
        }

        NetworkServer.Destroy(instance);
    }

    /// <summary>
    /// Client mirror of a player's ready flag. For example, slot 4 with four slots fails the bounds
    /// check and is logged.
    /// </summary>
    private void OnClientReadyToBegin(NetworkMessage netMsg)
    {
        netMsg.ReadMessage(s_LobbyBoolMessage);

        Debug.Log("Player " + s_LobbyBoolMessage.slotId + " ready to begin: " + s_LobbyBoolMessage.boolValue);

        if (s_LobbyBoolMessage.slotId >= slots.Count())
        {
            if (LogFilter.logError)
            {
                Debug.LogError("MilkNetworkManager OnClientReadyToBegin invalid lobby slot " + s_LobbyBoolMessage.slotId);
            }
            return;
        }
        var player = slots[s_LobbyBoolMessage.slotId];

        if (player == null || player.gameObject == null)
        {
            if (LogFilter.logError)
            {
                Debug.LogError("NetworkLobbyManager OnClientReadyToBegin no player at lobby slot " + s_LobbyBoolMessage.slotId);
            }
            return;
        }
        
        player.readyToBegin = s_LobbyBoolMessage.boolValue;

        UpdateReadyToBegin();
    }

    /// <summary>
    /// Client mirror of a player's in-gameplay flag, with the same slot checks as the ready
    /// handler.
    /// </summary>
    private void OnClientInGameplayMessage(NetworkMessage netMsg)
    {
        netMsg.ReadMessage(s_LobbyBoolMessage);
        
        Debug.Log("Player " + s_LobbyBoolMessage.slotId + " in gameplay: " + s_LobbyBoolMessage.boolValue);

        if (s_LobbyBoolMessage.slotId >= slots.Count())
        {
            if (LogFilter.logError)
            {
                Debug.LogError("MilkNetworkManager OnClientInGame invalid lobby slot " + s_LobbyBoolMessage.slotId);
            }
            return;
        }
        var player = slots[s_LobbyBoolMessage.slotId];

        if (player == null || player.gameObject == null)
        {
            if (LogFilter.logError)
            {
                Debug.LogError("NetworkLobbyManager OnClientInGame no player at lobby slot " + s_LobbyBoolMessage.slotId);
            }
            return;
        }
        
        player.isInGameplay = s_LobbyBoolMessage.boolValue;
    }
    
    /// <summary>
    /// Accepts the flag only from the connection that owns the slot, then rebroadcasts it in a
    /// fresh message to every ready connection.
    /// </summary>
    private void OnServerReadyToBeginMessage(NetworkMessage netMsg)
    {
        netMsg.ReadMessage(s_BoolMessage);

        Debug.Log("Player " + s_BoolMessage.slotId + " ready to begin: " + s_BoolMessage.boolValue);

        var player = GetPlayerFromSlot(s_BoolMessage.slotId);
        if (player == null || player.connectionToClient != netMsg.conn)
        {
            if (LogFilter.logError)
            {
                Debug.LogError("NetworkLobbyManager OnServerReadyToBeginMessage invalid slotId " + s_BoolMessage.slotId);
            }
            return;
        }
        
        player.readyToBegin = s_BoolMessage.boolValue;

        var lmsg = new LobbyBoolMessage();
        lmsg.slotId = player.slot;
        lmsg.boolValue = s_BoolMessage.boolValue;

        NetworkServer.SendToReady(null, MsgType.LobbyReadyToBegin, lmsg);

        UpdateReadyToBegin();
    }
    
    /// <summary>
    /// Same ownership check as the ready message; the in-gameplay flag is rebroadcast on the same
    /// id it arrived on.
    /// </summary>
    private void OnServerPlayerInGameplayMessage(NetworkMessage netMsg)
    {
        netMsg.ReadMessage(s_BoolMessage);

        Debug.Log("Player " + s_BoolMessage.slotId + " in gameplay: " + s_BoolMessage.boolValue);

        var player = GetPlayerFromSlot(s_BoolMessage.slotId);
        if (player == null || player.connectionToClient != netMsg.conn)
        {
            if (LogFilter.logError)
            {
                Debug.LogError("NetworkLobbyManager OnServerInGameMessage invalid slotId " + s_BoolMessage.slotId);
            }
            return;
        }
        
        player.isInGameplay = s_BoolMessage.boolValue;

        var lmsg = new LobbyBoolMessage();
        lmsg.slotId = player.slot;
        lmsg.boolValue = s_BoolMessage.boolValue;

        NetworkServer.SendToReady(null, MsgType.Highest + 7, lmsg);
    }

    private void UpdateReadyToBegin()
    {
        readyToBegin = CheckReadyToBegin();
    }

    /// <summary>
    /// True when every filled slot is ready and minPlayers is met; on an active server, the
    /// filled-slot count must also equal the number of non-null connections. For example, two ready
    /// players and three connections gives false until the third connection has a player.
    /// </summary>
    public bool CheckReadyToBegin()
    {
        var ready = true;
        var nonNullPlayers = 0;

        for (var i = 0; i < slots.Length; i++)
        {
            var p = slots[i];

            if (p == null)
            {
                continue;
            }

            if (!p.readyToBegin)
            {
                ready = false;
            }

            nonNullPlayers++;
        }

        var numConnectedPlayers = 0;

        foreach (var c in NetworkServer.connections)
        {
            if (c != null)
            {
                numConnectedPlayers++;
            }
        }

        if (!ready)
        {
            return false;
        }

        if (NetworkServer.active)
        {
            if (nonNullPlayers != numConnectedPlayers)
            {
                return false;
            }
        }

        if (minPlayers > 0 && nonNullPlayers < minPlayers)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns how many valid player controllers on the connection are ready, not a bool.
    /// </summary>
    private static int CheckConnectionIsReadyToBegin(NetworkConnection conn)
    {
        var numberOfReadyPlayers = 0;

        foreach (var playerController in conn.playerControllers)
        {
            if (playerController.IsValid)
            {
                var player = playerController.gameObject.GetComponent<MilkNetworkPlayerBehaviour>();

                if (player.readyToBegin)
                {
                    numberOfReadyPlayers += 1;
                }
            }
        }

        return numberOfReadyPlayers;
    }

    private static void ClearReadyToBegin(NetworkConnection conn)
    {
        foreach (var playerController in conn.playerControllers)
        {
            if (playerController.IsValid)
            {
                var player = playerController.gameObject.GetComponent<MilkNetworkPlayerBehaviour>();

                player.readyToBegin = false;
            }
        }
    }

    /// <summary>
    /// forceStart skips the readiness check, but a server is still required. The state is set
    /// before the broadcast so the local handlers agree.
    /// </summary>
    public void StartGame( MessageBase messageToSend, bool forceStart = false)
    {
        if (!forceStart && !ReadyToBegin)
        {
            return;
        }

        if (!NetworkServer.active)
        {
            return;
        }

        sessionState = SessionState.InGameplay;
        sessionStateTime = Time.realtimeSinceStartup;
        NetworkServer.SendToReady(null, MsgType.Highest + 1, messageToSend);

        if (session != null)
        {
            session.StartGame();
        }
            
        if (!AllowJoinInProgress)
        {
            // Stops accepting new connections until EndGame turns listening back on.
            NetworkServer.dontListen = true;
        }

        if (isDedicated)
        {
            if (OnServerStartGame != null)
            {
                OnServerStartGame(messageToSend);
            }
        }
    }

    /// <summary>
    /// Resets every ready flag and the cached readyToBegin, returns to Lobby and resumes listening,
    /// so the next StartGame needs fresh confirmations.
    /// </summary>
    public void EndGame(MessageBase messageToSend)
    {
        if (!NetworkServer.active)
        {
            return;
        }
        
        readyToBegin = false;

        foreach (var t in slots)
        {
            if (t == null)
            {
                continue;
            }

            t.readyToBegin = false;
        }
        
        sessionState = SessionState.Lobby;
        sessionStateTime = Time.realtimeSinceStartup;
        
        isOnGameplay = false;
        
        NetworkServer.SendToReady(null, MsgType.Highest + 2, messageToSend);

        if (session != null)
        {
            session.EndGame();
        }

        if (isDedicated)
        {
            if (OnServerEndGame != null)
            {
                OnServerEndGame(messageToSend);
            }
        }

        NetworkServer.dontListen = false;
    }

    public override void OnStopHost()
    {
        Debug.Log(DateTime.Now + " MilkNetworkManager::OnStopHost");
        base.OnStopHost();
    }

    public override void OnStopServer()
    {
        Debug.Log(DateTime.Now + " MilkNetworkManager::OnStopServer");
        base.OnStopServer();
    }

    /// <summary>
    /// Guarded by isStarted so OnShutdown fires and the session is disposed once per start.
    /// </summary>
    private void _Shutdown()
    {
        if (isStarted)
        {
            isStarted = false;
            if (OnShutdown != null)
            {
                OnShutdown(this);
            }

            if (session != null)
            {
                session.OnVoiceAvailable -= OnVoiceAvailable;
                session.Dispose();
            }
        }
    }

    /// <summary>
    /// A remote client with a player sends CmdLeave and flushes, then waits a frame so the command
    /// can go out before StopClient. The host skips straight to stopping.
    /// </summary>
    public IEnumerator DoStopClient()
    {
        if (localPlayer != null && !IsHost && IsClientConnected())
        {
            localPlayer.CallCmdLeave();
            
            client.connection.SetMaxDelay(-1f);
            client.connection.FlushChannels();
            
            yield return new WaitForEndOfFrame();
        }
        
        if (session != null && session.HasCustomTransport)
        {
            client.connection.hostId = -1;
        }
        
        StopClient();
    }

    public override void OnStopClient()
    {
        Debug.Log("OnStopClient");
        base.OnStopClient();
        // Client stop is where the shutdown event fires and the session is disposed.
        _Shutdown();
    }

    /// <summary>
    /// Also runs on the host's own client, so the host state is set both here and in StartGame.
    /// </summary>
    private void OnClientStartGame(NetworkMessage netMsg)
    {
        Debug.Log("OnClientStartGame");
        
        sessionState = SessionState.InGameplay;
        sessionStateTime = Time.realtimeSinceStartup;
        
        if (OnStartGame != null)
        {
            OnStartGame(netMsg);
        }
    }

    private void OnClientEndGame(NetworkMessage netMsg)
    {
        Debug.Log("OnClientEndGame");
        
        sessionState = SessionState.Lobby;
        sessionStateTime = Time.realtimeSinceStartup;
        
        isOnGameplay = false;
        
        readyToBegin = false;

        foreach (var t in slots)
        {
            if (t == null)
            {
                continue;
            }

            t.readyToBegin = false;
        }

        if (OnEndGame != null)
        {
            OnEndGame(netMsg);
        }
    }

    /// <summary>
    /// Returns null for a slot outside the array.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetPlayerFromSlot(byte slot)
    {
        if (slot >= 0 && slot < slots.Length)
        {
            return slots[slot];
        }

        return null;
    }

    /// <summary>
    /// Returns null when GameMath.Between rejects the index against 0 and Count-1.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetPlayerFromIndex(int index)
    {
        if (!GameMath.Between(0, playerList.Count - 1, index))
        {
            return null;
        }
        
        return playerList[index];
    }

    /// <summary>
    /// Searches slots in slot order and returns the first match.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetPlayerFromControllerId(short playerControllerId)
    {
        foreach (var slot in slots)
        {
            if (slot == null)
            {
                continue;
            }

            if (slot.playerControllerId == playerControllerId)
            {
                return slot;
            }
        }

        return null;
    }

    /// <summary>
    /// Does not work on clients
    /// </summary>   
    public MilkNetworkPlayerBehaviour GetPlayerFromConnection(NetworkConnection connection)
    {
        foreach (var slot in slots)
        {
            if (slot == null)
            {
                continue;
            }

            if (slot.connectionToClient == connection)
            {
                return slot;
            }
        }

        return null;
    }

    /// <summary>
    /// Does not work on clients.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetPlayerFromNetworkId(NetworkInstanceId id)
    {
        foreach (var slot in slots)
        {
            if (slot == null)
            {
                continue;
            }

            if (slot.netId == id)
            {
                return slot;
            }
        }

        return null;
    }

    /// <summary>
    /// Sent by the server on connect. Only the state is copied; sessionStateTime keeps its old
    /// value.
    /// </summary>
    private void OnSessionInfoReceived(NetworkMessage msg)
    {
        Debug.Log(DateTime.Now + "MilkNetworkManager::OnSessionInfoReceived");
        var sessionInfo = msg.ReadMessage<SessionInfoMessage>();
        sessionState = sessionInfo.sessionState;
    }

    /// <summary>
    /// Removes the push-to-talk group, then destroys every object in the scene that has a
    /// NetworkIdentity.
    /// </summary>
    private void OnDestroy()
    {
        Debug.Log(DateTime.Now + "MilkNetworkManager::OnDestroy");
        
        RemoveVoiceInput();
        DestroyAllNetworkIdentities();
    }

    private void DestroyAllNetworkIdentities()
    {
        NetworkIdentity[] nis = FindObjectsOfType<NetworkIdentity>();
        foreach (NetworkIdentity ni in nis)
        {
            if (ni != null)
            {
                GameObject.Destroy(ni.gameObject);
            }
        }
    }

    /// <summary>
    /// Relays voice only from the connection that owns the claimed slot. The relay goes to all
    /// connections, and receivers drop their own audio.
    /// </summary>
    private void OnServerVoiceReceived(NetworkMessage msg)
    {
        msg.ReadMessage(s_receiveVoiceMessage);
        var sender = GetPlayerFromSlot(s_receiveVoiceMessage.Slot);
        if (sender == null || sender.connectionToClient != msg.conn)
        {
            return;
        }
        NetworkServer.SendByChannelToAll(MsgType.Highest + 4, s_receiveVoiceMessage, VoiceChannel);
    }

    private void OnKeepAliveReceived(NetworkMessage msg)
    {
    }

    /// <summary>
    /// Plays audio for the sender's slot unless that slot is the local player.
    /// </summary>
    private void OnClientVoiceReceived(NetworkMessage msg)
    {
        msg.ReadMessage(s_receiveVoiceMessage);
        var player = GetPlayerFromSlot(s_receiveVoiceMessage.Slot);
        if (player == null)
        {
            return;
        }

        if (player.isLocalPlayer)
        {
            return;
        }

        player.PlayVoice(s_receiveVoiceMessage.VoiceData, s_receiveVoiceMessage.Length);
    }

    /// <summary>
    /// Separate send and receive buffers, so outgoing voice never overwrites a message still being
    /// read.
    /// </summary>
    private static VoiceMessage s_sendVoiceMessage = new VoiceMessage();
    private static VoiceMessage s_receiveVoiceMessage = new VoiceMessage();

    private GameConfigSection.VoiceChatSettingsValues voiceSettings = GameConfigSection.VoiceChatSettingsValues.Disabled;
    private bool enablePushToTalkVoiceInput = true;

    public GameConfigSection.VoiceChatSettingsValues VoiceSettings => voiceSettings;

    /// <summary>
    /// Rebuilds the push-to-talk group: any old group is removed, and a new one is created only in
    /// PushToTalk mode. Input list 0 becomes a button fed by the main player's VoiceInput binds.
    /// </summary>
    private void CreateVoiceInputGroup()
    {
        if (InputManager.Instance == null)
        {
            return;
        }

        if (voiceInput != null)
        {
            InputManager.Instance.RemoveGroup(voiceInput);
        }

        voiceInput = null;
        
        if (voiceSettings != GameConfigSection.VoiceChatSettingsValues.PushToTalk)
        {
            return;
        }

        voiceInput = InputManager.Instance.CreateInputGroup();
        voiceInput.CreateInputList(0, InputType.Button);

        var controller = GameControllerManager.Instance.GetPlayerController(GameManager.MainPlayerIndex.Value);

        var binds = controller.GetBinds(VoiceInput);

        var inputs = binds.GetInputs();

        foreach (var input in inputs)
        {
            voiceInput.AddInput(0, input);
        }

        InputManager.Instance.AddInputGroup(voiceInput);
    }

    /// <summary>
    /// Removes the group from the input manager but keeps the field, so voiceInput still refers to
    /// it afterwards.
    /// </summary>
    public void RemoveVoiceInput()
    {
        if (InputManager.Instance != null && voiceInput != null)
        {
            InputManager.Instance.RemoveGroup(voiceInput);
        }
    }

    public void OnSettingsChanged()
    {
        voiceSettings = GameConfig.GameConfigSection.VoiceChatSettings;

        CreateVoiceInputGroup();
    }

    public bool EnablePushToTalkVoiceInput
    {
        get { return enablePushToTalkVoiceInput; }
        set { enablePushToTalkVoiceInput = value; }
    }

    private float lastVoiceInput = -1;
    /// <summary>
    /// Seconds after the last push-to-talk press during which Update keeps SendVoice on.
    /// </summary>
    private const float VoiceInputTime = 1f;
    
    /// <summary>
    /// Open mic always sends. Push-to-talk sends only while enabled and button 0 is held. The host
    /// broadcasts to ready connections; a client sends to the server, which relays the data.
    /// </summary>
    private void OnVoiceAvailable(byte[] data, uint length)
    {
        var doSend = false;

        if (voiceSettings == GameConfigSection.VoiceChatSettingsValues.OpenMic)
        {
            doSend = true;
        }

        if (voiceSettings == GameConfigSection.VoiceChatSettingsValues.PushToTalk)
        {
            if (enablePushToTalkVoiceInput && voiceInput != null && voiceInput.GetButtonValue(0))
            {
                doSend = true;
            }
        }

        if (!doSend)
        {
            return;
        }

        if (localPlayer != null)
        {
            localPlayer.SetTalking();
        }

        s_sendVoiceMessage.Slot = LocalSlot;
        s_sendVoiceMessage.VoiceData = data;
        s_sendVoiceMessage.Length = (int) length;

        if (IsHost)
        {
            NetworkServer.SendByChannelToReady(null, MsgType.Highest + 4, s_sendVoiceMessage, VoiceChannel);
        }
        else if (client != null && client.isConnected)
        {
            client.SendByChannel(MsgType.Highest + 4, s_sendVoiceMessage, VoiceChannel);
        }
    }

    /// <summary>
    /// Becomes the server after host migration: it remembers the expected peers, starts the server
    /// side and raises the ready and connected events with a null connection. It moves the host
    /// slot to this peer and rebinds the local player to the first local connection.
    /// </summary>
    public void BecameHost(int oldConnectionId, PeerInfoMessage[] peers)
    {
        migrationPeers = new List<PeerInfoMessage>(peers);
        migratingHosts = true;
        OnStartServer();
        if (Server_OnServerReady != null)
        {
            Server_OnServerReady(null);
        }

        if (Client_OnConnected != null)
        {
            Client_OnConnected(null);
        }

        isHost = true;
        //change host slot
        var oldHostPlayer = GetPlayerFromSlot(serverBehaviour.HostSlot);
        serverBehaviour.SetHostSlot(LocalSlot);
        
        //Change player object over to server
        var newHostPlayer = localPlayer;
        NetworkServer.ReplacePlayerForConnection(NetworkServer.localConnections[0], newHostPlayer.gameObject,
            newHostPlayer.playerControllerId);

        // ConnectTimeout is in milliseconds. For example, 2000 ms gives 2 + 5 = 7 seconds before
        // EndHostMigration runs.
        float timeout = connectionConfig.ConnectTimeout * .001f + 5f;
        StartCoroutine(Coroutines.DelayTask(timeout, EndHostMigration, true));

        Debug.Log("Host Migrated (We're the new host)");
        if (OnHostMigration != null)
        {
            OnHostMigration(true);
        }
    }

    /// <summary>
    /// Destroys slot objects, other than the local one, that have no connection by now (players
    /// that did not reconnect), then ends migration. Does nothing once the session is gone.
    /// </summary>
    private void EndHostMigration()
    {
        if (session == null)
        {
            return;
        }

        for (var i = 0; i < slots.Length; i++)
        {
            if (i == LocalSlot)
            {
                continue;
            }

            if (slots[i] == null)
            {
                continue;
            }

            if (slots[i].connectionToClient == null)
            {
                slots[i].GetComponent<NetworkIdentity>().RebuildObservers(true);
                NetworkServer.Destroy(slots[i].gameObject);
            }
        }

        migratingHosts = false;
    }

    public void BeginMigratingToNewHost()
    {
        migratingHosts = true;
    }

    public void MigratedHost()
    {
        migratingHosts = false;
        Debug.Log("Host Migrated (We're not the new host)");
        if (OnHostMigration != null)
        {
            OnHostMigration(false);
        }
    }

    private bool isOnGameplay;

    public bool IsOnGameplay
    {
        get { return isOnGameplay; }
        set { isOnGameplay = value; }
    }

    /// <summary>
    /// Pumps the session and drives push-to-talk transmission. It also sends an empty keepalive,
    /// from the host to all connections or from a client to the server, once more than 25 seconds
    /// have passed since the last one.
    /// </summary>
    public void Update()
    {
        if (session != null)
        {
            session.Update();
        }

        if (voiceSettings == GameConfigSection.VoiceChatSettingsValues.PushToTalk &&
            NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.Enabled)
        {
            if (voiceInput != null && enablePushToTalkVoiceInput && voiceInput.GetButtonValue(0))
            {
                lastVoiceInput = Time.realtimeSinceStartup;
            }

            // SendVoice stays on for one second after the last press. For example, a press at 10.0
            // keeps it on at 10.8 and off at 11.2; the initial -1 means it starts off.
            NetworkInterface.Instance.SendVoice = (Time.realtimeSinceStartup - lastVoiceInput) < VoiceInputTime;
        }

        if ((Time.realtimeSinceStartup - lastKeepAlive) > KEEPALIVE_INTERVAL)
        {
            if (IsHost)
            {
                NetworkServer.SendByChannelToAll(MsgType.Highest + 5, s_emptyMessage, UnreliableChannel);
            }
            else if (client != null && client.isConnected)
            {
                client.SendByChannel(MsgType.Highest + 5, s_emptyMessage, UnreliableChannel);
            }

            lastKeepAlive = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Returns 0 for a null connection, otherwise its connectionId.
    /// </summary>
    public int GetTransportConnectionId(NetworkConnection nc)
    {
        int transportConnectionId = 0;
        if (nc == null)
        {
            return transportConnectionId;
        }

        transportConnectionId = nc.connectionId;
        return transportConnectionId;
    }

    /// <summary>
    /// Returns the lowest empty slot index, or 255 when all maxPlayers slots are taken.
    /// </summary>
    private byte FindSlot()
    {
        for (byte i = 0; i < maxPlayers; i++)
        {
            if (slots[i] == null)
            {
                return i;
            }
        }

        return 255;
    }

    /// <summary>
    /// Custom-transport connections report their own Ping, which is returned unconverted. A hostId
    /// below zero gives 0. Otherwise NetworkTransport's RTT in milliseconds is turned into seconds,
    /// so 120 becomes 0.12.
    /// </summary>
    public float GetRTT(NetworkConnection nc)
    {
        if (nc is ICustomTransportConnection)
        {
            return (nc as ICustomTransportConnection).Ping;
        }

        if (nc.hostId < 0)
        {
            return 0;
        }

        byte error;

        var rtt = NetworkTransport.GetCurrentRTT(nc.hostId, singleton.GetTransportConnectionId(nc), out error);

        return rtt * 0.001f; //convert from ms to seconds
    }

    public void Stop()
    {
        if (IsHost)
        {
            try
            {
                if (session != null && session.HasCustomTransport)
                {
                    // Under the custom transport, clients are told to disconnect, and
                    // session.Update runs once before the host stops.
                    NetworkServer.SendToAll(MsgType.Disconnect, s_emptyMessage);
                    session.Update();
                }
                
                for (var i = 0; i < NetworkServer.connections.Count; i++)
                {
                    var nc = NetworkServer.connections[i];
                    if (nc is ICustomTransportConnection)
                    {
                        // Custom-transport connections get hostId -1 before StopHost runs; any
                        // exception during the stop is logged, not thrown.
                        nc.hostId = -1;
                    }
                }

                StopHost();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        else
        {
            StartCoroutine(DoStopClient());
        }
    }
}
