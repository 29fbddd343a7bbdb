/*
 * Connects a network manager's events and custom messages to the stage, the lobby selections and a
 * chat log. The constructor subscribes to manager events and registers spawnable prefabs. Message
 * handlers are registered when the server becomes ready or the client starts. A round begins with
 * StartGame(), which opens the loading phase. Each client then calls SendGameLoaded, and the
 * server tallies the notices in ServerGameLoaded until ServerCheckReadyPlayers spawns the network
 * transforms and broadcasts the start. Chat sent locally passes a rate limit, the server stamps
 * the sender's slot and rebroadcasts it, and every client turns it into an entry in a bounded log.
 */
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Logic.Mode;
using System;
using System.Collections.Generic;
using Lorrevia.Game;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// Holds host-side and client-side state together; each handler decides which part applies through
/// the IsHost and IsDedicated checks.
/// </summary>
public class WhiteNoiseNetworkLogic
{
    /// <summary>
    /// Resources paths; the constructor registers these prefabs with ClientScene, and the spawn
    /// code loads them again by the same path.
    /// </summary>
    public static readonly string NETWORK_PLAYER_TRANSFORM_PREFAB = "Network/NetworkPlayerTransform";
    public static readonly string BOT_TRANSFORM_PREFAB = "Network/NetworkBotTransform";
    public static readonly string SERVER_NETWORK_LOGIC_PREFAB = "Network/ServerNetworkLogic";

    /// <summary>
    /// One row of the chat log; for ChatLimitWarning entries the Gamertag field carries the seconds
    /// left as text rather than a name.
    /// </summary>
    public struct ChatEntry
    {
        public ChatMsgTypes msgType;
        public string Gamertag;
        public bool isLocal;
        public bool isAlive;
        public bool isMonster;
        public bool isInStage;
        public string Text;

        /// <summary>
        /// Defaults describe a living survivor who is in the stage, which is what lobby and system
        /// entries get unless told otherwise.
        /// </summary>
        public ChatEntry( ChatMsgTypes msgType, string gamertag, bool isLocal, string text = "", bool isAlive = true, bool isMonster = false, bool isInStage = true )
        {
            this.msgType = msgType;
            this.Gamertag = gamertag;
            this.Text = text;
            this.isLocal = isLocal;
            this.isAlive = isAlive;
            this.isMonster = isMonster;
            this.isInStage = isInStage;
        }
    }

    /// <summary>
    /// Contextual chat is also logged as QuickText, so it is filtered by the same mute level as
    /// quick chat.
    /// </summary>
    public enum ChatMsgTypes
    {
        Text,
        QuickText,
        Connected,
        Disconnected,
        ChatLimitWarning
    }

    /// <summary>
    /// True from StartGame() until the start is broadcast (server) or received (client);
    /// ServerGameLoaded ignores notices and joins are not counted as ready while it is false.
    /// </summary>
    private bool loadingGame;

    /// <summary>
    /// readyPlayers is the host's tally that decides when to start; clientReadyPlayers is each
    /// client's view, fed by WN_GameLoaded broadcasts and by players who join mid-load.
    /// </summary>
    private List<MilkNetworkPlayerBehaviour> readyPlayers = new List<MilkNetworkPlayerBehaviour>();
    private List<MilkNetworkPlayerBehaviour> clientReadyPlayers = new List<MilkNetworkPlayerBehaviour>();

    public List<MilkNetworkPlayerBehaviour> ClientReadyPlayers { get { return clientReadyPlayers; } }

    private MilkNetworkManager networkManager;

    /// <summary>
    /// The log keeps at most 10 entries, and local sends are limited to 4 within any 8 second
    /// window.
    /// </summary>
    public const int ChatEntryCount = 10;
    private const int ChatLimitCount = 4;
    private const float ChatLimitPeriodLength = 8f;
    private List<ChatEntry> chatEntries = new List<ChatEntry>( ChatEntryCount );
    /// <summary>
    /// realtimeSinceStartup timestamps of this client's accepted sends, pruned by
    /// UpdateRecentChats.
    /// </summary>
    private List<float> recentChats = new List<float>( );

    /// <summary>
    /// Objects the host spawned for the current round; networkManager_OnServerEndGame destroys them
    /// and empties the list.
    /// </summary>
    private List<GameObject> networkTransforms = new List<GameObject>();

