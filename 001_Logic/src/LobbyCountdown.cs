/*
 * Runs the lobby's match-start countdown and its status label. On the host, Update starts a
 * countdown once every slot is filled with players who have gamers. StartCountdown runs the Tick
 * coroutine and sends the length to the other peers, whose OnStartCountdownMessage handler starts
 * their own Tick. Tick recomputes the time left each frame, cancels when the lobby drops below
 * full (or, for a manual countdown, when not everyone is ready), and on the host starts the game
 * at zero. Update turns the time left into whole seconds for the label, tick sounds and a blinking
 * tween. Awake sets a static instance, which OnDestroy clears.
 */
using System;
using System.Collections;

using Logic.Mode;

using Lorrevia.Game.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;

using UnityEngine;

internal class LobbyCountdown : MonoBehaviour
{
    /// <summary>
    /// Manual countdowns are recognized only by length: any countdown of exactly 5 seconds needs
    /// ReadyToBegin instead of a full lobby, and passes !isManual as false to StartGame.
    /// </summary>
    public const int ManualMatchTimeout = 5;
    /// <summary>
    /// The 60-second length is used once the session is more than 10 seconds old; the 120-second
    /// LongCountdown is used within the first 10 seconds.
    /// </summary>
    public const int ShortCountdown = 60;
    /// <summary>
    /// Real seconds a full lobby must stay full before the host starts a countdown.
    /// </summary>
    public const float CountdownStartDelay = 2.50f;
    public const int LongCountdown = 120;
    public string TimeoutLabelTag = "Timeout";
    public AudioClip PlayerEnters;
    public AudioClip PlayerLeaves;
    public AudioClip CountdownTick;
    public AudioClip CountdownEnd;
    private bool isCountdown;
    private MatchLobby matchLobby;
    /// <summary>
    /// Starts above any second the label shows, so the first countdown frame counts as a change for
    /// the sound checks.
    /// </summary>
    private int previousCountdown = 100;
    private UILabel timeoutLabel;
    private TweenColor labelTween;

    private float tickTimeleft;

    private IEnumerator tickCoroutine;

    /// <summary>
    /// The realtimeSinceStartup value when the lobby was first seen full; 0 means it is not
    /// currently full.
    /// </summary>
    private float readyTime;


    public static bool HasInstance
    {
        get
        {
            return instance != null;
        }
    }

    public static LobbyCountdown Instance
    {
        get
        {
            return instance;
        }
    }


    /// <summary>
    /// Gets or sets the match-lobby
    /// </summary>
    public MatchLobby MatchLobby
    {
        get
        {
            return matchLobby;
        }
        set
        {
            matchLobby = value;
        }
    }

    /// <summary>
    /// Set in Awake, so the most recently awakened lobby countdown becomes the instance.
    /// </summary>
    private static LobbyCountdown instance = null;


    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Connect, disconnect and shutdown handlers are added here, and OnDestroy removes them.
        timeoutLabel = this.gameObject.GetComponentInChildrenWithSuffix<UILabel>(TimeoutLabelTag);

        labelTween = timeoutLabel.GetComponent<TweenColor>();
        MilkNetworkManager.singleton.OnPlayerConnected += PlayerConnectedEvent;
        MilkNetworkManager.singleton.OnPlayerDisconnected += PlayerDisconnectedEvent;

