/*
 * Runs a networked session of up to maxPlayers numbered slots on top of Unity's NetworkManager: it
 * admits or turns away connections depending on session state and capacity, gives each joining
 * player a free slot, and tracks ready flags that decide whether the server may start a game.
 * Server-side callbacks register handlers for ready, lobby-ready, voice and heartbeat messages and
 * spawn one server behaviour object; client-side callbacks register handlers for start-game,
 * end-game, voice, heartbeat and session-info messages. Host migration promotes the local peer in
 * BecameHost, and EndHostMigration later destroys the players of peers that never came back. Voice
 * data raised by the ISession is forwarded over VoiceChannel according to the open-mic or
 * push-to-talk setting, and Update pumps the session and sends a heartbeat every
 * KEEPALIVE_INTERVAL seconds. The slots array, sessionState, isHost and isStarted are shared by
 * nearly every method.
 */
using Config;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Network.Transport;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;

public class MilkNetworkManager : NetworkManager
{
    /// <summary>
    /// Sizes the slots array when OnStartServer or OnStartClient first creates it, and bounds the
    /// scan in FindSlot; changing it later does not resize an existing array.
    /// </summary>
    public int maxPlayers = 4;
    /// <summary>
    /// CheckReadyToBegin reports not ready while fewer slots than this are occupied; zero or a
    /// negative value turns the check off.
    /// </summary>
    public int minPlayers = 1;

    /// <summary>
    /// Holds players in the order AddPlayer received them and backs GetPlayerFromIndex; only
    /// AddPlayer and RemovePlayer keep it in step with slots, while OnServerAddPlayer,
    /// PlayerLeaving and OnServerDisconnect write only slots.
    /// </summary>
    private List<MilkNetworkPlayerBehaviour> playerList = new List<MilkNetworkPlayerBehaviour>();

    /// <summary>
    /// On the server, StartGame and EndGame switch this between Playing and Lobby; on clients the
    /// start/end game handlers and OnSessionInfoReceived set it; the join checks read it.
    /// </summary>
    private SessionState sessionState;
    public SessionState SessionState { get { return sessionState; } }
    /// <summary>
    /// Time.realtimeSinceStartup of the last state change made by Start, StartGame, EndGame or the
    /// client game handlers; OnSessionInfoReceived leaves it untouched.
    /// </summary>
    private float sessionStateTime;
    public float SessionStateTime { get { return sessionStateTime; } }

    /// <summary>
    /// These channel indices are handed to SendByChannel calls, so they must match channels
    /// configured in the manager's connection config; heartbeats use the unreliable one and voice
    /// uses the voice one.
    /// </summary>
    public const int UnreliableChannel = 1;
    public const int VoiceChannel = 2;
    /// <summary>
    /// Bind id passed to GetBinds when the push-to-talk input group is built.
    /// </summary>
    public const int VoiceInput = 18;

    /// <summary>
    /// In seconds, compared against Time.realtimeSinceStartup in Update.
    /// </summary>
    public const float KEEPALIVE_INTERVAL = 25f;

    /// <summary>
    /// Reset in OnServerReady, OnClientConnect and after each heartbeat, so the first heartbeat
    /// comes one full interval after connecting.
    /// </summary>
    private float lastKeepAlive;

    /// <summary>
    /// Hides the base singleton; the as cast yields null when the base singleton is some other
    /// NetworkManager type.
    /// </summary>
    public static new MilkNetworkManager singleton { get { return NetworkManager.singleton as MilkNetworkManager; } }

    /// <summary>
    /// Read by OnServerConnect, _OnServerReady and OnServerAddPlayer to turn away joiners during
    /// Playing, by StartGame to decide whether to stop listening, and copied to the session in
    /// OnStartServer.
    /// </summary>
    public bool AllowJoinInProgress = false;     //Per game mode setting

    public GameObject ServerObjectPrefab;       //the server object that handles things server-side
    private MilkNetworkServerBehaviour serverBehaviour;

    /// <summary>
    /// When this peer is already host with a local player the host slot is pushed to the behaviour
    /// at once; otherwise it is left for BecameHost to set.
    /// </summary>
    public void SetServerBehaviour(MilkNetworkServerBehaviour go)
    {
        serverBehaviour = go;
        if (isHost && localPlayer != null)
        {
            go.SetHostSlot(localPlayer.slot);
        }
    }

    public MilkNetworkServerBehaviour ServerBehaviour { get { return serverBehaviour; } }

    /// <summary>
    /// Indexed by each player's slot byte, with null marking a free slot; allocated once and never
    /// reallocated, so every method that indexes it assumes a server or client start has already
    /// run.
    /// </summary>
    private MilkNetworkPlayerBehaviour[] slots;

    public MilkNetworkPlayerBehaviour[] Slots { get { return slots; } }

    public List<MilkNetworkPlayerBehaviour> PlayerList { get { return playerList; } }

    /// <summary>
    /// The duplicate test is against playerList, so a player already listed is not written into
    /// slots again; player.slot must be below the array length.
    /// </summary>
    public void AddPlayer(MilkNetworkPlayerBehaviour player)
    {
        if (!playerList.Contains(player))
        {
            playerList.Add(player);
            slots[player.slot] = player;
        }
    }

    /// <summary>
    /// Frees the slot by the player's slot number whether or not the player was in the list.
    /// </summary>
    public void RemovePlayer(MilkNetworkPlayerBehaviour player)
    {
        playerList.Remove(player);
        slots[player.slot] = null;
    }

    private MilkNetworkPlayerBehaviour localPlayer;

    public MilkNetworkPlayerBehaviour LocalPlayer { get { return localPlayer; } }

    /// <summary>
    /// Returns byte.MaxValue when there is no local player, the same sentinel FindSlot uses for no
    /// free slot; GetPlayerFromSlot maps it to null.
    /// </summary>
    public byte LocalSlot { get { return (localPlayer != null) ? localPlayer.slot : byte.MaxValue; } }

    //==================================================
    private ISession session;

    public ISession Session { get { return session; } }

    /// <summary>
    /// A second session whose SessionProperties entries 4 and 1 are written by StartGame and
    /// EndGame; no event handlers are attached to it.
    /// </summary>
    private ISession invisibleSession;

    public ISession InvisibleSession { get { return invisibleSession; } }

    /// <summary>
    /// Only the main session gets handlers: OnVoiceAvailable is removed again in _Shutdown and
    /// OnLeaveSession in ClearSession or when the session raises OnLeave.
    /// </summary>
    public void SetSession(ISession session, ISession invisibleSession = null)
    {
        this.session = session;
        this.invisibleSession = invisibleSession;
        if (session != null)
        {
            session.OnVoiceAvailable += OnVoiceAvailable;
            session.OnLeave += OnLeaveSession;
        }
    }