    public WhiteNoiseNetworkLogic( MilkNetworkManager manager )
    {
        this.networkManager = manager;

        networkManager.OnPlayerConnected += OnPlayerConnected;
        networkManager.OnPlayerDisconnected += OnPlayerDisconnected;
        networkManager.OnPlayerGamerInfoReceived += OnPlayerGamerInfoReceived;
        networkManager.Client_OnStartClient += Client_OnStartClient;
        networkManager.Server_OnServerReady += Server_OnServerReady;
        networkManager.OnEndGame += networkManager_OnEndGame;
        networkManager.OnServerEndGame += networkManager_OnServerEndGame;
        networkManager.OnHostMigration += networkManager_OnHostMigration;

        // Registering the prefabs lets a client instantiate these assets when the server spawns
        // them.
        ClientScene.RegisterPrefab( Resources.Load<GameObject>( NETWORK_PLAYER_TRANSFORM_PREFAB ) );
        ClientScene.RegisterPrefab( Resources.Load<GameObject>( BOT_TRANSFORM_PREFAB ) );
        ClientScene.RegisterPrefab( Resources.Load<GameObject>( SERVER_NETWORK_LOGIC_PREFAB ) );
    }

    /// <summary>
    /// Removes the remote bot survivors and a remote bot monster from the stage; local characters
    /// and human players are left in place.
    /// </summary>
    void networkManager_OnHostMigration( bool isHost )
    {
        if ( BaseStageScript.HasInstance )
        {
            // Move survivor bots off
            List<SurvivorController> bots = new List<SurvivorController>();
            foreach ( SurvivorController sc in StageScript.Instance.Survivors )
            {
                if ( sc == null || sc.IsRemote == false )
                    continue;

                if ( sc.IsBot )
                    bots.Add( sc );
            }
            foreach ( SurvivorController sc in bots )
            {
                bool b;
                StageScript.Instance.RemovePlayer( sc.PlayerSlot, out b );
            }

            // Remove the monster if it's a bot
            MonsterController mc = StageScript.Instance.Monster;
            if ( mc != null )
            {
                if ( mc.IsRemote && mc.IsBot )
                {
                    bool b;
                    StageScript.Instance.RemovePlayer( mc.PlayerSlot, out b );
                }
            }
        }
    }

    /// <summary>
    /// The Connected entry waits for gamer info because the player overload of AddChatEntry ignores
    /// players whose Gamer is still null.
    /// </summary>
    void OnPlayerGamerInfoReceived( MilkNetworkPlayerBehaviour arg1, IGamer arg2 )
    {
        AddChatEntry( ChatMsgTypes.Connected, arg1 );
    }

    void Server_OnServerReady( NetworkConnection obj )
    {
        NetworkServer.RegisterHandler( WNMsgType.WN_GameLoaded, ServerGameLoaded );
        NetworkServer.RegisterHandler( WNMsgType.WN_ChatMsg, ServerChatReceived );
        NetworkServer.RegisterHandler( WNMsgType.WN_QuickChatMsg, ServerQuickChatReceived );
        NetworkServer.RegisterHandler( WNMsgType.WN_ContextualChatMsg, ServerContextualChatReceived );
    }

    void Client_OnStartClient( NetworkClient client )
    {
        client.RegisterHandler( WNMsgType.WN_StartGame, StartGame );
        client.RegisterHandler( WNMsgType.WN_GameLoaded, ClientGameLoaded );
        client.RegisterHandler( WNMsgType.WN_ChatMsg, ClientChatReceived );
        client.RegisterHandler( WNMsgType.WN_StartCountdown, ClientStartCountdownReceived );
        client.RegisterHandler( WNMsgType.WN_QuickChatMsg, ClientQuickChatReceived );
        client.RegisterHandler( WNMsgType.WN_ContextualChatMsg, ClientContextualChatReceived );
    }

    /// <summary>
    /// Opens the loading phase; it must run before clients report, since ServerGameLoaded drops
    /// notices that arrive while loadingGame is false.
    /// </summary>
    public void StartGame()
    {
        readyPlayers.Clear();
        clientReadyPlayers.Clear();
        loadingGame = true;
    }

    public void SendGameLoaded()
    {
        Debug.Log( "Sending game loaded" );

        // A dedicated server has no local client to report; a host's own client does report and is
        // counted like any other player.
        if ( networkManager.IsDedicated == false )
        {
            networkManager.client.Send( WNMsgType.WN_GameLoaded, new EmptyMessage() );
        }
    }

