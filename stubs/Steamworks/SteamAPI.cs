// Steam SDK stand-in: start-up, the one local user and its voice, utilities and app ownership.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>Start-up and callback pumping.</summary>
    public static class SteamAPI
    {
        /// <summary>
        /// Succeeds when the process was started by the platform, which sets the SteamAppId
        /// environment variable to the game's id.
        /// </summary>
        public static bool Init()
        {
            uint appId;
            string value = Environment.GetEnvironmentVariable("SteamAppId");
            if (string.IsNullOrEmpty(value) || !uint.TryParse(value.Trim(), out appId) || appId == 0)
            {
                return false;
            }
            SteamState.AppId = new AppId_t(appId);
            SteamState.Initialized = true;
            return true;
        }

        /// <summary>True when the process was not started by the platform and must be relaunched through it.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SteamAppId"));
        }

        public static void RunCallbacks()
        {
            Dispatcher.Run();
        }

        /// <summary>Leaves the user's lobbies, closes P2P sessions and drops pending callbacks.</summary>
        public static void Shutdown()
        {
            if (SteamState.Initialized)
            {
                SteamMatchmaking.LeaveAllLobbies();
                SteamNetworking.Reset();
                SteamUserStats.Reset();
                SteamFriends.ClearRichPresence();
            }
            Dispatcher.Reset();
            SteamState.Initialized = false;
            SteamState.AppId = AppId_t.Invalid;
        }
    }

    /// <summary>State shared by the stand-in's interfaces.</summary>
    internal static class SteamState
    {
        /// <summary>Universe public, individual account, desktop instance, account 1.</summary>
        internal static readonly CSteamID LocalUser = new CSteamID(76561197960265729UL);

        internal static volatile bool Initialized;
        internal static AppId_t AppId;
        internal static bool RecordingVoice;

        internal static string PersonaName
        {
            get
            {
                string user = Environment.GetEnvironmentVariable("USER");
                return string.IsNullOrEmpty(user) ? "Player" : user;
            }
        }
    }

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return SteamState.LocalUser;
        }

        public static bool BLoggedOn()
        {
            return SteamState.Initialized;
        }

        /// <summary>The machine has no microphone, so recording is kept as on or off and never yields voice.</summary>
        public static void StartVoiceRecording()
        {
            SteamState.RecordingVoice = true;
        }

        public static void StopVoiceRecording()
        {
            SteamState.RecordingVoice = false;
        }

        public static EVoiceResult GetAvailableVoice(out uint pcbCompressed)
        {
            pcbCompressed = 0;
            return SteamState.RecordingVoice ? EVoiceResult.k_EVoiceResultNoData : EVoiceResult.k_EVoiceResultNotRecording;
        }

        public static EVoiceResult GetVoice(bool bWantCompressed, byte[] pDestBuffer, uint cbDestBufferSize, out uint nBytesWritten)
        {
            return GetAvailableVoice(out nBytesWritten);
        }

        /// <summary>
        /// The stand-in's voice data is already 16-bit mono PCM at the optimal rate, so it is copied;
        /// a buffer too small gets the size it needs in nBytesWritten.
        /// </summary>
        public static EVoiceResult DecompressVoice(byte[] pCompressed, uint cbCompressed, byte[] pDestBuffer, uint cbDestBufferSize, out uint nBytesWritten, uint nDesiredSampleRate)
        {
            nBytesWritten = cbCompressed;
            if (cbDestBufferSize < cbCompressed)
            {
                return EVoiceResult.k_EVoiceResultBufferTooSmall;
            }
            Buffer.BlockCopy(pCompressed, 0, pDestBuffer, 0, (int)cbCompressed);
            return EVoiceResult.k_EVoiceResultOK;
        }

        public static uint GetVoiceOptimalSampleRate()
        {
            return 11025;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return SteamState.AppId;
        }

        /// <summary>Seconds since 1970 UTC.</summary>
        public static uint GetServerRealTime()
        {
            return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>No images are loaded in the stand-in, so every handle is invalid.</summary>
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return false;
        }

        public static bool IsAPICallCompleted(SteamAPICall_t hSteamAPICall, out bool pbFailed)
        {
            return Dispatcher.IsCompleted(hSteamAPICall, out pbFailed);
        }

        /// <summary>Copies a completed call's result struct (callback id iCallbackExpected) into pCallback.</summary>
        public static bool GetAPICallResult(SteamAPICall_t hSteamAPICall, IntPtr pCallback, int cubCallback, int iCallbackExpected, out bool pbFailed)
        {
            return Dispatcher.GetResult(hSteamAPICall, pCallback, cubCallback, iCallbackExpected, out pbFailed);
        }

        public static bool IsSteamInBigPictureMode()
        {
            return false;
        }

        /// <summary>The text keyboard exists only in Big Picture mode, so it never opens here.</summary>
        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText)
        {
            return false;
        }

        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            pchText = string.Empty;
            return false;
        }
    }

    public static class SteamApps
    {
        private static readonly HashSet<uint> owned = new HashSet<uint>();

        public static string GetCurrentGameLanguage()
        {
            return "english";
        }

        public static string GetAvailableGameLanguages()
        {
            return "english";
        }

        public static bool BIsDlcInstalled(AppId_t appID)
        {
            lock (owned)
            {
                return owned.Contains(appID.m_AppId);
            }
        }

        /// <summary>
        /// STAND-IN ONLY, for tests: marks an app or DLC id as owned (or not). Nothing owns
        /// anything until a test calls this; the game and host never call it.
        /// </summary>
        public static void StandInSetOwned(AppId_t appID, bool isOwned = true)
        {
            lock (owned)
            {
                if (isOwned)
                {
                    owned.Add(appID.m_AppId);
                }
                else
                {
                    owned.Remove(appID.m_AppId);
                }
            }
        }
    }
}
