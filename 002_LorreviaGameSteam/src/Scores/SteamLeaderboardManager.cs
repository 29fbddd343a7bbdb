// Makers' Steam layer: leaderboards kept by Steam.
using System;
using System.Collections.Generic;

using UnityEngine;

using Steamworks;
using Lorrevia.Game.Scores;

namespace Lorrevia.Game.Steam.Scores
{
    /// <summary>
    /// Finds Steam leaderboards by name (made on first use, higher scores first); the replies come
    /// on SteamAPI.RunCallbacks.
    /// </summary>
    public class SteamLeaderboardManager : LeaderboardManager
    {
        /// <summary>Most extra numbers kept with a score.</summary>
        internal const int MaxDetails = 64;

        /// <param name="platform">The platform interface, whose Update pumps the replies.</param>
        public SteamLeaderboardManager(SteamPlatformInterface platform)
        {
        }

        public override bool SupportsScoreDetails
        {
            get { return true; }
        }

        public override void RequestLeaderboard(PlayerIndex who, string name, ScoreLocations location, ScorePeriod period, object parameters, Action<ILeaderboard, LeaderboardRequestResult, object> callback)
        {
            // The board is created on first use, sorted descending and displayed as a plain
            // number.
            SteamAPICall_t call = SteamUserStats.FindOrCreateLeaderboard(name, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
            CallResult<LeaderboardFindResult_t> result = CallResult<LeaderboardFindResult_t>.Create();
            SteamPlatformInterface.SetCallResult(call, result, LeaderboardFindResult_t.k_iCallback, (found, ioFailure) =>
            {
                // Released first, so it is freed even when the callback is null or throws.
                result.Dispose();
                if (callback == null)
                {
                    return;
                }

                if (ioFailure)
                {
                    callback(null, LeaderboardRequestResult.NetworkError, parameters);
                }
                else if (found.m_bLeaderboardFound == 0)
                {
                    Debug.LogWarning("[Steam] Leaderboard not found: " + name);
                    // A board that Steam neither found nor created is reported as UnknownError.
                    callback(null, LeaderboardRequestResult.UnknownError, parameters);
                }
                else
                {
                    callback(new SteamLeaderboard(found.m_hSteamLeaderboard, location), LeaderboardRequestResult.Success, parameters);
                }
            });
        }
    }

    /// <summary>
    /// A found Steam leaderboard, read globally or among friends.
    /// </summary>
    internal class SteamLeaderboard : ILeaderboard
    {
        private readonly SteamLeaderboard_t handle;
        private readonly ScoreLocations location;

        public SteamLeaderboard(SteamLeaderboard_t handle, ScoreLocations location)
        {
            this.handle = handle;
            this.location = location;
        }

        public int EntryCount
        {
            get { return SteamUserStats.GetLeaderboardEntryCount(handle); }
        }

        /// <summary>
        /// Global entries by rank from first (counted from 0) up to last (exclusive); among friends,
        /// the friends' entries.
        /// </summary>
        public void RequestScores(int first, int last, object parameters, Action<ILeaderboard, LeaderboardRequestResult, IEnumerable<ILeaderboardEntry>, int, int, object> callback)
        {
            if (location == ScoreLocations.Friends)
            {
                // Steam ignores the range for a friends request, so first and last have no effect
                // here.
                Download(ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 0, 0, parameters, callback);
            }
            else
            {
                // Steam ranks start at 1 and the end is inclusive: first 0 and last 10 ask for
                // Steam ranks 1 to 10, which are ranks 0 to 9 here.
                Download(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, first + 1, last, parameters, callback);
            }
        }

        public void RequestScoresAroundPlayer(PlayerIndex who, int before, int after, object parameters, Action<ILeaderboard, LeaderboardRequestResult, IEnumerable<ILeaderboardEntry>, int, int, object> callback)
        {
            // The range is relative to the local Steam user, and who is not used: before 5, after
            // 5 gives -5..5, up to 11 rows including the user.
            Download(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, -before, after, parameters, callback);
        }