    /// <summary>
    /// Client side of WN_StartGame; the State check starts the stage only when it is not already
    /// Playing, so a stage the host has already started is not started twice.
    /// </summary>
    void StartGame( NetworkMessage msg )
    {
        Debug.Log( "Starting game" );

        loadingGame = false;
        if ( BaseStageScript.HasInstance )
            if ( StageScript.Instance.State != StageScript.StageState.Playing )
                StageScript.Instance.StartGame( );
    }

    /// <summary>
    /// These three stage-event handlers are subscribed in ServerCheckReadyPlayers and push the
    /// stage state only on the host.
    /// </summary>
    void Instance_OnPlayerRemoved( EntityController obj )
    {
        if ( networkManager.IsHost )
        {
            networkManager.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>( ).UpdateStageState( );
        }
    }

    void Instance_OnSurvivorDead( SurvivorController obj )
    {
        if ( networkManager.IsHost )
        {
            networkManager.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>( ).UpdateStageState( );
        }
    }

    void Instance_OnClearGoal( SurvivorController arg1, GoalInstance arg2, bool arg3 )
    {
        if ( networkManager.IsHost )
        {
            networkManager.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>( ).UpdateStageState( );
        }
    }

    public List<ChatEntry> ChatEntries { get { return chatEntries; } }

    public event Action<ChatEntry> OnChatEntryAdded;

    /// <summary>
    /// Appends the entry, trims the oldest ones and then notifies listeners; with 11 entries,
    /// RemoveRange(0, 1) drops the oldest, leaving 10.
    /// </summary>
    public void AddChatEntry( ChatMsgTypes msgType, string gamertag, bool isLocalPlayer, string text = "", bool isAlive = true, bool isMonster = false, bool isInStage = true )
    {
        ChatEntry ce = new ChatEntry( msgType, gamertag, isLocalPlayer, text, isAlive, isMonster, isInStage );
        chatEntries.Add( ce );

        // Remove anything before chat log length
        if ( chatEntries.Count > ChatEntryCount )
            chatEntries.RemoveRange( 0, ( chatEntries.Count - ChatEntryCount ) );

        if ( OnChatEntryAdded != null )
            OnChatEntryAdded( ce );
    }

    /// <summary>
    /// Builds an entry from a player's current state; nothing is logged when the player or its
    /// Gamer is null.
    /// </summary>
    public void AddChatEntry( ChatMsgTypes msgType, MilkNetworkPlayerBehaviour player, string text = "" )
    {
        if ( player != null && player.Gamer != null )
        {
            // The mute checks compare MuteLevels by numeric order: quick text is dropped at Quick
            // or above, typed text only at All or above, and Connected, Disconnected and warnings
            // are never filtered.
            if ( msgType == ChatMsgTypes.QuickText && (int)( player.Muted ) >= (int)MilkNetworkPlayerBehaviour.MuteLevels.Quick )
                return;
            else if ( msgType == ChatMsgTypes.Text && (int)( player.Muted ) >= (int)MilkNetworkPlayerBehaviour.MuteLevels.All )
                return;

            // Default to true
            bool isAlive = true;
            bool isMonster = false;
            bool isInStage = true;

            // In a stage, a survivor's alive flag comes from its data and a monster always counts
            // as alive; a slot with no character is marked as out of the stage. In the lobby, only
            // the monster flag is set, from the selected team.
            if ( BaseStageScript.HasInstance )
            {
                EntityController ec = StageScript.Instance.GetCharacterFromSlot( player.slot );
                if ( ec != null )
                {
                    if ( ec.IsSurvivor == true )
                    {
                        isMonster = false;
                        isAlive = ( (SurvivorData)ec.Data ).IsAlive;
                    }
                    else
                    {
                        isMonster = true;
                        isAlive = true;
                    }
                }
                else
                {
                    // probably Disconnected
                    isInStage = false;
                }
            }
            else
            {
                WhiteNoiseNetworkPlayerBehaviour wnnpb = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>( );
                if ( wnnpb != null )
                {
                    isMonster = wnnpb.SelectedTeam == Teams.Monster;
                }
            }
            AddChatEntry( msgType, player.Gamer.Gamertag, player.isLocalPlayer, text, isAlive, isMonster, isInStage );
        }
    }

