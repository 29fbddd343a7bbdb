// UNET stand-in: the manager that starts the server, the host's own client or an external client, and calls back.
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Starts and stops the networking and routes the connection events to its virtual callbacks. StartHost runs the
    /// server and a client joined to it in process; UseExternalClient takes a client a custom transport made.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        private ConnectionConfig config;

        public static NetworkManager singleton { get; private set; }

        public NetworkClient client { get; private set; }
        public int networkPort { get; set; } = 7777;
        public int maxConnections { get; set; } = 4;
        /// <summary>
        /// Never read in this stub, unlike Unity, whose StartServer and StartClient set
        /// Application.runInBackground from it.
        /// </summary>
        public bool runInBackground { get; set; } = true;
        public bool autoCreatePlayer { get; set; } = true;
        public GameObject playerPrefab { get; set; }
        public NetworkMigrationManager migrationManager { get; set; }
        public MatchInfo matchInfo { get; set; }
        public NetworkMatch matchMaker { get; set; }

        public ConnectionConfig connectionConfig
        {
            get
            {
                if (config == null)
                {
                    config = new ConnectionConfig();
                }
                return config;
            }
        }

        /// <summary>Player objects of every connection.</summary>
        public int numPlayers
        {
            get
            {
                int count = 0;
                foreach (NetworkConnection conn in NetworkServer.connections)
                {
                    if (conn != null)
                    {
                        count += conn.playerControllers.FindAll(p => p.IsValid).Count;
                    }
                }
                return count;
            }
        }

        /// <summary>The manager becomes the singleton when it wakes (the engine's Awake).</summary>
        internal override void Activate()
        {
            if (!m_Awoken)
            {
                singleton = this;
            }
            base.Activate();
        }

        public bool IsClientConnected()
        {
            return client != null && client.isConnected;
        }

        public virtual bool StartServer()
        {
            NetworkServer.Configure(connectionConfig, maxConnections);
            NetworkServer.Listen(networkPort);
            NetworkServer.RegisterHandler(MsgType.Connect, msg => OnServerConnectMessage(msg.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, msg => OnServerDisconnectMessage(msg.conn));
            NetworkServer.RegisterHandler(MsgType.Ready, msg => OnServerReady(msg.conn));
            NetworkServer.RegisterHandler(MsgType.AddPlayer, OnServerAddPlayerMessage);
            NetworkServer.RegisterHandler(MsgType.RemovePlayer, OnServerRemovePlayerMessage);
            OnStartServer();
            return true;
        }

        /// <summary>The server, then its own client joined in process; the client hears it connected on the next update.</summary>
        public virtual NetworkClient StartHost()
        {
            OnStartHost();
            if (!StartServer())
            {
                return null;
            }
            NetworkClient localClient = new NetworkClient();
            LocalConnection toServer = NetworkServer.AddLocalClient(localClient);
            localClient.Use(toServer);
            toServer.Post(() => toServer.InvokeHandlerNoData(MsgType.Connect));
            UseClient(localClient);
            OnStartClient(localClient);
            return localClient;
        }

        /// <summary>Takes a client made around an open connection (a custom transport's), or stops the client for null.</summary>
        public void UseExternalClient(NetworkClient externalClient)
        {
            if (externalClient == null)
            {
                StopClient();
                return;
            }
            UseClient(externalClient);
            OnStartClient(externalClient);
        }

        private void UseClient(NetworkClient newClient)
        {
            client = newClient;
            newClient.RegisterHandler(MsgType.Connect, msg => OnClientConnect(msg.conn));
            newClient.RegisterHandler(MsgType.Disconnect, OnClientDisconnectMessage);
            if (migrationManager != null)
            {
                migrationManager.Initialize(newClient, matchInfo);
            }
        }

        public void StopHost()
        {
            OnStopHost();
            StopServer();
            StopClient();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            OnStopServer();
            NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            OnStopClient();
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            ClientScene.DestroyAllClientObjects();
        }

        private void OnServerConnectMessage(NetworkConnection conn)
        {
            if (migrationManager != null)
            {
                migrationManager.SendPeerInfo();
            }
            OnServerConnect(conn);
        }

        private void OnServerDisconnectMessage(NetworkConnection conn)
        {
            OnServerDisconnect(conn);
            if (migrationManager != null)
            {
                migrationManager.SendPeerInfo();
            }
        }

        private void OnServerAddPlayerMessage(NetworkMessage netMsg)
        {
            AddPlayerMessage msg = netMsg.ReadMessage<AddPlayerMessage>();
            OnServerAddPlayer(netMsg.conn, msg.playerControllerId);
            if (migrationManager != null)
            {
                migrationManager.SendPeerInfo();
            }
        }

        private void OnServerRemovePlayerMessage(NetworkMessage netMsg)
        {
            short playerControllerId = netMsg.reader.ReadInt16();
            PlayerController player = netMsg.conn.GetPlayerController(playerControllerId);
            if (player != null)
            {
                OnServerRemovePlayer(netMsg.conn, player);
                netMsg.conn.playerControllers.Remove(player);
            }
        }

        private void OnClientDisconnectMessage(NetworkMessage netMsg)
        {
            if (migrationManager != null && migrationManager.LostHostOnClient(netMsg.conn))
            {
                return;
            }
            OnClientDisconnect(netMsg.conn);
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
        }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            // Always spawns at the origin, unlike Unity, which uses a NetworkStartPosition when
            // the scene has one.
            GameObject player = (GameObject)Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
        {
            if (player.gameObject != null)
            {
                NetworkServer.Destroy(player.gameObject);
            }
        }

        public virtual void OnServerError(NetworkConnection conn, int errorCode)
        {
        }

        /// <summary>The client tells the server it is ready and, unless turned off, asks for its player.</summary>
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (autoCreatePlayer)
            {
                ClientScene.AddPlayer(0);
            }
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
        }

        public virtual void OnClientError(NetworkConnection conn, int errorCode)
        {
        }

        public virtual void OnStartHost()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient(NetworkClient client)
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStopClient()
        {
        }

        public virtual void OnStopHost()
        {
        }

        /// <summary>The engine's matchmaking answers; there is none here, so the match is only kept.</summary>
        public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            // A successful create only keeps the match, unlike Unity, which then starts the host
            // with it.
            if (success)
            {
                this.matchInfo = matchInfo;
            }
        }

        public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            // A successful join only keeps the match, unlike Unity, which then starts the client
            // with it.
            if (success)
            {
                this.matchInfo = matchInfo;
            }
        }
    }
}
