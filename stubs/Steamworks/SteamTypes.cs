// Steam SDK stand-in: handle and id types, enums and the struct packing constant.
using System;

namespace Steamworks
{
    /// <summary>Struct packing of the SDK's callback structs.</summary>
    public static class Packsize
    {
        /// <summary>
        /// Fixed at 8 in this stub; Steamworks.NET uses 4 on Linux and macOS builds and 8 on
        /// Windows.
        /// </summary>
        public const int value = 8;
    }

    /// <summary>A Steam account, lobby or other entity id.</summary>
    [Serializable]
    public struct CSteamID : IEquatable<CSteamID>, IComparable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public static explicit operator ulong(CSteamID that)
        {
            return that.m_SteamID;
        }

        public static bool operator ==(CSteamID x, CSteamID y)
        {
            return x.m_SteamID == y.m_SteamID;
        }

        public static bool operator !=(CSteamID x, CSteamID y)
        {
            return !(x == y);
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object other)
        {
            return other is CSteamID && this == (CSteamID)other;
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        public int CompareTo(CSteamID other)
        {
            return m_SteamID.CompareTo(other.m_SteamID);
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    /// <summary>A Steam application (game or DLC) id.</summary>
    [Serializable]
    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0x0);

        public uint m_AppId;

        /// <summary>
        /// This stub has no explicit cast back to uint, unlike Steamworks.NET; read m_AppId
        /// instead.
        /// </summary>
        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public static explicit operator AppId_t(uint value)
        {
            return new AppId_t(value);
        }

        public static bool operator ==(AppId_t x, AppId_t y)
        {
            return x.m_AppId == y.m_AppId;
        }

        public static bool operator !=(AppId_t x, AppId_t y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is AppId_t && this == (AppId_t)other;
        }

        public override int GetHashCode()
        {
            return m_AppId.GetHashCode();
        }

        public override string ToString()
        {
            return m_AppId.ToString();
        }
    }

    /// <summary>Handle of an asynchronous call whose result comes as a call result.</summary>
    [Serializable]
    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0x0);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }

        public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y)
        {
            return x.m_SteamAPICall == y.m_SteamAPICall;
        }

        public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is SteamAPICall_t && this == (SteamAPICall_t)other;
        }

        public override int GetHashCode()
        {
            return m_SteamAPICall.GetHashCode();
        }
    }

    /// <summary>Handle of a leaderboard found or created this run.</summary>
    [Serializable]
    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;

        public SteamLeaderboard_t(ulong value)
        {
            m_SteamLeaderboard = value;
        }
    }

    /// <summary>Handle of a downloaded set of leaderboard entries.</summary>
    [Serializable]
    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;

        public SteamLeaderboardEntries_t(ulong value)
        {
            m_SteamLeaderboardEntries = value;
        }
    }

    /// <summary>Called with the SDK's warning messages; severity 1 is a warning.</summary>
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, System.Text.StringBuilder pchDebugText);

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
    }

    public enum EVoiceResult
    {
        k_EVoiceResultOK = 0,
        k_EVoiceResultNotRecording = 2,
        k_EVoiceResultNoData = 3,
        k_EVoiceResultBufferTooSmall = 4,
    }

    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04,
    }

    public enum EGamepadTextInputMode
    {
        k_EGamepadTextInputModeNormal = 0,
    }

    public enum EGamepadTextInputLineMode
    {
        k_EGamepadTextInputLineModeSingleLine = 0,
    }

    public enum EP2PSend
    {
        k_EP2PSendUnreliable = 0,
        k_EP2PSendUnreliableNoDelay = 1,
        k_EP2PSendReliable = 2,
    }

    public enum ELobbyType
    {
        k_ELobbyTypePrivate = 0,
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
        k_ELobbyTypeInvisible = 3,
    }

    /// <summary>How a lobby's value compares with a list filter's value.</summary>
    public enum ELobbyComparison
    {
        k_ELobbyComparisonEqual = 0,
        k_ELobbyComparisonNotEqual = 3,
    }

    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2,
        k_EChatRoomEnterResponseNotAllowed = 3,
        k_EChatRoomEnterResponseFull = 4,
        k_EChatRoomEnterResponseError = 5,
    }

    public enum ELeaderboardSortMethod
    {
        k_ELeaderboardSortMethodDescending = 2,
    }

    public enum ELeaderboardDisplayType
    {
        k_ELeaderboardDisplayTypeNumeric = 1,
    }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodKeepBest = 1,
        k_ELeaderboardUploadScoreMethodForceUpdate = 2,
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2,
    }
}