    // Counts 4 chats every 8 seconds
    private bool UpdateRecentChats( out int secondsLeft )
    {
        // Sliding window check: stale timestamps are dropped, the oldest remaining one is tracked,
        // and a send is allowed (and recorded) only while fewer than 4 remain.
        float now = Time.realtimeSinceStartup;
        float minTime = 100000f;
        for ( int i = 0; i < recentChats.Count; i++ )
        {
            if ( ( now - recentChats[i] ) > ChatLimitPeriodLength )
            {
                // Decrementing i after RemoveAt keeps the loop on the element that moved into the
                // removed index.
                recentChats.RemoveAt( i-- );
            }
            else
            {
                minTime = Math.Min( minTime, recentChats[i] );
            }
        }

        if ( recentChats.Count < ChatLimitCount )
        {
            recentChats.Add( now );
            secondsLeft = 0;
            return true;
        }
        else
        {
            // Example: at now = 20 with sends at 14, 15, 17 and 19, all are within 8 seconds, the
            // oldest is 14, and secondsLeft = ceil(8 - 6) = 2.
            secondsLeft = Mathf.CeilToInt( ChatLimitPeriodLength - ( now - minTime ) );
            return false;
        }
    }

    /// <summary>
    /// Each send method spends a slot in the rate limit; on refusal nothing goes out and a local
    /// warning entry shows the seconds left. The slot in the message is filled in by the server,
    /// not here.
    /// </summary>
    public void SendQuickChat( int category, int index )
    {
        int secondsLeft;
        if ( UpdateRecentChats( out secondsLeft ) )
        {
            MilkNetworkManager.singleton.client.Send( WNMsgType.WN_QuickChatMsg, new QuickChatNetworkMessage( category, index ) );
        }
        else
        {
            // Warning that you're chatting too much
            AddChatEntry( ChatMsgTypes.ChatLimitWarning, GameMath.IntToString( secondsLeft ), true, string.Empty, true, false, true );
        }
    }

    public void SendContextualChat( short type, short subType, int index, byte subIndex )
    {
        int secondsLeft;
        if ( UpdateRecentChats( out secondsLeft ) )
        {
            MilkNetworkManager.singleton.client.Send( WNMsgType.WN_ContextualChatMsg, new ContextualChatNetworkMessage( type, subType, index, subIndex ) );
        }
        else
        {
            // Warning that you're chatting too much
            AddChatEntry( ChatMsgTypes.ChatLimitWarning, GameMath.IntToString( secondsLeft ), true, string.Empty, true, false, true );
        }
    }

    public void SendChat( string message )
    {
        int secondsLeft;
        if ( UpdateRecentChats( out secondsLeft ) )
        {
            MilkNetworkManager.singleton.client.Send( WNMsgType.WN_ChatMsg, new ChatNetworkMsg( message ) );
        }
        else
        {
            // Warning that you're chatting too much
            AddChatEntry( ChatMsgTypes.ChatLimitWarning, GameMath.IntToString( secondsLeft ), true, string.Empty, true, false, true );
        }
    }

    /// <summary>
    /// The slot is bounds-checked against Slots before indexing, so an out-of-range slot is dropped
    /// silently.
    /// </summary>
    void ClientChatReceived( NetworkMessage msg )
    {
        ChatNetworkMsg cmsg = msg.ReadMessage<ChatNetworkMsg>( );

        if ( GameMath.Between( 0, networkManager.Slots.Length - 1, cmsg.slot ) )
            AddChatEntry( ChatMsgTypes.Text, networkManager.Slots[cmsg.slot], cmsg.text );
    }

    /// <summary>
    /// The character id for the quick chat text comes from the in-stage clothing, or in the lobby
    /// from the selected character; if neither is found it stays empty.
    /// </summary>
    void ClientQuickChatReceived( NetworkMessage msg )
    {
        QuickChatNetworkMessage qcm = msg.ReadMessage<QuickChatNetworkMessage>( );

        if ( networkManager != null )
        {
            if ( GameMath.Between( 0, networkManager.Slots.Length - 1, qcm.slot ) )
            {
                string charType = string.Empty;
                if ( BaseStageScript.HasInstance )
                {
                    EntityController ec = StageScript.Instance.GetCharacterFromSlot( qcm.slot );
                    if ( ec != null )
                        charType = ec.Selection.Clothing.CharacterId;
                }
                else
                {
                    MilkNetworkPlayerBehaviour net = MilkNetworkManager.singleton.GetPlayerFromSlot( qcm.slot );
                    if ( net != null )
                    {
                        WhiteNoiseNetworkPlayerBehaviour wnpb = net.GetComponent<WhiteNoiseNetworkPlayerBehaviour>( );
                        if ( wnpb != null )
                        {
                            CharacterDefinition cd = wnpb.SelectedCharacter;
                            if ( cd != null )
                                charType = cd.Id;
                        }
                    }
                }
                AddChatEntry( ChatMsgTypes.QuickText, networkManager.Slots[qcm.slot], ChatFilter.GetQuickChatText( qcm.category, qcm.chat, charType ) );
            }
        }

        // The stage is told about the quick chat whether or not a log entry was added above.
        if( BaseStageScript.HasInstance )
        {
            StageScript.Instance.QuickChatReceived( qcm.slot, qcm.category, qcm.chat );
        }
    }

