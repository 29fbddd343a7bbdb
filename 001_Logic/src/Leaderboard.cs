/*
 * Fetches a page of platform leaderboard scores for one team and leaderboard type and keeps it in
 * ScoreList. Loading a team starts an asynchronous leaderboard request. Its callback stores the
 * leaderboard and asks for scores from baseIndex. The scores callback then replaces ScoreList and
 * raises OnDataUpdated. Each request carries a counter value, so replies to superseded requests
 * are dropped, and paging methods move baseIndex and request again.
 */
using Lorrevia.Game.Scores;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Lorrevia.Game;

internal class Leaderboard
{
    public enum LeaderboardTypes
    {
        Ranked,
        Games
    }

    LeaderboardTypes leaderboardType;
    string leaderboardName;
    Teams team;
    ScoreLocations filter;

    ILeaderboard leaderboard;


    /// <summary>
    /// Counters sent as the callback parameter; a reply is accepted only if it carries the latest
    /// value.
    /// </summary>
    int lastLeaderboardRequestIndex;
    int lastScoreRequestIndex;

    bool firstScopeUpdate;

    LeaderboardRequestResult leaderboardError;

    int scoresPerPage = 10;
    int baseIndex;

    List<ILeaderboardEntry> scoreList = new List<ILeaderboardEntry>();

    public LeaderboardTypes LeaderboardType
    {
        get { return leaderboardType; }
    }

    /// <summary>
    /// Resets the page size, type and cached data, then loads the team; the current Filter is kept.
    /// </summary>
    public void InitLeaderboard(LeaderboardTypes leaderboardType, Teams team, int scoresPerPage)
    {
        this.scoresPerPage = scoresPerPage;
        this.leaderboardType = leaderboardType;

        leaderboard = null;

        scoreList.Clear();

        LoadTeamLeaderboard(team);
    }

    public Teams Team { get { return team; } }

    public ScoreLocations Filter
    {
        get { return filter; }
        set
        {
            filter = value;
            // Setting Filter restarts from the top with a new leaderboard request.
            RefreshLeaderboard();
        }
    }

    void RefreshLeaderboard()
    {
        // leaderboard stays null until the reply arrives, so the paging methods do nothing in the
        // meantime.
        baseIndex = 0;
        leaderboard = null;
        leaderboardError = LeaderboardRequestResult.Success;
        Debug.Log("Refreshing " + leaderboardName);
        PlatformInterface.Instance.LeaderboardManager.RequestLeaderboard(GameManager.MainPlayerIndex.Value, leaderboardName, this.filter, ScorePeriod.AllTime, ++lastLeaderboardRequestIndex, OnLeaderboardReceived);
    }

    public void LoadTeamLeaderboard(Teams team)
    {
        switch (this.leaderboardType)
        {
            case LeaderboardTypes.Ranked:
                // For example, type Ranked gives "Ranked_" followed by the Teams enum name.
                leaderboardName = "Ranked_" + team.ToString();
                break;
            case LeaderboardTypes.Games:
                leaderboardName = "Games_" + team.ToString();
                break;
        }

        this.team = team;

        RefreshLeaderboard();
    }

    void OnLeaderboardReceived(ILeaderboard leaderboard, LeaderboardRequestResult result, object parameters)
    {
        int index = (int)parameters;
        // Drops replies to older requests after a team or filter change.
        if (lastLeaderboardRequestIndex != index)
        {
            return;
        }

        // Stored even on failure; updateData then turns a null leaderboard into an empty result.
        this.leaderboard = leaderboard;
        leaderboardError = result;

        if (result != LeaderboardRequestResult.Success)
        {
            Debug.Log("Leaderboard error: " + result);
        }

        updateData();

    }

    public bool IsLeaderboardError { get { return leaderboardError != LeaderboardRequestResult.Success; } }
    public LeaderboardRequestResult LeaderboardError { get { return leaderboardError; } }

