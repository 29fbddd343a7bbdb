// Makers' framework: transports that carry the engine's networking over a platform.
using UnityEngine.Networking;

namespace Lorrevia.Game.Network.Transport
{
    /// <summary>
    /// Carries a session's network manager traffic over the platform.
    /// </summary>
    public interface ITransport
    {
        /// <summary>Closes the platform link of a connection the server dropped.</summary>
        void RemoveConnection(NetworkConnection connection);
    }

    /// <summary>
    /// A connection of a custom transport, which measures its own ping.
    /// </summary>
    public interface ICustomTransportConnection
    {
        /// <summary>Round trip in seconds.</summary>
        float Ping { get; }
    }
}