        MilkNetworkManager.singleton.OnShutdown += OnShutdown;
    }


    private void OnShutdown(MilkNetworkManager obj)
    {
        // The lobby object is destroyed when the network manager shuts down.
        if (this.gameObject != null)
        {
            Destroy(this.gameObject);
        }
    }

    private void PlayerDisconnectedEvent(MilkNetworkPlayerBehaviour obj)
    {
        if (PlayerLeaves != null)
        {
            SceneUtils.PlaySound(PlayerLeaves, false);
        }
    }

    private void PlayerConnectedEvent(MilkNetworkPlayerBehaviour obj)
    {
        if (PlayerEnters != null)
        {
            SceneUtils.PlaySound(PlayerEnters, false);
        }
    }

    /// <summary>
    /// Countdown messages are subscribed only while the network manager has started and has a local
    /// player; otherwise this instance will not follow the host's countdown.
    /// </summary>
    void OnEnable()
    {
        if (MilkNetworkManager.singleton == null)
        {
            return;
        }

        if (!MilkNetworkManager.singleton.IsStarted)
        {
            return;
        }

        var localPlayer = MilkNetworkManager.singleton.LocalPlayer;
        if (localPlayer == null)
        {
            return;
        }

        var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();

        data.NetworkLogic.OnStartCountdownMessage += NetworkLogic_OnStartCountdownMessage;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }

        MilkNetworkManager.singleton.OnPlayerConnected -= PlayerConnectedEvent;
        MilkNetworkManager.singleton.OnPlayerDisconnected -= PlayerDisconnectedEvent;

        MilkNetworkManager.singleton.OnShutdown -= OnShutdown;

        var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data != null && data.NetworkLogic != null)
        {
            data.NetworkLogic.OnStartCountdownMessage -= NetworkLogic_OnStartCountdownMessage;
        }
    }


    /// <summary>
    /// Host only. A countdown restarts when none is running or when the new length is shorter than
    /// the time left. With 100 seconds left, StartCountdown(60) restarts at 60, but
    /// StartCountdown(120) is ignored.
    /// </summary>
    public void StartCountdown(int countdownLength)
    {
        if (!MilkNetworkManager.singleton.IsHost)
        {
            return;
        }

        if (!isCountdown || tickTimeleft > countdownLength)
        {
            var isManual = countdownLength == ManualMatchTimeout;

            var canStart = !isManual || MilkNetworkManager.singleton.ReadyToBegin;

            if (canStart)
            {
                //Start the countdown, send it to the rest
                isCountdown = true;
                tickTimeleft = countdownLength;
                // Stopping the previous Tick leaves only one coroutine writing tickTimeleft.
                if (tickCoroutine != null)
                {
                    StopCoroutine(tickCoroutine);
                }

                tickCoroutine = Tick(countdownLength);
                StartCoroutine(tickCoroutine);

                var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
                // Peers receive only the length, so each runs its own timer from the moment the
                // message arrives.
                data.NetworkLogic.SendStartCountdown(countdownLength);
            }
        }
    }

    private void NetworkLogic_OnStartCountdownMessage(int countdownLength)
    {
        // The host already started its Tick in StartCountdown, so it ignores this message.
        if (MilkNetworkManager.singleton.IsHost)
        {
            return;
        }
        isCountdown = true;
        tickTimeleft = countdownLength;
        if (tickCoroutine != null)
        {
            StopCoroutine(tickCoroutine);
        }

        tickCoroutine = Tick(countdownLength);
        StartCoroutine(tickCoroutine);

    }


    void OnDisable()
    {
        var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data != null && data.NetworkLogic != null)
        {
            data.NetworkLogic.OnStartCountdownMessage -= NetworkLogic_OnStartCountdownMessage;
        }
        isCountdown = false;
    }

    /// <summary>
    /// Is this lobby started as a countdown?
    /// </summary>
    public bool IsCountdown
    {
        get
        {
            return isCountdown;
        }
    }

    /// <summary>
    /// How many seconds are left on the countdown.
    /// </summary>
    public float CountdownTimeLeft
    {
        get
        {
            return tickTimeleft;
        }
    }

    /// <summary>
    /// Measured with Time.time and recomputed each frame. With a length of 60 and 12.5 seconds
    /// elapsed, tickTimeleft is 47.5. The do-while runs the cancel checks on the first frame too.
    /// </summary>
    IEnumerator Tick(int countdownLength)
    {
        var startTime = Time.time;

        bool isManual = countdownLength == ManualMatchTimeout;
        do
        {
            tickTimeleft = countdownLength - (Time.time - startTime);

            if (isManual)
            {
                var readyToBegin = MilkNetworkManager.singleton.ReadyToBegin;
                if (!readyToBegin)
                {
                    //Cancel the timeout
                    isCountdown = false;

                    timeoutLabel.text = string.Empty; //Clear the countdown

                    tickCoroutine = null;

                    yield break;
                }
            }
            else
            {
                // Automatic countdowns cancel as soon as the player count falls below the maximum
                // for the server's game mode; clients run this check as well.
                var maxPlayers = GameGlobals.MaxPlayerCount(MilkNetworkManager.singleton.ServerBehaviour
                                                                              .GetComponent<WhiteNoiseNetworkServerBehaviour>().GameMode);
                if (MilkNetworkManager.singleton.PlayerList.Count < maxPlayers)
                {
                    //Cancel the timeout

                    isCountdown = false;

                    timeoutLabel.text = string.Empty; //Clear the countdown

                    tickCoroutine = null;

                    yield break;
                }
            }

            yield return null;
        }
        while (Time.time - startTime < countdownLength);

        // The time left is forced to exactly 0. Only the host then starts the game, passing true
        // for automatic countdowns and false for manual ones.
        tickTimeleft = 0f;

        if (MilkNetworkManager.singleton.IsHost)
        {
            var serverBehaviour = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>();
            serverBehaviour.StartGame(!isManual);
        }

        tickCoroutine = null;
    }

    // Update is called once per frame
    public void Update()
    {
        if (MilkNetworkManager.singleton != null)
        {
            if (timeoutLabel != null)
            {
                if (isCountdown)
                {
                    // Rounds up, so 3.2 seconds shows as 4. The tick sound plays once per new
                    // second from 4 down to 1, and the end sound plays when the count first
                    // reaches 0 or below.
                    int secondsLeft = Mathf.CeilToInt(tickTimeleft);
                    if (CountdownTick != null && secondsLeft > 0 && secondsLeft < 5 && secondsLeft != previousCountdown)
                    {
                        SceneUtils.PlaySound(CountdownTick, true);
                    }

                    if (CountdownEnd != null && secondsLeft <= 0 && secondsLeft < previousCountdown)
                    {
                        SceneUtils.PlaySound(CountdownEnd, true);
                    }

                    previousCountdown = secondsLeft;

                    timeoutLabel.text = (Localization.Get("MatchStartsIn") + " " + secondsLeft).ToUpper();

                    // The label blinks for the final nine seconds and below.
                    if (secondsLeft < 10)
                    {
                        labelTween.enabled = true;
                    }
                    else
                    {
                        labelTween.enabled = false;
                    }
                }
                else if (matchLobby != null && matchLobby.gameObject.activeInHierarchy)
                {
                    var localPlayer = MilkNetworkManager.singleton.LocalPlayer;
                    // Status messages are checked in order. A game in progress shows found clues,
                    // the constant 8, alive investigators and total investigators. After that come
                    // "not ready", then "waiting for host" (blinking only on the host), then
                    // "waiting for players".
                    if (MilkNetworkManager.singleton.SessionState == SessionState.Playing)
                    {
                        var hostBehaviour = MilkNetworkManager.singleton.ServerBehaviour
                                                                .GetComponent<WhiteNoiseNetworkServerBehaviour>();
                        timeoutLabel.text = (Localization.Get("GameInProgress") + "\n" + string
                                                                                             .Format(
                                                                                                  Localization.Get("GameInProgress_State"),
                                                                                                  hostBehaviour.FoundClues, 8,
                                                                                                  hostBehaviour.AliveInvestigators, hostBehaviour.TotalInvestigators)).ToUpper();

                        labelTween.enabled = false;
                    }
                    else if (localPlayer != null && !localPlayer.readyToBegin)
                    {
                        timeoutLabel.text = Localization.Get("YouAreNotReady").ToUpper();
                        labelTween.enabled = true;
                    }
                    else if (MilkNetworkManager.singleton.ReadyToBegin)
                    {
                        timeoutLabel.text = Localization.Get("WaitingForHost").ToUpper();
                        labelTween.enabled = MilkNetworkManager.singleton.IsHost;
                    }
                    else
                    {
                        timeoutLabel.text = Localization.Get("WaitingForPlayers").ToUpper();
                        labelTween.enabled = false;
                    }
                }
                else
                {
                    timeoutLabel.text = string.Empty;
                    labelTween.enabled = false;
                }
                // Whenever the tween is off, the colour is reset so the label does not stay on the
                // tween's last colour.
                if (!labelTween.enabled)
                {
                    timeoutLabel.color = Color.white;
                }
            }
            if (MilkNetworkManager.singleton.IsHost && MilkNetworkManager.singleton.Session != null)
            {
                var mode = GameModes.Standard;
                if (MilkNetworkManager.singleton.ServerBehaviour != null)
                {
                    mode = MilkNetworkManager.singleton.ServerBehaviour
                                             .GetComponent<WhiteNoiseNetworkServerBehaviour>().GameMode;
                }

                // Only the host with a session auto-starts, and only for public sessions or Ranked
                // mode.
                if (MilkNetworkManager.singleton.Session.Visibility == SessionVisibility.Public || mode == GameModes.Ranked)
                //Only auto-start for public games
                {
                    if (!isCountdown)
                    //Real matches should start immediately when all slots are filled (checks the local player)
                    {
                        var maxPlayerCount = GameGlobals.MaxPlayerCount(GameModes.Standard);

                        maxPlayerCount = GameGlobals.MaxPlayerCount(mode);
                        // The lobby counts as full when the player count equals the mode's maximum
                        // and every player has a gamer.
                        var startCountdown = MilkNetworkManager.singleton.PlayerList.Count == maxPlayerCount;
                        if (startCountdown)
                        {
                            //Iterat the player list to check if they all have gamers
                            foreach (var player in MilkNetworkManager.singleton.PlayerList)
                            {
                                if (!player.HasGamer)
                                {
                                    startCountdown = false;
                                    break;
                                }
                            }
                        }
                        // readyTime keeps the first frame the lobby was full. Any frame that is
                        // not full resets it, so the lobby must stay full for more than 2.5 real
                        // seconds.
                        if (startCountdown)
                        {
                            if (readyTime == 0f)
                            {
                                readyTime = Time.realtimeSinceStartup;
                            }
                        }
                        else
                        {
                            readyTime = 0f;
                        }

                        // The !isCountdown guard above stops this from restarting a countdown that
                        // is already running, even though readyTime stays set.
                        if (readyTime != 0f && Time.realtimeSinceStartup - readyTime > CountdownStartDelay)
                        {
                            if (Time.realtimeSinceStartup - MilkNetworkManager.singleton.SessionStateTime < 10f)//Allow players to join for up to 10 seconds after the session started to provice better lag support
                            {
                                StartCountdown(LongCountdown);
                            }
                            else
                            {
                                this.StartCountdown(ShortCountdown);
                            }
                        }
                    }
                }
            }
        }
    }
}
