/*
 * Bootstraps the game once per process and then runs global per-frame services. Awake keeps a
 * single persistent instance and initializes globals, the Steam platform, config, controllers and
 * analytics. If that setup throws, it records the exception in InitializationError, which
 * GameInitScript shows. Update pumps the platform, gamepads and input, switches fonts between
 * gamepad and keyboard glyphs, hides the idle cursor and raises the gamepad-disconnected panel.
 * Invite and sign-out callbacks stop online play, clear GameManager and reload the menu.
 * OnApplicationQuit tears down the stage, the online session, tasks, networking and the managers
 * in order.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Storage;
using Lorrevia.Input;
using Lorrevia.Input.SDL2;
using Lorrevia.Utils;
using Lorrevia.GameUtils.Mode;
using System.Linq;
using Lorrevia.Game.Steam;
using Lorrevia.Input.Controller;
using Lorrevia.Game.Network;

public class GameInit : MonoBehaviour {
    /// <summary>
    /// Static, so the initialization block runs at most once per process even if another GameInit
    /// later becomes the instance. It stays false if that block throws.
    /// </summary>
    private static bool initialized = false;

    /// <summary>
    /// Set together with initializationException when Awake's setup throws. GameInitScript polls it
    /// to show the error screen.
    /// </summary>
    private bool initializationError;
    private Exception initializationException;
    private static GameInit instance;
    public bool InitializationError { get { return initializationError; } }
    public Exception InitializationException { get { return initializationException; } }
    public static GameInit Instance{get{return instance;}}

    public const int SteamAppId = 503350;
    public AudioMixer AudioMixer;
    public const bool DedicatedServer = false;

    public string GameName = "WhiteNoise2";

    /// <summary>
    /// Held after an invite or a party join so that later code can read them through the public
    /// properties. They stay set until the matching Clear method is called.
    /// </summary>
    private InviteAcceptedArgs inviteAccepted;
    private InviteAcceptedArgs invitePartyAccepted;

    private PartyJoinGameArgs partyJoinGameArgs;

    /// <summary>
    /// One font slot: UpdateFonts sets targetFont.replacement to gamepadFont or keyboardFont,
    /// depending on the last input device.
    /// </summary>
    [System.Serializable]
    public class FontSet
    {
        public UIFont targetFont;
        public UIFont keyboardFont;
        public UIFont gamepadFont;
        public UIFont xboxOneFont;
        public UIFont PS4Font;
    }

    public FontSet[] Fonts = new FontSet[0];
    /// <summary>
    /// Languages, compared with Localization.language, for which every slot uses the replacements
    /// of the first FontSet.
    /// </summary>
    public string[] ForceStandardFont = new string[0];

    /// <summary>
    /// Used both to push the panel and to recognise it as the current panel, so a second copy is
    /// not pushed while it is shown.
    /// </summary>
    public string GamepadDisconnectedPanel = "UI/Menu/GamepadDisconnected";
    public string DataCorruptedPanel = "UI/Menu/DataCorrupted";

    /// <summary>
    /// Virtual hook that runs late in Awake's setup, after the network flags are read and before
    /// invites are registered. This base version only logs timestamps.
    /// </summary>
    protected virtual void Preload()
    {
        Debug.Log("Preload start:"+Time.realtimeSinceStartup);
        Debug.Log("Preload end:"+Time.realtimeSinceStartup);
    }
    // Use this for initialization
    protected void Awake () {		
        // The first GameInit becomes the singleton. Any later copy is destroyed at once and skips
        // the rest of Awake, including DontDestroyOnLoad.
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            DestroyImmediate(gameObject);
            return;
        }

        if(!initialized)
        {
            try
            {
                string[] cmd_args = Environment.GetCommandLineArgs();

                // -1 lets the platform's default frame rate apply.
                Application.targetFrameRate = -1;
                Debug.Log(Time.realtimeSinceStartup+" - Initializing platform");
                Debug.Log("Game version: "+GameGlobals.GAME_VERSION);

                GameGlobals.Init();

                InitializePlatform();

                // OnConfigLoaded is passed as the callback and applies the saved volumes and
                // fonts.
                Config.GlobalConfig.LoadConfig(OnConfigLoaded);

                GameControllerManager.Init();

                RestoreAudioMixer.Mixer = this.AudioMixer;
                // Update also sets this back to true every frame if anything turns it off.
                Application.runInBackground = true;

                GameObject goAnalytics = (GameObject)Instantiate(Resources.Load<GameObject>("GoogleAnalytics"));
                goAnalytics.GetComponent<GoogleAnalyticsV4>().bundleVersion = GameGlobals.GAME_VERSION;
                goAnalytics.SetActive(true);

                // Each flag must appear as its own exact command-line argument. Contains compares
                // whole strings, so "-disableNAT=1" would not match.
                if(cmd_args.Contains("-disableNAT"))
                {
                    QuickJoinScript.Network_AllowPunchthrough = false;
                }

                if(cmd_args.Contains("-disableDirect"))
                {
                    QuickJoinScript.Network_AllowDirect = false;
                }

                if(cmd_args.Contains("-disableRelay"))
                {
                    QuickJoinScript.Network_AllowRelay = false;
                }

                Preload();

                // Registration is skipped when no network interface exists, and in that case
                // invite callbacks are never received.
                SetupInvites();
                
                initialized = true;
                // Subscribed only after every earlier step has succeeded, so an exception leaves
                // OnSignedOut unhooked.
                Lorrevia.Game.PlatformInterface.Instance.SignedOut+= OnSignedOut;
            }catch(Exception e)
            {
                // On failure the component disables itself, which stops Update and OnGUI, and
                // initialized stays false.
                initializationException = e;

                Debug.LogException(e, this);

                this.initializationError = true;
                this.enabled = false;
            }
        }
        
        // Reached even after a failure, so the object still survives scene loads and the font,
        // sleep and cursor settings are still applied.
        DontDestroyOnLoad(gameObject);

        UpdateFonts();

        // -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen awake.
        Screen.sleepTimeout = -1;

        // CheckHideMouse overwrites this every frame with lockMode, which starts as None.
        Cursor.lockState = CursorLockMode.Confined;
    }


    private void SetupInvites()
    {
        if (Lorrevia.Game.Network.NetworkInterface.Instance != null)
        {
            Lorrevia.Game.Network.NetworkInterface.Instance.RegisterInviteAccepted(_InviteAccepted);
            Lorrevia.Game.Network.NetworkInterface.Instance.RegisterPartyInviteAccepted(_PartyInviteAccepted);
        }

    }

    /// <summary>
    /// Player 0 is set as the main player first, because the setup reads MainPlayerIndex.Value.
    /// Config, stats and progress are then created for index 0, and the main menu is loaded through
    /// LoadStage with the dedicated start panel.
    /// </summary>
    private void StartDedicated()
    {
        GameManager.SetMainPlayer(0);


        Logic.Mode.WhiteNoiseGameSetup setup = new Logic.Mode.WhiteNoiseGameSetup(GameManager.MainPlayerIndex.Value);

        GameManager.SetSetup(setup);
        GameManager.StartGame();

        Config.GameConfig.InitInstance(0);
        GameStats.InitInstance(0);
        PlayerProgressManager.InitInstance(0);

        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.StartDedicated;

        StageLoader.LoadSection = StageLoader.Sections.MainMenu;
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoadStage");
    }


    public InviteAcceptedArgs InviteAccepted{get{return this.inviteAccepted;}}
    public void ClearInviteAccepted(){
        this.inviteAccepted = null;
    }

    public InviteAcceptedArgs InvitePartyAccepted{get{return this.invitePartyAccepted;}}
    public void ClearInvitePartyAccepted(){
        this.invitePartyAccepted = null;
    }

    public PartyJoinGameArgs PartyJoinGameArgs{get{return this.partyJoinGameArgs;}}
    public void ClearPartyJoinGameArgs(){
        this.partyJoinGameArgs = null;
    }

    /// <summary>
    /// Stores the invite, then either joins at once or returns to the menu. Joining requires the
    /// invited gamer to be the main player and, when the platform knows that gamer, to be allowed
    /// online sessions; otherwise the restriction message is shown and nothing loads. If no main
    /// player is set, the nullable comparison is false, so the menu loads and the invite stays
    /// stored.
    /// </summary>
    void _InviteAccepted(object sender, InviteAcceptedArgs args)
    {
        try{
            Debug.Log("[Network]Invite accepted! Gamer: "+ args.Gamer.Gamertag);
            this.inviteAccepted = args;

            if(GameManager.MainPlayerIndex == args.Gamer.PlayerIndex)
            {
                ISignedInGamer signedInGamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(args.Gamer.PlayerIndex);
                if(signedInGamer != null && !signedInGamer.AllowOnlineSessions)
                {
                    Lorrevia.Game.PlatformInterface.Instance.ShowOnlineRestrictionMessage(args.Gamer.PlayerIndex);
                }else{
                    JoinInvited();
                }
            }else
            {
                MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Default;
                StageLoader.LoadSection = StageLoader.Sections.MainMenu;
                UnityEngine.SceneManagement.SceneManager.LoadScene("LoadStage");
            }
        }catch(Exception e){
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Follows the same flow as _InviteAccepted, but stores invitePartyAccepted and joins through
    /// JoinPartyInvited.
    /// </summary>
    void _PartyInviteAccepted(object sender, InviteAcceptedArgs args)
    {
        try{
            Debug.Log("[Network]Party invite accepted! Gamer: "+ args.Gamer.Gamertag);
            this.invitePartyAccepted = args;

            if(GameManager.MainPlayerIndex == args.Gamer.PlayerIndex)
            {
                ISignedInGamer signedInGamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(args.Gamer.PlayerIndex);
                if(signedInGamer != null && !signedInGamer.AllowOnlineSessions)
                {
                    Lorrevia.Game.PlatformInterface.Instance.ShowOnlineRestrictionMessage(args.Gamer.PlayerIndex);
                }else{
                    JoinPartyInvited();
                }
            }else
            {
                MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Default;
                StageLoader.LoadSection = StageLoader.Sections.MainMenu;
                UnityEngine.SceneManagement.SceneManager.LoadScene("LoadStage");
            }
        }catch(Exception e){
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Stops any online session held in the persistent data before GameManager.Clear runs. It then
    /// starts a fresh setup for the main player, so MainPlayerIndex must have a value. Unlike the
    /// party paths, it loads MainMenu directly instead of going through LoadStage.
    /// </summary>
    public void JoinInvited()
    {
        Logic.Mode.WhiteNoisePersistentGameData PERSISTENT_DATA;
        if(GameManager.TryGetPersistentData<Logic.Mode.WhiteNoisePersistentGameData>(out PERSISTENT_DATA))
        {
        PERSISTENT_DATA.StopOnline();
        }

        GameManager.Clear();

        Logic.Mode.WhiteNoiseGameSetup setup = new Logic.Mode.WhiteNoiseGameSetup(GameManager.MainPlayerIndex.Value);

        GameManager.SetSetup(setup);
        GameManager.StartGame();

        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.JoinInvited;
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Leaves GameManager cleared without starting a new setup. Only the JoinParty start panel
    /// tells the menu what to do next.
    /// </summary>
    public void JoinPartyInvited()
    {
        Logic.Mode.WhiteNoisePersistentGameData PERSISTENT_DATA;
        if(GameManager.TryGetPersistentData<Logic.Mode.WhiteNoisePersistentGameData>(out PERSISTENT_DATA))
        {
            PERSISTENT_DATA.StopOnline();
        }

        GameManager.Clear();

        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.JoinParty;
        StageLoader.LoadSection = StageLoader.Sections.MainMenu;
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoadStage");
    }

    /// <summary>
    /// Stores the join arguments so they can be read later, then resets the session the same way
    /// JoinInvited does, but routes through LoadStage.
    /// </summary>
    public void JoinPartyGame(PartyJoinGameArgs inviteArgs)
    {
        Debug.Log("[Network]Joining Party game! "+inviteArgs.Parameters);

        this.partyJoinGameArgs = inviteArgs;

        Logic.Mode.WhiteNoisePersistentGameData PERSISTENT_DATA;
        if(GameManager.TryGetPersistentData<Logic.Mode.WhiteNoisePersistentGameData>(out PERSISTENT_DATA))
        {
            PERSISTENT_DATA.StopOnline();
        }

        GameManager.Clear();

        Logic.Mode.WhiteNoiseGameSetup setup = new Logic.Mode.WhiteNoiseGameSetup(GameManager.MainPlayerIndex.Value);

        GameManager.SetSetup(setup);
        GameManager.StartGame();

        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.JoinPartyGame;
        StageLoader.LoadSection = StageLoader.Sections.MainMenu;
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoadStage");
    }

    /// <summary>
    /// Virtual hook that runs when the startup prompt for a storage device completes.
    /// </summary>
    protected virtual void OnInitializePlayerData()
    {

    }

    /// <summary>
    /// Starts Steam first. On an init error, or when Steam asks the process to close, it requests
    /// quit and returns before the network, gamepad and manager setup. Awake carries on after this
    /// method returns in either case.
    /// </summary>
    void InitializePlatform()
    {
        SteamPlatformInterface.InitResult result;
        result = SteamPlatformInterface.Init(this, SteamAppId);
        if(result == SteamPlatformInterface.InitResult.ErrorInitializing)
        {
            Debug.LogError("Error initializing Steam. Start steam before running the game.");

            Application.Quit();
            return;
        }else
        if(result == SteamPlatformInterface.InitResult.CloseProcess)
        {
            Debug.Log("Steam asked the game to close, closing!");

            Application.Quit();
            return;
        }

        Debug.Log(Time.realtimeSinceStartup+" - Steam API initialized");

        Lorrevia.Game.Steam.Network.SteamNetworkInterface.Init();

        // The -disableController argument swaps the SDL2 gamepad manager for the dummy one.
        bool initControllerSupport = true;
        string[] cmd_args = Environment.GetCommandLineArgs();
        if(cmd_args.Contains("-disableController"))
        {
            initControllerSupport = false;
        }

        if(initControllerSupport)
        {
            SDL2GamepadManager.Init();
        }else{
            DummyGamepadManager.Init();
        }

        Lorrevia.Game.PlatformInterface.Instance.InitStatManager();
        Lorrevia.Game.PlatformInterface.Instance.InitAwardManager();
        Lorrevia.Game.PlatformInterface.Instance.InitDLCManager();

        // Only player 0 is checked at startup. If that player's storage device isn't ready, the
        // player is asked for one, and OnInitializePlayerData runs from that callback. When the
        // device is already ready, the hook is not called here.
        ISignedInGamer signedInGamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(0);
        if(signedInGamer != null)
        {
            if(!Lorrevia.Game.Storage.StorageManager.Instance.PlayerStorageDeviceReady(signedInGamer.PlayerIndex))
            {
                Lorrevia.Game.Storage.StorageManager.Instance.AskForStorageDevice(signedInGamer.PlayerIndex, delegate (IStorageDevice device, PlayerIndex who) {
                    OnInitializePlayerData();
                });
            }
        }
    }

    /// <summary>
    /// Shows the gamepad-disconnected panel when the main gamer's gamepad, other than keyboard and
    /// mouse, reports itself disconnected. It does nothing while a panel fade is running, or when
    /// the current panel is the disconnect panel itself or one of the loading, quick-join or
    /// end-game screens.
    /// </summary>
    void CheckGamepadDisconnect()
    {
        if(GameManager.MainPlayerIndex.HasValue)
        {
            if(PanelManager.Instance != null)
            {
                
                ISignedInGamer mainGamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
                if(mainGamer == null)
                {
                    return;
                }

                if(mainGamer.MainGamepad.HasValue)
                {
                    if(mainGamer.MainGamepad != GamepadIndex.KeyboardMouse)
                    {
                        if(!Gamepad.Instance(mainGamer.MainGamepad.Value).Connected && !PanelManager.Instance.IsFading)
                        {
                            if(PanelManager.Instance.CurrentPanel == null ||
                               (PanelManager.Instance.CurrentPanel.name != GamepadDisconnectedPanel &&
                               PanelManager.Instance.CurrentPanel.name != "UI/Menu/StageLoader" &&
                               PanelManager.Instance.CurrentPanel.name != "UI/Menu/Loading" &&
                               PanelManager.Instance.CurrentPanel.name != "UI/Menu/QuickJoin" &&
                                PanelManager.Instance.CurrentPanel.name != "UI/Menu/EndGameProgress" &&
                                PanelManager.Instance.CurrentPanel.name != "UI/Menu/EndGame"))
                            {
                                Debug.Log("Loading Gamepad disconnected panel - Previous panel: "+(PanelManager.Instance.CurrentPanel != null ? PanelManager.Instance.CurrentPanel.name : string.Empty));

                                bool showDisconnectedPanel = true;
                                bool paused = true;

                                // Decides whether to show the panel and whether to record the game
                                // as already paused. If the stage is loading, no panel is shown.
                                // If the stage is playing and the round is in Playing, the round
                                // is paused here and paused becomes false. If the stage is playing
                                // but the round is in any other state, no panel is shown. Any
                                // other base state, or no stage at all, shows the panel with
                                // paused left true.
                                if(BaseStageScript.HasInstance)
                                {
                                    switch(BaseStageScript.Instance.BaseState)
                                    {
                                    case BaseStageScript.BaseStageState.Loading:
                                        showDisconnectedPanel = false;
                                        break;
                                    case BaseStageScript.BaseStageState.Playing:
                                        {
                                            StageScript stage = StageScript.Instance;

                    	                    switch(stage.State)
                                            {
                                                case StageScript.StageState.Playing:
                                                    paused = false;
                                                    StageScript.Instance.Pause();

                                                    break;
                                                default:
                                                    showDisconnectedPanel = false;
                                                    break;
                                            }
                                        }

                                        break;
                                    }
                                }

                                if(showDisconnectedPanel)
                                {
                                    GameObject panel = PanelManager.Instance.Push(GamepadDisconnectedPanel);

                                    GamepadDisconnectedScript dis = panel.GetComponent<GamepadDisconnectedScript>();
                                    // False only when this method paused a running round itself.
                                    dis.WasPaused = paused;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reacts only to the main player's sign-out; other players, or the absence of a main player,
    /// are ignored.
    /// </summary>
    void OnSignedOut(PlayerIndex playerIndex, ISignedInGamer gamer)
    {
        if(GameManager.MainPlayerIndex.HasValue)
        {
            if(playerIndex == GameManager.MainPlayerIndex.Value)
            {
                StartCoroutine(BackToPlayerSelect());
            }
        }
    }

    /// <summary>
    /// Input is disabled while the window is unfocused and re-enabled on focus, but only once the
    /// platform and gamepad managers exist.
    /// </summary>
    void OnApplicationFocus(bool isFocused)
    {
        if(PlatformInterface.Instance != null && GamepadManager.Instance != null)
        {
            if(isFocused)
            {
                Debug.Log("Won focus");
            }else
            {
                Debug.Log("Lost focus");
            }

            InputManager.Instance.Enabled = isFocused;
        }
    }

    protected virtual void OnSignOut()
    {
        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.SignedOut;

        StageLoader.LoadSection = StageLoader.Sections.MainMenu;
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoadStage");
    }

    /// <summary>
    /// Waits for the end of the frame before clearing, so the current frame finishes with its game
    /// state intact. Time scale is restored to 1 in case it was changed. The virtual OnSignOut then
    /// chooses the next scene.
    /// </summary>
    IEnumerator BackToPlayerSelect()
    {
        Debug.Log("Signing out Main player");

        yield return new WaitForEndOfFrame();

        Debug.Log("Clearing game");

        Time.timeScale = 1;

        GameManager.Clear();

        GameManager.ClearMainPlayer();

        InputManager.ClearIndices();

        OnSignOut();
    }
    /// <summary>
    /// Passed to EndAllTasks in OnApplicationQuit so the platform keeps updating while those tasks
    /// finish.
    /// </summary>
    void UpdatePlatform()
    {
        if(PlatformInterface.Instance != null)
        {
            PlatformInterface.Instance.Update();
        }
    }

    /// <summary>
    /// Shutdown order: end the stage, stop online play, finish pending tasks while the platform
    /// updates, stop networking, then dispose the gamepad, storage and platform managers, with the
    /// platform last.
    /// </summary>
    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");

        if(BaseStageScript.HasInstance)
        {
            StageScript.Instance.ExitGame(false);
        }

        Logic.Mode.WhiteNoisePersistentGameData PERSISTENT_DATA = Lorrevia.GameUtils.Mode.GameManager.GetPersistentData<Logic.Mode.WhiteNoisePersistentGameData>();
        if(PERSISTENT_DATA != null)
        {
            if(PERSISTENT_DATA.IsOnline)
            {
                PERSISTENT_DATA.StopOnline();
            }
        }

        //HACK: It's required to wait some frames so a couple of tasks can finish, so platform can dispose correctly
        Lorrevia.Game.Tasks.TaskManager.Instance.EndAllTasks(UpdatePlatform);
        
        if(NetworkServer.active){
            NetworkServer.Shutdown();
        }
        if(NetworkClient.active){
            NetworkClient.ShutdownAll();
        }
        // Reset runs whether or not a server or client was active.
        NetworkServer.Reset();

        if (GamepadManager.Instance != null)
        {
            GamepadManager.Instance.Dispose();
        }

        if(StorageManager.Instance != null)
        {
            StorageManager.Instance.Dispose();
        }

        if(PlatformInterface.Instance != null)
        {
            PlatformInterface.Instance.Dispose();
        }

    }

    /// <summary>
    /// Loads the language table from Resources and selects English.
    /// </summary>
    void InitLocalization()
    {
        TextAsset text = Resources.Load<TextAsset>("Languages/Languages");
        Localization.LoadCSV(text);
        Localization.language = "English";
    }

    /// <summary>
    /// True while the last input came from a gamepad. Update sets it, OnGUI clears it on any key
    /// event, and UpdateFonts reads it.
    /// </summary>
    private bool gamepadInput = false;
    public bool GamepadInput {get { return gamepadInput; }}

    /// <summary>
    /// Realtime of the last switch to gamepad fonts, used to allow at most one such switch per 0.5
    /// s.
    /// </summary>
    private float lastControllerFontUpdate = 0;

    /// <summary>
    /// The platform, gamepad status and input are pumped before the buttons are read, so the button
    /// check sees this frame's state.
    /// </summary>
    void Update()
    {   
        if(PlatformInterface.Instance != null)
        {
            PlatformInterface.Instance.Update();
        }

        Gamepad.UpdateStatus();

        InputManager.Instance.Update();

        float currentTime = Time.realtimeSinceStartup;

        Buttons btn; GamepadIndex gamepad = default(GamepadIndex);
        bool anyButtonPressed = Gamepad.AnyButtonPressed(out btn, ref gamepad);
        // Switches to gamepad fonts only from keyboard mode, and only 0.5 s or more after the last
        // switch. Example: a switch at 10.0 s, then a key at 10.1 s reverts to keyboard. A button
        // at 10.3 s is ignored, and one at 10.6 s switches back.
        if(anyButtonPressed && gamepadInput == false && currentTime - lastControllerFontUpdate >= 0.5f)
        {
            if(GameManager.MainPlayerIndex.HasValue)
            {
                // A main gamer bound to keyboard and mouse never switches to gamepad fonts.
                if(PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value).MainGamepad == GamepadIndex.KeyboardMouse)
                {
                    anyButtonPressed = false;
                }
            }

            if(anyButtonPressed)
            {
                gamepadInput = true;
                lastControllerFontUpdate = currentTime;
                UpdateFonts();

                // Tells scene objects through SceneUtils.BroadcastAll that the input device
                // changed.
                SceneUtils.BroadcastAll("OnGamepadInputChanged");
            }
        }

        if(!Application.runInBackground)
        {
            Application.runInBackground = true;

            Debug.Log("Re-Setting Application.runInBackground to TRUE at: "+Time.realtimeSinceStartup);
        }

        CheckHideMouse();

        CheckGamepadDisconnect();

        if(MilkParty.HasParty)
        {
            MilkParty.Instance.Update();
        }
    }

    /// <summary>
    /// Any key event returns to keyboard fonts at once, without the 0.5 s limit used in the gamepad
    /// direction.
    /// </summary>
    void OnGUI()
    {
        if(Event.current.isKey)
        {
            if(gamepadInput)
            {
                gamepadInput = false;
                UpdateFonts();

                SceneUtils.BroadcastAll("OnGamepadInputChanged");
            }
        }
    }

    /// <summary>
    /// Read by CheckHideMouse; when false, the cursor is hidden regardless of movement.
    /// </summary>
    bool showCursor = true;

    public bool ShowCursor
    {
        get
        {
            return this.showCursor;
        }
        set
        {
            this.showCursor = value;
        }
    }

    /// <summary>
    /// Applied to Cursor.lockState every frame by CheckHideMouse; Locked also hides the cursor.
    /// </summary>
    CursorLockMode lockMode = CursorLockMode.None;

    public CursorLockMode CursorLockMode
    {
        get
        {
            return this.lockMode;
        }
        set
        {
            this.lockMode = value;
        }
    }

    /// <summary>
    /// Hides the cursor after 1.5 s without mouse movement. Example: with the last move at 20.0 s,
    /// the cursor is visible at 21.4 s and hidden from 21.5 s until the position changes.
    /// </summary>
    void CheckHideMouse()
    {
        Cursor.lockState = this.lockMode;

        if(this.lockMode == CursorLockMode.Locked || !ShowCursor)
        {
            Cursor.visible = false;
            return;
        }

        Vector3 mouse = Input.mousePosition;

        if(mouse != lastMousePosition)
        {
            lastMousePosition = mouse;
            lastMouseMove = Time.realtimeSinceStartup;
        }

        if(Time.realtimeSinceStartup - lastMouseMove >= 1.5f)
        {
            Cursor.visible = false;
        }else{
            Cursor.visible = true;
        }
    }

    private float lastMouseMove = 0;
    private Vector3 lastMousePosition = Vector3.zero;

    /// <summary>
    /// Completion callback given to LoadConfig in Awake. It applies the stored volumes, then
    /// refreshes fonts.
    /// </summary>
    void OnConfigLoaded()
    {
        JukeboxScript.SetSoundVolume(Config.GlobalConfig.SoundVolume);
        JukeboxScript.SetMusicVolume(Config.GlobalConfig.MusicVolume);

        UpdateFonts();
    }

    void OnSettingsChanged()
    {
        UpdateFonts();
    }

    /// <summary>
    /// Sets each slot's replacement to its gamepad or keyboard font. When the current language is
    /// listed in ForceStandardFont, every slot takes the fonts of Fonts[0] instead. That index is
    /// read only inside the loop, so an empty Fonts array does nothing.
    /// </summary>
    void UpdateFonts()
    {
        bool forceStandard = false;
        if(ForceStandardFont != null && ForceStandardFont.Length > 0)
        {
            forceStandard = ForceStandardFont.Contains(Localization.language);
        }
		
        foreach(FontSet set in Fonts)
        {
            FontSet forced_set = set;
            if(forceStandard)
            {
                forced_set = Fonts[0];
            }

            set.targetFont.replacement = gamepadInput ? forced_set.gamepadFont : forced_set.keyboardFont;
        }
    }
}
