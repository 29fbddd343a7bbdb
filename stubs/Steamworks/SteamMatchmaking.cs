// Steam SDK stand-in: lobbies in a registry within the process, searched with the added filters.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        private const int MaxLobbyMembers = 250;

        private sealed class Lobby
        {
            public CSteamID Id;
            public ELobbyType Type;
            public int MaxMembers;
            public CSteamID Owner;
            public readonly List<CSteamID> Members = new List<CSteamID>();
            public readonly List<string> Keys = new List<string>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        private sealed class Filter
        {
            public string Key;
            public string Text;
            public int Number;
            public bool Numerical;
            public ELobbyComparison Comparison;
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<ulong, Lobby> lobbies = new Dictionary<ulong, Lobby>();
        private static readonly List<Filter> filters = new List<Filter>();
        private static List<CSteamID> lastList = new List<CSteamID>();
        private static uint nextLobby = 1;

        /// <summary>Creates a lobby owned and entered by the local user: LobbyCreated_t follows.</summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            return Dispatcher.Call(LobbyCreated_t.k_iCallback, () =>
            {
                if (!SteamState.Initialized || cMaxMembers < 1 || cMaxMembers > MaxLobbyMembers)
                {
                    return new LobbyCreated_t { m_eResult = EResult.k_EResultFail };
                }
                Lobby lobby;
                lock (sync)
                {
                    // Universe public, chat account, lobby instance flag, then a running number.
                    lobby = new Lobby
                    {
                        Id = new CSteamID(0x0182000000000000UL | nextLobby++),
                        Type = eLobbyType,
                        MaxMembers = cMaxMembers,
                        Owner = SteamState.LocalUser,
                    };
                    lobby.Members.Add(SteamState.LocalUser);
                    lobbies[lobby.Id.m_SteamID] = lobby;
                }
                return new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.Id.m_SteamID };
            });
        }

        /// <summary>Enters a lobby by id: LobbyEnter_t says whether it worked.</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            return Dispatcher.Call(LobbyEnter_t.k_iCallback, () =>
            {
                EChatRoomEnterResponse response;
                lock (sync)
                {
                    Lobby lobby;
                    if (!SteamState.Initialized)
                    {
                        response = EChatRoomEnterResponse.k_EChatRoomEnterResponseError;
                    }
                    else if (!lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby))
                    {
                        response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
                    }
                    else if (lobby.Members.Contains(SteamState.LocalUser))
                    {
                        response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
                    }
                    else if (lobby.Members.Count >= lobby.MaxMembers)
                    {
                        response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
                    }
                    else
                    {
                        // Entering adds the member silently, with no LobbyChatUpdate_t, where
                        // Steam sends one to the lobby's members.
                        lobby.Members.Add(SteamState.LocalUser);
                        response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
                    }
                }
                return new LobbyEnter_t { m_EChatRoomEnterResponse = (uint)response };
            });
        }

        /// <summary>Leaves a lobby; the last one out closes it, else the next member becomes owner.</summary>
        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            lock (sync)
            {
                Lobby lobby;
                if (!lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) || !lobby.Members.Remove(SteamState.LocalUser))
                {
                    return;
                }
                // Leaving posts no LobbyChatUpdate_t either, where Steam tells the remaining
                // members that the user left.
                if (lobby.Members.Count == 0)
                {
                    lobbies.Remove(steamIDLobby.m_SteamID);
                }
                else if (lobby.Owner == SteamState.LocalUser)
                {
                    lobby.Owner = lobby.Members[0];
                }
            }
        }

        internal static void LeaveAllLobbies()
        {
            List<CSteamID> ids = new List<CSteamID>();
            lock (sync)
            {
                foreach (Lobby lobby in lobbies.Values)
                {
                    if (lobby.Members.Contains(SteamState.LocalUser))
                    {
                        ids.Add(lobby.Id);
                    }
                }
            }
            foreach (CSteamID id in ids)
            {
                LeaveLobby(id);
            }
        }

        /// <summary>
        /// STAND-IN ONLY, for tests: the user accepts an invite to the lobby in the overlay, so
        /// GameLobbyJoinRequested_t follows. The game and host never call it.
        /// </summary>
        public static void StandInAcceptInvite(CSteamID steamIDLobby)
        {
            Dispatcher.Post(new GameLobbyJoinRequested_t { m_steamIDLobby = steamIDLobby });
        }

        /// <summary>Only lobbies whose string value compares so with keyToMatch's are listed by the next request.</summary>
        public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType)
        {
            lock (sync)
            {
                filters.Add(new Filter { Key = pchKeyToMatch, Text = pchValueToMatch ?? string.Empty, Comparison = eComparisonType });
            }
        }

        /// <summary>Only lobbies whose number under keyToMatch compares so with nValueToMatch are listed by the next request.</summary>
        public static void AddRequestLobbyListNumericalFilter(string pchKeyToMatch, int nValueToMatch, ELobbyComparison eComparisonType)
        {
            lock (sync)
            {
                filters.Add(new Filter { Key = pchKeyToMatch, Number = nValueToMatch, Numerical = true, Comparison = eComparisonType });
            }
        }

        /// <summary>
        /// Lists the public and invisible lobbies that have a free slot and pass the filters added
        /// since the last request (which are then cleared); read them with GetLobbyByIndex.
        /// </summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            Filter[] used;
            lock (sync)
            {
                used = filters.ToArray();
                filters.Clear();
            }
            return Dispatcher.Call(LobbyMatchList_t.k_iCallback, () =>
            {
                List<CSteamID> found = new List<CSteamID>();
                lock (sync)
                {
                    foreach (Lobby lobby in lobbies.Values)
                    {
                        if ((lobby.Type == ELobbyType.k_ELobbyTypePublic || lobby.Type == ELobbyType.k_ELobbyTypeInvisible)
                            && lobby.Members.Count < lobby.MaxMembers && Array.TrueForAll(used, f => Matches(lobby, f)))
                        {
                            found.Add(lobby.Id);
                        }
                    }
                    found.Sort();
                    lastList = found;
                }
                return new LobbyMatchList_t { m_nLobbiesMatching = (uint)found.Count };
            });
        }

        /// <summary>A lobby of the last list; Nil out of range.</summary>
        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            lock (sync)
            {
                return iLobby >= 0 && iLobby < lastList.Count ? lastList[iLobby] : CSteamID.Nil;
            }
        }

        /// <summary>Asks for a lobby's data: LobbyDataUpdate_t follows, m_bSuccess 0 if it doesn't exist.</summary>
        public static bool RequestLobbyData(CSteamID steamIDLobby)
        {
            if (steamIDLobby == CSteamID.Nil)
            {
                return false;
            }
            bool exists;
            lock (sync)
            {
                exists = lobbies.ContainsKey(steamIDLobby.m_SteamID);
            }
            Dispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bSuccess = (byte)(exists ? 1 : 0) });
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            lock (sync)
            {
                Lobby lobby;
                string value;
                if (pchKey != null && lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) && lobby.Data.TryGetValue(pchKey, out value))
                {
                    return value;
                }
                return string.Empty;
            }
        }

        /// <summary>Only the owner sets lobby data; a change raises LobbyDataUpdate_t for the members.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            if (string.IsNullOrEmpty(pchKey))
            {
                return false;
            }
            pchValue = pchValue ?? string.Empty;
            lock (sync)
            {
                Lobby lobby;
                if (!lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) || lobby.Owner != SteamState.LocalUser)
                {
                    return false;
                }
                string old;
                if (lobby.Data.TryGetValue(pchKey, out old) && old == pchValue)
                {
                    return true;
                }
                if (old == null)
                {
                    lobby.Keys.Add(pchKey);
                }
                lobby.Data[pchKey] = pchValue;
            }
            Dispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bSuccess = 1 });
            return true;
        }

        /// <summary>Only the owner removes lobby data; a removed key raises LobbyDataUpdate_t for the members.</summary>
        public static bool DeleteLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            lock (sync)
            {
                Lobby lobby;
                if (pchKey == null || !lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) || lobby.Owner != SteamState.LocalUser || !lobby.Data.Remove(pchKey))
                {
                    return false;
                }
                lobby.Keys.Remove(pchKey);
            }
            Dispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bSuccess = 1 });
            return true;
        }

        public static int GetLobbyDataCount(CSteamID steamIDLobby)
        {
            lock (sync)
            {
                Lobby lobby;
                return lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) ? lobby.Keys.Count : 0;
            }
        }

        /// <summary>The key and value at an index, cut to the buffer sizes (which count a terminating zero).</summary>
        public static bool GetLobbyDataByIndex(CSteamID steamIDLobby, int iLobbyData, out string pchKey, int cchKeyBufferSize, out string pchValue, int cchValueBufferSize)
        {
            pchKey = string.Empty;
            pchValue = string.Empty;
            lock (sync)
            {
                Lobby lobby;
                if (!lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) || iLobbyData < 0 || iLobbyData >= lobby.Keys.Count)
                {
                    return false;
                }
                string key = lobby.Keys[iLobbyData];
                pchKey = Cut(key, cchKeyBufferSize);
                pchValue = Cut(lobby.Data[key], cchValueBufferSize);
                return true;
            }
        }

        /// <summary>The owner, known to members only; Nil otherwise.</summary>
        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            lock (sync)
            {
                Lobby lobby = MemberOf(steamIDLobby);
                return lobby != null ? lobby.Owner : CSteamID.Nil;
            }
        }

        /// <summary>The number of members, known to members only; 0 otherwise.</summary>
        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            lock (sync)
            {
                Lobby lobby = MemberOf(steamIDLobby);
                return lobby != null ? lobby.Members.Count : 0;
            }
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            lock (sync)
            {
                Lobby lobby = MemberOf(steamIDLobby);
                return lobby != null && iMember >= 0 && iMember < lobby.Members.Count ? lobby.Members[iMember] : CSteamID.Nil;
            }
        }

        private static Lobby MemberOf(CSteamID steamIDLobby)
        {
            Lobby lobby;
            return lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) && lobby.Members.Contains(SteamState.LocalUser) ? lobby : null;
        }

        private static bool Matches(Lobby lobby, Filter filter)
        {
            string value;
            if (filter.Key == null || !lobby.Data.TryGetValue(filter.Key, out value))
            {
                value = string.Empty;
            }
            int order;
            if (filter.Numerical)
            {
                int number;
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    return false;
                }
                order = number.CompareTo(filter.Number);
            }
            else
            {
                order = string.CompareOrdinal(value, filter.Text);
            }
            switch (filter.Comparison)
            {
                case ELobbyComparison.k_ELobbyComparisonEqual: return order == 0;
                case ELobbyComparison.k_ELobbyComparisonNotEqual: return order != 0;
                // Steam also applies the less-than and greater-than comparisons to numerical
                // filters. Here any comparison other than Equal and NotEqual matches no lobby, so
                // such a filter empties the list.
                default: return false;
            }
        }

        private static string Cut(string text, int bufferSize)
        {
            if (bufferSize <= 0)
            {
                return string.Empty;
            }
            return text.Length > bufferSize - 1 ? text.Substring(0, bufferSize - 1) : text;
        }
    }
}