        /// <summary>
        /// Uploads the local user's score; Steam keeps the better one unless forceUpdate.
        /// </summary>
        public void SubmitScore(PlayerIndex who, int score, List<int> extraData, bool forceUpdate)
        {
            int[] details = extraData != null ? extraData.ToArray() : new int[0];
            if (details.Length > SteamLeaderboardManager.MaxDetails)
            {
                // Steam keeps at most 64 details per score; any numbers beyond that are dropped.
                Array.Resize(ref details, SteamLeaderboardManager.MaxDetails);
            }

            ELeaderboardUploadScoreMethod method = forceUpdate
                ? ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate
                : ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest;
            SteamAPICall_t call = SteamUserStats.UploadLeaderboardScore(handle, method, score, details, details.Length);
            CallResult<LeaderboardScoreUploaded_t> result = CallResult<LeaderboardScoreUploaded_t>.Create();
            SteamPlatformInterface.SetCallResult(call, result, LeaderboardScoreUploaded_t.k_iCallback, (uploaded, ioFailure) =>
            {
                result.Dispose();
                if (ioFailure || uploaded.m_bSuccess == 0)
                {
                    // A failed upload is only logged; nothing is reported back to the caller.
                    Debug.LogWarning("[Steam] Score upload failed on leaderboard " + SteamUserStats.GetLeaderboardName(handle));
                }
            });
        }

        private void Download(ELeaderboardDataRequest request, int start, int end, object parameters, Action<ILeaderboard, LeaderboardRequestResult, IEnumerable<ILeaderboardEntry>, int, int, object> callback)
        {
            SteamAPICall_t call = SteamUserStats.DownloadLeaderboardEntries(handle, request, start, end);
            CallResult<LeaderboardScoresDownloaded_t> result = CallResult<LeaderboardScoresDownloaded_t>.Create();
            SteamPlatformInterface.SetCallResult(call, result, LeaderboardScoresDownloaded_t.k_iCallback, (downloaded, ioFailure) =>
            {
                result.Dispose();
                if (callback == null)
                {
                    return;
                }

                List<ILeaderboardEntry> entries = new List<ILeaderboardEntry>();
                if (ioFailure)
                {
                    // On failure the callback gets an empty list, first index 0 and count -1.
                    callback(this, LeaderboardRequestResult.NetworkError, entries, 0, -1, parameters);
                    return;
                }

                // One buffer is reused for every row; each entry copies its part into a new list.
                int[] details = new int[SteamLeaderboardManager.MaxDetails];
                for (int i = 0; i < downloaded.m_cEntryCount; i++)
                {
                    LeaderboardEntry_t entry;
                    // A row that cannot be read is skipped, so the count may be lower than
                    // m_cEntryCount.
                    if (SteamUserStats.GetDownloadedLeaderboardEntry(downloaded.m_hSteamLeaderboardEntries, i, out entry, details, details.Length))
                    {
                        int count = Math.Min(entry.m_cDetails, details.Length);
                        entries.Add(new SteamLeaderboardEntry(entry, new List<int>(new ArraySegment<int>(details, 0, count))));
                    }
                }

                // The first row's rank, counted from 0. With no rows it is start - 1, but at least
                // 0: start 1 gives 0, and start -5 (around the player) gives 0.
                int firstIndex = entries.Count > 0 ? entries[0].GlobalRank : Math.Max(start - 1, 0);
                callback(this, LeaderboardRequestResult.Success, entries, firstIndex, entries.Count, parameters);
            });
        }
    }

    /// <summary>
    /// One downloaded row of a Steam leaderboard.
    /// </summary>
    internal class SteamLeaderboardEntry : ILeaderboardEntry
    {
        private readonly CSteamID user;
        private readonly int globalRank;
        private readonly int score;
        private readonly IList<int> extraData;
        private readonly string gamertag;

        public SteamLeaderboardEntry(LeaderboardEntry_t entry, IList<int> extraData)
        {
            user = entry.m_steamIDUser;
            // Steam rank 1 is stored as 0.
            globalRank = entry.m_nGlobalRank - 1;
            score = entry.m_nScore;
            this.extraData = extraData;
            // The name is read once, when the row is built.
            gamertag = SteamFriends.GetFriendPersonaName(user);
        }

        /// <summary>Steam counts ranks from 1; this from 0.</summary>
        public int GlobalRank
        {
            get { return globalRank; }
        }

        public string Gamertag
        {
            get { return gamertag; }
        }

        public int Score
        {
            get { return score; }
        }

        public IList<int> ExtraData
        {
            get { return extraData; }
        }

        public IGamer GetGamer()
        {
            return new SteamFriendGamer(user);
        }
    }
}
