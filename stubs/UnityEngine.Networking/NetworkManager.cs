// Stand-in for UnityEngine.Networking (UNET): NetworkManager, starting and stopping host, server and client.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public bool autoCreatePlayer = true;
        public bool runInBackground = true;
        public bool dontDestroyOnLoad = true;
        [SerializeField] ConnectionConfig m_ConnectionConfig = new ConnectionConfig();
        [System.NonSerialized] public NetworkClient client;

        public ConnectionConfig connectionConfig
        {
            get { return m_ConnectionConfig; }
        }

        public NetworkMigrationManager migrationManager
        {
            get { return GetComponent<NetworkMigrationManager>(); }
        }

        public int numPlayers
        {
            get
            {
                int count = 0;
                foreach (var conn in NetworkServer.connections)
                {
                    if (conn != null)
                    {
                        count += conn.playerControllers.FindAll(pc => pc.IsValid).Count;
                    }
                }
                return count;
            }
        }

        void Awake()
        {
            InitializeSingleton();
        }

        void InitializeSingleton()
        {
            if (singleton == this)
            {
                return;
            }
            if (singleton != null && dontDestroyOnLoad)
            {
                Debug.Log("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will not be used.");
                Destroy(gameObject);
                return;
            }
            singleton = this;
            if (dontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        public bool StartServer()
        {
            InitializeSingleton();
            if (!NetworkServer.Listen(networkPort))
            {
                Debug.LogError("StartServer listen failed.");
                return false;
            }
            NetworkServer.RegisterHandler(MsgType.Connect, msg => OnServerConnect(msg.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, msg => OnServerDisconnect(msg.conn));
            NetworkServer.RegisterHandler(MsgType.Ready, msg => OnServerReady(msg.conn));
            // Only Connect, Disconnect, Ready and AddPlayer get handlers in this stub, so nothing
            // here ever calls OnServerRemovePlayer or OnServerError. Unity's NetworkManager also
            // registers RemovePlayer and Error handlers that lead to them.
            NetworkServer.RegisterHandler(MsgType.AddPlayer, msg => OnServerAddPlayer(msg.conn, msg.reader.ReadInt16()));
            OnStartServer();
            return true;
        }

        public NetworkClient StartClient()
        {
            InitializeSingleton();
            client = new NetworkClient();
            ClientScene.RegisterSystemHandlers(client);
            RegisterClientMessages(client);
            client.Connect(networkAddress, networkPort);
            OnStartClient(client);
            return client;
        }

        public virtual NetworkClient StartHost()
        {
            OnStartHost();
            if (!StartServer())
            {
                return null;
            }
            client = NetworkClient.ConnectLocalServer();
            RegisterClientMessages(client);
            OnStartClient(client);
            return client;
        }

        void RegisterClientMessages(NetworkClient newClient)
        {
            newClient.RegisterHandler(MsgType.Connect, msg => OnClientConnect(msg.conn));
            // The client gets only Connect and Disconnect handlers in this stub, so OnClientError
            // is never called from here. Unity also registers NotReady and Error handlers on the
            // client, and the Error one calls OnClientError.
            newClient.RegisterHandler(MsgType.Disconnect, msg => OnClientDisconnect(msg.conn));
            if (playerPrefab != null)
            {
                ClientScene.RegisterPrefab(playerPrefab);
            }
            foreach (var prefab in spawnPrefabs)
            {
                if (prefab != null)
                {
                    ClientScene.RegisterPrefab(prefab);
                }
            }
        }

        public void StopHost()
        {
            OnStopHost();
            StopServer();
            StopClient();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            OnStopServer();
            NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            OnStopClient();
            ClientScene.DestroyAllClientObjects();
            if (client != null)
            {
                client.Shutdown();
                client = null;
            }
            ClientScene.Shutdown();
        }

        public bool IsClientConnected()
        {
            return client != null && client.isConnected;
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
        }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            // In this stub the player always appears at the origin. Unity instead places it at a
            // start position from GetStartPosition when one exists, and uses the origin only when
            // there is none.
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab, Vector3.zero, Quaternion.identity), playerControllerId);
        }

        public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
        {
            if (player.gameObject != null)
            {
                NetworkServer.Destroy(player.gameObject);
            }
        }

        public virtual void OnServerError(NetworkConnection conn, int errorCode)
        {
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (autoCreatePlayer)
            {
                ClientScene.AddPlayer(0);
            }
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
        }

        public virtual void OnClientError(NetworkConnection conn, int errorCode)
        {
        }

        public virtual void OnStartHost()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient(NetworkClient client)
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStopClient()
        {
        }

        public virtual void OnStopHost()
        {
        }
    }
}
