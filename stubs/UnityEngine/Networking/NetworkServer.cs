// UNET stand-in: the server side in one process: connections, handlers, spawned objects, sends.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The server. Connections sit at the index of their connection id: the host's own client at 0, external
    /// connections (a custom transport's) where their id says. Spawned objects get net ids from 1 up.
    /// </summary>
    public sealed class NetworkServer
    {
        private static readonly List<NetworkConnection> connectionList = new List<NetworkConnection>();
        private static readonly ReadOnlyCollection<NetworkConnection> connectionView = connectionList.AsReadOnly();
        private static readonly List<NetworkConnection> localConnectionList = new List<NetworkConnection>();
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> spawned = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private static Dictionary<short, NetworkMessageDelegate> messageHandlers = new Dictionary<short, NetworkMessageDelegate>();
        private static uint nextNetId = 1;

        public static bool active { get; private set; }
        /// <summary>No socket is opened; connections come only from the host's client and AddExternalConnection.</summary>
        public static bool dontListen { get; set; }
        public static HostTopology hostTopology { get; private set; }
        public static ReadOnlyCollection<NetworkConnection> connections { get { return connectionView; } }
        public static List<NetworkConnection> localConnections { get { return localConnectionList; } }
        public static bool localClientActive { get { return localConnection != null; } }

        /// <summary>The server's end of the link to the host's own client.</summary>
        internal static LocalConnection localConnection { get; private set; }

        public static bool Configure(ConnectionConfig config, int maxConnections)
        {
            hostTopology = new HostTopology(config, maxConnections);
            return true;
        }

        public static bool Listen(int serverPort)
        {
            // serverPort is ignored and no socket is ever opened, unlike Unity, which listens on
            // the port unless dontListen is set.
            if (hostTopology == null)
            {
                Configure(new ConnectionConfig(), 8);
            }
            if (!messageHandlers.ContainsKey(MsgType.Command))
            {
                messageHandlers[MsgType.Command] = OnCommandMessage;
            }
            if (!messageHandlers.ContainsKey(MsgType.Ready))
            {
                messageHandlers[MsgType.Ready] = msg => SetClientReady(msg.conn);
            }
            active = true;
            NetworkUpdater.Ensure();
            return true;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            messageHandlers[msgType] = handler;
        }

        private static void SetConnectionAt(int index, NetworkConnection conn)
        {
            while (connectionList.Count <= index)
            {
                connectionList.Add(null);
            }
            connectionList[index] = conn;
            conn.SetHandlers(messageHandlers);
        }

        /// <summary>Links the host's client to this server in process; the server hears the client connect at once.</summary>
        internal static LocalConnection AddLocalClient(NetworkClient client)
        {
            LocalConnection toClient = new LocalConnection(0, "localClient", true);
            LocalConnection toServer = new LocalConnection(0, "localServer", false);
            toClient.peer = toServer;
            toServer.peer = toClient;
            localConnection = toClient;
            localConnectionList.Add(toClient);
            SetConnectionAt(0, toClient);
            toClient.InvokeHandlerNoData(MsgType.Connect);
            return toServer;
        }

        internal static void RemoveLocalClient()
        {
            if (localConnection == null)
            {
                return;
            }
            localConnectionList.Remove(localConnection);
            if (connectionList.Count > 0 && connectionList[0] == localConnection)
            {
                connectionList[0] = null;
            }
            localConnection = null;
        }

        /// <summary>Takes a connection a custom transport made; the server hears it connect.</summary>
        public static bool AddExternalConnection(NetworkConnection conn)
        {
            if (conn.connectionId < 0)
            {
                return false;
            }
            if (conn.connectionId < connectionList.Count && connectionList[conn.connectionId] != null)
            {
                Debug.LogError("AddExternalConnection failed, already connection for id:" + conn.connectionId);
                return false;
            }
            SetConnectionAt(conn.connectionId, conn);
            conn.InvokeHandlerNoData(MsgType.Connect);
            return true;
        }

        /// <summary>Drops the connection from the server without telling it anything.</summary>
        public static void RemoveExternalConnection(int connectionId)
        {
            if (connectionId < 0 || connectionId >= connectionList.Count || connectionList[connectionId] == null)
            {
                Debug.LogError("RemoveExternalConnection failed, no connection for id:" + connectionId);
                return;
            }
            NetworkConnection conn = connectionList[connectionId];
            connectionList[connectionId] = null;
            foreach (NetworkIdentity identity in spawned.Values)
            {
                if (identity != null)
                {
                    identity.observers.Remove(conn);
                }
            }
        }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            return SendByChannelToAll(msgType, msg, 0);
        }

        public static bool SendByChannelToAll(short msgType, MessageBase msg, int channelId)
        {
            bool sent = true;
            foreach (NetworkConnection conn in connectionList.ToArray())
            {
                if (conn != null)
                {
                    sent &= conn.SendByChannel(msgType, msg, channelId);
                }
            }
            return sent;
        }

        public static bool SendToReady(GameObject contextObj, short msgType, MessageBase msg)
        {
            return SendByChannelToReady(contextObj, msgType, msg, 0);
        }

        /// <summary>Sends to the ready connections, or to the ready observers of contextObj when one is given.</summary>
        public static bool SendByChannelToReady(GameObject contextObj, short msgType, MessageBase msg, int channelId)
        {
            bool sent = true;
            foreach (NetworkConnection conn in ReadyTargets(contextObj))
            {
                sent &= conn.SendByChannel(msgType, msg, channelId);
            }
            return sent;
        }

        public static void SendWriterToReady(GameObject contextObj, NetworkWriter writer, int channelId)
        {
            foreach (NetworkConnection conn in ReadyTargets(contextObj))
            {
                conn.SendWriter(writer, channelId);
            }
        }

        private static List<NetworkConnection> ReadyTargets(GameObject contextObj)
        {
            NetworkIdentity identity = contextObj == null ? null : contextObj.GetComponent<NetworkIdentity>();
            List<NetworkConnection> targets = new List<NetworkConnection>(identity == null ? (IEnumerable<NetworkConnection>)connectionList : identity.observers);
            targets.RemoveAll(conn => conn == null || !conn.isReady);
            return targets;
        }

        public static void SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            if (connectionId >= 0 && connectionId < connectionList.Count && connectionList[connectionId] != null)
            {
                connectionList[connectionId].Send(msgType, msg);
                return;
            }
            Debug.LogError("Failed to send message to connection ID '" + connectionId + ", not found in connection list");
        }

        /// <summary>The connection gets the spawned objects and, from now on, what is sent to the ready ones.</summary>
        public static void SetClientReady(NetworkConnection conn)
        {
            if (conn.isReady)
            {
                return;
            }
            conn.isReady = true;
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
            {
                if (identity == null)
                {
                    continue;
                }
                identity.RebuildObservers(false);
                if (conn is LocalConnection)
                {
                    ClientScene.objects[identity.netId] = identity;
                    identity.StartClient(localConnection.peer);
                }
                else
                {
                    SendSpawnMessage(identity, conn);
                }
            }
        }

        public static void Spawn(GameObject obj)
        {
            SpawnObject(obj);
        }

        /// <summary>Spawns the object with the connection's client holding authority over it.</summary>
        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            if (conn == null || !conn.isReady)
            {
                Debug.LogError("SpawnWithClientAuthority NetworkConnection is not ready!");
                return false;
            }
            NetworkIdentity identity = SpawnObject(obj);
            if (identity == null)
            {
                return false;
            }
            identity.clientAuthorityOwner = conn;
            identity.SetAuthority(false);
            conn.clientOwnedObjects.Add(identity.netId);
            SendAuthority(conn, identity, true);
            return true;
        }

        private static NetworkIdentity SpawnObject(GameObject obj)
        {
            if (!active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return null;
            }
            NetworkIdentity identity = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
                return null;
            }
            if (identity.netId.IsEmpty())
            {
                Register(identity, new NetworkInstanceId(nextNetId++));
            }
            else if (!spawned.ContainsKey(identity.netId))
            {
                Register(identity, identity.netId);
            }
            return identity;
        }

        private static void Register(NetworkIdentity identity, NetworkInstanceId netId)
        {
            nextNetId = System.Math.Max(nextNetId, netId.Value + 1);
            spawned[netId] = identity;
            identity.StartServer(netId);
            identity.RebuildObservers(true);
            foreach (NetworkConnection conn in identity.observers)
            {
                if (!(conn is LocalConnection))
                {
                    SendSpawnMessage(identity, conn);
                }
            }
        }

        /// <summary>Object spawn: net id, asset id, position, rotation, then every behaviour's initial state.</summary>
        private static void SendSpawnMessage(NetworkIdentity identity, NetworkConnection conn)
        {
            if (identity.serverOnly)
            {
                return;
            }
            NetworkWriter state = new NetworkWriter();
            identity.OnSerializeAll(state, true);
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(MsgType.ObjectSpawn);
            writer.Write(identity.netId);
            writer.Write(identity.assetId);
            writer.Write(identity.transform.position);
            writer.Write(identity.transform.rotation);
            writer.WriteBytesAndSize(state.AsArray(), state.Position);
            writer.FinishMessage();
            conn.SendWriter(writer, 0);
            if (identity.clientAuthorityOwner == conn)
            {
                SendAuthority(conn, identity, true);
            }
        }

        private static void SendAuthority(NetworkConnection conn, NetworkIdentity identity, bool authority)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(MsgType.LocalClientAuthority);
            writer.Write(identity.netId);
            writer.Write(authority);
            writer.FinishMessage();
            conn.SendWriter(writer, 0);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            if (conn.GetPlayerController(playerControllerId) != null)
            {
                Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
                return false;
            }
            return SetPlayerForConnection(conn, player, playerControllerId);
        }

        public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            return SetPlayerForConnection(conn, player, playerControllerId);
        }

        /// <summary>Makes the object the connection's player, spawns it, and tells its client it is the local player.</summary>
        private static bool SetPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = player == null ? null : player.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
                return false;
            }
            conn.SetPlayerController(new PlayerController(player, playerControllerId));
            identity.SetConnectionToClient(conn, playerControllerId);
            SetClientReady(conn);
            if (SpawnObject(player) == null)
            {
                return false;
            }
            LocalConnection local = conn as LocalConnection;
            if (local != null)
            {
                ClientScene.AddLocalPlayer(local.peer, identity, playerControllerId);
                return true;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(MsgType.Owner);
            writer.Write(identity.netId);
            writer.Write(playerControllerId);
            writer.FinishMessage();
            conn.SendWriter(writer, 0);
            return true;
        }

        /// <summary>Unspawns and destroys the object on every side.</summary>
        public static void Destroy(GameObject obj)
        {
            NetworkIdentity identity = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (identity != null)
            {
                DestroyObject(identity);
            }
        }

        /// <summary>Destroys the connection's players and the objects its client has authority over.</summary>
        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            if (conn == null)
            {
                return;
            }
            foreach (NetworkInstanceId netId in new List<NetworkInstanceId>(conn.clientOwnedObjects))
            {
                NetworkIdentity owned;
                if (spawned.TryGetValue(netId, out owned) && owned != null)
                {
                    DestroyObject(owned);
                }
            }
            conn.clientOwnedObjects.Clear();
            foreach (PlayerController player in conn.playerControllers)
            {
                if (player.IsValid && player.unetView != null)
                {
                    DestroyObject(player.unetView);
                }
                player.gameObject = null;
            }
            conn.playerControllers.Clear();
        }

        private static void DestroyObject(NetworkIdentity identity)
        {
            NetworkInstanceId netId = identity.netId;
            spawned.Remove(netId);
            if (identity.clientAuthorityOwner != null)
            {
                identity.clientAuthorityOwner.clientOwnedObjects.Remove(netId);
            }
            foreach (NetworkConnection conn in identity.observers)
            {
                if (!(conn is LocalConnection))
                {
                    NetworkWriter writer = new NetworkWriter();
                    writer.StartMessage(MsgType.ObjectDestroy);
                    writer.Write(netId);
                    writer.FinishMessage();
                    conn.SendWriter(writer, 0);
                }
            }
            // No behaviour's OnNetworkDestroy is called here, unlike Unity, which calls it when
            // the host's own client is active.
            ClientScene.objects.Remove(netId);
            Object.Destroy(identity.gameObject);
        }

        /// <summary>A command from a client: run it on the server's object if that client owns the object.</summary>
        private static void OnCommandMessage(NetworkMessage netMsg)
        {
            int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
            NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
            NetworkIdentity identity;
            if (!spawned.TryGetValue(netId, out identity) || identity == null)
            {
                Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
                return;
            }
            bool owner = netMsg.conn.playerControllers.Exists(p => p.unetView != null && p.unetView.netId == netId);
            if (!owner && identity.clientAuthorityOwner != netMsg.conn)
            {
                Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
                return;
            }
            identity.Invoke(cmdHash, netMsg.reader, true);
        }

        /// <summary>Each network update: the changed SyncVars of every object go to its remote observers.</summary>
        internal static void Update()
        {
            // Dirty objects go out on every update and on channel 0, unlike Unity, which waits out
            // each behaviour's GetNetworkSendInterval and sends on its GetNetworkChannel.
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
            {
                if (identity == null || !identity.IsDirty())
                {
                    continue;
                }
                NetworkWriter writer = new NetworkWriter();
                writer.StartMessage(MsgType.UpdateVars);
                writer.Write(identity.netId);
                identity.OnSerializeAll(writer, false);
                writer.FinishMessage();
                foreach (NetworkConnection conn in identity.observers)
                {
                    if (conn.isReady && !(conn is LocalConnection))
                    {
                        conn.SendWriter(writer, 0);
                    }
                }
                identity.ClearAllDirtyBits();
            }
        }

        /// <summary>Stops the server: every connection is dropped, handlers and spawned objects are forgotten.</summary>
        public static void Shutdown()
        {
            foreach (NetworkConnection conn in connectionList.ToArray())
            {
                if (conn != null && !(conn is LocalConnection))
                {
                    conn.Disconnect();
                }
            }
            connectionList.Clear();
            localConnectionList.Clear();
            localConnection = null;
            spawned.Clear();
            messageHandlers = new Dictionary<short, NetworkMessageDelegate>();
            dontListen = false;
            active = false;
        }

        /// <summary>Back to the state before the first Listen.</summary>
        public static void Reset()
        {
            Shutdown();
            hostTopology = null;
        }
    }
}
