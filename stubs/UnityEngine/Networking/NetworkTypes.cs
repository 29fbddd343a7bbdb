// UNET stand-in: ids, message types, the transport settings (kept as set) and the script attributes.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>A spawned object's id, the same on server and clients. 0 is none.</summary>
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public static readonly NetworkInstanceId Zero = new NetworkInstanceId(0);

        private readonly uint value;

        public NetworkInstanceId(uint value)
        {
            this.value = value;
        }

        public uint Value { get { return value; } }

        public bool IsEmpty() { return value == 0; }

        public bool Equals(NetworkInstanceId other) { return value == other.value; }
        public override bool Equals(object obj) { return obj is NetworkInstanceId && Equals((NetworkInstanceId)obj); }
        public override int GetHashCode() { return (int)value; }
        public override string ToString() { return value.ToString(); }
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.value == b.value; }
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.value != b.value; }
    }

    /// <summary>A prefab's 16-byte asset id; the stand-in derives it from the prefab's name when none is set.</summary>
    [Serializable]
    public struct NetworkHash128 : IEquatable<NetworkHash128>
    {
        private readonly ulong low;
        private readonly ulong high;

        internal NetworkHash128(byte[] bytes)
        {
            low = BitConverter.ToUInt64(bytes, 0);
            high = BitConverter.ToUInt64(bytes, 8);
        }

        internal static NetworkHash128 FromName(string name)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new NetworkHash128(md5.ComputeHash(Encoding.UTF8.GetBytes(name ?? string.Empty)));
            }
        }

        internal byte[] ToBytes()
        {
            byte[] bytes = new byte[16];
            BitConverter.GetBytes(low).CopyTo(bytes, 0);
            BitConverter.GetBytes(high).CopyTo(bytes, 8);
            return bytes;
        }

        public bool IsValid() { return low != 0 || high != 0; }

        public bool Equals(NetworkHash128 other) { return low == other.low && high == other.high; }
        public override bool Equals(object obj) { return obj is NetworkHash128 && Equals((NetworkHash128)obj); }
        public override int GetHashCode() { return low.GetHashCode() ^ high.GetHashCode(); }
        public override string ToString() { return high.ToString("x16") + low.ToString("x16"); }
    }

    /// <summary>Message type ids of the system messages; game messages start above Highest.</summary>
    public class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short Rpc = 2;
        public const short ObjectSpawn = 3;
        public const short Owner = 4;
        public const short Command = 5;
        public const short UpdateVars = 8;
        public const short NetworkInfo = 11;
        public const short LocalClientAuthority = 15;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Ready = 35;
        public const short AddPlayer = 37;
        public const short RemovePlayer = 38;
        public const short LobbyReadyToBegin = 43;
        public const short Highest = 47;
    }

    public enum NetworkError
    {
        Ok = 0,
    }

    public enum QosType
    {
        Unreliable = 0,
        UnreliableFragmented = 1,
        UnreliableSequenced = 2,
        ReliableSequenced = 5,
    }

    [Serializable]
    public class ChannelQOS
    {
        public ChannelQOS(QosType value)
        {
            QOS = value;
        }

        public QosType QOS { get; private set; }
    }

    /// <summary>Connection settings, kept as set.</summary>
    [Serializable]
    public class ConnectionConfig
    {
        private readonly List<ChannelQOS> channels = new List<ChannelQOS>();

        public ushort PacketSize { get; set; } = 1440;
        public uint ConnectTimeout { get; set; } = 2000;
        public uint PingTimeout { get; set; } = 500;
        public byte NetworkDropThreshold { get; set; } = 5;
        public byte MaxConnectionAttempt { get; set; } = 10;
        public ushort MaxSentMessageQueueSize { get; set; } = 128;
        public List<ChannelQOS> Channels { get { return channels; } }
        public int ChannelCount { get { return channels.Count; } }

        public QosType GetChannel(byte idx)
        {
            if (idx >= channels.Count)
            {
                throw new ArgumentOutOfRangeException("idx", "channel " + idx + " of " + channels.Count);
            }
            return channels[idx].QOS;
        }
    }

    [Serializable]
    public class HostTopology
    {
        /// <summary>
        /// Keeps neither argument, unlike UNET, whose HostTopology holds the config and the
        /// connection count and exposes them as DefaultConfig and MaxDefaultConnections.
        /// </summary>
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
        }
    }

    /// <summary>Which UNET log lines show; kept as set.</summary>
    public class LogFilter
    {
        public static bool logDebug { get; set; }
        public static bool logWarn { get; set; } = true;
        public static bool logError { get; set; } = true;
    }

    /// <summary>The low-level socket layer. No sockets here: in-process connections measure no round trip.</summary>
    public sealed class NetworkTransport
    {
        /// <summary>
        /// Gives 0 with Ok whatever the host and connection ids are, where UNET reads the measured
        /// round trip of that connection.
        /// </summary>
        public static int GetCurrentRTT(int hostId, int connectionId, out byte error)
        {
            error = (byte)NetworkError.Ok;
            return 0;
        }
    }

    /// <summary>The script names and channels registered for the CRC check; the stand-in checks nothing.</summary>
    public class NetworkCRC
    {
        public static void RegisterBehaviour(string name, int channel)
        {
        }
    }

    /// <summary>One player object of a connection.</summary>
    public class PlayerController
    {
        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;

        internal PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            unetView = go.GetComponent<NetworkIdentity>();
            this.playerControllerId = playerControllerId;
        }

        public bool IsValid { get { return playerControllerId != -1; } }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public int channel = 0;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
        public int channel = 0;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkSettingsAttribute : Attribute
    {
        public float sendInterval = 0.1f;
    }
}
