// Stand-in for UnityEngine.Networking (UNET): the client, the client's view of spawned objects (ClientScene) and the loop pump.
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        NetworkConnection m_Connection;
        TcpClient m_Tcp;
        Task m_Connecting;
        bool m_Connected;

        public NetworkClient()
        {
            s_Clients.Add(this);
        }

        public static List<NetworkClient> allClients
        {
            get { return s_Clients; }
        }

        public static bool active { get; private set; }

        public NetworkConnection connection
        {
            get { return m_Connection; }
        }

        public bool isConnected
        {
            get { return m_Connected; }
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        // Connects in the background; MsgType.Connect (or Disconnect on failure) is handled from the pump.
        public void Connect(string serverIp, int serverPort)
        {
            active = true;
            NetworkPump.Ensure();
            m_Tcp = new TcpClient();
            m_Connecting = m_Tcp.ConnectAsync(serverIp, serverPort);
        }

        internal static NetworkClient ConnectLocalServer()
        {
            var client = new NetworkClient();
            var toServer = new LocalConnection { hostId = -1, connectionId = 0, handlers = client.handlers };
            var toClient = new LocalConnection { hostId = -1, toClient = true, peer = toServer, address = "localhost" };
            toServer.peer = toClient;
            client.m_Connection = toServer;
            client.m_Connected = true;
            active = true;
            ClientScene.RegisterSystemHandlers(client);
            NetworkServer.AddLocalClient(toClient);
            toServer.inbox.Enqueue(NetworkWriter.Message(MsgType.Connect, writer => { }).ToArray());
            return client;
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channels.DefaultReliable);
        }

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (!m_Connected)
            {
                Debug.LogError("NetworkClient SendByChannel when not connected to a server");
                return false;
            }
            return m_Connection.SendByChannel(msgType, msg, channelId);
        }

        internal void Update()
        {
            if (m_Connecting != null)
            {
                if (!m_Connecting.IsCompleted)
                {
                    return;
                }
                bool ok = m_Connecting.Status == TaskStatus.RanToCompletion;
                m_Connecting = null;
                if (ok)
                {
                    m_Connection = new TcpConnection(m_Tcp, 1) { handlers = handlers };
                    m_Connected = true;
                    m_Connection.InvokeHandlerNoData(MsgType.Connect);
                }
                else
                {
                    m_Tcp.Close();
                    m_Connection = new NetworkConnection { handlers = handlers, lastError = NetworkError.Timeout };
                    m_Connection.InvokeHandlerNoData(MsgType.Disconnect);
                }
                return;
            }
            if (m_Connection == null)
            {
                return;
            }
            bool closed = m_Connection.closed;
            m_Connection.Drain();
            if (closed && m_Connected)
            {
                m_Connected = false;
                m_Connection.hostId = -1;
                ClientScene.HandleClientDisconnect(m_Connection);
                m_Connection.InvokeHandlerNoData(MsgType.Disconnect);
            }
        }

        public void Disconnect()
        {
            m_Connected = false;
            if (m_Connection != null)
            {
                m_Connection.Disconnect();
                m_Connection = null;
            }
            else if (m_Tcp != null)
            {
                m_Tcp.Close();
            }
            m_Connecting = null;
        }

        public void Shutdown()
        {
            Disconnect();
            s_Clients.Remove(this);
            if (s_Clients.Count == 0)
            {
                active = false;
            }
        }

        public static void ShutdownAll()
        {
            foreach (var client in s_Clients.ToArray())
            {
                client.Shutdown();
            }
            active = false;
            ClientScene.Shutdown();
        }
    }

    public class ClientScene
    {
        static readonly Dictionary<NetworkHash128, GameObject> s_Prefabs = new Dictionary<NetworkHash128, GameObject>();
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects
        {
            get { return s_Objects; }
        }

        public static bool ready { get; private set; }

        public static NetworkConnection readyConnection { get; private set; }

        public static int reconnectId { get; set; } = -1;

        public static void RegisterPrefab(GameObject prefab)
        {
            var uv = prefab == null ? null : prefab.GetComponent<NetworkIdentity>();
            if (uv == null)
            {
                Debug.LogError("Could not register '" + prefab + "' since it contains no NetworkIdentity component");
                return;
            }
            s_Prefabs[uv.assetId] = prefab;
        }

        public static bool Ready(NetworkConnection conn)
        {
            if (ready)
            {
                Debug.LogError("A connection has already been set as ready. There can only be one.");
                return false;
            }
            if (conn == null)
            {
                Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            ready = true;
            readyConnection = conn;
            conn.isReady = true;
            conn.Send(MsgType.Ready, new NetworkSystem.EmptyMessage());
            return true;
        }

        public static bool AddPlayer(short playerControllerId)
        {
            return AddPlayer(null, playerControllerId);
        }

        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId)
        {
            if (readyConn != null)
            {
                ready = true;
                readyConnection = readyConn;
            }
            if (!ready || readyConnection == null)
            {
                Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
                return false;
            }
            var message = NetworkWriter.Message(MsgType.AddPlayer, writer => writer.Write(playerControllerId));
            return readyConnection.SendWriter(message, Channels.DefaultReliable);
        }

        internal static void HandleClientDisconnect(NetworkConnection conn)
        {
            if (readyConnection == conn)
            {
                ready = false;
                readyConnection = null;
            }
        }

        internal static void DestroyAllClientObjects()
        {
            foreach (var uv in s_Objects.Values)
            {
                if (uv != null)
                {
                    Object.Destroy(uv.gameObject);
                }
            }
            s_Objects.Clear();
        }

        internal static void Shutdown()
        {
            s_Objects.Clear();
            ready = false;
            readyConnection = null;
            reconnectId = -1;
        }

        static NetworkIdentity Find(NetworkMessage netMsg)
        {
            var netId = netMsg.reader.ReadNetworkId();
            NetworkIdentity uv;
            if (s_Objects.TryGetValue(netId, out uv) && uv != null)
            {
                return uv;
            }
            Debug.LogWarning("Did not find target for message " + netMsg.msgType + " for netId " + netId);
            return null;
        }

        // What a client does with the server's objects. The host's local client shares the server's objects,
        // so it receives only RPCs and needs no spawn, destroy or state messages.
        internal static void RegisterSystemHandlers(NetworkClient client)
        {
            client.RegisterHandler(MsgType.ObjectSpawn, OnObjectSpawn);
            client.RegisterHandler(MsgType.ObjectDestroy, netMsg =>
            {
                var uv = Find(netMsg);
                if (uv != null)
                {
                    s_Objects.Remove(uv.netId);
                    uv.OnNetworkDestroy();
                    Object.Destroy(uv.gameObject);
                }
            });
            client.RegisterHandler(MsgType.Owner, netMsg =>
            {
                var uv = Find(netMsg);
                if (uv != null)
                {
                    uv.SetLocalPlayer(netMsg.reader.ReadInt16(), netMsg.conn);
                }
            });
            client.RegisterHandler(MsgType.LocalClientAuthority, netMsg =>
            {
                var uv = Find(netMsg);
                if (uv != null)
                {
                    uv.SetAuthority(netMsg.reader.ReadBoolean());
                }
            });
            client.RegisterHandler(MsgType.UpdateVars, netMsg =>
            {
                var uv = Find(netMsg);
                if (uv != null)
                {
                    uv.Deserialize(netMsg.reader, false);
                }
            });
            client.RegisterHandler(MsgType.Rpc, netMsg =>
            {
                int hash = (int)netMsg.reader.ReadPackedUInt32();
                var uv = Find(netMsg);
                if (uv != null)
                {
                    uv.Invoke(NetworkBehaviour.rpcs, hash, netMsg.reader, "ClientRpc");
                }
            });
        }

        // A new server object: an instance of the prefab registered under its assetId, then its initial state.
        static void OnObjectSpawn(NetworkMessage netMsg)
        {
            var reader = netMsg.reader;
            var netId = reader.ReadNetworkId();
            var assetId = reader.ReadNetworkHash128();
            var position = reader.ReadVector3();
            var rotation = reader.ReadQuaternion();
            NetworkIdentity uv;
            if (s_Objects.TryGetValue(netId, out uv) && uv != null)
            {
                uv.Deserialize(reader, true);
                return;
            }
            GameObject prefab;
            if (!s_Prefabs.TryGetValue(assetId, out prefab) || prefab == null)
            {
                Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + netId);
                return;
            }
            var go = Object.Instantiate(prefab, position, rotation);
            uv = go.GetComponent<NetworkIdentity>();
            uv.SetNetId(netId, netMsg.conn);
            s_Objects[netId] = uv;
            uv.Deserialize(reader, true);
            uv.OnStartClient();
        }
    }

    // The hidden object whose Update hands the received messages to the server and the clients each frame.
    sealed class NetworkPump : MonoBehaviour
    {
        static NetworkPump s_Instance;

        internal static void Ensure()
        {
            if (s_Instance == null)
            {
                var go = new GameObject("UNET");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<NetworkPump>();
            }
        }

        void Update()
        {
            if (NetworkServer.active)
            {
                NetworkServer.Update();
            }
            foreach (var client in NetworkClient.allClients.ToArray())
            {
                client.Update();
            }
        }
    }
}