	/// <summary>
	/// Same flow as quick chat: the raw type is cast to ContextualTypes for the text lookup and for
	/// the stage notification.
	/// </summary>
	void ClientContextualChatReceived( NetworkMessage msg )
	{
        ContextualChatNetworkMessage ccm = msg.ReadMessage<ContextualChatNetworkMessage>( );

        if ( networkManager != null )
        {
            if ( GameMath.Between( 0, networkManager.Slots.Length - 1, ccm.slot ) )
            {
                AddChatEntry( ChatMsgTypes.QuickText, networkManager.Slots[ccm.slot], ChatFilter.GetContextualChatText( (ContextualTypes)ccm.type, ccm.subType, ccm.index ) );
            }
        }

        if ( BaseStageScript.HasInstance )
        {
            StageScript.Instance.ContextualChatReceived( ccm.slot, (ContextualTypes)ccm.type, ccm.subType, ccm.index, ccm.subIndex );
        }
	}

    /// <summary>
    /// The server overwrites the slot with the sending connection's own slot, so a client cannot
    /// post as another slot; unknown connections are ignored. SendToAll includes the sender, who
    /// sees its own message through ClientChatReceived.
    /// </summary>
    void ServerChatReceived( NetworkMessage msg )
    {
        ChatNetworkMsg cmsg = msg.ReadMessage<ChatNetworkMsg>( );
        MilkNetworkPlayerBehaviour sender = MilkNetworkManager.singleton.GetPlayerFromConnection( msg.conn );
        if ( sender == null )
            return;
        cmsg.slot = sender.slot;
        NetworkServer.SendToAll( WNMsgType.WN_ChatMsg, cmsg );
    }

    void ServerQuickChatReceived( NetworkMessage msg )
    {
        QuickChatNetworkMessage qchat = msg.ReadMessage<QuickChatNetworkMessage>( );
        MilkNetworkPlayerBehaviour sender = MilkNetworkManager.singleton.GetPlayerFromConnection( msg.conn );
        if ( sender == null )
            return;
        qchat.slot = sender.slot;
        NetworkServer.SendToAll( WNMsgType.WN_QuickChatMsg, qchat );
    }

    void ServerContextualChatReceived( NetworkMessage msg )
    {
        ContextualChatNetworkMessage ccm = msg.ReadMessage<ContextualChatNetworkMessage>( );
        MilkNetworkPlayerBehaviour sender = MilkNetworkManager.singleton.GetPlayerFromConnection( msg.conn );
        if ( sender == null )
            return;
        ccm.slot = sender.slot;
        NetworkServer.SendToAll( WNMsgType.WN_ContextualChatMsg, ccm );
    }

    public event Action<int> OnStartCountdownMessage;

    /// <summary>
    /// Relays the countdown length broadcast by SendStartCountdown to listeners on each client.
    /// </summary>
    void ClientStartCountdownReceived( NetworkMessage msg )
    {
        IntegerMessage im = msg.ReadMessage<IntegerMessage>( );
        if ( OnStartCountdownMessage != null )
            OnStartCountdownMessage( im.value );
    }

    public void SendStartCountdown( int length )
    {
        Debug.Log( "Sending start countdown" );

        NetworkServer.SendToAll( WNMsgType.WN_StartCountdown, new IntegerMessage( length ) );
    }

