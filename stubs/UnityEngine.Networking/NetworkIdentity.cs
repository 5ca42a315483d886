// Stand-in for UnityEngine.Networking (UNET): NetworkIdentity and NetworkBehaviour (state, commands, RPCs, serialization).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] NetworkHash128 m_AssetId;
        [SerializeField] bool m_LocalPlayerAuthority;
        [NonSerialized] NetworkInstanceId m_NetId;
        [NonSerialized] bool m_IsServer;
        [NonSerialized] bool m_IsClient;
        [NonSerialized] bool m_IsLocalPlayer;
        [NonSerialized] bool m_HasAuthority;
        [NonSerialized] short m_PlayerId = -1;
        [NonSerialized] NetworkConnection m_ConnectionToServer;
        [NonSerialized] NetworkConnection m_ConnectionToClient;
        [NonSerialized] NetworkConnection m_ClientAuthorityOwner;
        internal readonly List<NetworkConnection> observers = new List<NetworkConnection>();
        static uint s_NextNetworkId = 1;

        public NetworkInstanceId netId
        {
            get { return m_NetId; }
        }

        public bool isServer
        {
            get { return m_IsServer && NetworkServer.active; }
        }

        public bool isClient
        {
            get { return m_IsClient; }
        }

        public bool isLocalPlayer
        {
            get { return m_IsLocalPlayer; }
        }

        public bool hasAuthority
        {
            get { return m_HasAuthority; }
        }

        public bool localPlayerAuthority
        {
            get { return m_LocalPlayerAuthority; }
            set { m_LocalPlayerAuthority = value; }
        }

        public short playerControllerId
        {
            get { return m_PlayerId; }
        }

        public NetworkConnection connectionToServer
        {
            get { return m_ConnectionToServer; }
        }

        public NetworkConnection connectionToClient
        {
            get { return m_ConnectionToClient; }
        }

        public NetworkConnection clientAuthorityOwner
        {
            get { return m_ClientAuthorityOwner; }
        }

        // Taken from the prefab's name when not set; clones copy it.
        public NetworkHash128 assetId
        {
            get
            {
                if (!m_AssetId.IsValid())
                {
                    m_AssetId = NetworkHash128.FromName(gameObject.name.Replace("(Clone)", string.Empty));
                }
                return m_AssetId;
            }
        }

        internal NetworkBehaviour[] Behaviours
        {
            get { return Array.FindAll(GetComponentsInChildren<NetworkBehaviour>(true), b => b.gameObject == gameObject); }
        }

        // Every ready connection observes every object.
        public void RebuildObservers(bool initialize)
        {
            foreach (var conn in NetworkServer.connections)
            {
                if (conn != null && conn.isReady)
                {
                    AddObserver(conn);
                }
            }
        }

        internal void AddObserver(NetworkConnection conn)
        {
            if (!observers.Contains(conn))
            {
                observers.Add(conn);
                NetworkServer.SendSpawnMessage(this, conn);
            }
        }

        internal void OnStartServer()
        {
            if (m_IsServer)
            {
                return;
            }
            m_IsServer = true;
            m_HasAuthority = !m_LocalPlayerAuthority;
            if (m_NetId.IsEmpty())
            {
                m_NetId = new NetworkInstanceId(s_NextNetworkId++);
            }
            NetworkServer.objects[m_NetId] = this;
            Each(comp => comp.OnStartServer());
            if (NetworkClient.active && NetworkServer.localClientActive)
            {
                ClientScene.objects[m_NetId] = this;
                OnStartClient();
            }
            if (m_HasAuthority)
            {
                Each(comp => comp.OnStartAuthority());
            }
        }

        internal void OnStartClient()
        {
            if (m_IsClient)
            {
                return;
            }
            m_IsClient = true;
            Each(comp => comp.OnStartClient());
        }

        internal void SetNetId(NetworkInstanceId netId, NetworkConnection conn)
        {
            m_NetId = netId;
            m_ConnectionToServer = conn;
        }

        internal void SetConnectionToClient(NetworkConnection conn, short playerControllerId)
        {
            m_PlayerId = playerControllerId;
            m_ConnectionToClient = conn;
        }

        internal void SetClientOwner(NetworkConnection conn)
        {
            m_ClientAuthorityOwner = conn;
            conn.clientOwnedObjects.Add(m_NetId);
        }

        internal void SetLocalPlayer(short playerControllerId, NetworkConnection conn)
        {
            m_ConnectionToServer = conn;
            m_PlayerId = playerControllerId;
            if (m_IsLocalPlayer)
            {
                return;
            }
            m_IsLocalPlayer = true;
            bool hadAuthority = m_HasAuthority;
            if (m_LocalPlayerAuthority)
            {
                m_HasAuthority = true;
            }
            Each(comp => comp.OnStartLocalPlayer());
            if (m_HasAuthority && !hadAuthority)
            {
                Each(comp => comp.OnStartAuthority());
            }
        }

        internal void SetAuthority(bool authority)
        {
            if (m_HasAuthority == authority)
            {
                return;
            }
            m_HasAuthority = authority;
            Each(comp =>
            {
                if (authority)
                {
                    comp.OnStartAuthority();
                }
                else
                {
                    comp.OnStopAuthority();
                }
            });
        }

        internal void OnNetworkDestroy()
        {
            Each(comp => comp.OnNetworkDestroy());
            m_IsServer = false;
        }

        // A behaviour's failing callback is logged and does not stop the others, as in Unity.
        void Each(Action<NetworkBehaviour> call)
        {
            foreach (var comp in Behaviours)
            {
                try
                {
                    call(comp);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Serialize(NetworkWriter writer, bool initialState)
        {
            foreach (var comp in Behaviours)
            {
                comp.OnSerialize(writer, initialState);
            }
        }

        internal void Deserialize(NetworkReader reader, bool initialState)
        {
            foreach (var comp in Behaviours)
            {
                comp.OnDeserialize(reader, initialState);
            }
        }

        internal void Invoke(Dictionary<int, KeyValuePair<Type, NetworkBehaviour.CmdDelegate>> table, int hash, NetworkReader reader, string kind)
        {
            KeyValuePair<Type, NetworkBehaviour.CmdDelegate> entry;
            if (table.TryGetValue(hash, out entry))
            {
                foreach (var comp in Behaviours)
                {
                    if (entry.Key.IsInstanceOfType(comp))
                    {
                        entry.Value(comp, reader);
                        return;
                    }
                }
            }
            Debug.LogError("Found no receiver for incoming " + kind + " [" + hash + "] on " + gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        internal static readonly Dictionary<int, KeyValuePair<Type, CmdDelegate>> commands = new Dictionary<int, KeyValuePair<Type, CmdDelegate>>();
        internal static readonly Dictionary<int, KeyValuePair<Type, CmdDelegate>> rpcs = new Dictionary<int, KeyValuePair<Type, CmdDelegate>>();

        [NonSerialized] NetworkIdentity m_MyView;

        NetworkIdentity myView
        {
            get
            {
                if (m_MyView == null)
                {
                    m_MyView = GetComponent<NetworkIdentity>();
                    if (m_MyView == null)
                    {
                        Debug.LogError("There is no NetworkIdentity on this object. Please add one.");
                    }
                }
                return m_MyView;
            }
        }

        public bool isServer
        {
            get { return myView.isServer; }
        }

        public bool isClient
        {
            get { return myView.isClient; }
        }

        public bool isLocalPlayer
        {
            get { return myView.isLocalPlayer; }
        }

        public bool hasAuthority
        {
            get { return myView.hasAuthority; }
        }

        public NetworkInstanceId netId
        {
            get { return myView.netId; }
        }

        public short playerControllerId
        {
            get { return myView.playerControllerId; }
        }

        public NetworkConnection connectionToServer
        {
            get { return myView.connectionToServer; }
        }

        public NetworkConnection connectionToClient
        {
            get { return myView.connectionToClient; }
        }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            commands[cmdHash] = new KeyValuePair<Type, CmdDelegate>(invokeClass, func);
        }

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            rpcs[cmdHash] = new KeyValuePair<Type, CmdDelegate>(invokeClass, func);
        }

        // The writer holds a whole message (size placeholder, MsgType.Command, hash, netId, arguments).
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority)
            {
                Debug.LogWarning("Trying to send command for object without authority.");
                return;
            }
            if (ClientScene.readyConnection == null)
            {
                Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
                return;
            }
            writer.FinishMessage();
            ClientScene.readyConnection.SendWriter(writer, channelId);
        }

        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("ClientRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            NetworkServer.SendWriterToReady(myView, writer, channelId);
        }

        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("TargetRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            conn.SendWriter(writer, channelId);
        }

        // A bit per SyncVar changed since the server last sent this object's state.
        protected internal uint syncVarDirtyBits { get; internal set; }

        protected bool syncVarHookGuard { get; set; }

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (!Equals(value, fieldValue))
            {
                syncVarDirtyBits |= dirtyBit;
                fieldValue = value;
            }
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState)
            {
                writer.WritePackedUInt32(0);
            }
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState)
            {
                reader.ReadPackedUInt32();
            }
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnStartAuthority()
        {
        }

        public virtual void OnStopAuthority()
        {
        }

        public virtual void OnNetworkDestroy()
        {
        }
    }
}
