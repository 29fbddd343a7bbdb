// UNET stand-in: the client's view: ready state, local players, registered prefabs, spawned objects by net id.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The client's scene. On the host it holds the server's own objects; on a remote client it makes copies of the
    /// registered prefabs from the server's spawn messages and runs RPCs on them.
    /// </summary>
    public class ClientScene
    {
        public const int ReconnectIdInvalid = -1;

        private static readonly List<PlayerController> players = new List<PlayerController>();
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> clientObjects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private static readonly Dictionary<NetworkHash128, GameObject> registeredPrefabs = new Dictionary<NetworkHash128, GameObject>();

        public static NetworkConnection readyConnection { get; private set; }
        public static bool ready { get; private set; }
        public static int reconnectId { get; private set; } = ReconnectIdInvalid;
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return clientObjects; } }

        /// <summary>Lets the client make this prefab when the server spawns one; its asset id comes from its name when unset.</summary>
        public static void RegisterPrefab(GameObject prefab)
        {
            NetworkIdentity identity = prefab == null ? null : prefab.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("Could not register '" + (prefab == null ? "null" : prefab.name) + "' since it contains no NetworkIdentity component");
                return;
            }
            // Deriving the asset id from the prefab name happens only in this stub. UNET registers
            // the prefab under the asset id it already has.
            if (!identity.assetId.IsValid())
            {
                identity.assetId = NetworkHash128.FromName(prefab.name);
            }
            registeredPrefabs[identity.assetId] = prefab;
        }

        /// <summary>Tells the server this client is ready for spawned objects and RPCs.</summary>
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
            conn.Send(MsgType.Ready, new NetworkSystem.EmptyMessage());
            ready = true;
            readyConnection = conn;
            conn.isReady = true;
            return true;
        }

        public static bool AddPlayer(short playerControllerId)
        {
            return AddPlayer(null, playerControllerId);
        }

        /// <summary>Asks the server for a player object; a connection given becomes the ready one.</summary>
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId)
        {
            // Only a negative id is rejected here. UNET also refuses ids above
            // PlayerController.MaxPlayersPerClient (32).
            if (playerControllerId < 0)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is negative");
                return false;
            }
            if (readyConn != null)
            {
                ready = true;
                readyConnection = readyConn;
            }
            if (!ready)
            {
                Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
                return false;
            }
            if (players.Exists(p => p.playerControllerId == playerControllerId && p.gameObject != null))
            {
                Debug.LogWarning("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
                return false;
            }
            readyConnection.Send(MsgType.AddPlayer, new AddPlayerMessage { playerControllerId = playerControllerId });
            return true;
        }

        internal static void AddLocalPlayer(NetworkConnection toServer, NetworkIdentity identity, short playerControllerId)
        {
            PlayerController player = new PlayerController(identity.gameObject, playerControllerId);
            players.RemoveAll(p => p.playerControllerId == playerControllerId);
            players.Add(player);
            if (toServer != null)
            {
                toServer.SetPlayerController(player);
            }
            identity.SetLocalPlayer(playerControllerId);
        }

        internal static void HandleClientDisconnect(NetworkConnection conn)
        {
            if (readyConnection == conn && ready)
            {
                ready = false;
                readyConnection = null;
            }
        }

        /// <summary>Destroys the objects the client holds (on the host, the spawned objects themselves).</summary>
        public static void DestroyAllClientObjects()
        {
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(clientObjects.Values))
            {
                if (identity != null)
                {
                    Object.Destroy(identity.gameObject);
                }
            }
            clientObjects.Clear();
        }

        internal static void Shutdown()
        {
            clientObjects.Clear();
            players.Clear();
            readyConnection = null;
            ready = false;
            reconnectId = ReconnectIdInvalid;
        }

        internal static void RegisterSystemHandlers(NetworkClient client)
        {
            client.RegisterHandler(MsgType.ObjectSpawn, OnObjectSpawn);
            client.RegisterHandler(MsgType.ObjectDestroy, OnObjectDestroy);
            client.RegisterHandler(MsgType.Owner, OnOwnerMessage);
            client.RegisterHandler(MsgType.LocalClientAuthority, OnClientAuthority);
            client.RegisterHandler(MsgType.UpdateVars, OnUpdateVars);
            client.RegisterHandler(MsgType.Rpc, OnRpcMessage);
        }

        private static NetworkIdentity FindClientObject(NetworkReader reader)
        {
            NetworkInstanceId netId = reader.ReadNetworkId();
            NetworkIdentity identity;
            if (clientObjects.TryGetValue(netId, out identity) && identity != null)
            {
                return identity;
            }
            Debug.LogWarning("Did not find target for message [netId=" + netId + "]");
            return null;
        }

        private static void OnObjectSpawn(NetworkMessage netMsg)
        {
            NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
            NetworkHash128 assetId = netMsg.reader.ReadNetworkHash128();
            Vector3 position = netMsg.reader.ReadVector3();
            Quaternion rotation = netMsg.reader.ReadQuaternion();
            NetworkReader state = new NetworkReader(netMsg.reader.ReadBytesAndSize());
            NetworkIdentity identity;
            if (!clientObjects.TryGetValue(netId, out identity) || identity == null)
            {
                GameObject prefab;
                if (!registeredPrefabs.TryGetValue(assetId, out prefab))
                {
                    Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + netId);
                    return;
                }
                identity = ((GameObject)Object.Instantiate(prefab, position, rotation)).GetComponent<NetworkIdentity>();
                identity.SetClientNetId(netId);
                clientObjects[netId] = identity;
            }
            identity.OnDeserializeAll(state, true);
            identity.StartClient(netMsg.conn);
        }

        private static void OnObjectDestroy(NetworkMessage netMsg)
        {
            NetworkIdentity identity = FindClientObject(netMsg.reader);
            if (identity != null)
            {
                clientObjects.Remove(identity.netId);
                Object.Destroy(identity.gameObject);
            }
        }

        private static void OnOwnerMessage(NetworkMessage netMsg)
        {
            NetworkIdentity identity = FindClientObject(netMsg.reader);
            short playerControllerId = netMsg.reader.ReadInt16();
            // An owner message for an object that is not spawned yet is dropped here after the
            // warning. UNET keeps it pending and makes the object the local player once it spawns.
            if (identity != null)
            {
                AddLocalPlayer(netMsg.conn, identity, playerControllerId);
            }
        }

        private static void OnClientAuthority(NetworkMessage netMsg)
        {
            NetworkIdentity identity = FindClientObject(netMsg.reader);
            bool authority = netMsg.reader.ReadBoolean();
            if (identity != null)
            {
                identity.SetAuthority(authority);
            }
        }

        private static void OnUpdateVars(NetworkMessage netMsg)
        {
            NetworkIdentity identity = FindClientObject(netMsg.reader);
            if (identity != null)
            {
                identity.OnDeserializeAll(netMsg.reader, false);
            }
        }

        private static void OnRpcMessage(NetworkMessage netMsg)
        {
            int hash = (int)netMsg.reader.ReadPackedUInt32();
            NetworkIdentity identity = FindClientObject(netMsg.reader);
            if (identity != null)
            {
                identity.Invoke(hash, netMsg.reader, false);
            }
        }
    }
}
