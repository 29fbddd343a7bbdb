// UNET stand-in: a connection that frames messages into bytes and hands received bytes to its handlers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// One end of a link. Sends go out through TransportSend as whole framed messages; bytes that come in through
    /// TransportReceive are split into messages and handed to the handler registered for each type. A custom
    /// transport derives from it and overrides TransportSend.
    /// </summary>
    public class NetworkConnection : IDisposable
    {
        private readonly List<PlayerController> players = new List<PlayerController>();
        private readonly HashSet<NetworkInstanceId> ownedObjects = new HashSet<NetworkInstanceId>();
        private Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;
        public NetworkError lastError;

        public List<PlayerController> playerControllers { get { return players; } }

        public HashSet<NetworkInstanceId> clientOwnedObjects { get { return ownedObjects; } }

        public bool isConnected { get { return hostId != -1; } }

        public virtual void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
        {
            address = networkAddress;
            hostId = networkHostId;
            connectionId = networkConnectionId;
        }

        internal void SetHandlers(Dictionary<short, NetworkMessageDelegate> handlers)
        {
            this.handlers = handlers;
        }

        public bool InvokeHandlerNoData(short msgType)
        {
            return InvokeHandler(msgType, null, 0);
        }

        public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
        {
            NetworkMessageDelegate handler;
            if (!handlers.TryGetValue(msgType, out handler))
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
                }
                return false;
            }
            handler(new NetworkMessage { conn = this, reader = reader });
            return true;
        }

        /// <summary>The send delay the game asks for; sends are not delayed here.</summary>
        public void SetMaxDelay(float seconds)
        {
        }

        /// <summary>Sends are never buffered here, so there is nothing to flush.</summary>
        public void FlushChannels()
        {
        }

        public virtual void Disconnect()
        {
            address = string.Empty;
            isReady = false;
            ClientScene.HandleClientDisconnect(this);
        }

        public virtual bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, 0);
        }

        public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            return SendWriter(writer, channelId);
        }

        /// <summary>Sends a message a writer holds, its size already filled in.</summary>
        public virtual bool SendWriter(NetworkWriter writer, int channelId)
        {
            return SendBytes(writer.AsArray(), writer.Position, channelId);
        }

        public virtual bool SendBytes(byte[] bytes, int numBytes, int channelId)
        {
            byte error;
            bool sent = TransportSend(bytes, numBytes, channelId, out error);
            lastError = (NetworkError)error;
            return sent;
        }

        /// <summary>Puts bytes on the wire. There is no socket layer here; custom transports override this.</summary>
        public virtual bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
        {
            error = 0;
            return false;
        }

        /// <summary>Bytes that arrived for this connection: one or more framed messages.</summary>
        public virtual void TransportReceive(byte[] bytes, int numBytes, int channelId)
        {
            HandleBytes(bytes, numBytes, channelId);
        }

        protected void HandleBytes(byte[] buffer, int receivedSize, int channelId)
        {
            NetworkReader reader = new NetworkReader(buffer, receivedSize);
            while (reader.Position < receivedSize)
            {
                ushort size = reader.ReadUInt16();
                short msgType = reader.ReadInt16();
                byte[] body = reader.ReadBytes(size);
                InvokeHandler(msgType, new NetworkReader(body), channelId);
            }
        }

        internal PlayerController GetPlayerController(short playerControllerId)
        {
            return players.Find(p => p.playerControllerId == playerControllerId && p.gameObject != null);
        }

        internal void SetPlayerController(PlayerController player)
        {
            players.RemoveAll(p => p.playerControllerId == player.playerControllerId);
            players.Add(player);
        }

        public override string ToString()
        {
            return "hostId: " + hostId + " connectionId: " + connectionId + " isReady: " + isReady;
        }

        public void Dispose()
        {
            players.Clear();
            ownedObjects.Clear();
        }
    }

    /// <summary>
    /// The in-process link between the host's server and its own client. What the client sends reaches the server
    /// at once; what the server sends waits in the client's inbox until the next network update, as in UNET.
    /// </summary>
    internal sealed class LocalConnection : NetworkConnection
    {
        private readonly Queue<Action> inbox = new Queue<Action>();
        private readonly bool deferDelivery;
        internal LocalConnection peer;

        internal LocalConnection(int connectionId, string address, bool deferDelivery)
        {
            this.connectionId = connectionId;
            this.address = address;
            this.deferDelivery = deferDelivery;
        }

        public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
        {
            error = 0;
            if (peer == null)
            {
                return false;
            }
            byte[] copy = new byte[numBytes];
            Buffer.BlockCopy(bytes, 0, copy, 0, numBytes);
            if (deferDelivery)
            {
                peer.Post(() => peer.TransportReceive(copy, numBytes, channelId));
            }
            else
            {
                peer.TransportReceive(copy, numBytes, channelId);
            }
            return true;
        }

        internal void Post(Action delivery)
        {
            inbox.Enqueue(delivery);
        }

        /// <summary>Delivers what was waiting; what these deliveries send back waits for the next update.</summary>
        internal void Pump()
        {
            for (int count = inbox.Count; count > 0 && inbox.Count > 0; count--)
            {
                inbox.Dequeue()();
            }
        }
    }
}
