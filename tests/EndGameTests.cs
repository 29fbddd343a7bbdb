using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// The end of a solo monster game against four bots: the scores and the end-game message, the
/// replay, the player's progress, achievements and platform stats, and the local statistics.
/// </summary>
public class EndGameTests : IDisposable
{
    public void Dispose()
    {
        MenuScene.Stop();
    }

    /// <summary>
    /// What happens in the match: 21 totems placed, one tape found by the bot in slot 100 and one
    /// by the bot in slot 101 (who then tries the first again), 102 caught and saved by 100's
    /// flash, then 103 caught at (60, 0, 20), and the monster wins with 103 in its grip, who dies
    /// as the match finishes.
    /// </summary>
    private static void PlayMonsterWin(StageScript stage)
    {
        MonsterData monster = stage.Monster.Data;
        SurvivorController first = stage.GetSurvivorFromSlot(100), second = stage.GetSurvivorFromSlot(101);
        SurvivorController third = stage.GetSurvivorFromSlot(102), fourth = stage.GetSurvivorFromSlot(103);
        for (int i = 0; i < 21; i++)
        {
            monster.PlacedTotem();
        }
        TapeInstance[] tapes = stage.Goals.OfType<TapeInstance>().ToArray();
        first.TapePicked(tapes[0]);
        second.TapePicked(tapes[1]);
        second.TapePicked(tapes[0]);
        monster.CatchSurvivor(third.Data);
        TestGame.Step();
        monster.StartFlashed(first.Data);
        TestGame.StepUntil(() => monster.State == MonsterData.MonsterStates.Standard, 1200);
        // 103 stands still where it is caught.
        fourth.GetComponentInChildren<MilkFirstPersonController>().enabled = false;
        fourth.transform.position = new Vector3(60, 0, 20);
        TestGame.Step(30);
        monster.CatchSurvivor(fourth.Data);
        TestGame.Step();
        stage.EndStage(StageScript.EndStageReasons.MonsterWon);
    }

    [Fact]
    public void EndOfMatchScoresWhatHappenedAndTheEndGameMessageCarriesThem()
    {
        StageScript stage = StageScene.PlaySolo("Garden", Teams.Monster, "Monster");
        PlayMonsterWin(stage);
        Scoring score = stage.StageScore;
        stage.EndStage(StageScript.EndStageReasons.SurvivorsWon);

        Assert.Same(score, stage.StageScore);
        Assert.Equal(StageScript.EndStageReasons.MonsterWon, stage.EndReason);
        Assert.Equal(Teams.Monster, score.WinnerTeam);
        // Win 400, 20 of the 21 totems 800, two catches 200, the survivor held at the end 150.
        Assert.Equal(1550, score.Monster.TotalScore);
        // Own tape 100, the team's other tape 60, a flash 25 and a save 75.
        Assert.Equal(260, score.GetScore(100));
        Assert.Equal(160, score.GetScore(101));
        Assert.Equal(120, score.GetScore(102));
        Assert.Equal(120, score.GetScore(103));

        NetworkWriter writer = new NetworkWriter();
        new EndGameMessage(score).Serialize(writer);
        NetworkReader reader = new NetworkReader(writer.ToArray());
        Assert.Equal((byte)GameModes.Standard, reader.ReadByte());
        Assert.Equal((byte)StageScript.EndStageReasons.MonsterWon, reader.ReadByte());
        Assert.True(reader.ReadSingle() > 0f);
        Assert.True(reader.ReadBoolean());
        Assert.Equal(0, reader.ReadByte());
        // Totems, catches, kills, crazed, first-attempt kills, traps, rank.
        Assert.Equal(new short[] { 21, 2, 1, 0, 0, 0, 1000 }, Enumerable.Range(0, 7).Select(i => reader.ReadInt16()).ToArray());
        Assert.Equal(4, reader.ReadInt16());
        Assert.Equal(100, reader.ReadByte());
        Assert.True(reader.ReadBoolean());
        // Tapes, goals, sigils, batteries, items, shouts, lightsticks, flashes, saves.
        Assert.Equal(new short[] { 1, 0, 0, 0, 0, 0, 0, 1, 1 }, Enumerable.Range(0, 9).Select(i => reader.ReadInt16()).ToArray());

        StageScene.FinishMatch();
        Assert.Equal(StageScript.StageState.Finished, stage.State);
        Assert.Same(score, GameManager.GetCurrentGame<WhiteNoiseGameData>().LastRoundScore);
    }

    [Fact]
    public void EndGameReplayShowsTheDeathThatEndsTheMatchWhereItHappened()
    {
        StageScript stage = StageScene.PlaySolo("Garden", Teams.Monster, "Monster");
        PlayMonsterWin(stage);
        StageScene.FinishMatch();
        GameObject map = GameObject.Find("EndGameTexture");
        TestGame.StepUntil(() => map.GetComponentsInChildren<UISprite>().Any(icon => icon.spriteName == "IconDead"), 600);

        // The map shows the level's 400 m square around (0, 0, 100) on 400 pixels.
        UISprite death = map.GetComponentsInChildren<UISprite>().Single(icon => icon.spriteName == "IconDead");
        Assert.True(Vector3.Distance(new Vector3(60, -80, 0), death.transform.localPosition) < 0.01f, "dead at " + death.transform.localPosition);
        CharacterReplay[] markers = UnityEngine.Object.FindObjectsOfType<CharacterReplay>();
        Assert.Equal(5, markers.Length);
        Assert.Contains(markers, marker => Vector3.Distance(new Vector3(60, 0, 20), marker.transform.position) < 0.01f);
    }

