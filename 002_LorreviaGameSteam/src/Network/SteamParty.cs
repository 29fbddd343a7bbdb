// Makers' Steam layer: a party of gamers as a Steam lobby.
using System;
using System.Collections.Generic;

using UnityEngine;

using Steamworks;
using Lorrevia.Game.Network;
using Lorrevia.Utils;

namespace Lorrevia.Game.Steam.Network
{
    /// <summary>
    /// A party lobby. Its owner is the party host, who publishes in the lobby data its name, the
    /// game lobby the party goes into ("game") and the member it kicks ("kick"); the members
    /// follow these in Update.
    /// </summary>
    public class SteamParty : IParty
    {
        internal const string KeyGame = "game";
        internal const string KeyKick = "kick";

        private readonly CSteamID lobby;
        private readonly Dictionary<CSteamID, IGamer> gamers = new Dictionary<CSteamID, IGamer>();
        private string lastGame;
        private bool left;

        /// <param name="lobby">The party lobby, already entered.</param>
        public SteamParty(CSteamID lobby)
        {
            this.lobby = lobby;
            // A game the host went into before this member came is not followed.
            lastGame = SteamMatchmaking.GetLobbyData(lobby, KeyGame);
        }

        /// <summary>Raised once the party is left: by Leave, a kick or the lobby closing.</summary>
        public event Action<IParty> OnLeave;

        /// <summary>Raised on the members when the host goes into a game.</summary>
        public event Action<PartyJoinGameArgs> OnJoinGame;

        public CSteamID Lobby
        {
            get { return lobby; }
        }

        public bool IsHost
        {
            get { return !left && SteamMatchmaking.GetLobbyOwner(lobby) == SteamUser.GetSteamID(); }
        }

        public string HostGamertag
        {
            get
            {
                string host = SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.KeyHost);
                return !string.IsNullOrEmpty(host) ? host : SteamFriends.GetFriendPersonaName(SteamMatchmaking.GetLobbyOwner(lobby));
            }
        }

        public int MemberCount
        {
            get { return SteamMatchmaking.GetNumLobbyMembers(lobby); }
        }

        /// <summary>
        /// The member at the index: the local one as its signed-in gamer, the others as friend
        /// gamers; null past the last.
        /// </summary>
        public IGamer GetMember(int index)
        {
            CSteamID member = SteamMatchmaking.GetLobbyMemberByIndex(lobby, index);
            if (member == CSteamID.Nil)
            {
                return null;
            }

            if (member == SteamUser.GetSteamID() && PlatformInterface.Instance != null)
            {
                ISignedInGamer local = PlatformInterface.Instance.GetGamer(PlayerIndex.One);
                if (local != null)
                {
                    return local;
                }
            }

            IGamer gamer;
            if (!gamers.TryGetValue(member, out gamer))
            {
                gamer = new SteamFriendGamer(member);
                gamers[member] = gamer;
            }

            return gamer;
        }

        /// <summary>
        /// The host asks a member to leave; the member leaves on its next Update.
        /// </summary>
        public void Kick(IGamer gamer)
        {
            SteamGamer steamGamer = gamer as SteamGamer;
            if (IsHost && steamGamer != null && steamGamer.SteamID != SteamUser.GetSteamID())
            {
                SteamMatchmaking.SetLobbyData(lobby, KeyKick, steamGamer.SteamID.ToString());
            }
        }

        public void Leave()
        {
            if (left)
            {
                return;
            }

            SteamMatchmaking.LeaveLobby(lobby);
            Left();
        }

        public void ShowInviteDialog()
        {
            if (SteamPlatformInterface.Instance != null)
            {
                SteamPlatformInterface.Instance.ShowPartyInvite(this);
            }
        }

        /// <summary>
        /// The host keeps its name published and clears a kick once done; a member leaves when
        /// kicked and follows the host into a new game.
        /// </summary>
        public void Update()
        {
            if (left)
            {
                return;
            }

            if (MemberCount == 0)
            {
                Debug.LogWarning("[Steam] No longer in party lobby " + lobby);
                Left();
                return;
            }

            CSteamID self = SteamUser.GetSteamID();
            string kicked = SteamMatchmaking.GetLobbyData(lobby, KeyKick);
            if (IsHost)
            {
                string name = SteamFriends.GetPersonaName();
                if (SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.KeyHost) != name)
                {
                    SteamMatchmaking.SetLobbyData(lobby, SteamNetworkInterface.KeyHost, name);
                }

                if (!string.IsNullOrEmpty(kicked) && !IsMember(new CSteamID(kicked.ParseULong())))
                {
                    SteamMatchmaking.SetLobbyData(lobby, KeyKick, string.Empty);
                }

                return;
            }

            if (kicked == self.ToString())
            {
                Debug.Log("[Steam] Kicked from the party");
                Leave();
                return;
            }

            string game = SteamMatchmaking.GetLobbyData(lobby, KeyGame);
            if (!string.IsNullOrEmpty(game) && game != lastGame)
            {
                lastGame = game;
                Action<PartyJoinGameArgs> handler = OnJoinGame;
                if (handler != null)
                {
                    handler(new PartyJoinGameArgs(new CSteamID(game.ParseULong())));
                }
            }
        }

        /// <summary>
        /// The host publishes the game lobby the members are to join.
        /// </summary>
        internal void SetGame(CSteamID gameLobby)
        {
            if (IsHost)
            {
                lastGame = gameLobby.ToString();
                SteamMatchmaking.SetLobbyData(lobby, KeyGame, lastGame);
            }
        }

        private bool IsMember(CSteamID user)
        {
            int count = MemberCount;
            for (int i = 0; i < count; i++)
            {
                if (SteamMatchmaking.GetLobbyMemberByIndex(lobby, i) == user)
                {
                    return true;
                }
            }

            return false;
        }

        private void Left()
        {
            left = true;

            Action<IParty> handler = OnLeave;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
