// UNET stand-in: the identity of a networked object (net id, roles, owner) and its dispatch to behaviours.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Gives a spawned object its net id and roles. In host mode the server's object is also the host client's,
    /// so one instance holds both roles.
    /// </summary>
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] private bool spawnedOnServer;
        [NonSerialized] private readonly List<NetworkConnection> observerList = new List<NetworkConnection>();

        public bool localPlayerAuthority { get; set; }
        public bool serverOnly { get; set; }
        [field: NonSerialized] public NetworkInstanceId netId { get; private set; }
        public NetworkHash128 assetId { get; internal set; }
        public bool isServer { get { return spawnedOnServer && NetworkServer.active; } }
        [field: NonSerialized] public bool isClient { get; private set; }
        [field: NonSerialized] public bool isLocalPlayer { get; private set; }
        [field: NonSerialized] public bool hasAuthority { get; private set; }
        [field: NonSerialized] public short playerControllerId { get; private set; } = -1;
        [field: NonSerialized] public NetworkConnection connectionToServer { get; private set; }
        [field: NonSerialized] public NetworkConnection connectionToClient { get; private set; }
        [field: NonSerialized] public NetworkConnection clientAuthorityOwner { get; internal set; }

        internal List<NetworkConnection> observers { get { return observerList; } }

        internal NetworkBehaviour[] Behaviours { get { return GetComponents<NetworkBehaviour>(); } }

        /// <summary>The observers are every ready connection (no visibility rules here).</summary>
        public void RebuildObservers(bool initialize)
        {
            // The initialize flag is ignored and no behaviour's OnRebuildObservers is consulted,
            // unlike Unity, where a behaviour such as NetworkProximityChecker can choose the
            // observers.
            observerList.Clear();
            foreach (NetworkConnection conn in NetworkServer.connections)
            {
                if (conn != null && conn.isReady)
                {
                    observerList.Add(conn);
                }
            }
        }

        internal void StartServer(NetworkInstanceId id)
        {
            netId = id;
            spawnedOnServer = true;
            hasAuthority = !localPlayerAuthority && clientAuthorityOwner == null;
            foreach (NetworkBehaviour behaviour in Behaviours)
            {
                behaviour.OnStartServer();
            }
            if (NetworkServer.localClientActive)
            {
                ClientScene.objects[netId] = this;
                StartClient(NetworkServer.localConnection == null ? null : NetworkServer.localConnection.peer);
            }
        }

        internal void StartClient(NetworkConnection toServer)
        {
            if (isClient)
            {
                return;
            }
            isClient = true;
            connectionToServer = toServer;
            foreach (NetworkBehaviour behaviour in Behaviours)
            {
                behaviour.OnStartClient();
            }
        }

        /// <summary>A client-side copy made from a spawn message takes the server's id.</summary>
        internal void SetClientNetId(NetworkInstanceId id)
        {
            netId = id;
        }

        internal void SetConnectionToClient(NetworkConnection conn, short playerControllerId)
        {
            connectionToClient = conn;
            this.playerControllerId = playerControllerId;
        }

        internal void SetLocalPlayer(short playerControllerId)
        {
            isLocalPlayer = true;
            this.playerControllerId = playerControllerId;
            if (localPlayerAuthority)
            {
                hasAuthority = true;
            }
            foreach (NetworkBehaviour behaviour in Behaviours)
            {
                behaviour.OnStartLocalPlayer();
            }
        }

        internal void SetAuthority(bool authority)
        {
            hasAuthority = authority;
        }

        internal void OnSerializeAll(NetworkWriter writer, bool initialState)
        {
            foreach (NetworkBehaviour behaviour in Behaviours)
            {
                behaviour.OnSerialize(writer, initialState);
            }
        }

        internal void OnDeserializeAll(NetworkReader reader, bool initialState)
        {
            foreach (NetworkBehaviour behaviour in Behaviours)
            {
                behaviour.OnDeserialize(reader, initialState);
            }
        }

        internal bool IsDirty()
        {
            foreach (NetworkBehaviour behaviour in Behaviours)
            {
                if (behaviour.syncVarDirtyBits != 0)
                {
                    return true;
                }
            }
            return false;
        }

        internal void ClearAllDirtyBits()
        {
            foreach (NetworkBehaviour behaviour in Behaviours)
            {
                behaviour.ClearAllDirtyBits();
            }
        }

        /// <summary>Runs a command or RPC on the behaviour of this object that registered the id.</summary>
        internal void Invoke(int hash, NetworkReader reader, bool command)
        {
            if (!NetworkBehaviour.InvokeHandler(this, hash, reader, command) && LogFilter.logError)
            {
                Debug.LogError("Found no receiver for incoming " + (command ? "command" : "RPC") + " [" + hash + "] on " + name + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
            }
        }
    }
}
