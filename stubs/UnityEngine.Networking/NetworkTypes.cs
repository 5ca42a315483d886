// Stand-in for UnityEngine.Networking (UNET): message types, channels, attributes, settings and the system messages.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short Rpc = 2;
        public const short ObjectSpawn = 3;
        public const short Owner = 4;
        public const short Command = 5;
        public const short UpdateVars = 8;
        public const short LocalClientAuthority = 15;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Ready = 35;
        public const short AddPlayer = 37;
        public const short LobbyReadyToBegin = 43;
        public const short Highest = 47;
    }

    public class Channels
    {
        public const int DefaultReliable = 0;
        public const int DefaultUnreliable = 1;
    }

    public enum NetworkError
    {
        Ok,
        WrongHost,
        WrongConnection,
        WrongChannel,
        NoResources,
        BadMessage,
        Timeout,
        MessageToLong,
        WrongOperation,
        VersionMismatch,
        CRCMismatch,
        DNSFailure,
        UsageError
    }

    public class LogFilter
    {
        // UNET's levels: 0 developer, 1 debug, 2 info, 3 warn, 4 error, 5 fatal.
        public static int currentLogLevel = 2;

        public static bool logDebug
        {
            get { return currentLogLevel <= 1; }
        }

        public static bool logWarn
        {
            get { return currentLogLevel <= 3; }
        }

        public static bool logError
        {
            get { return currentLogLevel <= 4; }
        }
    }

    [Serializable]
    public class ConnectionConfig
    {
        public uint ConnectTimeout { get; set; } = 2000;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public int channel = Channels.DefaultReliable;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
        public int channel = Channels.DefaultReliable;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
        public int channel = Channels.DefaultReliable;
    }

    // The table of behaviours and their channels that peers compare; kept, not checked.
    public class NetworkCRC
    {
        internal static readonly Dictionary<string, int> scripts = new Dictionary<string, int>();

        public static void RegisterBehaviour(string name, int channel)
        {
            scripts[name] = channel;
        }
    }

    public class NetworkTransport
    {
        // Loopback: no measurable round trip.
        public static int GetCurrentRTT(int hostId, int connectionId, out byte error)
        {
            error = (byte)NetworkError.Ok;
            return 0;
        }

        public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out Types.NetworkID network, out Types.NodeID dstNode, out byte error)
        {
            var conns = NetworkServer.connections;
            // hostId is ignored here, unlike UNET, where it names the transport host; connectionId
            // is taken as an index into NetworkServer.connections, so an index out of range or a
            // connection that is not a TcpConnection gives an empty address, port 0 and
            // WrongConnection.
            var conn = connectionId >= 0 && connectionId < conns.Count ? conns[connectionId] as TcpConnection : null;
            address = conn != null ? conn.address : string.Empty;
            port = conn != null ? conn.port : 0;
            network = Types.NetworkID.Invalid;
            dstNode = Types.NodeID.Invalid;
            error = (byte)(conn != null ? NetworkError.Ok : NetworkError.WrongConnection);
        }
    }

    public class PlayerController
    {
        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;

        public PlayerController()
        {
        }

        internal PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            unetView = go.GetComponent<NetworkIdentity>();
            this.playerControllerId = playerControllerId;
        }

        public bool IsValid
        {
            get { return playerControllerId != -1; }
        }
    }

    // Host migration is not rebuilt: the manager is kept and does nothing.
    public class NetworkMigrationManager : MonoBehaviour
    {
        public void Initialize(NetworkClient newClient, Match.MatchInfo newMatchInfo)
        {
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase
    {
    }

    public class PeerInfoMessage : MessageBase
    {
        public int connectionId;
        public string address;
        public int port;
        public bool isHost;
        public bool isYou;

        public override void Deserialize(NetworkReader reader)
        {
            connectionId = (int)reader.ReadPackedUInt32();
            address = reader.ReadString();
            port = (int)reader.ReadPackedUInt32();
            isHost = reader.ReadBoolean();
            isYou = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)connectionId);
            writer.Write(address);
            writer.WritePackedUInt32((uint)port);
            writer.Write(isHost);
            writer.Write(isYou);
        }
    }
}

namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
    }
}

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong
    {
        Invalid = ulong.MaxValue
    }

    public enum NodeID : ushort
    {
        Invalid = 0
    }
}