    /// <summary>
    /// Detaches only OnLeave and does not ask either session to leave; the voice handler stays
    /// attached until _Shutdown.
    /// </summary>
    public void ClearSession()
    {
        if (session != null)
            session.OnLeave -= OnLeaveSession;
        session = null;
        invisibleSession = null;
    }

    /// <summary>
    /// Detaches from whichever session raised the event, but clears the field and raises
    /// OnSessionLeft only when it is the current main session; invisibleSession is not cleared
    /// here.
    /// </summary>
    private void OnLeaveSession(ISession session)
    {
        if (session != null)
        {
            session.OnLeave -= OnLeaveSession;
        }
        if (session == this.session)
        {
            this.session = null;
            if (OnSessionLeft != null)
                OnSessionLeft(this);
        }
    }

    /// <summary>
    /// Only requests leaving; this.session is cleared later, when the session raises OnLeave into
    /// OnLeaveSession.
    /// </summary>
    public void LeaveSession()
    {
        if (session != null)
            session.Leave();
        if (invisibleSession != null)
            invisibleSession.Leave();
    }

    //==================================================

    private bool readyToBegin = false;
    public bool ReadyToBegin { get { return readyToBegin; } }

    private bool isHost = false;
    public bool IsHost { get { return isHost; } }

    private bool isDedicated = false;
    public bool IsDedicated { get { return isDedicated; } }

    private bool isStarted = false;
    public bool IsStarted { get { return isStarted; } }

    #region migration
    /// <summary>
    /// Set from BecameHost until EndHostMigration, or from BeginMigratingToNewHost until
    /// MigratedHost; OnServerConnect reads it to let returning peers back in during Playing.
    /// </summary>
    private bool migratingHosts = false;

    public bool MigratingHost { get { return migratingHosts; } }

    /// <summary>
    /// Copied from the peers given to BecameHost; OnServerConnect matches incoming addresses
    /// against it.
    /// </summary>
    private List<PeerInfoMessage> migrationPeers;

    /// <summary>
    /// The hostId is set to -1 before base handling, the same marker used by Kicked, KickPlayer and
    /// PlayerLeaving, which makes GetRTT return 0 for this connection.
    /// </summary>
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        Debug.Log("OnClientDisconnect: " + ((conn != null) ? conn.lastError : 0));
        conn.hostId = -1;
        base.OnClientDisconnect(conn);

