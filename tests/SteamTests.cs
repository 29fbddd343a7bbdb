using System;
using System.Collections.Generic;
using System.IO;
using Lorrevia;
using Lorrevia.Game.Awards;
using Lorrevia.Game.DLC;
using Lorrevia.Game.Network;
using Lorrevia.Game.Scores;
using Lorrevia.Game.Stats;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// The Steam layer: storage, awards, stats, DLC, leaderboards and session lobbies.
/// </summary>
public class SteamTests
{
    /// <summary>
    /// An empty behaviour that only gives the coroutine in the lobby test something to run on,
    /// since StartCoroutine needs a MonoBehaviour instance.
    /// </summary>
    private class Runner : MonoBehaviour
    {
    }

    [Fact]
    public void AFileSavedThroughSteamStorageIsReadBack()
    {
        TestGame.StartPlatform();
        // A storage device is asked for before anything is posted, so the posted actions have a
        // container to run against.
        StorageManager.Instance.AskForStorageDevice(PlayerIndex.One, null);
        StorageManager.Instance.Post(PlayerIndex.One, (container, parameters, debug) =>
        {
            using (var writer = new StreamWriter(container.OpenFile("progress.xml", FileMode.Create)))
            {
                writer.Write("<Progress level=\"3\" />");
            }
        }, null);
        string read = null;
        bool existed = false;
        // The read is queued after the write for the same player and relies on posts running in
        // the order they were queued.
        StorageManager.Instance.Post(PlayerIndex.One, (container, parameters, debug) =>
        {
            existed = container.FileExists("progress.xml");
            using (var reader = new StreamReader(container.OpenFile("progress.xml", FileMode.Open)))
            {
                read = reader.ReadToEnd();
            }
        }, null);

        // Posted actions run on later frames, so nothing can be asserted until the read has filled
        // in the text.
        TestGame.StepUntil(() => read != null);
        Assert.True(existed);
        Assert.Equal("<Progress level=\"3\" />", read);
        // The saved text must also land on disk, under the directory named by STEAM_STORAGE_DIR.
        Assert.Equal(read, File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("STEAM_STORAGE_DIR"), "progress.xml")));
    }

    [Fact]
    public void AnAwardUnlockedBeforeTheUserStatsArriveIsStoredWhenTheyDo()
    {
        SteamPlatformInterface platform = TestGame.StartPlatform();
        platform.InitAwardManager();
        GameManager.SetMainPlayer(PlayerIndex.One);
        AwardManager.Instance.UnlockAward(GameManager.MainPlayerIndex.Value, "banish_creature_tape");
        AwardManager.Instance.Save();
        bool achieved;
        // Until the user stats have arrived, the award is held back and GetAchievement reports
        // nothing.
        Assert.False(SteamUserStats.GetAchievement("banish_creature_tape", out achieved));

        TestGame.StepUntil(() => SteamUserStats.GetAchievement("banish_creature_tape", out achieved));
        Assert.True(achieved);
        // Restarting the platform and reading the award again shows it was stored, not only held
        // in memory.
        TestGame.StartPlatform();
        TestGame.StepUntil(() => SteamUserStats.GetAchievement("banish_creature_tape", out achieved));
        Assert.True(achieved);
    }

    [Fact]
    public void AStatCountedThroughGameStatsIsStoredOnSave()
    {
        SteamPlatformInterface platform = TestGame.StartPlatform();
        platform.InitStatManager();
        StorageManager.Instance.AskForStorageDevice(PlayerIndex.One, null);
        GameManager.SetMainPlayer(PlayerIndex.One);
        int before = 0;
        // The stat may already hold a count from earlier runs, so the baseline is read first.
        TestGame.StepUntil(() => SteamUserStats.GetStat("Lightsticks_Thrown", out before));
        GameStats.InitInstance(PlayerIndex.One);
        TestGame.StepUntil(() => GameStats.Initialized);

        GameStats.Instance.LightstickThrown(null);
        StatManager.Instance.Save();
        GameStats.ClearInstance();

        // After a restart the count comes back from the stored stats, e.g. a baseline of 4 must
        // read 5.
        TestGame.StartPlatform();
        int after = 0;
        TestGame.StepUntil(() => SteamUserStats.GetStat("Lightsticks_Thrown", out after));
        Assert.Equal(before + 1, after);
    }

    [Fact]
    public void ADlcItemIsAvailableOnlyWhenSteamSaysTheDlcIsOwned()
    {
        SteamPlatformInterface platform = TestGame.StartPlatform();
        platform.InitDLCManager();
        // Progress is cleared before it is set up so no earlier state decides whether the DLC
        // looks locked.
        PlayerProgressManager.ClearInstance();
        PlayerProgressManager.InitInstance(PlayerIndex.One);
        FlashlightDefinition flashlight = ScriptableObject.CreateInstance<FlashlightDefinition>();
        // The required DLC string must match the app id that is marked owned further down.
        flashlight.RequiredDLC = "640640";
        Assert.False(CharacterManager.IsItemAvailable(flashlight, 99));
        Assert.True(PlayerProgressManager.Instance.IsLockedDLC(flashlight));

        SteamApps.StandInSetOwned(new AppId_t(640640));
        try
        {
            Assert.True(CharacterManager.IsItemAvailable(flashlight, 99));
            // Owning the DLC is not enough on its own: with the second argument at 0 the item
            // stays unavailable.
            Assert.False(CharacterManager.IsItemAvailable(flashlight, 0));
            // Owning this app id must not make an unrelated DLC name count as owned.
            Assert.False(DLCManager.Instance.OwnsDLC(PlayerIndex.One, "halloween"));
        }
        finally
        {
            // Ownership is reset even when an assert fails, so later tests see the DLC unowned.
            SteamApps.StandInSetOwned(new AppId_t(640640), false);
            PlayerProgressManager.ClearInstance();
        }
    }

    [Fact]
    public void AnUploadedScoreComesBackInADownload()
    {
        ILeaderboard board = FindBoard("Ranked_Survivors");
        board.SubmitScore(PlayerIndex.One, 1200, new List<int> { 3, 7 }, true);

        var entries = new List<ILeaderboardEntry>();
        LeaderboardRequestResult result = LeaderboardRequestResult.UnknownError;
        object echoed = null;
        // The board holds only this player's score, so asking for two either side still yields a
        // single entry.
        board.RequestScoresAroundPlayer(PlayerIndex.One, 2, 2, "around", (b, r, list, first, count, parameters) =>
        {
            result = r;
            entries.AddRange(list);
            echoed = parameters;
        });
        // The echoed parameter is set on every completed request, so waiting on it covers an empty
        // result too.
        TestGame.StepUntil(() => echoed != null);

        Assert.Equal(LeaderboardRequestResult.Success, result);
        ILeaderboardEntry entry = Assert.Single(entries);
        Assert.Equal(1200, entry.Score);
        Assert.Equal(new[] { 3, 7 }, entry.ExtraData);
        // Ranks count from 0, so the only entry ranks 0.
        Assert.Equal(0, entry.GlobalRank);
        Assert.Equal(SteamUser.GetSteamID().ToString(), entry.GetGamer().UniqueId);
        Assert.Equal("around", echoed);
    }

    [Fact]
    public void ALowerScoreReplacesTheBestOnlyWhenForced()
    {
        ILeaderboard board = FindBoard("Games_Monster");
        board.SubmitScore(PlayerIndex.One, 500, null, true);
        // Without forcing, a lower score leaves the best one in place.
        board.SubmitScore(PlayerIndex.One, 300, null, false);
        Assert.Equal(500, TopScore(board));

        // Forcing overwrites the best even with a lower score.
        board.SubmitScore(PlayerIndex.One, 300, null, true);
        Assert.Equal(300, TopScore(board));
    }

    [Fact]
    public void SessionPropertiesOfACreatedSessionArePublishedInItsLobby()
    {
        SteamPlatformInterface platform = TestGame.StartPlatform();
        SteamNetworkInterface.Init();
        ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
        properties[0] = 89;
        properties[6] = 1;
        // Each property is published under its index as a decimal key, e.g. index 0 becomes key
        // "0" with value "89".
        properties[5] = 12;
        var created = new Future<ISession, SessionJoinError, long>();
        Runner runner = new GameObject("QuickJoin").AddComponent<Runner>();
        runner.StartCoroutine(NetworkInterface.Instance.Create(SessionType.Online, SessionVisibility.Public, platform.Gamers, 5, properties, false, created));
        TestGame.StepUntil(() => created.Value != null);

        SteamSession session = Assert.IsType<SteamSession>(created.Value);
        Assert.True(session.IsHost);
        // A property set on the host after creation must still reach the lobby, as index 2 shows
        // below.
        session.SessionProperties[2] = 1;
        Assert.Equal("89", SteamMatchmaking.GetLobbyData(session.Lobby, "0"));

        using (var seen = new SteamSessionProperties(session.Lobby))
        {
            // Reading the lobby back gives eight slots, with null wherever no property was set.
            Assert.Equal(new int?[] { 89, null, 1, null, null, 12, 1, null }, seen);
        }
    }

    private static ILeaderboard FindBoard(string name)
    {
        // Each board lookup restarts the platform before asking for the board.
        SteamPlatformInterface platform = TestGame.StartPlatform();
        ILeaderboard board = null;
        LeaderboardRequestResult result = LeaderboardRequestResult.UnknownError;
        platform.LeaderboardManager.RequestLeaderboard(PlayerIndex.One, name, ScoreLocations.Global, ScorePeriod.AllTime, null, (b, r, parameters) =>
        {
            board = b;
            result = r;
        });
        TestGame.StepUntil(() => board != null);
        Assert.Equal(LeaderboardRequestResult.Success, result);
        return board;
    }

    private static int TopScore(ILeaderboard board)
    {
        List<ILeaderboardEntry> entries = null;
        board.RequestScores(0, 10, null, (b, r, list, first, count, parameters) => entries = new List<ILeaderboardEntry>(list));
        TestGame.StepUntil(() => entries != null);
        return Assert.Single(entries).Score;
    }
}
