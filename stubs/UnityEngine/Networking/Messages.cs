// UNET stand-in: messages, the received-message wrapper and the system messages.
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    /// <summary>A message the game writes and reads itself.</summary>
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader)
        {
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }
    }

    /// <summary>A received message: the connection it came on and a reader over its body.</summary>
    public class NetworkMessage
    {
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }

        public void ReadMessage<TMsg>(TMsg msg) where TMsg : MessageBase
        {
            msg.Deserialize(reader);
        }
    }

    /// <summary>The player the client asks the server to add, with any extra bytes.</summary>
    internal class AddPlayerMessage : MessageBase
    {
        public short playerControllerId;
        public byte[] msgData;

        public override void Deserialize(NetworkReader reader)
        {
            playerControllerId = (short)reader.ReadUInt16();
            msgData = reader.ReadBytesAndSize();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((ushort)playerControllerId);
            writer.WriteBytesAndSize(msgData, msgData == null ? 0 : msgData.Length);
        }
    }

    /// <summary>The peers a client keeps for host migration, and the id it had on the old host.</summary>
    internal class PeerListMessage : MessageBase
    {
        public PeerInfoMessage[] peers;
        public int oldServerConnectionId;

        public override void Deserialize(NetworkReader reader)
        {
            oldServerConnectionId = reader.ReadInt32();
            peers = new PeerInfoMessage[reader.ReadUInt16()];
            for (int i = 0; i < peers.Length; i++)
            {
                peers[i] = reader.ReadMessage<PeerInfoMessage>();
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(oldServerConnectionId);
            writer.Write((ushort)peers.Length);
            foreach (PeerInfoMessage peer in peers)
            {
                peer.Serialize(writer);
            }
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase
    {
    }

    public class IntegerMessage : MessageBase
    {
        public int value;

        public IntegerMessage()
        {
        }

        public IntegerMessage(int v)
        {
            value = v;
        }

        public override void Deserialize(NetworkReader reader)
        {
            value = (int)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)value);
        }
    }

    public class LobbyReadyToBeginMessage : MessageBase
    {
        public byte slotId;
        public bool readyState;

        public override void Deserialize(NetworkReader reader)
        {
            slotId = (byte)reader.ReadPackedUInt32();
            readyState = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(slotId);
            writer.Write(readyState);
        }
    }

    /// <summary>One peer of the game, as the host tells each client for host migration.</summary>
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
    /// <summary>A match of the engine's matchmaking service, kept as given.</summary>
    public class MatchInfo
    {
        public ulong networkId { get; set; }
    }

    /// <summary>The engine's matchmaking service; not reachable here, so nothing is ever created or joined.</summary>
    public class NetworkMatch : MonoBehaviour
    {
    }
}
