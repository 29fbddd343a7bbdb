// Makers' Steam layer: the sessions a lobby search found.
using System;
using System.Collections.Generic;

using Steamworks;
using Lorrevia.Game.Network;
using Lorrevia.Utils;

namespace Lorrevia.Game.Steam.Network
{
    /// <summary>
    /// A session lobby as its data read when found (see SteamNetworkInterface's keys).
    /// </summary>
    internal class SteamAvailableSession : IAvailableSession
    {
        private readonly CSteamID lobby;
        private readonly string hostGamertag;
        private readonly LobbyProperties properties;
        private readonly Lorrevia.Game.Network.SessionState state;
        private readonly bool open;
        private readonly bool allowJoinInProgress;
        private readonly int members;
        private readonly int maxMembers;

        /// <summary>
        /// All lobby data is read once here. The object is a snapshot of the lobby at search time
        /// and does not follow later changes.
        /// </summary>
        public SteamAvailableSession(CSteamID lobby)
        {
            this.lobby = lobby;
            hostGamertag = SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.KeyHost);
            properties = new LobbyProperties(lobby);
            state = (Lorrevia.Game.Network.SessionState)GameMath.ParseInt(SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.KeyState));
            // Only the exact string "1" counts as true; an absent key or any other value reads as
            // false.
            open = SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.KeyJoinable) == "1";
            allowJoinInProgress = SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.KeyJoinInProgress) == "1";
            members = GameMath.ParseInt(SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.KeyMembers));
            maxMembers = GameMath.ParseInt(SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.KeyMaxMembers));
        }

        public CSteamID Lobby
        {
            get { return lobby; }
        }

        public string UniqueId
        {
            get { return lobby.ToString(); }
        }

        public string HostGamertag
        {
            get { return hostGamertag; }
        }

        public ISessionProperties SessionProperties
        {
            get { return properties; }
        }

        public Lorrevia.Game.Network.SessionState SessionState
        {
            get { return state; }
        }

        public bool IsOpen
        {
            get { return open; }
        }

        public bool AllowJoinInProgress
        {
            get { return allowJoinInProgress; }
        }

        public int CurrentGamerCount
        {
            get { return members; }
        }

        public int OpenPublicGamerSlots
        {
            // Clamped so a member count above the maximum gives 0 rather than a negative number.
            // For example, a maximum of 4 with 5 members gives 0, and 4 with 3 gives 1.
            get { return Math.Max(0, maxMembers - members); }
        }

        /// <summary>Steam gives no round trip to a lobby's host.</summary>
        public bool IsAverageRoundtripTimeAvailable
        {
            get { return false; }
        }

        public float AverageRoundtripTime
        {
            get { return 0f; }
        }

        /// <summary>
        /// Whether the session is open, has room for the gamers and, if started, takes joins in
        /// progress.
        /// </summary>
        public bool CanJoin(int gamers)
        {
            // For example, an open lobby with 1 free slot refuses a party of 2, and a game in
            // progress is refused unless join in progress was allowed.
            return open && OpenPublicGamerSlots >= gamers && (state != Lorrevia.Game.Network.SessionState.InProgress || allowJoinInProgress);
        }

        /// <summary>
        /// The session property slots as the lobby held them; only the host may write them.
        /// </summary>
        private sealed class LobbyProperties : ISessionProperties
        {
            private readonly int?[] values = new int?[SessionFindProperties.SlotCount];

            public LobbyProperties(CSteamID lobby)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Each slot is stored under its index as the key, "0", "1" and so on. A
                    // missing or empty value leaves the slot null.
                    string value = SteamMatchmaking.GetLobbyData(lobby, i.IntToString());
                    if (!string.IsNullOrEmpty(value))
                    {
                        values[i] = GameMath.ParseInt(value);
                    }
                }
            }

            public int? this[int index]
            {
                // Indices out of range read as null instead of throwing.
                get { return index >= 0 && index < values.Length ? values[index] : null; }
                set { throw new InvalidOperationException("A found session's properties can't be changed"); }
            }
        }
    }

    /// <summary>
    /// The sessions one lobby search found.
    /// </summary>
    internal class SteamAvailableSessionCollection : IAvailableSessionCollection
    {
        private readonly List<IAvailableSession> sessions;

        public SteamAvailableSessionCollection(List<IAvailableSession> sessions)
        {
            // Keeps the given list itself, not a copy.
            this.sessions = sessions;
        }

        public int Count
        {
            get { return sessions.Count; }
        }

        public IAvailableSession this[int index]
        {
            get { return sessions[index]; }
        }

        public IEnumerable<IAvailableSession> Sessions
        {
            get { return sessions; }
        }
    }
}
