// Makers' framework: the kinds, states and settings of network sessions.
namespace Lorrevia.Game.Network
{
    /// <summary>
    /// Which sessions a session belongs to and a search looks through.
    /// </summary>
    public enum SessionType
    {
        Online = 0,
        TitleSession = 1,
        Xna = 2,
    }

    /// <summary>
    /// How far a search looks. Close to Worldwide widen in order.
    /// </summary>
    public enum SearchRange
    {
        Close = 0,
        Worldwide = 1,
        OnlineOfflineAdHoc = 2,
        TitleSessions = 3,
    }

    /// <summary>
    /// Who may find and join a session.
    /// </summary>
    public enum SessionVisibility
    {
        Public = 0,
        FriendsOnly = 1,
        Private = 2,

        /// <summary>Joinable, but never listed by a search.</summary>
        Invisible = 3,
    }

    public enum SessionState
    {
        /// <summary>In the lobby, the game not started.</summary>
        Waiting = 0,

        /// <summary>The game has started.</summary>
        InProgress = 1,
    }

    public enum SessionJoinError
    {
        Unknown = 0,
        Error = 1,
        NotAllowed = 2,
        SessionFull = 3,
        SessionNotFound = 4,
        SessionNotJoinable = 5,
    }

    /// <summary>
    /// What voice chat the platform offers.
    /// </summary>
    public enum VoiceSupportMode
    {
        /// <summary>Voice can be sent at will (push to talk too).</summary>
        Supported = 0,

        /// <summary>Voice is either on or off.</summary>
        OpenMicOnly = 1,
    }
}
