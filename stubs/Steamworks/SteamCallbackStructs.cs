// Steam SDK stand-in: the callback and call result structs; call results carry their k_iCallback id.
using System.Runtime.InteropServices;

namespace Steamworks
{
    /// <summary>Steam asks the game to quit.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct SteamShutdown_t
    {
    }

    /// <summary>The overlay opened (1) or closed (0).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    /// <summary>An avatar image asked for has arrived.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct AvatarImageLoaded_t
    {
        public int m_iImage;
        public int m_iWide;
        public int m_iTall;
    }

    /// <summary>The Big Picture text keyboard was closed.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct GamepadTextInputDismissed_t
    {
        [MarshalAs(UnmanagedType.I1)]
        public bool m_bSubmitted;
        public uint m_unSubmittedText;
    }

    /// <summary>The user accepted an invite to a lobby through the overlay.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }

    /// <summary>Result of SteamUserStats.RequestUserStats.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct UserStatsReceived_t
    {
        public const int k_iCallback = 1101;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    /// <summary>Result of SteamUserStats.FindOrCreateLeaderboard.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct LeaderboardFindResult_t
    {
        public const int k_iCallback = 1104;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    /// <summary>Result of SteamUserStats.DownloadLeaderboardEntries.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct LeaderboardScoresDownloaded_t
    {
        public const int k_iCallback = 1105;
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    /// <summary>Result of SteamUserStats.UploadLeaderboardScore.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct LeaderboardScoreUploaded_t
    {
        public const int k_iCallback = 1106;
        public byte m_bSuccess;
    }

    /// <summary>One entry read by SteamUserStats.GetDownloadedLeaderboardEntry.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
        public int m_cDetails;
    }

    /// <summary>Result of SteamMatchmaking.CreateLobby.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct LobbyCreated_t
    {
        public const int k_iCallback = 513;
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>Result of SteamMatchmaking.JoinLobby.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct LobbyEnter_t
    {
        public const int k_iCallback = 504;
        public uint m_EChatRoomEnterResponse;
    }

    /// <summary>Result of SteamMatchmaking.RequestLobbyList.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct LobbyMatchList_t
    {
        public const int k_iCallback = 510;
        public uint m_nLobbiesMatching;
    }

    /// <summary>A lobby's data changed, or the data asked for by RequestLobbyData arrived.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public byte m_bSuccess;
    }

    /// <summary>A user sent the first packet of a P2P session.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct P2PSessionRequest_t
    {
        public CSteamID m_steamIDRemote;
    }

    /// <summary>State of a P2P session, read with SteamNetworking.GetP2PSessionState.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = Packsize.value)]
    public struct P2PSessionState_t
    {
        public byte m_bConnectionActive;
        public byte m_bConnecting;
    }
}
