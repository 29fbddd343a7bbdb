// Steam SDK stand-in: stats, achievements and leaderboards of the local user, kept in memory for the run.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private const int MaxLeaderboardNameLength = 128;
        private const int MaxLeaderboardDetails = 64;

        private sealed class Board
        {
            public SteamLeaderboard_t Handle;
            public string Name;
            public readonly List<Entry> Entries = new List<Entry>();
        }

        private sealed class Entry
        {
            public CSteamID User;
            public int Score;
            public int[] Details;
            public long Order;
            public int Rank;
        }

        private static readonly object sync = new object();

        // What the "server" keeps (written by StoreStats) and what the client has loaded and changed.
        private static readonly Dictionary<string, double> storedStats = new Dictionary<string, double>();
        private static readonly Dictionary<string, bool> storedAchievements = new Dictionary<string, bool>();
        private static readonly Dictionary<string, double> stats = new Dictionary<string, double>();
        private static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
        private static bool received;

        private static readonly Dictionary<string, Board> boards = new Dictionary<string, Board>();
        private static readonly List<Board> boardList = new List<Board>();
        private static readonly Dictionary<ulong, Entry[]> downloads = new Dictionary<ulong, Entry[]>();
        private static ulong nextDownload = 1;
        private static long nextOrder;

        /// <summary>
        /// Loads a user's stats and achievements: UserStatsReceived_t follows. For the local user the
        /// stored values become the current ones; only then do GetStat/SetStat and the like work.
        /// </summary>
        public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser)
        {
            return Dispatcher.Call(UserStatsReceived_t.k_iCallback, () =>
            {
                UserStatsReceived_t result = new UserStatsReceived_t
                {
                    m_steamIDUser = steamIDUser,
                    m_eResult = EResult.k_EResultFail,
                };
                // Only the local user's stats load in this stub. Steam loads other users' stats
                // too, and this stub fails them.
                if (SteamState.Initialized && steamIDUser == SteamState.LocalUser)
                {
                    lock (sync)
                    {
                        Copy(storedStats, stats);
                        Copy(storedAchievements, achievements);
                        received = true;
                    }
                    result.m_eResult = EResult.k_EResultOK;
                }
                return result;
            });
        }

        /// <summary>A stat's current value; a stat never set reads 0. False before the stats are received.</summary>
        public static bool GetStat(string pchName, out int pData)
        {
            double value;
            bool ok = ReadStat(pchName, out value);
            pData = (int)value;
            return ok;
        }

        public static bool SetStat(string pchName, int nData)
        {
            return WriteStat(pchName, nData);
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            lock (sync)
            {
                if (!received || string.IsNullOrEmpty(pchName))
                {
                    return false;
                }
                achievements.TryGetValue(pchName, out pbAchieved);
                return true;
            }
        }

        public static bool SetAchievement(string pchName)
        {
            return MarkAchievement(pchName, true);
        }

        public static bool ClearAchievement(string pchName)
        {
            return MarkAchievement(pchName, false);
        }

        private static bool MarkAchievement(string pchName, bool achieved)
        {
            lock (sync)
            {
                if (!received || string.IsNullOrEmpty(pchName))
                {
                    return false;
                }
                achievements[pchName] = achieved;
                return true;
            }
        }

        /// <summary>Sends the changed stats and achievements to the server.</summary>
        public static bool StoreStats()
        {
            // This stub stores at once and posts no UserStatsStored_t. Steam uploads
            // asynchronously and reports the result with that callback.
            lock (sync)
            {
                if (!received)
                {
                    return false;
                }
                Copy(stats, storedStats);
                Copy(achievements, storedAchievements);
            }
            return true;
        }

        /// <summary>Finds a leaderboard or makes it (higher scores first): LeaderboardFindResult_t follows.</summary>
        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            return Dispatcher.Call(LeaderboardFindResult_t.k_iCallback, () =>
            {
                LeaderboardFindResult_t result = new LeaderboardFindResult_t();
                if (!SteamState.Initialized || string.IsNullOrEmpty(pchLeaderboardName) || pchLeaderboardName.Length > MaxLeaderboardNameLength)
                {
                    return result;
                }
                // The sort method and display type are ignored here, so every board ranks higher
                // scores first. Steam sorts ascending when asked to.
                lock (sync)
                {
                    Board board;
                    if (!boards.TryGetValue(pchLeaderboardName, out board))
                    {
                        board = new Board { Handle = new SteamLeaderboard_t((ulong)boardList.Count + 1), Name = pchLeaderboardName };
                        boards[pchLeaderboardName] = board;
                        boardList.Add(board);
                    }
                    result.m_hSteamLeaderboard = board.Handle;
                    result.m_bLeaderboardFound = 1;
                }
                return result;
            });
        }

        public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard)
        {
            lock (sync)
            {
                Board board = BoardOf(hSteamLeaderboard);
                return board != null ? board.Name : string.Empty;
            }
        }

        public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
        {
            lock (sync)
            {
                Board board = BoardOf(hSteamLeaderboard);
                return board != null ? board.Entries.Count : 0;
            }
        }

        /// <summary>
        /// Uploads the local user's score: KeepBest keeps the better of the old and new score,
        /// ForceUpdate replaces it. LeaderboardScoreUploaded_t follows.
        /// </summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            int count = Math.Max(0, Math.Min(Math.Min(cScoreDetailsCount, MaxLeaderboardDetails), pScoreDetails != null ? pScoreDetails.Length : 0));
            int[] details = new int[count];
            if (count > 0)
            {
                Array.Copy(pScoreDetails, details, count);
            }
            return Dispatcher.Call(LeaderboardScoreUploaded_t.k_iCallback, () =>
            {
                LeaderboardScoreUploaded_t result = new LeaderboardScoreUploaded_t();
                lock (sync)
                {
                    Board board = BoardOf(hSteamLeaderboard);
                    if (board == null || !SteamState.Initialized)
                    {
                        return result;
                    }
                    result.m_bSuccess = 1;
                    Entry entry = board.Entries.Find(e => e.User == SteamState.LocalUser);
                    if (entry != null && eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest
                        && Compare(entry.Score, nScore) <= 0)
                    {
                        return result;
                    }
                    if (entry == null)
                    {
                        entry = new Entry { User = SteamState.LocalUser };
                        board.Entries.Add(entry);
                    }
                    entry.Score = nScore;
                    entry.Details = details;
                    entry.Order = nextOrder++;
                    Rank(board);
                }
                return result;
            });
        }

        /// <summary>
        /// Downloads entries: Global by rank (start and end are ranks from 1), GlobalAroundUser by
        /// offsets from the local user's rank, Friends the local user's own entry (no friends here).
        /// LeaderboardScoresDownloaded_t follows; read them with GetDownloadedLeaderboardEntry.
        /// </summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            return Dispatcher.Call(LeaderboardScoresDownloaded_t.k_iCallback, () =>
            {
                LeaderboardScoresDownloaded_t result = new LeaderboardScoresDownloaded_t();
                lock (sync)
                {
                    Board board = BoardOf(hSteamLeaderboard);
                    List<Entry> picked = new List<Entry>();
                    if (board != null)
                    {
                        int user = board.Entries.FindIndex(e => e.User == SteamState.LocalUser);
                        int first = -1;
                        int last = -2;
                        switch (eLeaderboardDataRequest)
                        {
                            case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                                first = Math.Max(nRangeStart, 1) - 1;
                                last = nRangeEnd - 1;
                                break;
                            case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                                if (user >= 0)
                                {
                                    first = Math.Max(user + nRangeStart, 0);
                                    last = user + nRangeEnd;
                                }
                                break;
                            case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                                first = last = user;
                                break;
                        }
                        for (int i = Math.Max(first, 0); i <= last && i < board.Entries.Count; i++)
                        {
                            Entry entry = board.Entries[i];
                            picked.Add(new Entry { User = entry.User, Score = entry.Score, Details = entry.Details, Rank = i + 1 });
                        }
                    }
                    ulong handle = nextDownload++;
                    downloads[handle] = picked.ToArray();
                    result.m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle);
                    result.m_cEntryCount = picked.Count;
                }
                return result;
            });
        }

        /// <summary>One downloaded entry; its details are copied into pDetails up to cDetailsMax.</summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = new LeaderboardEntry_t();
            lock (sync)
            {
                Entry[] entries;
                if (!downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) || index < 0 || index >= entries.Length)
                {
                    return false;
                }
                Entry entry = entries[index];
                pLeaderboardEntry.m_steamIDUser = entry.User;
                pLeaderboardEntry.m_nGlobalRank = entry.Rank;
                pLeaderboardEntry.m_nScore = entry.Score;
                pLeaderboardEntry.m_cDetails = entry.Details.Length;
                if (pDetails != null)
                {
                    Array.Copy(entry.Details, pDetails, Math.Max(0, Math.Min(Math.Min(cDetailsMax, pDetails.Length), entry.Details.Length)));
                }
                return true;
            }
        }

        /// <summary>Forgets what the client loaded (SteamAPI.Shutdown); stored values stay.</summary>
        internal static void Reset()
        {
            lock (sync)
            {
                received = false;
                stats.Clear();
                achievements.Clear();
                downloads.Clear();
            }
        }

        /// <summary>
        /// STAND-IN ONLY, for tests: the server forgets every leaderboard and its entries, as for a
        /// new account. The game and host never call it.
        /// </summary>
        public static void StandInClearLeaderboards()
        {
            lock (sync)
            {
                boards.Clear();
                boardList.Clear();
            }
        }

        private static Board BoardOf(SteamLeaderboard_t handle)
        {
            ulong index = handle.m_SteamLeaderboard;
            return index >= 1 && index <= (ulong)boardList.Count ? boardList[(int)(index - 1)] : null;
        }

        /// <summary>Negative when score a ranks above score b: higher scores first.</summary>
        private static int Compare(int a, int b)
        {
            return b.CompareTo(a);
        }

        /// <summary>Orders the board by score; of equal scores the earlier one ranks higher.</summary>
        private static void Rank(Board board)
        {
            board.Entries.Sort((x, y) =>
            {
                int order = Compare(x.Score, y.Score);
                return order != 0 ? order : x.Order.CompareTo(y.Order);
            });
        }

        private static bool ReadStat(string name, out double value)
        {
            value = 0;
            lock (sync)
            {
                if (!received || string.IsNullOrEmpty(name))
                {
                    return false;
                }
                // Any name succeeds here, and a stat never set reads 0; setting stats and
                // achievements likewise accepts any name. Steam returns false for a stat or
                // achievement the app does not define.
                stats.TryGetValue(name, out value);
                return true;
            }
        }

        private static bool WriteStat(string name, double value)
        {
            lock (sync)
            {
                if (!received || string.IsNullOrEmpty(name))
                {
                    return false;
                }
                stats[name] = value;
                return true;
            }
        }

        private static void Copy<T>(Dictionary<string, T> from, Dictionary<string, T> to)
        {
            to.Clear();
            foreach (KeyValuePair<string, T> pair in from)
            {
                to[pair.Key] = pair.Value;
            }
        }
    }
}
