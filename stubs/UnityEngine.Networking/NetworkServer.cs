// Stand-in for UnityEngine.Networking (UNET): the server (listening on TCP on this machine's loopback, the host's local client, spawning, players).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        // Indexed by connectionId; the host's local connection is 0, a dropped connection leaves null.
        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static readonly List<NetworkConnection> s_LocalConnections = new List<NetworkConnection>();
        static readonly List<TcpConnection> s_Live = new List<TcpConnection>();
        static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        static TcpListener s_Listener;

        public static bool active { get; private set; }

        public static bool localClientActive { get; private set; }

        public static bool dontListen { get; set; }

        public static ReadOnlyCollection<NetworkConnection> connections
        {
            get { return s_Connections.AsReadOnly(); }
        }

        public static List<NetworkConnection> localConnections
        {
            get { return s_LocalConnections; }
        }

        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects
        {
            get { return s_Objects; }
        }

        public static bool Listen(int serverPort)
        {
            if (!active)
            {
                s_Connections.Clear();
                s_Connections.Add(null);
                s_Handlers.Clear();
                s_Handlers[MsgType.Ready] = msg => SetClientReady(msg.conn);
                s_Handlers[MsgType.Command] = OnCommandMessage;
            }
            if (!dontListen && s_Listener == null)
            {
                try
                {
                    // Mono's socket takes the port again while the last session's connections linger, but not one that
                    // another program listens on; ReuseAddress would add SO_REUSEPORT on Linux and let two listen at once.
                    s_Listener = new TcpListener(IPAddress.Loopback, serverPort);
                    s_Listener.Start();
                }
                catch (SocketException e)
                {
                    s_Listener = null;
                    Debug.LogError("NetworkServer: cannot listen on port " + serverPort + ": " + e.Message);
                    return false;
                }
            }
            active = true;
            NetworkPump.Ensure();
            return true;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            s_Handlers[msgType] = handler;
        }

        internal static void AddLocalClient(LocalConnection conn)
        {
            conn.connectionId = 0;
            conn.handlers = s_Handlers;
            s_Connections[0] = conn;
            s_LocalConnections.Add(conn);
            localClientActive = true;
            conn.InvokeHandlerNoData(MsgType.Connect);
        }

        // Called each frame by the pump: accepts new connections, hands over what arrived, notices drops, sends changed state.
        internal static void Update()
        {
            while (s_Listener != null && s_Listener.Pending())
            {
                var tcp = s_Listener.AcceptTcpClient();
                if (dontListen)
                {
                    tcp.Close();
                    continue;
                }
                var conn = new TcpConnection(tcp, s_Connections.Count) { handlers = s_Handlers };
                s_Connections.Add(conn);
                s_Live.Add(conn);
                conn.InvokeHandlerNoData(MsgType.Connect);
            }
            foreach (var conn in s_Live.ToArray())
            {
                bool closed = conn.closed;
                conn.Drain();
                if (closed)
                {
                    s_Live.Remove(conn);
                    if (s_Connections[conn.connectionId] == conn)
                    {
                        s_Connections[conn.connectionId] = null;
                        conn.hostId = -1;
                        conn.InvokeHandlerNoData(MsgType.Disconnect);
                        foreach (var uv in s_Objects.Values)
                        {
                            uv.observers.Remove(conn);
                        }
                    }
                }
            }
            // The state of the objects whose SyncVars changed goes to the remote observers (the host's client shares the object).
            foreach (var uv in s_Objects.Values.ToArray())
            {
                if (uv == null || !uv.Behaviours.Any(comp => comp.syncVarDirtyBits != 0))
                {
                    continue;
                }
                // This stub sends the changed state in every frame that has dirty SyncVars, always
                // on DefaultReliable. In Unity each NetworkBehaviour's state goes on that
                // behaviour's own channel, and no more often than its GetNetworkSendInterval
                // allows.
                var update = NetworkWriter.Message(MsgType.UpdateVars, writer =>
                {
                    writer.Write(uv.netId);
                    uv.Serialize(writer, false);
                });
                foreach (var comp in uv.Behaviours)
                {
                    comp.syncVarDirtyBits = 0;
                }
                foreach (var conn in uv.observers)
                {
                    if (!(conn is LocalConnection) && conn.isReady)
                    {
                        conn.SendWriter(update, Channels.DefaultReliable);
                    }
                }
            }
        }

        public static bool RemoveExternalConnection(int connectionId)
        {
            if (connectionId <= 0 || connectionId >= s_Connections.Count || s_Connections[connectionId] == null)
            {
                return false;
            }
            s_Connections[connectionId] = null;
            return true;
        }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            return SendByChannelToAll(msgType, msg, Channels.DefaultReliable);
        }

        public static bool SendByChannelToAll(short msgType, MessageBase msg, int channelId)
        {
            bool result = true;
            foreach (var conn in s_Connections.ToArray())
            {
                if (conn != null)
                {
                    result &= conn.SendByChannel(msgType, msg, channelId);
                }
            }
            return result;
        }

        public static bool SendToReady(GameObject contextObj, short msgType, MessageBase msg)
        {
            return SendByChannelToReady(contextObj, msgType, msg, Channels.DefaultReliable);
        }

        // With a context object, only the ready connections that observe it.
        public static bool SendByChannelToReady(GameObject contextObj, short msgType, MessageBase msg, int channelId)
        {
            var uv = contextObj == null ? null : contextObj.GetComponent<NetworkIdentity>();
            return SendWriterToReady(uv, NetworkWriter.Message(msgType, msg.Serialize), channelId);
        }

        internal static bool SendWriterToReady(NetworkIdentity uv, NetworkWriter writer, int channelId)
        {
            bool result = true;
            foreach (var conn in (uv == null ? s_Connections : uv.observers).ToArray())
            {
                if (conn != null && conn.isReady)
                {
                    result &= conn.SendWriter(writer, channelId);
                }
            }
            return result;
        }

        public static void SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            if (connectionId >= 0 && connectionId < s_Connections.Count && s_Connections[connectionId] != null)
            {
                s_Connections[connectionId].Send(msgType, msg);
                return;
            }
            Debug.LogError("Failed to send message to connection ID '" + connectionId + ", not found in connection list");
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity uv;
            return s_Objects.TryGetValue(netId, out uv) && uv != null ? uv.gameObject : null;
        }

        public static void SetClientReady(NetworkConnection conn)
        {
            if (conn.isReady)
            {
                return;
            }
            conn.isReady = true;
            foreach (var uv in s_Objects.Values.ToArray())
            {
                if (uv != null && uv.gameObject.activeSelf)
                {
                    uv.AddObserver(conn);
                    if (conn is LocalConnection)
                    {
                        ClientScene.objects[uv.netId] = uv;
                        uv.OnStartClient();
                    }
                }
            }
        }

        // The object and its initial state (OnSerialize) for a remote client; the host's client uses the server's object.
        internal static void SendSpawnMessage(NetworkIdentity uv, NetworkConnection conn)
        {
            if (conn is LocalConnection || !conn.isReady)
            {
                return;
            }
            conn.SendWriter(NetworkWriter.Message(MsgType.ObjectSpawn, writer =>
            {
                writer.Write(uv.netId);
                writer.Write(uv.assetId);
                writer.Write(uv.transform.position);
                writer.Write(uv.transform.rotation);
                uv.Serialize(writer, true);
            }), Channels.DefaultReliable);
        }

        public static void Spawn(GameObject obj)
        {
            if (!active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            var uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
                return;
            }
            uv.OnStartServer();
            uv.RebuildObservers(true);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            // This stub spawns the object without checking that the connection is ready, and only
            // afterwards returns false if the connection is null. Unity first logs an error and
            // returns false, without spawning, when the connection is not ready.
            Spawn(obj);
            var uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null || !uv.isServer || conn == null)
            {
                return false;
            }
            uv.SetClientOwner(conn);
            uv.SetAuthority(false);
            GiveAuthority(uv, conn);
            return true;
        }

        static void GiveAuthority(NetworkIdentity uv, NetworkConnection conn)
        {
            if (conn is LocalConnection)
            {
                uv.SetAuthority(true);
                return;
            }
            conn.SendWriter(NetworkWriter.Message(MsgType.LocalClientAuthority, writer =>
            {
                writer.Write(uv.netId);
                writer.Write(true);
            }), Channels.DefaultReliable);
        }

        public static void Destroy(GameObject obj)
        {
            var uv = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (uv == null || !uv.isServer)
            {
                return;
            }
            s_Objects.Remove(uv.netId);
            if (uv.clientAuthorityOwner != null)
            {
                uv.clientAuthorityOwner.clientOwnedObjects.Remove(uv.netId);
            }
            var destroy = NetworkWriter.Message(MsgType.ObjectDestroy, writer => writer.Write(uv.netId));
            foreach (var conn in uv.observers)
            {
                if (!(conn is LocalConnection) && conn.isReady)
                {
                    conn.SendWriter(destroy, Channels.DefaultReliable);
                }
            }
            uv.observers.Clear();
            if (localClientActive)
            {
                ClientScene.objects.Remove(uv.netId);
            }
            uv.OnNetworkDestroy();
            Object.Destroy(obj);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var uv = player.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
                return false;
            }
            if (conn.playerControllers.Any(pc => pc.playerControllerId == playerControllerId && pc.gameObject != null))
            {
                Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
                return false;
            }
            conn.playerControllers.Add(new PlayerController(player, playerControllerId));
            SetupPlayer(conn, uv, playerControllerId);
            return true;
        }

        public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var uv = player.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                Debug.LogError("ReplacePlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
                return false;
            }
            conn.playerControllers.RemoveAll(pc => pc.playerControllerId == playerControllerId);
            conn.playerControllers.Add(new PlayerController(player, playerControllerId));
            SetupPlayer(conn, uv, playerControllerId);
            return true;
        }

        // Readies the connection, spawns the player for every observer and tells its owner that it is the local player.
        static void SetupPlayer(NetworkConnection conn, NetworkIdentity uv, short playerControllerId)
        {
            uv.SetConnectionToClient(conn, playerControllerId);
            SetClientReady(conn);
            Spawn(uv.gameObject);
            if (uv.localPlayerAuthority)
            {
                uv.SetClientOwner(conn);
            }
            if (conn is LocalConnection)
            {
                uv.SetLocalPlayer(playerControllerId, ((LocalConnection)conn).peer);
                return;
            }
            conn.SendWriter(NetworkWriter.Message(MsgType.Owner, writer =>
            {
                writer.Write(uv.netId);
                writer.Write(playerControllerId);
            }), Channels.DefaultReliable);
        }

        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            if (conn == null)
            {
                return;
            }
            foreach (var netId in conn.clientOwnedObjects.ToArray())
            {
                Destroy(FindLocalObject(netId));
            }
            foreach (var pc in conn.playerControllers)
            {
                Destroy(pc.gameObject);
            }
            conn.playerControllers.Clear();
        }

        // A command from a client: only for its players or the objects it has authority over.
        static void OnCommandMessage(NetworkMessage netMsg)
        {
            int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
            var netId = netMsg.reader.ReadNetworkId();
            NetworkIdentity uv;
            if (!s_Objects.TryGetValue(netId, out uv) || uv == null)
            {
                Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
                return;
            }
            if (uv.connectionToClient != netMsg.conn && uv.clientAuthorityOwner != netMsg.conn)
            {
                Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
                return;
            }
            uv.Invoke(NetworkBehaviour.commands, cmdHash, netMsg.reader, "command");
        }

        public static void Shutdown()
        {
            if (s_Listener != null)
            {
                s_Listener.Stop();
                s_Listener = null;
            }
            foreach (var conn in s_Connections.ToArray())
            {
                if (conn != null)
                {
                    conn.Disconnect();
                }
            }
            s_Connections.Clear();
            s_LocalConnections.Clear();
            s_Live.Clear();
            s_Objects.Clear();
            active = false;
            localClientActive = false;
            dontListen = false;
        }

        public static void Reset()
        {
            Shutdown();
        }
    }
}