    void ServerGameLoaded( NetworkMessage msg )
    {
        // The player is looked up by connection, so a notice from a connection without a player is
        // logged and dropped.
        MilkNetworkPlayerBehaviour player = 
            MilkNetworkManager.singleton.GetPlayerFromConnection( msg.conn );

        if ( player == null )
        {
            Debug.Log( "ServerGameLoaded - Player is null!" + msg.conn.connectionId );
            return;
        }

        Debug.Log( "Server - Game loaded: " + player.slot );

        // A notice after the start, or from a player already counted (one who joined during
        // loading), changes nothing.
        if ( !loadingGame || readyPlayers.Contains( player ) )
            return;

        readyPlayers.Add( player );

        // Broadcasting the slot lets every client add the player to clientReadyPlayers through
        // ClientGameLoaded.
        NetworkServer.SendToAll( WNMsgType.WN_GameLoaded, new IntegerMessage( player.slot ) );

        ServerCheckReadyPlayers( );
    }

    /// <summary>
    /// Starts the round once the ready tally reaches the player count. The comparison uses &gt;= so
    /// a disconnect that shrinks PlayerList can also trigger it: with 3 players and 2 ready, the
    /// third player leaving makes 2 &gt;= 2.
    /// </summary>
    void ServerCheckReadyPlayers( )
    {
        if ( readyPlayers.Count >= networkManager.PlayerList.Count )
        {
            Debug.Log( "Server - Starting game" );

            // Clearing first keeps transforms from an earlier round out of this round's list.
            networkTransforms.Clear( );
            networkTransforms.AddRange( networkManager.ServerSpawnForAllPlayers( Resources.Load<GameObject>( NETWORK_PLAYER_TRANSFORM_PREFAB ) ) );

            if ( networkManager.IsHost )
            {
                WhiteNoisePersistentGameData wnpgd;
                GameManager.TryGetPersistentData( out wnpgd );
                foreach ( PlayerSpawnData psd in wnpgd.SpawnList )
                {
                    // Spawn list entries with a slot of 100 or more get the bot transform prefab
                    // spawned with host authority.
                    if ( psd.Slot >= 100 )
                    {
                        networkTransforms.Add( networkManager.ServerSpawnWithHostAuthority(
                        Resources.Load<GameObject>( BOT_TRANSFORM_PREFAB ),
                        psd.Slot ) );
                    }
                }
                // A dedicated server additionally spawns the server logic prefab.
                if ( networkManager.IsDedicated )
                {
                    networkManager.ServerSpawn( Resources.Load<GameObject>( SERVER_NETWORK_LOGIC_PREFAB ) );
                }
            }

            // loadingGame is cleared before the start broadcast, so later load notices and
            // mid-load joins are no longer counted.
            loadingGame = false;
            NetworkServer.SendToAll( WNMsgType.WN_StartGame, new EmptyMessage( ) );

            if ( BaseStageScript.HasInstance )
            {
                if ( StageScript.Instance.State != StageScript.StageState.Playing )
                {
                    StageScript.Instance.StartGame( );
                    networkManager.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>( ).UpdateStageState( );
                    // The stage-event subscriptions are made only when this call starts the stage,
                    // alongside the first stage-state push.
                    StageScript.Instance.OnClearGoal += new Action<SurvivorController, GoalInstance, bool>( Instance_OnClearGoal );
                    StageScript.Instance.OnSurvivorDead += new Action<SurvivorController>( Instance_OnSurvivorDead );
                    StageScript.Instance.OnPlayerRemoved += new Action<EntityController>( Instance_OnPlayerRemoved );
                }
            }
        }
    }

    void ClientGameLoaded( NetworkMessage msg )
    {
        IntegerMessage im = msg.ReadMessage<IntegerMessage>( );
        // The broadcast slot is cast back to byte to look up the player.
        MilkNetworkPlayerBehaviour player = MilkNetworkManager.singleton.GetPlayerFromSlot( (byte)im.value );

        Debug.Log( "Client - Game loaded: " + player.slot );

        clientReadyPlayers.Add( player );
    }

    /// <summary>
    /// A player who joins during loading is counted as ready at once on both lists, and the host
    /// re-checks in case that completes the tally. The host also refreshes the free slot count and
    /// average level.
    /// </summary>
    void OnPlayerConnected( MilkNetworkPlayerBehaviour player )
    {
        if ( loadingGame )
        {
            clientReadyPlayers.Add( player );
        }

        if ( MilkNetworkManager.singleton.IsHost )
        {
            if ( loadingGame )
            {
                readyPlayers.Add( player );
                ServerCheckReadyPlayers( );
            }

            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>( ).UpdateFreeSlots( );
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>( ).UpdateAverageLevel( );
        }
    }

