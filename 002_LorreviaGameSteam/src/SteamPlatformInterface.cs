/*
 * Adapts the game's PlatformInterface to Steamworks. Init creates the single instance, which loads
 * presence format strings from the SteamConfig resource. _Init then starts the Steam API,
 * registers callbacks, signs in the local account in slot One and creates the leaderboard and
 * storage managers. Update must run every frame so SteamAPI.RunCallbacks dispatches the registered
 * handlers, which track overlay visibility, toggle input, raise avatar and stats events and
 * complete pending text input. Overlay calls show profiles, achievements, invites and web pages,
 * and static helpers turn Steam RGBA images into Unity textures and resolve async API calls either
 * at once or through a CallResult.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;

using UnityEngine;

using Steamworks;
using Lorrevia.Input;
using Lorrevia.Game.Scores;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Game.Steam.Scores;
using Lorrevia.Game.Steam.Awards;
using Lorrevia.Game.Steam.DLC;
using Lorrevia.Game.Steam.Stats;
using Lorrevia.Game.Steam.Storage;
using Lorrevia.Game.Tasks;
using System.Collections;
using Lorrevia.Utils;

namespace Lorrevia.Game.Steam {

    /// <summary>
    /// Main class that represents PC platform specifics and allows access to integrated services (SteamWorks).
    /// </summary>
    public class SteamPlatformInterface : PlatformInterface
    {
        /// <summary>
        /// Expected struct packing size; _Init only writes it to the log next to Packsize.value for
        /// comparison and does not check it.
        /// </summary>
        private const int PackSize = 8;

        /// <summary>
        /// Dialog names passed to ActivateGameOverlayToUser: the first opens a user's profile, the
        /// second that user's achievements.
        /// </summary>
        private const string EGameOverlayToUserSteamId = "steamid";
        private const string EGameOverlayToUserAchievements = "achievements";

        /// <summary>
        /// Casts the base singleton, so this is null before Init or when the singleton is a
        /// different PlatformInterface type.
        /// </summary>
        public static SteamPlatformInterface Instance
        {
            get
            {
                return instance as SteamPlatformInterface;
            }
        }

        /// <summary>
        /// Initialize the singleton platform interface. 
        /// Do this only once at the beggining.
        /// </summary>
        /// <param name="monoBehaviour">Any MonoBehaviour from within the game.</param>
        /// <param name="appId">ID of the Steam App.</param>
        /// <returns>A InitResult indicating success or failure.</returns>
        public static InitResult Init(MonoBehaviour monoBehaviour, uint appId)
        {
            // Only the first call builds the instance. Later calls return ErrorInitializing
            // without retrying, even if the first _Init failed, because instance stays assigned.
            if (instance == null)
            {
                instance = new SteamPlatformInterface(monoBehaviour);
                return Instance._Init(appId);
            }

            return InitResult.ErrorInitializing;
        }

        public override void InitStatManager()
        {
            SteamStatManager.Init();
        }

        public override void InitAwardManager()
        {
            SteamAwardManager.Init();
        }

        public override void InitDLCManager()
        {
            SteamDLCManager.Init();
        }

        public override void ShowSignIn(int PaneCount, bool onlineOnly)
        {
        }

        /// <summary>
        /// No sign-in UI is shown: the callback immediately receives whatever gamer holds slot One,
        /// or null if none, together with the requesting gamepad.
        /// </summary>
        public override void ShowSignIn(GamepadIndex gamepadIndex, bool onlineOnly, Action<ISignedInGamer, GamepadIndex> callback)
        {
            if (callback != null)
            {
                callback(GetGamer(PlayerIndex.One), gamepadIndex);
            }
        }

        /// <summary>
        /// Steam is shut down before the base class disposes its own state.
        /// </summary>
        public override void Dispose()
        {
            SteamAPI.Shutdown();

            base.Dispose();
        }

        /// <summary>
        /// RunCallbacks is what invokes the Callback and CallResult handlers registered in _Init
        /// and SetCallResult, so nothing from Steam arrives unless this runs each frame. Handler
        /// exceptions are logged so one failure does not break the game loop.
        /// </summary>
        public override void Update()
        {
            try
            {
                SteamAPI.RunCallbacks();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Uses Steam's server clock, in seconds since the Unix epoch, rather than the local
        /// machine clock.
        /// </summary>
        public override DateTime CurrentTime
        {
            get 
            {
                return FromUnixTime(SteamUtils.GetServerRealTime());
            }
        }

        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Adds whole seconds to the UTC epoch; for example 86400 yields exactly one day after the
        /// epoch.
        /// </summary>
        public static DateTime FromUnixTime(long unixTime)
        {
            return epoch.AddSeconds(unixTime).ToUniversalTime();
        }

        public string AvailableLanguages
        {
            get
            {
                return SteamApps.GetAvailableGameLanguages();
            }
        }

        public string CurrentLanguage
        {
            get
            {
                return SteamApps.GetCurrentGameLanguage();
            }
        }

        /// <summary>
        /// Inverse of WriteGamer: the text holds a 64-bit Steam ID, and the result is always a
        /// friend gamer whose name is fetched from Steam, whatever the player index.
        /// </summary>
        public override IGamer ReadGamer(PlayerIndex playerIndex, string data)
        {
            ulong ulongVal = data.ParseULong();
            CSteamID steamID = new CSteamID(ulongVal);
            return new SteamFriendGamer(steamID);
        }

        /// <summary>
        /// A Steam gamer is stored as its Steam ID's decimal text; any other IGamer, or null,
        /// yields an empty string.
        /// </summary>
        public override string WriteGamer(IGamer gamer)
        {
            SteamGamer sGamer = gamer as SteamGamer;
            if (sGamer != null)
            {
                return sGamer.SteamID.ToString();
            }

            return string.Empty;
        }

        /// <summary>Show a friend's gamer.</summary>
        /// <param name="who">PlayerIndex of the player showing the gamer.</param>
        /// <param name="gamer">The gamer to show.</param>
        public override void ShowGamerCard(PlayerIndex who, IGamer gamer)
        {
            SteamFriends.ActivateGameOverlayToUser(EGameOverlayToUserSteamId, (gamer as SteamGamer).SteamID);
        }

        /// <summary>Shows the achievements.</summary>
        /// <param name="who">PlayerIndex of the player requesting the achievements.</param>
        public override void ShowAchievements(PlayerIndex who)
        {
            // Nothing opens when the slot has no signed-in gamer.
            ISignedInGamer gamer = GetGamer(who);
            if (gamer != null)
            {
                SteamFriends.ActivateGameOverlayToUser(EGameOverlayToUserAchievements, (gamer as SteamGamer).SteamID);
            }
        }

        /// <summary>
        /// When running on Xbox 360, determines whether a player can send messages.
        /// </summary>
        /// <param name="who">Local player who initiates the message sending.</param>
        /// <returns>true if player can send messages, false otherwise.</returns>
        /// <remarks>
        /// On Windows, always returns true.
        /// </remarks>
        public override bool CanSendMessages(PlayerIndex who)
        {
            return true;
        }

        /// <summary>
        /// Sends a message to all of the player's friends.
        /// </summary>
        /// <param name="who">PlayerIndex of the local player sending the message.</param>
        /// <param name="message">Message to send.</param>
        /// <returns>true if message was sent, false otherwise.</returns>
        /// <remarks>On Windows, always returns true.</remarks>
        public override bool SendToFriends(PlayerIndex who, string message)
        {
            return true;
        }

        /// <summary>
        /// Both invite helpers open Steam's invite dialog for the lobby held by the given session
        /// or party.
        /// </summary>
        internal void ShowGameInvite(SteamSession session)
        {
            SteamFriends.ActivateGameOverlayInviteDialog(session.Lobby);
        }
        internal void ShowPartyInvite(SteamParty party)
        {
            SteamFriends.ActivateGameOverlayInviteDialog(party.Lobby);
        }

        /// <summary>
        /// Determines whether the guide is visible at this time.
        /// </summary>
        public override bool IsGuideVisible
        {
            get
            {
                return isGuideVisible;
            }
        }

        public override bool HasMessaging
        {
            get
            {
                return false;
            }
        }


        public override bool SupportsFriends
        {
            get { return true; }
        }

        #region Config

        /// <summary>
        /// Maps each child element name under the Presence root of SteamConfig to its value
        /// attribute; SetPresence uses these values as format strings.
        /// </summary>
        Dictionary<string, string> presenceKeys = new Dictionary<string, string>();

        /// <summary>
        /// Any failure is logged: a missing resource, bad XML, or a duplicate element name that
        /// makes Add throw. Keys added before the failure stay in the map.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                TextAsset text = (TextAsset)Resources.Load("SteamConfig");
                XDocument doc = XDocument.Parse(text.text);

                // XDocument.Element only matches the root element, so Presence must be the
                // document root; otherwise no keys load and nothing is logged.
                XElement presence = doc.Element("Presence");
                if (presence != null)
                {
                    foreach (var item in presence.Elements())
                    {
                        presenceKeys.Add(item.Name.LocalName, item.GetAttribute("value"));
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[Steam]Couldn't load config file");
                Debug.LogException(ex);
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Written only by GameOverlayActivated; true while the Steam overlay is shown.
        /// </summary>
        private bool isGuideVisible;

        /// <summary>
        /// CallResult that receives the stats request issued at the end of _Init.
        /// </summary>
        private CallResult<UserStatsReceived_t> userStatsReceivedCallback;
        private Action<UserStatsReceived_t> onUserStatsReceived;
        public event Action<UserStatsReceived_t> OnUserStatsReceived
        {
            // Lock-free subscription: read the delegate, build the combined one and swap it in
            // with CompareExchange. The loop retries if another thread replaced the field in
            // between, so no concurrent add or remove is lost.
            add
            {
                Action<UserStatsReceived_t> oldEvent, assumed;
               do
                {
                    oldEvent = onUserStatsReceived;
                    Action<UserStatsReceived_t> newEvent = (Action<UserStatsReceived_t>)Delegate.Combine(oldEvent, value);
                    assumed = System.Threading.Interlocked.CompareExchange(ref onUserStatsReceived, newEvent, oldEvent);
                } while (assumed != oldEvent);
            }

            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                Action<UserStatsReceived_t> oldEvent, assumed;
                do
                {
                    oldEvent = onUserStatsReceived;
                    Action<UserStatsReceived_t> newEvent = (Action<UserStatsReceived_t>)Delegate.Remove(oldEvent, value);
                    assumed = System.Threading.Interlocked.CompareExchange(ref onUserStatsReceived, newEvent, oldEvent);
                } while (assumed != oldEvent);
            }
        }
        /// <summary>
        /// Forwards the stats result to subscribers. The ioFailure flag is not passed on, so
        /// subscribers see only the result struct.
        /// </summary>
        private void UserStatsReceived(UserStatsReceived_t args, bool ioFailure)
        {
            if (onUserStatsReceived != null)
                onUserStatsReceived(args);
        }

        private Callback<SteamShutdown_t> shutdownRequestedCallback;
        /// <summary>
        /// Runs when Steam asks the game to exit; Application.Quit has no effect inside the Unity
        /// editor.
        /// </summary>
        private void ceSDK_ShutdownRequested(SteamShutdown_t sender)
        {
            Debug.Log("Shutdown requested! Quitting application");
            Application.Quit();
        }
        

        private Callback<AvatarImageLoaded_t> avatarImageLoadedCallback;
        private Action<AvatarImageLoaded_t> onAvatarLoaded;
        public event Action<AvatarImageLoaded_t> OnAvatarLoaded
        {
            // Same compare-and-swap pattern as OnUserStatsReceived.
            add
            {
                Action<AvatarImageLoaded_t> oldEvent, assumed;
                do
                {
                    oldEvent = onAvatarLoaded;
                    Action<AvatarImageLoaded_t> newEvent = (Action<AvatarImageLoaded_t>)Delegate.Combine(oldEvent, value);
                    assumed = System.Threading.Interlocked.CompareExchange(ref onAvatarLoaded, newEvent, oldEvent);
                } while (assumed != oldEvent);
            }

            remove
            {
                Action<AvatarImageLoaded_t> oldEvent, assumed;
                do
                {
                    oldEvent = onAvatarLoaded;
                    Action<AvatarImageLoaded_t> newEvent = (Action<AvatarImageLoaded_t>)Delegate.Remove(oldEvent, value);
                    assumed = System.Threading.Interlocked.CompareExchange(ref onAvatarLoaded, newEvent, oldEvent);
                } while (assumed != oldEvent);
            }
        }
        /// <summary>
        /// Raised from RunCallbacks when an avatar finishes loading. Pair it with the
        /// AvatarImageLoaded_t overload of GetSteamImageAsTexture2D to fill a texture.
        /// </summary>
        private void ceSDK_AvatarImageLoaded(AvatarImageLoaded_t args)
        {
            if(onAvatarLoaded != null)
                onAvatarLoaded(args);
        }

        private Callback<GameOverlayActivated_t> overlayActivatedCallback;
        /// <summary>
        /// m_bActive is a byte flag, so any non-zero value means the overlay opened. Input is
        /// enabled again only when the app has focus and the overlay is closed.
        /// </summary>
        void GameOverlayActivated(GameOverlayActivated_t state)
        {
            isGuideVisible = state.m_bActive != 0;
            //We can't get input
            InputManager.Instance.Enabled = Application.isFocused && !isGuideVisible;
        }

        #endregion
        
        #region Constructor

        /// <summary>
        /// Private so that only Init creates the singleton. Presence keys load here, before Steam
        /// is initialized.
        /// </summary>
        private SteamPlatformInterface(MonoBehaviour monoBehaviour):base(monoBehaviour)
        {
            LoadConfig();
        }

        /// <summary>
        /// Severity 1 is logged as an error with a prefix; any other severity goes to the normal
        /// log.
        /// </summary>
        private void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
        {
            if (nSeverity == 1)
            {
                Debug.LogError("Steam Warning:" + pchDebugText);
                return; ;
            }

            Debug.Log(pchDebugText);

        }

        /// <summary>
        /// SteamAPI.Init must succeed before any other Steam call. The app-ID check and
        /// RestartAppIfNecessary run before sign-in, so on a wrong ID or CloseProcess no gamer is
        /// added. The shutdown and avatar callbacks are registered by then, however.
        /// </summary>
        private InitResult _Init(uint appId)
        {
            Debug.Log("Initializing Steam API");

            bool res = SteamAPI.Init();
            if (!res)
            {
                Debug.Log("Error on SteamAPI.Init()");
                return InitResult.ErrorInitializing;
            }
            else
                Debug.Log("Steam API Initialized");

            SteamClient.SetWarningMessageHook(new SteamAPIWarningMessageHook_t(this.SteamAPIDebugTextHook));

            this.shutdownRequestedCallback = Callback<SteamShutdown_t>.Create(ceSDK_ShutdownRequested);
            this.avatarImageLoadedCallback = Callback<AvatarImageLoaded_t>.Create(ceSDK_AvatarImageLoaded);

            Debug.Log("Compiled Packsize: " + PackSize + " Steamworks Packsize: " + Packsize.value);
            // The app ID reported by the running Steam client must match the ID passed to Init.
            if ((AppId_t)appId != SteamUtils.GetAppID())
            {
                Debug.Log("Wrong AppID! " + SteamUtils.GetAppID());
                return InitResult.ErrorInitializing;
            }

            // True means Steam will relaunch the game itself, so the caller is told to close this
            // process.
            if (SteamAPI.RestartAppIfNecessary((AppId_t)appId))
            {
                return InitResult.CloseProcess;
            }


            // SignIn raises the signed-in event here, before the leaderboard, storage managers and
            // overlay callbacks exist.
            SignIn();



            //Init leaderboardManager
            leaderboardManager = new SteamLeaderboardManager(this);


            this.overlayActivatedCallback = Callback<GameOverlayActivated_t>.Create(this.GameOverlayActivated);
            // Text-input results arrive here after ShowTextInput opens the Big Picture keyboard.
            this.gamepadTextInputDismissedCallback = Callback<GamepadTextInputDismissed_t>.Create(this.GamepadTextInputEntered);

            this.userStatsReceivedCallback = CallResult<UserStatsReceived_t>.Create(UserStatsReceived);

            SteamStorageManager.Init(this);

            // The stats result goes to UserStatsReceived, either now if SetCallResult finds the
            // call already complete, or later from RunCallbacks.
            SteamAPICall_t handle = SteamUserStats.RequestUserStats(SteamUser.GetSteamID());
            SetCallResult(handle, userStatsReceivedCallback, UserStatsReceived_t.k_iCallback, UserStatsReceived);

            return InitResult.Correct;
        }

        #endregion

        #region Sign In/Out

        /// <summary>
        /// Sign In the main player using the account in the current logged in session.
        /// </summary>
        private void SignIn()
        {
            SteamSignedInGamer gamer = new SteamSignedInGamer(PlayerIndex.One);

            //There are no more players signed in currently, so sign out previous gamer in same player slot
            SignOut(PlayerIndex.One);
            AddGamer(gamer);

            InvokeSignedIn(gamer.PlayerIndex, gamer);
        }

        /// <summary>
        /// Removes signed in profile of a given player Index.
        /// </summary>
        /// <param name="who">Player Index to sign Out</param>
        public void SignOut(PlayerIndex who)
        {
            SteamSignedInGamer gamer = GetGamer(who) as SteamSignedInGamer;
            if (gamer != null)
            {
                RemoveGamer(gamer);
                InvokeSignedOut(who, gamer);
            }
        }
        #endregion

        #region Presence and status

        /// <summary>Set player presence.</summary>
        /// <param name="player">Player index.</param>
        /// <param name="presenceKey">Presence ID (e.g. key in XML config file).</param>
        /// <param name="presenceStat">Alternative string which represents presence (e.g. for Steam in raw format.)</param>
        /// <param name="values">Optional variables to format the presence string.</param>
        public override void SetPresence(PlayerIndex player, string presenceKey, string presenceStat, params string[] values)
        {
            string value;
            // The presenceStat string is the key of the format string in the config. Unknown keys
            // set nothing.
            if (presenceKeys.TryGetValue(presenceStat, out value))
            {
                // The config value is the format string; for example a value "Level {0}" with
                // values {"3"} sets status to "Level 3".
                string status = string.Format(value, values);
                Debug.Log("Setting presence: " + status);
                SteamFriends.SetRichPresence("status", status);
            }
        }
        public override void SetPresence(PlayerIndex player, string presenceKey, string presenceStat, params int[] values)
        {
            string value;
            if (presenceKeys.TryGetValue(presenceStat, out value))
            {
                // string.Format rejects a null argument array, so null values become one null
                // argument, which renders {0} as empty text. The ints are boxed one by one so that
                // they bind as separate format arguments.
                object[] args = values != null ? Array.ConvertAll(values, v => (object)v) : new object[] { null };
                string status = string.Format(value, args);
                Debug.Log("Setting presence: " + status);
                SteamFriends.SetRichPresence("status", status);
            }
        }

        /// <summary>Clears the local user's rich presence.</summary>
        public override void ClearPresence(PlayerIndex player)
        {
            // Clears every rich presence key of the local user, not only status, whatever player
            // is passed.
            SteamFriends.ClearRichPresence();
        }

        #endregion

        /// <summary>
        /// Requests the user input some kind of text.
        /// </summary>
        /// <param name="who">PlayerIndex of the user that has to enter the text.</param>
        /// <param name="title">Title of the text window.</param>
        /// <param name="message">Message to show before the text window.</param>
        /// <param name="defaultText">Default or placeholder text to show.</param>
        /// <param name="handler">Handler to return the text entered.</param>
        /// <param name="maxTextLength">Max length the text supported.</param>
        public override InputResult ShowTextInput(PlayerIndex who, string title, string message, string defaultText, TextInputResult handler, uint maxTextLength = 25)
        {
            // Only one keyboard request is tracked. A pending handler while the overlay is shown
            // means the keyboard is still open. Otherwise the earlier request counts as abandoned,
            // and its handler is told nothing was submitted.
            if (textInputHandler != null)
            {
                if (isGuideVisible)
                    return InputResult.AlreadyOpen;
                else // null the handler, send an empty response, and try again
                {
                    textInputHandler(false, PlayerIndex.One, string.Empty);
                    textInputHandler = null;
                }
            }
            // Outside Big Picture mode UnableOpenKeyboard is returned and the handler is never
            // called.
            if (!SteamUtils.IsSteamInBigPictureMode())
                return InputResult.UnableOpenKeyboard;

            // The handler is stored only if Steam actually opens the keyboard. message is shown as
            // its description and maxTextLength caps the input length.
            if (SteamUtils.ShowGamepadTextInput(EGamepadTextInputMode.k_EGamepadTextInputModeNormal, EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine, message, maxTextLength, defaultText))
            {
                textInputHandler = handler;
                return InputResult.Correct;
            }
            return InputResult.UnableOpenKeyboard;
        }

        public override OnlineRestrictionNotifyResult ShowOnlineRestrictionMessage(PlayerIndex who)
        {
            // Error is returned only when a signed-in gamer exists but is not logged on to Steam;
            // an empty slot returns None.
            SteamSignedInGamer gamer = GetGamer(who) as SteamSignedInGamer;

            if(gamer != null && !gamer.AllowOnlineSessions)
                return OnlineRestrictionNotifyResult.Error;

            return OnlineRestrictionNotifyResult.None;
        }

        /// <summary>
        /// Handler for the single outstanding gamepad keyboard request. ShowTextInput sets it, and
        /// it is cleared once a result is delivered.
        /// </summary>
        private PlatformInterface.TextInputResult textInputHandler;
        private Callback<GamepadTextInputDismissed_t> gamepadTextInputDismissedCallback;
        private void GamepadTextInputEntered(GamepadTextInputDismissed_t value)
        {
            string text = string.Empty;

            // m_unSubmittedText is the submitted length. One extra slot leaves room for the
            // terminating null: five typed characters are read with a size of 6.
            if (value.m_bSubmitted)
                SteamUtils.GetEnteredGamepadTextInput(out text, value.m_unSubmittedText + 1);

            // Cancelled input reports false with an empty string. The handler is cleared either
            // way so a new request can start.
            if (textInputHandler != null)
                textInputHandler(value.m_bSubmitted, PlayerIndex.One, text);
            textInputHandler = null;
        }

        /// <summary>
        /// Open a URL in and external browser.
        /// </summary>
        /// <param name="url">URL to open.</param>
        /// <returns>True ok, false if any error found.</returns>
        public override bool OpenURL(string url)
        {
            // Only failures raised while starting the coroutine make this return false; the
            // coroutine's later outcome is not reported.
            try
            {
                TaskManager.Instance.StartCoroutine(_OpenURL(url));
                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// isGuideVisible changes only through the overlay callback during Update, so this wait
        /// depends on Update running. Real time is used so the time scale does not stretch the 2
        /// seconds.
        /// </summary>
        private IEnumerator _OpenURL(string url)
        {
            Debug.Log("Opening URL " + url);
            SteamFriends.ActivateGameOverlayToWebPage(url);

            //Wait 2 seconds to check if the game has been pulled out
            var startTime = Time.realtimeSinceStartup;
            while (!isGuideVisible && Time.realtimeSinceStartup - startTime < 2f)
            {
                yield return null;
            }

            //If the user doesn't have Steam overlay, open the URL with the system default browser
            if (!isGuideVisible)
            {
                System.Diagnostics.Process.Start(url);
            }
        }

        #region Steamworks Utils

        /// <summary>
        /// Reads a Steam image handle synchronously. It returns null and logs a warning if the
        /// handle has no size or its pixels cannot be read.
        /// </summary>
        public static Texture2D GetSteamImageAsTexture2D(int iImage)
        {
            Texture2D ret = null;

            uint ImageWidth;
            uint ImageHeight;

            bool bIsValid = SteamUtils.GetImageSize(iImage, out ImageWidth, out ImageHeight);
            if (bIsValid)
            {
                // Each pixel takes 4 bytes; a 64x64 avatar needs 16384 bytes, and flip holds one
                // 256-byte row.
                byte[] image = new byte[ImageWidth * ImageHeight * 4];
                byte[] flip = new byte[ImageWidth * 4];

                bIsValid = SteamUtils.GetImageRGBA(iImage, image, (int)(ImageWidth * ImageHeight * 4));
                if (bIsValid)
                {
                    // Rows are swapped top to bottom because Steam supplies the top row first,
                    // while LoadRawTextureData fills a texture from its bottom row. With height 4,
                    // rows 0 and 3 swap, then 1 and 2; with height 5 the middle row 2 stays put.
                    for (int i = 0; i < ImageHeight / 2; i++)
                    {
                        Array.Copy(image, i * ImageWidth * 4, flip, 0, ImageWidth * 4);
                        Array.Copy(image, (ImageHeight - i - 1) * ImageWidth * 4, image, i * ImageWidth * 4, ImageWidth * 4);
                        Array.Copy(flip, 0, image, (ImageHeight - i - 1) * ImageWidth * 4, ImageWidth * 4);
                    }

                    // The texture has no mipmaps, and linear is false, so the data is treated as
                    // sRGB.
                    ret = new Texture2D((int)ImageWidth, (int)ImageHeight, TextureFormat.RGBA32, false, false);
                    ret.LoadRawTextureData(image);
                    ret.Apply();
                }
                else
                {
                    Debug.LogWarning("Invalid Steam RGBA image! " + iImage);
                }
            }
            else
            {
                Debug.LogWarning("Invalid Steam image! " + iImage);
            }

            return ret;
        }

        /// <summary>
        /// Fills an existing texture from an avatar-loaded event, using the size the event carries
        /// instead of querying it. If the read fails, the texture is left unchanged.
        /// </summary>
        public static void GetSteamImageAsTexture2D(AvatarImageLoaded_t image, Texture2D texture)
        {
            int ImageWidth = image.m_iWide;
            int ImageHeight = image.m_iTall;

            byte[] flipBuffer = new byte[ImageWidth * ImageHeight * 4];
            byte[] flipLine = new byte[ImageWidth * 4];

            bool bIsValid = SteamUtils.GetImageRGBA(image.m_iImage, flipBuffer, ImageWidth * ImageHeight * 4);
            if (bIsValid)
            {
                for (int i = 0; i < ImageHeight / 2; i++)
                {
                    Array.Copy(flipBuffer, i * ImageWidth * 4, flipLine, 0, ImageWidth * 4);
                    Array.Copy(flipBuffer, (ImageHeight - i - 1) * ImageWidth * 4, flipBuffer, i * ImageWidth * 4, ImageWidth * 4);
                    Array.Copy(flipLine, 0, flipBuffer, (ImageHeight - i - 1) * ImageWidth * 4, ImageWidth * 4);
                }

                // Resize reallocates the texture to the avatar's size and format so the raw data
                // length matches.
                texture.Resize(ImageWidth, ImageHeight, TextureFormat.RGBA32, false);
                texture.LoadRawTextureData(flipBuffer);
                texture.Apply();
            }
            else
            {
                Debug.LogWarning("Invalid Steam RGBA image! " + image.m_iImage);
            }
        }

        /// <summary>
        /// Resolves a Steam async call. It returns true when callback already ran here, for an
        /// invalid handle or a completed call. It returns false when the callback was registered on
        /// callResult to run later from RunCallbacks.
        /// </summary>
        internal static bool SetCallResult<T>(SteamAPICall_t call, CallResult<T> callResult, int k_iCallback, CallResult<T>.APIDispatchDelegate callback)
        {
            // An invalid handle means the request was never issued, so callback gets a default
            // result with ioFailure set to true.
            if (call == SteamAPICall_t.Invalid)
            {
                callback(default(T), true);
                return true;
            }

            bool failed;
            if (SteamUtils.IsAPICallCompleted(call, out failed))
            {
                // Copies the completed result into unmanaged memory sized for T and marshals it
                // back. If retrieval fails, an error is logged and callback is not invoked,
                // although true is still returned.
                IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
                if (SteamUtils.GetAPICallResult(call, buffer, Marshal.SizeOf(typeof(T)), k_iCallback, out failed))
                {
                    T res = (T)Marshal.PtrToStructure(buffer, typeof(T));
                    callback(res, failed);
                }
                else
                {
                    Debug.LogError("Error on GetAPICallResult!");
                }

                return true;
            }

            // The callback runs from a later SteamAPI.RunCallbacks once the call finishes.
            callResult.Set(call, callback);

            return false;
        }

        #endregion

        /// <summary>
        /// Result of initializing the platform interface.
        /// </summary>
        public enum InitResult
        {
            /// <summary>
            /// Correct is returned only after sign-in, the managers and the stats request are all
            /// set up.
            /// </summary>
            Correct = 0,
            ErrorInitializing = 1,
            CloseProcess = 2,
        }
    }

}