        if (Client_OnDisconnected != null)
            Client_OnDisconnected(conn, conn != null ? (int)conn.lastError : 0);
    }

    /// <summary>
    /// Promotes the local peer to host: server start-up runs first so the handlers and slots exist,
    /// subscribers then get the ready and connected events with a null connection, and
    /// serverBehaviour must already be set because its host slot is rewritten to the local slot.
    /// </summary>
    public void BecameHost(int oldConnectionId, PeerInfoMessage[] peers)
    {
        migrationPeers = new List<PeerInfoMessage>(peers);

        migratingHosts = true;

        OnStartServer();

        if (Server_OnServerReady != null)
            Server_OnServerReady(null);

        if (Client_OnConnected != null)
            Client_OnConnected(null);

        isHost = true;

        MilkNetworkPlayerBehaviour oldhost = GetPlayerFromSlot(serverBehaviour.HostSlot);

        serverBehaviour.SetHostSlot(LocalSlot);

        var local = localPlayer;
        // Rebinds the local player's existing object to the first local server connection instead
        // of spawning a new player.
        NetworkServer.ReplacePlayerForConnection(NetworkServer.localConnections[0], local.gameObject, local.playerControllerId);

        //Allow migration for the duration of the ConnectTimeout, because migration only checks for
        //existing connections when they've timed out because we don't know when the server
        //will be ready to receive again

        float delay = (connectionConfig.ConnectTimeout * 0.001f) + 5f;
        // With a ConnectTimeout of 2000 ms the delay is 2 + 5 = 7 seconds before EndHostMigration
        // runs.
        StartCoroutine(Lorrevia.Utils.Coroutines.DelayTask(delay, EndHostMigration, true));

        Debug.Log("Host Migrated (We're the new host)");
        if (OnHostMigration != null)
            OnHostMigration(true);
    }

    /// <summary>
    /// Returns early with no session and then leaves migratingHosts set; otherwise every occupied
    /// slot except the local one whose player has no client connection is treated as a peer that
    /// never reconnected, its observers are rebuilt and its object is destroyed on all clients.
    /// </summary>
    private void EndHostMigration()
    {
        if (session == null)
            return;
        for (int i = 0; i < slots.Length; ++i)
        {
            if (i == LocalSlot)
                continue;

            if (slots[i] == null)
                continue;

            if (slots[i].connectionToClient == null)
            {
                slots[i].GetComponent<NetworkIdentity>().RebuildObservers(true);
                NetworkServer.Destroy(slots[i].gameObject);
            }
        }
        migratingHosts = false;
    }

    /// <summary>
    /// Client-side counterpart: marks that another peer is taking over as host until MigratedHost
    /// is called.
    /// </summary>
    public void BeginMigratingToNewHost()
    {
        migratingHosts = true;
    }

    public void MigratedHost()
    {
        migratingHosts = false;

        Debug.Log("Host Migrated (We're not the new host)");

        if (OnHostMigration != null)
            OnHostMigration(false);
    }

    #endregion

    #region events
    /// <summary>
    /// The client events get the raw network message for reading the payload, while the server
    /// events below get the message object that was sent and are raised only when isDedicated is
    /// set.
    /// </summary>
    public event System.Action<NetworkMessage> OnStartGame;
    public event System.Action<MessageBase> OnServerStartGame;

    public event System.Action<NetworkMessage> OnEndGame;
    public event System.Action<MessageBase> OnServerEndGame;

    /// <summary>
    /// Also raised with a null connection from BecameHost.
    /// </summary>
    public event System.Action<NetworkConnection> Client_OnConnected;
    public event System.Action<NetworkClient> Client_OnStartClient;
    public event System.Action<NetworkConnection, int> Client_OnDisconnected;
    public event System.Action<bool, MatchInfo> Match_OnMatchCreated;
    public event System.Action<NetworkConnection, int> Client_OnError;
    public event System.Action<NetworkConnection> Server_OnServerReady;

    public event System.Action<MilkNetworkPlayerBehaviour> OnPlayerDisconnected;

    public event System.Action<MilkNetworkPlayerBehaviour> OnPlayerConnected;
    public event System.Action<MilkNetworkPlayerBehaviour, IGamer> OnPlayerGamerInfoReceived;

    public event System.Action<MilkNetworkManager> OnShutdown;
    public event System.Action<MilkNetworkManager> OnSessionLeft;
    public event System.Action<bool> OnHostMigration;

    #endregion

    /// <summary>
    /// runInBackground keeps the player loop, and so the network updates, running while the
    /// application is unfocused; OnSettingsChanged loads the voice mode and builds the push-to-talk
    /// input before any voice data arrives.
    /// </summary>
    public void Start()
    {
        runInBackground = true;
        OnSettingsChanged();
        sessionStateTime = Time.realtimeSinceStartup;
    }

    public void SetLocalPlayer(MilkNetworkPlayerBehaviour player) { localPlayer = player; }

    public void InitVoice()
    {
        if (session != null)
            session.InitVoice();
    }

    /// <summary>
    /// Does not call the base method, so after a match is created the only follow-up is whatever
    /// Match_OnMatchCreated subscribers do.
    /// </summary>
    public override void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
    {
        if (success)
        {
            Debug.Log("Match info received: " + matchInfo.networkId + " - " + extendedInfo);
        }
        else
        {
            Debug.LogError("Could not set match: " + extendedInfo);
        }

        if (Match_OnMatchCreated != null)
            Match_OnMatchCreated(success, matchInfo);
    }

    public override void OnMatchJoined(bool success, string extendedInfo, MatchInfo info)
    {
        base.OnMatchJoined(success, extendedInfo, info);
    }

    /// <summary>
    /// Only logs and raises the event; entering the player into slots and the list goes through
    /// AddPlayer.
    /// </summary>
    public void PlayerConnected(MilkNetworkPlayerBehaviour player)
    {
        Debug.Log("Player connected: " + player.slot + " " + player.playerControllerId);

        if (OnPlayerConnected != null)
            OnPlayerConnected(player);
    }

    /// <summary>
    /// Only the presence of the UniqueId key matters, not its bool value, and a null dictionary
    /// bans no one; the kick is deferred one frame, so OnPlayerGamerInfoReceived is still raised
    /// for a banned player.
    /// </summary>
    public void PlayerGamerInfoReceived(MilkNetworkPlayerBehaviour player, IGamer gamer)
    {
        if (bannedPlayers != null && bannedPlayers.ContainsKey(gamer.UniqueId))
        {
            Debug.Log("Kicking banned player " + gamer.UniqueId);
            StartCoroutine(Coroutines.DelayOneFrame(() =>
            {
                this.KickPlayer(player.slot);
            }, false));
        }

        if (OnPlayerGamerInfoReceived != null)
            OnPlayerGamerInfoReceived(player, gamer);
    }

    /// <summary>
    /// Server teardown for a departing player, in order: free the slot, destroy its objects, mark
    /// the connection's hostId, drop it from the session transport and the server, then recompute
    /// readiness; the session must be set.
    /// </summary>
    public void PlayerLeaving(MilkNetworkPlayerBehaviour player)
    {
        if (player.connectionToClient != null)
        {
            Debug.Log("Player Leaving - IP:" + player.connectionToClient.address + " - Id:" + player.connectionToClient.connectionId);
        }

        slots[player.slot] = null;

        NetworkServer.DestroyPlayersForConnection(player.connectionToClient);
        player.connectionToClient.hostId = -1;
        session.Transport.RemoveConnection(player.connectionToClient);
        NetworkServer.RemoveExternalConnection(player.connectionToClient.connectionId);
        UpdateReadyToBegin();
    }

    /// <summary>
    /// Ignored until a server or client start has set isStarted, so early disconnects leave the
    /// slots and list unchanged.
    /// </summary>
    public void PlayerDisconnected(MilkNetworkPlayerBehaviour player)
    {
        if (!isStarted)
            return;

        RemovePlayer(player);

        Debug.Log("Player disconnected: " + player.slot + " " + player.playerControllerId);

        if (OnPlayerDisconnected != null)
            OnPlayerDisconnected(player);

        UpdateReadyToBegin();
    }

    //We have no lobby scene, set server ready to true when server is ready
    public override void OnServerReady(NetworkConnection conn)
    {
        Debug.Log("OnServerReady: " + conn.connectionId);
        base.OnServerReady(conn);
        // Restarts the heartbeat timer once a connection is ready.
        lastKeepAlive = Time.realtimeSinceStartup;
        if (Server_OnServerReady != null)
            Server_OnServerReady(conn);

        //Spawn the server behaviour object (no player prefab)
        CheckServerBehaviour();
    }

    /// <summary>
    /// Spawns at most one server object: OnServerReady and the end-of-frame call queued by
    /// OnStartServer both come here, and whichever runs first creates it; nothing is spawned if
    /// SetServerBehaviour already supplied one. The prefab must carry a MilkNetworkServerBehaviour.
    /// </summary>
    private void CheckServerBehaviour()
    {
        if (serverBehaviour == null)
        {
            //Spawn the server behaviour object (no player prefab)
            GameObject server = UnityEngine.Object.Instantiate(ServerObjectPrefab);
            serverBehaviour = server.GetComponent<MilkNetworkServerBehaviour>();
            NetworkServer.Spawn(server);
        }
    }

    public override void OnStartHost()
    {
        base.OnStartHost();
    }

    /// <summary>
    /// Also run by BecameHost during migration; isHost is set before base start-up.
    /// </summary>
    public override void OnStartServer()
    {
        isHost = true;
        Debug.Log("OnStartServer");
        base.OnStartServer();

        if (slots == null)
            slots = new MilkNetworkPlayerBehaviour[maxPlayers];

        //Create the server behaviour object as a prefab
        ClientScene.RegisterPrefab(ServerObjectPrefab);

        //Add this custom message so we can do everything we wish before creating a player

        NetworkServer.RegisterHandler(MsgType.LobbyReadyToBegin, OnServerReadyToBeginMessage);

        // Replaces the default ready handler so _OnServerReady can refuse in-progress or full
        // joins before a connection is marked ready.
        NetworkServer.RegisterHandler(MsgType.Ready, _OnServerReady);

        NetworkServer.RegisterHandler(VoiceMsg, OnServerVoiceReceived);

        NetworkServer.RegisterHandler(HeartbeatMsg, OnKeepAliveReceived);

        if (session != null)
        {
            session.AllowJoinInProgress = AllowJoinInProgress;
        }

        isStarted = true;
        UpdateReadyToBegin();

        // Deferred to the end of the frame so the server has finished starting before the server
        // object is spawned.
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(CheckServerBehaviour));
    }

    /// <summary>
    /// Refusal here is only a return: the connection stays open but is never marked ready. With
    /// maxPlayers 4 and numPlayers 4, the ready message is dropped.
    /// </summary>
    private void _OnServerReady(NetworkMessage netMsg)
    {
        if (LogFilter.logDebug)
            Debug.Log("Custom handler for ready message from " + netMsg.conn);

        //Check if game has started already. Disallow join in progress
        if (!AllowJoinInProgress && sessionState == SessionState.Playing)
        {
            Debug.Log("Game already in progress, kicking player");
            return;
        }

        if (numPlayers >= maxPlayers)
        {
            Debug.Log("Game full, kicking player");
            return;
        }

        OnServerReady(netMsg.conn);
    }

    /// <summary>
    /// The migration manager is cast directly, so any assigned manager of another type throws
    /// InvalidCastException; the server object prefab is registered so clients can instantiate it
    /// when the server spawns it.
    /// </summary>
    public override void OnStartClient(NetworkClient client)
    {
        Debug.Log("OnStartClient");
        base.OnStartClient(client);

        client.RegisterHandler(MsgType.LobbyReadyToBegin, OnClientReadyToBegin);

        client.RegisterHandler(StartGameMsg, OnClientStartGame);
        client.RegisterHandler(EndGameMsg, OnClientEndGame);

        client.RegisterHandler(VoiceMsg, OnClientVoiceReceived);
        client.RegisterHandler(HeartbeatMsg, OnKeepAliveReceived);

        client.RegisterHandler(SessionInfoMsg, OnSessionInfoReceived);

        if (migrationManager != null)
            ((MilkMigrationManager)migrationManager).ClientStarted(client);
        ClientScene.RegisterPrefab(ServerObjectPrefab);

        if (slots == null)
            slots = new MilkNetworkPlayerBehaviour[maxPlayers];
        isStarted = true;

        if (Client_OnStartClient != null)
            Client_OnStartClient(client);
    }

    /// <summary>
    /// The in-progress and full checks only return, whereas a missing slot disconnects the
    /// connection. The slot is written to the player before AddPlayerForConnection so it is set
    /// when the object spawns; with slots [A, null, B, null] FindSlot returns 1.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {

        Debug.Log("OnServerAddPlayer: " + playerControllerId + " " + conn.address + " " + conn.connectionId);

        //Check if game has started already. Disallow join in progress
        if (!AllowJoinInProgress && sessionState == SessionState.Playing)
        {
            Debug.Log("Game already in progress, kicking player");
            return;
        }

        if (numPlayers >= maxPlayers)
        {
            Debug.Log("Game full, kicking player");
            return;
        }

        byte slot = FindSlot();
        if (slot == byte.MaxValue)
        {
            if (LogFilter.logWarn) { Debug.LogWarning("NetworkLobbyManager no space for more players"); }
            conn.Disconnect();
            return;
        }

        Debug.Log("Assigning slot " + slot);

        GameObject obj = (GameObject)UnityEngine.Object.Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
        var player = obj.GetComponent<MilkNetworkPlayerBehaviour>();
        player.slot = slot;

        slots[slot] = player;
        NetworkServer.AddPlayerForConnection(conn, obj, playerControllerId);

        UpdateReadyToBegin();
    }

    /// <summary>
    /// Removing any player clears every remaining player's ready flag and tells ready connections
    /// each slot is unready, so everyone has to ready up again; the one static message is rewritten
    /// and sent once per occupied slot.
    /// </summary>
    public override void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
    {
        short playerControllerId = player.playerControllerId;
        byte slot = player.gameObject.GetComponent<MilkNetworkPlayerBehaviour>().slot;
        slots[slot] = null;

        base.OnServerRemovePlayer(conn, player);

        ///try unready the rest of the lobby players, if this was
        /// a previously-ready player
        foreach (MilkNetworkPlayerBehaviour p in slots)
        {
            if (p != null)
            {
                p.GetComponent<MilkNetworkPlayerBehaviour>().readyToBegin = false;
                s_LobbyReadyToBeginMessage.slotId = p.slot;
                s_LobbyReadyToBeginMessage.readyState = false;
                NetworkServer.SendToReady(null, MsgType.LobbyReadyToBegin, s_LobbyReadyToBeginMessage);
            }
        }

        UpdateReadyToBegin();
    }

    /// <summary>
    /// Waits for the end of the frame before disconnecting so the client has finished removing its
    /// network prefabs.
    /// </summary>
    IEnumerator RejectConnection(NetworkConnection conn)
    {
        //Wait until end of frame, to make sure the client has removed network prefabs
        yield return new WaitForEndOfFrame();
        Debug.Log("Rejecting connection " + conn.connectionId);
        conn.Disconnect();
    }

    /// <summary>
    /// Keys are gamer UniqueIds; the caller's dictionary is stored by reference, so later changes
    /// to it take effect here.
    /// </summary>
    private Dictionary<string, bool> bannedPlayers;

    public void SetBannedPlayers(Dictionary<string, bool> bannedPlayers)
    {
        this.bannedPlayers = bannedPlayers;
    }

    public override void OnServerConnect(NetworkConnection conn)
    {
        // Registered again on each connection, overwriting the previous registration with the same
        // handler.
        NetworkServer.RegisterHandler(MsgType.Ready, _OnServerReady);

        //Player connected on LAN, set send delay to 0
        conn.SetMaxDelay(0f);

        //Check if game has started already. Disallow join in progress
        if (!AllowJoinInProgress && sessionState == SessionState.Playing)
        {
            // Here true means reject; it becomes false only when the address matches a migration
            // peer that is neither this peer nor the old host.
            bool found = true;
            //if we're migrating, allow them in. It's not actually starting a "new" game, only migrating
            if (MigratingHost && migrationManager != null && migrationPeers != null)
            {
                string addy = conn.address;
                // Strips the IPv4-mapped IPv6 prefix so a peer connecting as ::ffff: plus a dotted
                // IPv4 address compares equal to the bare IPv4 stored in the peer list.
                string ipv4 = conn.address.Replace("::ffff:", string.Empty);

                foreach (PeerInfoMessage peer in migrationPeers)
                {
                    if (peer == null)
                        continue;
                    if (peer.isYou)
                        continue;

                    if (peer.isHost)
                        continue;

                    if (peer.address == ipv4)
                    {
                        found = false;
                        break;
                    }
                }
            }
            if (found)
            {
                Debug.Log("Game already in progress, kicking player");
                // The disconnect waits for the end of the frame, but the connection is removed
                // from the transport and the server at once so it no longer counts as connected.
                StartCoroutine(RejectConnection(conn));

                session.Transport.RemoveConnection(conn);
                NetworkServer.RemoveExternalConnection(conn.connectionId);
                return;
            }
        }

        if (numPlayers >= maxPlayers)
        {
            Debug.Log("Game full, kicking player");
            StartCoroutine(RejectConnection(conn));
            session.Transport.RemoveConnection(conn);
            NetworkServer.RemoveExternalConnection(conn.connectionId);
            return;
        }

        Debug.Log("Client connected to server - IP:" + conn.address + " - Id:" + conn.connectionId);

        base.OnServerConnect(conn);

        // During migration the connection that matches the reconnect id gets player controller 0
        // added back.
        if (MigratingHost && conn.connectionId == ClientScene.reconnectId)
        {
            Debug.Log("Adding player");
            ClientScene.AddPlayer(conn, 0);
        }

        UpdateReadyToBegin();

        // Sends the current session state so a new client learns at once whether a game is already
        // running.
        if (conn.isConnected)
        {
            NetworkServer.SendToClient(conn.connectionId, SessionInfoMsg, new SessionInfoMessage(sessionState));
        }
    }

    /// <summary>
    /// Frees every slot whose player belongs to the closed connection, since one connection can own
    /// several slots, and destroys those players on all clients.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        Debug.Log("OnServerDisconnect - IP:" + conn.address + " - Id:" + conn.connectionId);
        bool removePlayers = false;

        base.OnServerDisconnect(conn);

        if (!removePlayers)
        {
            for (int i = 0; i < slots.Length; ++i)
            {
                var player = slots[i];
                if (player == null)
                    continue;
                if (player.connectionToClient == conn)
                {
                    slots[i] = null;
                    NetworkServer.Destroy(player.gameObject);
                }
            }
        }

        UpdateReadyToBegin();

    }

    /// <summary>
    /// Forwards to Client_OnError after base handling; the connection may be null.
    /// </summary>
    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        base.OnClientError(conn, errorCode);

        if (Client_OnError != null)
            Client_OnError(conn, errorCode);

        Debug.Log("OnClientError: " + ((conn != null) ? conn.connectionId : -1) + " " + errorCode);

    }

    public override void OnServerError(NetworkConnection conn, int errorCode)
    {
        base.OnServerError(conn, errorCode);

        Debug.Log("OnServerError: " + ((conn != null) ? conn.connectionId : -1) + " " + errorCode);
    }

    /// <summary>
    /// Restarts the heartbeat timer so the client's first heartbeat comes one interval after
    /// connecting.
    /// </summary>
    public override void OnClientConnect(NetworkConnection conn)
    {
        Debug.Log("OnClientConnect: " + (conn != null ? conn.connectionId : -1) + " " + (conn != null ? conn.address : string.Empty));

        //We're on LAN, set send delay to 0
        conn.SetMaxDelay(0f);
        lastKeepAlive = Time.realtimeSinceStartup;

        base.OnClientConnect(conn);

        if (Client_OnConnected != null)
            Client_OnConnected(conn);
    }

    /// <summary>
    /// Host only; an empty or out-of-range slot does nothing. The kicked target RPC and the
    /// Disconnect message go out first, and channels are flushed so both leave before the
    /// connection's players and transport entries are torn down.
    /// </summary>
    public void KickPlayer(byte slot)
    {
        if (!isHost)
            return;

        MilkNetworkPlayerBehaviour mnpb = GetPlayerFromSlot(slot);

        if (mnpb != null && mnpb.connectionToClient != null)
        {
            mnpb.CallTargetKicked(mnpb.connectionToClient);
            NetworkServer.SendToClient(mnpb.connectionToClient.connectionId, MsgType.Disconnect, s_emptyMessage);

            mnpb.connectionToClient.FlushChannels();
            NetworkServer.DestroyPlayersForConnection(mnpb.connectionToClient);
            mnpb.connectionToClient.hostId = -1;
            session.Transport.RemoveConnection(mnpb.connectionToClient);
            NetworkServer.RemoveExternalConnection(mnpb.connectionToClient.connectionId);
        }
    }

    /// <summary>
    /// Acts only for the local player's own object; the hostId is cleared before StopClient,
    /// matching the other disconnect paths.
    /// </summary>
    public void Kicked(MilkNetworkPlayerBehaviour mpb)
    {
        if (localPlayer != mpb)
            return;

        Debug.Log("Kicked!");

        client.connection.hostId = -1;

        StopClient();
    }

    /// <summary>
    /// Does nothing on a peer that is not host; the spawned object gets no owner slot.
    /// </summary>
    public void ServerSpawn(GameObject prefab)
    {
        if (!isHost)
            return;

        var go = (GameObject)UnityEngine.Object.Instantiate(prefab);

        NetworkServer.Spawn(go);
    }

    /// <summary>
    /// The owner slot is recorded before Spawn so it is present when the object spawns, while
    /// authority stays with the server; returns null on a peer that is not host.
    /// </summary>
    public GameObject ServerSpawnWithHostAuthority(GameObject prefab, byte ownerSlot)
    {
        if (!isHost)
            return null;

        var go = (GameObject)UnityEngine.Object.Instantiate(prefab);

        MilkNetworkBehaviour mnb = go.GetComponent<MilkNetworkBehaviour>();
        if (mnb != null)
        {
            mnb.OnSetOwner(ownerSlot);
        }

        NetworkServer.Spawn(go);

        return go;
    }

    /// <summary>
    /// Same owner recording, but authority goes to the owner's client connection, so the slot must
    /// hold a player.
    /// </summary>
    public void ServerSpawnWithClientAuthority(GameObject prefab, byte ownerSlot)
    {
        if (!isHost)
            return;

        var go = (GameObject)UnityEngine.Object.Instantiate(prefab);

        MilkNetworkBehaviour mnb = go.GetComponent<MilkNetworkBehaviour>();
        if (mnb != null)
        {
            mnb.OnSetOwner(ownerSlot);
        }

        NetworkServer.SpawnWithClientAuthority(go, GetPlayerFromSlot(ownerSlot).connectionToClient);
    }

    /// <summary>
    /// One instance per occupied slot, in slot order, each owned by that player's connection; a
    /// peer that is not host gets an empty list rather than null.
    /// </summary>
    public List<GameObject> ServerSpawnForAllPlayers(GameObject prefab)
    {
        List<GameObject> r = new List<GameObject>();

        if (!isHost)
            return r;

        foreach (MilkNetworkPlayerBehaviour mpb in slots)
        {
            if (mpb == null)
                continue;
            var go = (GameObject)UnityEngine.Object.Instantiate(prefab);

            MilkNetworkBehaviour mnb = go.GetComponent<MilkNetworkBehaviour>();
            if (mnb != null)
            {
                mnb.OnSetOwner(mpb.slot);
            }

            NetworkServer.SpawnWithClientAuthority(go, mpb.connectionToClient);

            r.Add(go);
        }

        return r;
    }

    public void DestroySpawned(GameObject instance)
    {
        if (!isHost)
            return;

        NetworkServer.Destroy(instance);
    }

    //simply a client, readying up for start. Send out command
    void OnClientReadyToBegin(NetworkMessage netMsg)
    {
        // Reads into the shared static message, so its values are valid only until the next
        // message is read into it.
        netMsg.ReadMessage(s_LobbyReadyToBeginMessage);

        Debug.Log("Player " + s_LobbyReadyToBeginMessage.slotId + " ready to begin: " + s_LobbyReadyToBeginMessage.readyState);

        // Out-of-range slot ids from the server are logged and dropped before slots is indexed.
        if (s_LobbyReadyToBeginMessage.slotId >= slots.Count())
        {
            if (LogFilter.logError) { Debug.LogError("MilkNetworkManager OnClientReadyToBegin invalid lobby slot " + s_LobbyReadyToBeginMessage.slotId); }
            return;
        }

        var player = slots[s_LobbyReadyToBeginMessage.slotId];

        if (player == null || player.gameObject == null)
        {
            // not a player of ours
            if (LogFilter.logError) { Debug.LogError("NetworkLobbyManager OnClientReadyToBegin no player at lobby slot " + s_LobbyReadyToBeginMessage.slotId); }
            return;
        }

        player.readyToBegin = s_LobbyReadyToBeginMessage.readyState;
        UpdateReadyToBegin();
    }
    /// <summary>
    /// Static and reused: this one receives server-side lobby-ready messages, the next one receives
    /// client-side ones and is also reused as the outgoing message in OnServerRemovePlayer.
    /// </summary>
    private static LobbyReadyToBeginMessage s_ReadyToBeginMessage = new LobbyReadyToBeginMessage();
    private static LobbyReadyToBeginMessage s_LobbyReadyToBeginMessage = new LobbyReadyToBeginMessage();
    private static EmptyMessage s_emptyMessage = new EmptyMessage();

    //player is readying up for start from server. Send out command
    void OnServerReadyToBeginMessage(NetworkMessage netMsg)
    {
        // Validates that the slot exists and belongs to the sending connection, so a client can
        // only change its own slots' ready state.
        netMsg.ReadMessage(s_ReadyToBeginMessage);

        Debug.Log("Player " + s_ReadyToBeginMessage.slotId + " ready to begin: " + s_ReadyToBeginMessage.readyState);
        MilkNetworkPlayerBehaviour player = GetPlayerFromSlot(s_ReadyToBeginMessage.slotId);
        if (player == null)
        {
            // not a player of ours
            if (LogFilter.logError) { Debug.LogError("NetworkLobbyManager OnServerReadyToBeginMessage invalid slotId " + s_ReadyToBeginMessage.slotId); }
            return;
        }

        if (player.connectionToClient != netMsg.conn)
        {
            // slot belongs to a different connection
            if (LogFilter.logError) { Debug.LogError("NetworkLobbyManager OnServerReadyToBeginMessage slotId " + s_ReadyToBeginMessage.slotId + " not owned by connection " + netMsg.conn); }
            return;
        }

        player.readyToBegin = s_ReadyToBeginMessage.readyState;

        LobbyReadyToBeginMessage msg = new LobbyReadyToBeginMessage();
        msg.slotId = player.slot;
        msg.readyState = s_ReadyToBeginMessage.readyState;
        // Sends a freshly built message to every ready connection, including the sender, so all
        // clients update the flag through OnClientReadyToBegin.
        NetworkServer.SendToReady(null, MsgType.LobbyReadyToBegin, msg);

        UpdateReadyToBegin();
    }

    /// <summary>
    /// Caches the result read by ReadyToBegin, which StartGame consults unless forced.
    /// </summary>
    void UpdateReadyToBegin()
    {
        readyToBegin = CheckReadyToBegin();
    }

    /// <summary>
    /// With no players, allReady stays true but numUsedSlots is 0, so any minPlayers above zero
    /// refuses. Example: two occupied slots both ready and two non-null server connections give
    /// true; a third connection with no player yet gives 2 != 3 and false. The connection count is
    /// compared only while the server is active, so on a client only the flags and minPlayers
    /// decide.
    /// </summary>
    public bool CheckReadyToBegin()
    {
        bool allReady = true;
        int numUsedSlots = 0;
        // check all players ready
        foreach (var tmpPlayer in slots)
        {
            if (tmpPlayer == null)
                continue;

            if (!tmpPlayer.readyToBegin)
            {
                allReady = false;
            }

            numUsedSlots++;
        }

        int numActiveConnections = 0;
        foreach (var tmpConn in NetworkServer.connections)
        {
            if (tmpConn != null)
            {
                numActiveConnections++;
            }
        }

        if (!allReady)
            return false;

        if (NetworkServer.active && numUsedSlots != numActiveConnections)
        {
            return false;
        }

        if (minPlayers > 0 && numUsedSlots < minPlayers)
            return false;

        return true;
    }

    /// <summary>
    /// Counts the ready players among one connection's valid player controllers.
    /// </summary>
    static int CheckConnectionIsReadyToBegin(NetworkConnection conn)
    {
        int numReady = 0;

        foreach (var playerController in conn.playerControllers)
        {
            if (playerController.IsValid)
            {
                MilkNetworkPlayerBehaviour tmpPlayer = playerController.gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
                if (tmpPlayer.readyToBegin)
                    numReady += 1;
            }
        }
        return numReady;
    }

    /// <summary>
    /// Clears the ready flag on every valid player controller of one connection.
    /// </summary>
    static void ClearReadyToBegin(NetworkConnection conn)
    {
        foreach (var playerController in conn.playerControllers)
        {
            if (playerController.IsValid)
            {
                MilkNetworkPlayerBehaviour tmpPlayer = playerController.gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
                tmpPlayer.readyToBegin = false;
            }
        }
    }

    //==================================================
    #region GameLifecycle

    const short StartGameMsg = MsgType.Highest + 1;             // lobby has started the game
    /// <summary>
    /// Custom message ids sit above MsgType.Highest so they cannot collide with the built-in
    /// message types.
    /// </summary>
    const short EndGameMsg = MsgType.Highest + 2;               // lobby has ended the game
    const short VoiceMsg = MsgType.Highest + 4;
    const short HeartbeatMsg = MsgType.Highest + 5;
    const short SessionInfoMsg = MsgType.Highest + 6;

    /// <summary>
    /// This is called on the server to start the game.
    /// </summary>
    public void StartGame(MessageBase messageToSend, bool forceStart = false)
    {
        // forceStart skips only the ready check; the server still has to be active. Sessions are
        // told after clients are, and when an invisible session exists the main session must also
        // exist because its gamer count is read.
        if (!forceStart && !ReadyToBegin)
            return;

        if (!NetworkServer.active)
            return;

        sessionState = SessionState.Playing;
        sessionStateTime = Time.realtimeSinceStartup;

        NetworkServer.SendToReady(null, StartGameMsg, messageToSend);      //tell all clients in lobby that it's time to start

        if (session != null)
        {
            session.StartGame();
        }
        if (invisibleSession != null)
        {
            invisibleSession.SessionProperties[4] = 1;
            invisibleSession.SessionProperties[1] = session.CurrentGamerCount;
        }

        //prevent more clients from joining
        if (!AllowJoinInProgress)
            NetworkServer.dontListen = true;

        if (isDedicated && OnServerStartGame != null)
        {
            OnServerStartGame(messageToSend);
        }
    }

    /// <summary>
    /// Clears every ready flag and returns to Lobby before broadcasting, so players have to ready
    /// again; listening is always re-enabled, whatever AllowJoinInProgress is.
    /// </summary>
    public void EndGame(MessageBase messageToSend)
    {
        if (!NetworkServer.active)
            return;

        readyToBegin = false;
        // remove ready flag from all players
        foreach (var p in slots)
        {
            if (p == null)
                continue;
            p.readyToBegin = false;
        }

        sessionState = SessionState.Lobby;
        sessionStateTime = Time.realtimeSinceStartup;

        NetworkServer.SendToReady(null, EndGameMsg, messageToSend); //tell the lobby to end the game and return to lobby

        if (session != null)
            session.EndGame();

        if (isDedicated && OnServerEndGame != null)
        {
            OnServerEndGame(messageToSend);
        }

        if (invisibleSession != null)
        {
            invisibleSession.SessionProperties[4] = (int)0;
        }

        //make sure users can join again
        NetworkServer.dontListen = false;
    }

    #endregion

    public override void OnStopHost()
    {
        Debug.Log("OnStopHost");
        base.OnStopHost();
    }

    public override void OnStopServer()
    {
        Debug.Log("OnStopServer");
        base.OnStopServer();
    }

    /// <summary>
    /// The isStarted guard makes OnShutdown fire once per start even if stop callbacks run more
    /// than once.
    /// </summary>
    private void _Shutdown()
    {
        if (isStarted)
        {
            isStarted = false;

            if (OnShutdown != null)
                OnShutdown(this);

            if (session != null)
                session.OnVoiceAvailable -= OnVoiceAvailable;
        }
    }

    /// <summary>
    /// A connected non-host client with a local player sends its leave command, flushes and waits a
    /// frame so the command goes out before StopClient; a host or an unconnected client stops at
    /// once. client must be non-null.
    /// </summary>
    public IEnumerator DoStopClient()
    {
        if (localPlayer != null && !IsHost && IsClientConnected())
        {
            localPlayer.CallCmdLeave();

            client.connection.SetMaxDelay(-1f);
            client.connection.FlushChannels();

            yield return new WaitForEndOfFrame();
        }
        client.connection.hostId = -1;

        StopClient();
    }

    public override void OnStopClient()
    {
        Debug.Log("OnStopClient");
        base.OnStopClient();
        _Shutdown();
    }

    #region GameEvents
    /// <summary>
    /// Client mirror of StartGame: updates the local session state before raising OnStartGame.
    /// </summary>
    void OnClientStartGame(NetworkMessage netMsg)
    {
        Debug.Log("OnClientStartGame");

        sessionState = SessionState.Playing;
        sessionStateTime = Time.realtimeSinceStartup;

        if (OnStartGame != null)
        {
            OnStartGame(netMsg);
        }
    }

    /// <summary>
    /// Client mirror of EndGame: clears ready flags locally so the client's view matches the
    /// server's.
    /// </summary>
    void OnClientEndGame(NetworkMessage netMsg)
    {
        Debug.Log("OnClientEndGame");

        sessionState = SessionState.Lobby;
        sessionStateTime = Time.realtimeSinceStartup;

        readyToBegin = false;
        // remove ready flag from all players
        foreach (var p in slots)
        {
            if (p == null)
                continue;

            p.readyToBegin = false;
        }

        if (OnEndGame != null)
        {
            OnEndGame(netMsg);
        }
    }

    #endregion

    /// <summary>
    /// The slot &gt;= 0 test always holds for a byte; the upper bound turns the LocalSlot sentinel
    /// 255 into null.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetPlayerFromSlot(byte slot)
    {
        if (slot >= 0 && slot < slots.Length)
            return slots[slot];

        return null;
    }

    /// <summary>
    /// Indexes playerList in insertion order, not slot order.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetPlayerFromIndex(int index)
    {
        if (!GameMath.Between(0, playerList.Count - 1, index))
            return null;

        return playerList[index];
    }

    /// <summary>
    /// Linear scans over slots; the first occupied slot that matches wins, and null means no match.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetPlayerFromControllerId(short playerControllerId)
    {
        foreach (MilkNetworkPlayerBehaviour mpb in slots)
        {
            if (mpb == null)
                continue;
            if (mpb.playerControllerId == playerControllerId)
                return mpb;
        }
        return null;
    }

    public MilkNetworkPlayerBehaviour GetPlayerFromConnection(NetworkConnection connection)
    {
        foreach (MilkNetworkPlayerBehaviour mpb in slots)
        {
            if (mpb == null)
                continue;
            if (mpb.connectionToClient == connection)
                return mpb;
        }
        return null;
    }

    public MilkNetworkPlayerBehaviour GetPlayerFromNetworkId(NetworkInstanceId id)
    {
        foreach (MilkNetworkPlayerBehaviour mpb in slots)
        {
            if (mpb == null)
                continue;
            if (mpb.netId == id)
                return mpb;
        }
        return null;
    }

    void OnSessionInfoReceived(NetworkMessage msg)
    {
        Debug.Log("OnSessionInfoReceived");
        // Overwrites the state sent by the server on connect without touching sessionStateTime.
        SessionInfoMessage info = msg.ReadMessage<SessionInfoMessage>();
        sessionState = info.sessionState;
    }

    void OnDestroy()
    {
        Debug.Log("MilkNetworkManager::OnDestroy");
        // Removes the push-to-talk input group from the input manager as the object goes away.
        RemoveVoiceInput();
    }

    #region voice

    /// <summary>
    /// Shared static buffers: one is filled and sent on each local voice capture, the other is read
    /// into for each incoming voice message.
    /// </summary>
    private static VoiceMessage s_sendVoiceMessage = new VoiceMessage();
    private static VoiceMessage s_receiveVoiceMessage = new VoiceMessage();

    /// <summary>
    /// Relays every received voice packet to all connections, the sender included; clients drop
    /// their own voice through the isLocalPlayer check.
    /// </summary>
    void OnServerVoiceReceived(NetworkMessage msg)
    {
        msg.ReadMessage(s_receiveVoiceMessage);

        NetworkServer.SendByChannelToAll(VoiceMsg, s_receiveVoiceMessage, VoiceChannel);
    }

    /// <summary>
    /// Nothing to do: heartbeats exist only to put traffic on the connection.
    /// </summary>
    void OnKeepAliveReceived(NetworkMessage msg)
    {
    }

    /// <summary>
    /// Ignores packets for empty slots and for the local player's own voice.
    /// </summary>
    void OnClientVoiceReceived(NetworkMessage msg)
    {
        msg.ReadMessage(s_receiveVoiceMessage);

        MilkNetworkPlayerBehaviour player = GetPlayerFromSlot(s_receiveVoiceMessage.Slot);

        if (player == null)
            return;

        if (player.isLocalPlayer)
            return;

        player.PlayVoice(s_receiveVoiceMessage.VoiceData, s_receiveVoiceMessage.Length);
    }

    /// <summary>
    /// Stays Disabled, so no voice is sent, until OnSettingsChanged reads the configured value.
    /// </summary>
    private GameConfigSection.VoiceChatSettingsValues voiceSettings = GameConfigSection.VoiceChatSettingsValues.Disabled;

    public GameConfigSection.VoiceChatSettingsValues VoiceSettings { get { return voiceSettings; } }

    private InputGroup voiceInput;
    /// <summary>
    /// Seconds that SendVoice stays on after the push-to-talk button was last seen held.
    /// </summary>
    private const float VoiceInputTime = 1f;
    /// <summary>
    /// Starting at -1 keeps SendVoice off until the first press: at time 0.5 the difference is 1.5,
    /// not below 1.
    /// </summary>
    private float lastVoiceInput = -1f;

    /// <summary>
    /// With no input manager nothing changes; otherwise any old group is removed first and a new
    /// one is built only in push-to-talk mode, with list 0 holding every input bound to VoiceInput
    /// on the main player's controller.
    /// </summary>
    private void CreateVoiceInputGroup()
    {

        if (InputManager.Instance != null)
        {
            if (voiceInput != null)
                InputManager.Instance.RemoveGroup(voiceInput);
            voiceInput = null;

            if (voiceSettings != GameConfigSection.VoiceChatSettingsValues.PushToTalk)
                return;
            voiceInput = InputManager.Instance.CreateInputGroup();

            voiceInput.CreateInputList(0, InputType.Button);        //VoiceInput

            GameController controller = GameControllerManager.Instance.GetPlayerController(GameManager.MainPlayerIndex.Value);

            GameControllerBinds binds = controller.GetBinds(VoiceInput);

            List<IInput> inputs = binds.GetInputs();

            foreach (IInput input in inputs)
            {
                voiceInput.AddInput(0, input);
            }


            InputManager.Instance.AddInputGroup(voiceInput);
        }
    }

    /// <summary>
    /// Removes the group but keeps the reference, which CreateVoiceInputGroup clears when it
    /// rebuilds.
    /// </summary>
    public void RemoveVoiceInput()
    {
        if (InputManager.Instance != null)
        {
            if (voiceInput != null)
                InputManager.Instance.RemoveGroup(voiceInput);
        }
    }

    /// <summary>
    /// Needs calling after the voice setting changes so the push-to-talk input group is rebuilt to
    /// match.
    /// </summary>
    public void OnSettingsChanged()
    {
        voiceSettings = GameConfig.GameConfigSection.VoiceChatSettings;

        CreateVoiceInputGroup();

    }

    /// <summary>
    /// Open mic sends every buffer, push-to-talk only while the button is held at this moment, and
    /// Disabled never; a host sends straight to ready connections while a client sends to the
    /// server, which relays to all.
    /// </summary>
    private void OnVoiceAvailable(byte[] data, uint length)
    {
        bool sendVoice = false;

        if (voiceSettings == GameConfigSection.VoiceChatSettingsValues.OpenMic)
            sendVoice = true;

        if (voiceSettings == GameConfigSection.VoiceChatSettingsValues.PushToTalk)
        {
            if (voiceInput != null && voiceInput.GetButtonValue(0))
                sendVoice = true;
        }

        if (!sendVoice)
            return;        //not enabled, don't even send the data

        if (localPlayer != null)
            localPlayer.SetTalking();

        s_sendVoiceMessage.Slot = LocalSlot;
        s_sendVoiceMessage.VoiceData = data;
        s_sendVoiceMessage.Length = (int)length;

        if (IsHost)
        {
            NetworkServer.SendByChannelToReady(null, VoiceMsg, s_sendVoiceMessage, VoiceChannel);
        }
        else if (client != null && client.isConnected)
        {
            client.SendByChannel(VoiceMsg, s_sendVoiceMessage, VoiceChannel);
        }

    }



    #endregion
    public bool IsOnGameplay { get; set; }
    /// <summary>
    /// Returns the lowest free index, or byte.MaxValue when all maxPlayers slots are taken.
    /// </summary>
    private byte FindSlot()
    {

        for (byte i = 0; i < maxPlayers; ++i)
        {
            if (slots[i] == null)
                return i;
        }

        return byte.MaxValue;
    }
    /// <summary>
    /// Pumps the session once per frame; the push-to-talk block runs only where the platform
    /// reports voice support.
    /// </summary>
    public void Update()
    {
        if (session != null)
            session.Update();

        if (voiceSettings == GameConfigSection.VoiceChatSettingsValues.PushToTalk && NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.Supported)
        {
            if (voiceInput != null && voiceInput.GetButtonValue(0))
                lastVoiceInput = Time.realtimeSinceStartup;
            // Holds sending on briefly after release: a press last seen at 10.0 keeps SendVoice
            // true at 10.6 (0.6 < 1) and false at 11.2.
            NetworkInterface.Instance.SendVoice = (Time.realtimeSinceStartup - lastVoiceInput < VoiceInputTime);
        }
        /* KeepAlive signal, sent periodically so that connections keep receiving data
         during periods of low traffic and don't exceed timeouts */
        if (Time.realtimeSinceStartup - lastKeepAlive > KEEPALIVE_INTERVAL)
        {
            // A host sends to every connection and a client to its server; the timer restarts even
            // when nothing could be sent, so there is at most one attempt per interval.
            if (IsHost)
                NetworkServer.SendByChannelToAll(HeartbeatMsg, s_emptyMessage, UnreliableChannel);
            else if (client != null && client.isConnected)
                client.SendByChannel(HeartbeatMsg, s_emptyMessage, UnreliableChannel);
            lastKeepAlive = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Returns 0 for a null connection, otherwise the connection id the transport uses.
    /// </summary>
    public int GetTransportConnectionId(NetworkConnection nc)
    {
        if (nc == null)
            return 0;
        return (nc.connectionId);
    }

    /// <summary>
    /// Custom transport connections report their own Ping; a connection with a negative hostId, as
    /// set on disconnect or kick, gives 0; otherwise the transport round-trip time in ms is turned
    /// into seconds, so 120 becomes 0.12.
    /// </summary>
    public float GetRTT(NetworkConnection nc)
    {
        if (nc is ICustomTransportConnection)
        {
            return (nc as ICustomTransportConnection).Ping;
        }
        if (nc.hostId < 0)
            return 0f;
        byte error;
        int ms = NetworkTransport.GetCurrentRTT(nc.hostId, singleton.GetTransportConnectionId(nc), out error);
        return (float)ms * 0.001f;
    }

    /// <summary>
    /// The host broadcasts Disconnect and pumps the session to flush it before StopHost, and any
    /// exception is logged instead of rethrown; a client stops through the DoStopClient coroutine.
    /// </summary>
    public void Stop()
    {

        if (IsHost)
        {
            //bug; host connections don't acknowledge the network disconnect call.  So we send a message to stop their client anyway
            //and clear their client thread
            try
            {
                NetworkServer.SendToAll(MsgType.Disconnect, s_emptyMessage);
                if (session != null)
                    session.Update();     //flush messages

                StopHost();
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
            }
        }
        else
        {
            StartCoroutine(DoStopClient());
        }
    }
}
