using UnityEngine.Networking;

namespace Lorrevia.Game.Network.Transport
{
    /// <summary>
    /// A platform transport that carries UNET connections.
    /// </summary>
    public interface ICustomTransport
    {
        void RemoveConnection(NetworkConnection connection);
    }

    public interface ICustomTransportConnection
    {
        /// <summary>
        /// Round-trip time in seconds.
        /// </summary>
        float Ping { get; }
    }
}
