// UNET stand-in: the client side: its connection, handlers, and the in-process network update.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A client: the connection to the server and the handlers for what the server sends. Made by the manager for the
    /// host's own client, or by a custom transport around a connection it already holds.
    /// </summary>
    public class NetworkClient
    {
        private static readonly List<NetworkClient> clients = new List<NetworkClient>();
        private readonly Dictionary<short, NetworkMessageDelegate> messageHandlers = new Dictionary<short, NetworkMessageDelegate>();
        private NetworkConnection conn;
        private bool connected;

        public static bool active { get; private set; }

        public NetworkConnection connection { get { return conn; } }
        public Dictionary<short, NetworkMessageDelegate> handlers { get { return messageHandlers; } }
        public bool isConnected { get { return connected; } }

        public NetworkClient()
        {
            clients.Add(this);
        }

        /// <summary>A client over a connection that is already open (a custom transport's).</summary>
        public NetworkClient(NetworkConnection conn)
            : this()
        {
            Use(conn);
        }

        internal void Use(NetworkConnection connection)
        {
            active = true;
            conn = connection;
            connected = true;
            conn.SetHandlers(messageHandlers);
            ClientScene.RegisterSystemHandlers(this);
            NetworkUpdater.Ensure();
        }

        /// <summary>The stand-in makes no connections of its own, so the class is not used.</summary>
        public void SetNetworkConnectionClass<T>() where T : NetworkConnection
        {
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            messageHandlers[msgType] = handler;
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, 0);
        }

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (conn == null || !connected)
            {
                Debug.LogError("NetworkClient SendByChannel when not connected to a server");
                return false;
            }
            return conn.SendByChannel(msgType, msg, channelId);
        }

        /// <summary>Round trip to the server in milliseconds, as the transport measures it.</summary>
        public int GetRTT()
        {
            if (conn == null)
            {
                return 0;
            }
            byte error;
            return NetworkTransport.GetCurrentRTT(conn.hostId, conn.connectionId, out error);
        }

        public void Disconnect()
        {
            connected = false;
            ClientScene.HandleClientDisconnect(conn);
            if (conn is LocalConnection)
            {
                NetworkServer.RemoveLocalClient();
            }
            else if (conn != null)
            {
                conn.Disconnect();
                conn.Dispose();
                conn = null;
            }
        }

        public void Shutdown()
        {
            clients.Remove(this);
            if (clients.Count == 0)
            {
                active = false;
            }
        }

        public static void ShutdownAll()
        {
            while (clients.Count > 0)
            {
                clients[0].Shutdown();
            }
            active = false;
            ClientScene.Shutdown();
        }

        /// <summary>Delivers what the host's server sent its own client since the last update.</summary>
        internal static void UpdateClients()
        {
            foreach (NetworkClient client in clients.ToArray())
            {
                LocalConnection local = client.conn as LocalConnection;
                if (local != null && client.connected)
                {
                    local.Pump();
                }
            }
        }
    }

    /// <summary>Runs the network update once a frame (server SyncVar updates, then the host client's inbox).</summary>
    internal sealed class NetworkUpdater : MonoBehaviour
    {
        private static NetworkUpdater instance;

        internal static void Ensure()
        {
            if (instance != null)
            {
                return;
            }
            GameObject go = new GameObject("NetworkUpdater");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<NetworkUpdater>();
            instance.StartCoroutine(Run());
        }

        private static IEnumerator Run()
        {
            while (true)
            {
                yield return null;
                if (NetworkServer.active)
                {
                    NetworkServer.Update();
                }
                NetworkClient.UpdateClients();
            }
        }
    }
}