    [Fact]
    public void TheMatchXpRaisesTheLevelIsSavedAndTheEndGameScreenShowsTheUnlock()
    {
        PlayMonsterWin(StageScene.PlaySolo("Garden", Teams.Monster, "Monster"));
        StageScene.FinishMatch();

        PlayerProgressManager progress = PlayerProgressManager.Instance;
        Assert.Equal(1, progress.PreviousPlayerLevel);
        Assert.Equal(2, progress.PlayerLevel);
        Assert.Equal(1550 - 1260, progress.LevelProgress);
        XElement saved = XElement.Load(Path.Combine(Environment.GetEnvironmentVariable("STEAM_STORAGE_DIR"), PlayerProgressManager.SAVE_FILE));
        Assert.Equal("2", (string)saved.Attribute("level"));
        Assert.Equal("290", (string)saved.Attribute("level_progress"));

        EndGameProgress screen = null;
        TestGame.StepUntil(() => (screen = UnityEngine.Object.FindObjectsOfType<EndGameProgress>().FirstOrDefault()) != null && screen.UnlockLabel.text.Length > 0, 1800);
        Assert.Equal("2", screen.LevelNumber.text);
        // Dora, of level 2 too, is in a DLC not owned; Eve needs level 7.
        Assert.Equal("New survivor: [00FFFF]Cleo[-]", screen.UnlockLabel.text);
    }

    private static bool Achieved(string id)
    {
        bool achieved;
        return SteamUserStats.GetAchievement(id, out achieved) && achieved;
    }

    private static int Stat(string id)
    {
        int value;
        Assert.True(SteamUserStats.GetStat(id, out value));
        return value;
    }

    [Fact]
    public void AWinUnlocksItsAchievementsAndCountsTheStatsButNotWhatItDidNotMeet()
    {
        StageScript stage = StageScene.PlaySolo("Abbey", Teams.Monster, "Monster");
        int games = Stat("Play_Games"), monsterGames = Stat("Monster_Olkoth"), wins = Stat("Win_Matches_Monster");
        Assert.False(Achieved("win_abbey_monster"));

        PlayMonsterWin(stage);
        StageScene.FinishMatch();
        TestGame.StepUntil(() => Achieved("win_abbey_monster"));

        Assert.True(Achieved("win_monster_fast"));
        Assert.True(Achieved("win_4vs1_monster"));
        Assert.False(Achieved("win_abbey_survivor"));
        Assert.False(Achieved("reach_level_5"));
        Assert.Equal(games + 1, Stat("Play_Games"));
        Assert.Equal(monsterGames + 1, Stat("Monster_Olkoth"));
        // An offline win is not a won match on the platform.
        Assert.Equal(wins, Stat("Win_Matches_Monster"));
    }

    [Fact]
    public void TheMatchAndTheDeathAreSavedInGameStatsAndReadBackAfterAFreshStart()
    {
        StageScript stage = StageScene.PlaySolo("Garden", Teams.Monster, "Monster");
        string victim = stage.GetSurvivorFromSlot(103).Data.CharacterDefinition.Id;
        PlayMonsterWin(stage);
        StageScene.FinishMatch();

        XElement stats = XElement.Load(Path.Combine(Environment.GetEnvironmentVariable("STEAM_STORAGE_DIR"), GameStats.SAVE_FILE));
        Assert.Equal("1", (string)stats.Element("Monster").Attribute("playedGames"));
        Assert.Equal("1", (string)stats.Element("Monster").Attribute("wonGames"));
        XElement death = stats.Descendants("Death").Single();
        Assert.Equal(victim, (string)death.Attribute("victim"));
        Assert.Equal("Monster", (string)death.Attribute("killer"));

        GameStats.ClearInstance();
        GameStats.InitInstance(PlayerIndex.One);
        TestGame.StepUntil(() => GameStats.Initialized);
        Assert.Equal(1, GameStats.Instance.GetLevelStats("Garden").PlayedGames);
        GameStats.Death read = GameStats.Instance.GetDeaths(stage.CurrentLevelDefinition).Single();
        Assert.Equal(victim, read.Victim);
        Assert.Equal(new Vector3(60, 0, 20), read.Position);

        // Cleared stats stay cleared when the instance saves afterwards.
        GameStats.ClearStats(PlayerIndex.One);
        GameStats.Instance.Save();
        TestGame.Step(3);
        stats = XElement.Load(Path.Combine(Environment.GetEnvironmentVariable("STEAM_STORAGE_DIR"), GameStats.SAVE_FILE));
        Assert.Equal("0", (string)stats.Element("Monster").Attribute("playedGames"));
        Assert.Empty(stats.Descendants("Death"));
        Assert.Empty(stats.Element("Levels").Elements());
    }
}