    /// <summary>
    /// On the host, a player who leaves during loading is dropped from the tally, and the slot and
    /// level figures are refreshed. A Disconnected entry is logged whenever a Gamer is known.
    /// </summary>
    void OnPlayerDisconnected( MilkNetworkPlayerBehaviour player )
    {
        Debug.Log( "OnPlayerDisconnected" );
        if ( MilkNetworkManager.singleton.IsHost )
        {
            if ( loadingGame )
            {
                readyPlayers.Remove( player );
            }

            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>( ).UpdateFreeSlots( );
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>( ).UpdateAverageLevel( );
        }

        AddChatEntry( ChatMsgTypes.Disconnected, player );

        if ( BaseStageScript.HasInstance )
        {
            // Losing the local player exits the stage; any other player is removed from it.
            if ( player.isLocalPlayer )
            {
                StageScript.Instance.ExitGame( true );
            }
            else
            {
                bool droppedControl;
                StageScript.Instance.RemovePlayer( player.slot, out droppedControl );
                // The host spawns the bot transform for slot 110 right away when RemovePlayer
                // reports that control was dropped.
                if ( droppedControl && MilkNetworkManager.singleton.IsHost )
                {
                    // if the server dropped control of monster then it needs to spawn side to control it
                    // by the time it has taken the slot on the message its too late because its already
                    // been network spawned.
                    networkTransforms.Add( networkManager.ServerSpawnWithHostAuthority(
                        Resources.Load<GameObject>( BOT_TRANSFORM_PREFAB ),
                        110 ) );
                }
            }
        }
        else
        {
            WhiteNoiseGameData gameDat;
            // Outside a stage, the player's selection is removed from the current game's
            // parameters; returning here also skips the ready re-check below.
            if ( !GameManager.TryGetCurrentGame( out gameDat ) )
                return;
            if ( gameDat != null && gameDat.StageParameters != null && gameDat.StageParameters.Players != null )
            {
                PlayerSelection removePs = null;
                foreach ( PlayerSelection ps in gameDat.StageParameters.Players )
                {
                    if ( ps.Slot == player.slot )
                    {
                        removePs = ps;
                        break;
                    }
                }
                // When no selection matches the slot, removePs stays null and no selection is
                // removed.
                gameDat.StageParameters.Players.Remove( removePs );
            }
        }

        // Re-check so that a load waiting on the departed player can start without them.
        if ( loadingGame && MilkNetworkManager.singleton.IsHost )
        {
            ServerCheckReadyPlayers( );
        }
    }

    /// <summary>
    /// Host-only spawn of the bot transform for slot 110, the same one the disconnect path uses.
    /// </summary>
    public void MonsterReplacedWithBot()
    {
        if ( MilkNetworkManager.singleton.IsHost )
        {
            networkTransforms.Add( networkManager.ServerSpawnWithHostAuthority(
                Resources.Load<GameObject>( BOT_TRANSFORM_PREFAB ),
                110 ) );
        }
    }

    /// <summary>
    /// Picks a team for a slot from the other players' choices: always Survivors in co-op,
    /// otherwise a random pick when both teams have room. Teams are counted by their numeric value
    /// into a two-element array.
    /// </summary>
    public Teams AutoSelectTeam( byte slot )
    {
        if ( MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>( ).IsCoop )
            return Teams.Survivors;

        int[] teams = new int[2];

        foreach ( MilkNetworkPlayerBehaviour mnt in MilkNetworkManager.singleton.PlayerList )
        {
            if ( mnt.slot == slot )
                continue;

            WhiteNoiseNetworkPlayerBehaviour wnnpb = mnt.GetComponent<WhiteNoiseNetworkPlayerBehaviour>( );

            if ( wnnpb.SelectedTeam.HasValue )
                teams[(int)wnnpb.SelectedTeam.Value]++;
        }

        // Caps are 1 monster and 4 survivors; example: with 1 monster and 2 survivors among the
        // others, only Survivors is open, and when both are full the result is still Survivors.
        bool canJoinMonster = teams[(int)Teams.Monster] < 1;
        bool canJoinSurvivor = teams[(int)Teams.Survivors] < 4;

        // if can join both
        if ( canJoinMonster && canJoinSurvivor )
        {
            // randomly select between survivor and monster
            return GameMath.Random.NextBool( ) ? Teams.Monster : Teams.Survivors;
        }

        // otherwise who ever can join
        return ( canJoinMonster ) ? Teams.Monster : Teams.Survivors; // defaults to Survivors
    }

