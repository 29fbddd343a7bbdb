// Makers' framework: leaderboards, their entries and requests.
using System;
using System.Collections.Generic;

namespace Lorrevia.Game.Scores
{
    /// <summary>
    /// Whose scores a leaderboard request reads.
    /// </summary>
    public enum ScoreLocations
    {
        Global = 0,
        Friends = 1,
    }

    /// <summary>
    /// Over which time the scores count.
    /// </summary>
    public enum ScorePeriod
    {
        AllTime = 0,
    }

    public enum LeaderboardRequestResult
    {
        Success = 0,
        NetworkError = 1,
        PermissionError = 2,
        VersionError = 3,
        UnknownError = 4,
    }

    /// <summary>
    /// One row of a leaderboard.
    /// </summary>
    public interface ILeaderboardEntry
    {
        /// <summary>Rank counted from 0.</summary>
        int GlobalRank { get; }

        string Gamertag { get; }

        int Score { get; }

        /// <summary>The extra numbers sent with the score; may be null.</summary>
        IList<int> ExtraData { get; }

        IGamer GetGamer();
    }

    /// <summary>
    /// A leaderboard found by LeaderboardManager.RequestLeaderboard. Score replies get the board,
    /// the result, the entries, the index of the first, the entry count (-1 on error) and the
    /// request's parameters.
    /// </summary>
    public interface ILeaderboard
    {
        int EntryCount { get; }

        /// <summary>Reads the entries from first to last (exclusive).</summary>
        void RequestScores(int first, int last, object parameters, Action<ILeaderboard, LeaderboardRequestResult, IEnumerable<ILeaderboardEntry>, int, int, object> callback);

        /// <summary>Reads the entries around the player's own.</summary>
        void RequestScoresAroundPlayer(PlayerIndex who, int before, int after, object parameters, Action<ILeaderboard, LeaderboardRequestResult, IEnumerable<ILeaderboardEntry>, int, int, object> callback);

        /// <summary>Sends the player's score; forceUpdate replaces a better score already kept.</summary>
        void SubmitScore(PlayerIndex who, int score, List<int> extraData, bool forceUpdate);
    }

    /// <summary>
    /// Finds leaderboards by name; the platform subclass asks its service.
    /// </summary>
    public abstract class LeaderboardManager
    {
        /// <summary>Whether entries carry extra data worth showing.</summary>
        public abstract bool SupportsScoreDetails { get; }

        /// <summary>
        /// Finds the leaderboard; the callback gets it (null on error), the result and the parameters.
        /// </summary>
        public abstract void RequestLeaderboard(PlayerIndex who, string name, ScoreLocations location, ScorePeriod period, object parameters, Action<ILeaderboard, LeaderboardRequestResult, object> callback);
    }
}