    void updateData()
    {
        if (leaderboard != null)
        {
            Debug.Log("Requesting scores" + baseIndex + " " + scoresPerPage);
            // With baseIndex 20 and 10 scores per page, this passes 20 and 30.
            leaderboard.RequestScores(baseIndex, baseIndex + scoresPerPage, ++lastScoreRequestIndex, OnEntriesReceived);
        }
        else
        {
            if (leaderboardError == LeaderboardRequestResult.Success)
            {
                leaderboardError = LeaderboardRequestResult.UnknownError;
            }
            Debug.Log("Leaderboard error: " + leaderboardError);

            // Without a leaderboard, reports an empty page directly with entryCount -1. A Success
            // value is first turned into UnknownError, and a fresh counter value lets the call
            // pass the checks in OnEntriesReceived.
            OnEntriesReceived(null, leaderboardError, new List<ILeaderboardEntry>(), 0, -1, ++lastScoreRequestIndex);
        }

        firstScopeUpdate = false;
    }

    public List<ILeaderboardEntry> ScoreList { get { return scoreList; } }
    public int BaseIndex { get { return baseIndex; } }

    void OnEntriesReceived(ILeaderboard leaderboard, LeaderboardRequestResult result, IEnumerable<ILeaderboardEntry> leaderboardEntries, int indexInList, int entryCount, object parameters)
    {
        Debug.Log("Entries received " + indexInList + " " + leaderboardEntries.Count());
        if (lastScoreRequestIndex != (int)parameters)
        {
            return;
        }

        // Ignores results for a leaderboard that has since been replaced; a null sender matches a
        // null leaderboard.
        if (leaderboard != this.leaderboard)
        {
            return;
        }

        if (entryCount > 0)
        {
            // A positive count adopts the reply's start index, as happens after a request around
            // the player.
            baseIndex = indexInList;
        }

        leaderboardError = result;
        if (entryCount < 0 && leaderboardError == LeaderboardRequestResult.Success)
        {
            leaderboardError = LeaderboardRequestResult.UnknownError;
        }
        scoreList.Clear();
        foreach (var leaderboardEntry in leaderboardEntries)
        {
            scoreList.Add(leaderboardEntry);
        }

        // Copies the event to a local before the null check and invoke.
        Action<Leaderboard> del = OnDataUpdated;
        if (del != null)
        {
            del(this);
        }
    }

    public event Action<Leaderboard> OnDataUpdated;

    public void Down()
    {
        if (leaderboard == null)
            return;

        // Moves the window by one row within bounds 0 and EntryCount - scoresPerPage.
        baseIndex = GameMath.Clamp(0, leaderboard.EntryCount - scoresPerPage, baseIndex + 1);

        updateData();
    }

    public void Up()
    {
        if (leaderboard == null)
            return;

        baseIndex = GameMath.Clamp(0, leaderboard.EntryCount - scoresPerPage, baseIndex - 1);

        updateData();
    }

    public void PageUp()
    {
        if (leaderboard == null)
            return;

        baseIndex = GameMath.Clamp(0, leaderboard.EntryCount - scoresPerPage, baseIndex - scoresPerPage);

        updateData();
    }

    public void PageDown()
    {
        if (leaderboard == null)
            return;

        // With 45 entries and 10 per page, the upper bound is 35, so PageDown from 30 lands on 35
        // rather than 40.
        baseIndex = GameMath.Clamp(0, leaderboard.EntryCount - scoresPerPage, baseIndex + scoresPerPage);

        updateData();
    }

    public void GoToFirst()
    {
        if (leaderboard == null)
            return;

        baseIndex = 0;

        updateData();
    }

    public void GoToLast()
    {
        if (leaderboard == null)
            return;

        // Max keeps the start at 0 when there are fewer entries than a page.
        baseIndex = Math.Max(0, leaderboard.EntryCount - scoresPerPage);

        updateData();
    }

    public void FindMe()
    {
        // Sets the field rather than the Filter property, so no leaderboard refresh runs; only the
        // around-player request below is made.
        filter = ScoreLocations.Global;
        if (leaderboard != null)
        {
            // Integer division splits the page: 10 per page passes 4 and 5, and 9 per page passes
            // 4 and 4.
            leaderboard.RequestScoresAroundPlayer(GameManager.MainPlayerIndex.Value, (scoresPerPage - 1) / 2, scoresPerPage / 2, ++lastScoreRequestIndex, OnEntriesReceived);
        }
    }
}