    /// <summary>
    /// Allows the choice while fewer than the cap are on that team; the caller's own slot is
    /// skipped, so reselecting your current team never counts you. Example: 4 other survivors gives
    /// count 4, which is not below 4, so the choice is refused.
    /// </summary>
    public bool SelectTeam( byte slot, Teams team )
    {
        int maxInTeam = 1;
        if ( team == Teams.Survivors )
            maxInTeam = 4;

        if ( team == Teams.Monster && MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>( ).IsCoop )
            return false;

        int count = 0;
        foreach ( MilkNetworkPlayerBehaviour mnt in MilkNetworkManager.singleton.PlayerList )
        {
            if ( mnt.slot == slot )
                continue;

            WhiteNoiseNetworkPlayerBehaviour wnnpb = mnt.GetComponent<WhiteNoiseNetworkPlayerBehaviour>( );

            if ( wnnpb.SelectedTeam.HasValue )
            {
                if ( wnnpb.SelectedTeam.Value == team )
                    count++;
            }
        }
        return count < maxInTeam;
    }

    /// <summary>
    /// A null character is always allowed; otherwise it is refused if any other slot has selected a
    /// character with the same Id.
    /// </summary>
    public bool SelectCharacter( byte slot, CharacterDefinition cd )
    {
        bool inUse = false;

        if ( cd == null )
            return true;

        foreach ( MilkNetworkPlayerBehaviour mnt in MilkNetworkManager.singleton.PlayerList )
        {
            if ( mnt.slot == slot )
                continue;

            WhiteNoiseNetworkPlayerBehaviour wnnpb = mnt.GetComponent<WhiteNoiseNetworkPlayerBehaviour>( );

            if ( wnnpb.SelectedCharacter != null && wnnpb.SelectedCharacter.Id == cd.Id )
            {
                inUse = true;
                break;
            }
        }

        if ( inUse )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The same availability rule as SelectCharacter, usable without an instance.
    /// </summary>
    public static bool IsCharacterAvailable(byte ownSlot, CharacterDefinition cd)
    {
        bool inUse = false;

        if (cd == null)
            return true;

        foreach (MilkNetworkPlayerBehaviour mnt in MilkNetworkManager.singleton.PlayerList)
        {
            if (mnt.slot == ownSlot)
                continue;

            WhiteNoiseNetworkPlayerBehaviour wnnpb = mnt.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();

            if (wnnpb.SelectedCharacter != null && wnnpb.SelectedCharacter.Id == cd.Id)
            {
                inUse = true;
                break;
            }
        }

        if (inUse)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clothing is refused when another slot has already selected the character that the clothing
    /// belongs to.
    /// </summary>
    public bool SelectClothing( byte slot, ClothingDefinition cd )
    {
        bool inUse = false;
        if ( cd == null )
            return true;

        foreach ( MilkNetworkPlayerBehaviour mnt in MilkNetworkManager.singleton.PlayerList )
        {
            if ( mnt.slot == slot )
                continue;

            WhiteNoiseNetworkPlayerBehaviour wnnpb = mnt.GetComponent<WhiteNoiseNetworkPlayerBehaviour>( );

            if ( wnnpb.SelectedCharacter != null && wnnpb.SelectedCharacter.Id == cd.CharacterId )
            {
                inUse = true;
                break;
            }
        }

        if ( inUse )
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Shared end-of-game path: stores the round score, finishes the stage and, on the host,
    /// destroys every spawned transform. The cast throws for any message that is not an
    /// EndGameMessage, and without a current game nothing else runs.
    /// </summary>
    void networkManager_OnServerEndGame( MessageBase mb )
    {
        EndGameMessage egm = (EndGameMessage)mb;

        WhiteNoiseGameData wngd;
        if ( !GameManager.TryGetCurrentGame( out wngd ) )
            return;

        wngd.SetLastRoundScore( egm.Scoring );

        if ( BaseStageScript.HasInstance )
        {
            StageScript.Instance.FinishStage2( );
        }
        if ( MilkNetworkManager.singleton.IsHost )
        {
            foreach ( GameObject go in networkTransforms )
            {
                MilkNetworkManager.singleton.DestroySpawned( go );
            }
            networkTransforms.Clear( );
        }
    }

    /// <summary>
    /// Client entry point: reads the message from the network and reuses the server path.
    /// </summary>
    void networkManager_OnEndGame( NetworkMessage nm )
    {
        EndGameMessage egm = nm.ReadMessage<EndGameMessage>( );
        networkManager_OnServerEndGame( egm );
    }
}
