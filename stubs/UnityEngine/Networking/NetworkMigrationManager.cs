// UNET stand-in: host migration: the peer list the host sends each client, and the client's loss of its host.
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Keeps the peers the host last announced. When the client loses its host after such an announcement, it asks
    /// OnClientDisconnectedFromHost whether to wait for a new host. Taking over as the new host is not done here.
    /// </summary>
    public class NetworkMigrationManager : MonoBehaviour
    {
        public enum SceneChangeOption
        {
            StayInOnlineScene,
        }

        private int oldServerConnectionId = -1;
        private bool disconnectedFromHost;

        public PeerInfoMessage[] peers { get; private set; } = new PeerInfoMessage[0];

        public void Initialize(NetworkClient newClient, MatchInfo newMatchInfo)
        {
            disconnectedFromHost = false;
            newClient.RegisterHandler(MsgType.NetworkInfo, OnPeerInfo);
        }

        private void OnPeerInfo(NetworkMessage netMsg)
        {
            PeerListMessage list = netMsg.ReadMessage<PeerListMessage>();
            peers = list.peers;
            oldServerConnectionId = list.oldServerConnectionId;
        }

        /// <summary>The host tells every client the peers of the game and which one it is.</summary>
        internal void SendPeerInfo()
        {
            List<NetworkConnection> conns = new List<NetworkConnection>(NetworkServer.connections);
            conns.RemoveAll(c => c == null);
            foreach (NetworkConnection to in conns)
            {
                PeerListMessage msg = new PeerListMessage { oldServerConnectionId = to.connectionId, peers = new PeerInfoMessage[conns.Count] };
                for (int i = 0; i < conns.Count; i++)
                {
                    msg.peers[i] = new PeerInfoMessage { connectionId = conns[i].connectionId, address = conns[i].address, isHost = conns[i] is LocalConnection, isYou = conns[i] == to };
                }
                to.Send(MsgType.NetworkInfo, msg);
            }
        }

        /// <summary>The client lost its host: true when it stays to wait for a new host instead of stopping.</summary>
        internal bool LostHostOnClient(NetworkConnection conn)
        {
            if (disconnectedFromHost || oldServerConnectionId == -1 || NetworkServer.active)
            {
                return false;
            }
            disconnectedFromHost = true;
            SceneChangeOption sceneChange;
            OnClientDisconnectedFromHost(conn, out sceneChange);
            return sceneChange == SceneChangeOption.StayInOnlineScene;
        }

        /// <summary>Taking over the game as its new host needs the engine's relay and sockets; not available here.</summary>
        public bool BecomeNewHost(int port)
        {
            return false;
        }

        protected virtual void OnClientDisconnectedFromHost(NetworkConnection conn, out SceneChangeOption sceneChange)
        {
            sceneChange = SceneChangeOption.StayInOnlineScene;
        }

        protected virtual void OnServerReconnectPlayer(NetworkConnection newConnection, GameObject oldPlayer, int oldConnectionId, short playerControllerId, NetworkReader extraMessageReader)
        {
            NetworkServer.ReplacePlayerForConnection(newConnection, oldPlayer, playerControllerId);
        }

        protected virtual void OnAuthorityUpdated(GameObject go, int connectionId, bool authorityState)
        {
        }
    }
}
