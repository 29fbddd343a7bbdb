using System;
using System.Collections.Generic;
using System.IO;
using Lorrevia.GameUtils.Mode;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The extras reached from the main menu: leaderboards, the gallery and the tutorials.
/// </summary>
public class ExtrasTests : IDisposable
{
    /// <summary>
    /// Loads only the keys these screens look up, with English as the language, so labels compare
    /// against known text.
    /// </summary>
    public ExtrasTests()
    {
        Localization.LoadCSV("KEY,English\n" +
            "Games,games\nLeaderboardWins,Losses {0} Wins {1}\nNo entries found,No scores yet\nLoading scores,Loading\n" +
            "FilterGlobal,Global\nFilterFriends,Friends\nSurvivors,Survivors\nMonsters,Monsters\n" +
            "TotemEyeName,Eye\nTotemSkullName,Skull\nTotemDlcName,Dlc totem\nTotems,Totems\n" +
            "Unlock_Require_Level,Reach level {0}\nUnlock_Require_DLC,Needs {0}\nDLC_640640,Night Pack\n" +
            "VideoBasics,Basics\nVideoCreature,The creature\n" +
            "HowToPlay_Intro_Title,Welcome\nHowToPlay_Intro_Text,Survive the night.\nHowToPlay_Goal_Title,The goal\nHowToPlay_Goal_Text,Find the 8 clues.\n");
        Localization.language = "English";
    }

    /// <summary>
    /// Stops the menu after every test, so the next test boots its own.
    /// </summary>
    public void Dispose()
    {
        MenuScene.Stop();
    }

    /// <summary>
    /// Registers a definition at a resource path, named after the last path part:
    /// "Characters/Bodies/Anna" gives "Anna". A path without a slash keeps its whole text, since -1
    /// + 1 is 0.
    /// </summary>
    private static T Definition<T>(string path, Action<T> setup) where T : ScriptableObject
    {
        T definition = ScriptableObject.CreateInstance<T>();
        definition.name = path.Substring(path.LastIndexOf('/') + 1);
        setup(definition);
        EngineLoop.RegisterResource(path, definition);
        return definition;
    }

    /// <summary>
    /// Gives one string per grid child, with its labels, inactive ones included, joined by " | ".
    /// </summary>
    private static List<string> Rows(GameObject list)
    {
        var rows = new List<string>();
        Transform grid = list.GetComponentInChildren<UIGrid>(true).transform;
        for (int i = 0; i < grid.childCount; i++)
        {
            var texts = new List<string>();
            foreach (UILabel label in grid.GetChild(i).GetComponentsInChildren<UILabel>(true))
            {
                texts.Add(label.text);
            }
            rows.Add(string.Join(" | ", texts));
        }
        return rows;
    }

    [Fact]
    public void LeaderboardListsTheSubmittedGamesAndSwitchesTeamAndFilter()
    {
        MenuScene.BootAndChoosePlayerOne();
        Definition<SurvivorDefinition>("Characters/Bodies/Anna", survivor => { });
        SurvivorClothingDefinition coat = Definition<SurvivorClothingDefinition>("Characters/Clothings/AnnaCoat", clothing => clothing.CharacterId = "Anna");
        FlashlightDefinition torch = Definition<FlashlightDefinition>("Characters/Flashlights/Torch", flashlight => { });
        LevelDefinition forest = Definition<LevelDefinition>("Levels/Forest", level => level.Id = "Forest");
        // Run after registering the definitions, so the manager picks them up.
        CharacterManager.RefreshCollection();
        var anna = new SurvivorData(null, coat, torch);
        // One game the survivors won and one the monster won, hence "Losses 1 Wins 1" and "2
        // GAMES" in the row.
        GameStats.Instance.EndSurvivorGame(anna, 100f, forest, 300f, true, 3, StageScript.EndStageReasons.SurvivorsWon);
        GameStats.Instance.EndSurvivorGame(anna, 50f, forest, 200f, true, 3, StageScript.EndStageReasons.MonsterWon);
        TestGame.Step(3);

        MenuScene.TopPanel.GetComponent<MainMenu>().ExtrasButtonClick();
        MenuScene.SettleOn("UI/Menu/Extras");
        MenuScene.TopPanel.GetComponent<ExtrasMenu>().PublicLeadeboardsButtonClick();
        MenuScene.SettleOn("UI/Menu/GamesLeaderboard");
        LeaderboardScript board = MenuScene.TopPanel.GetComponent<LeaderboardScript>();
        string player = SteamFriends.GetPersonaName();
        Assert.Equal("1 | " + player + " | Losses 1 Wins 1 | {Survivor} 2 GAMES", Rows(board.gameObject)[0]);
        Assert.Equal("{Terciary} SURVIVORS", board.TeamLabel.text);

        // The monsters' board has no survivor games, so its first row lacks the survivor tag.
        board.ChangeTeam();
        TestGame.Step(3);
        Assert.Equal("{Terciary} MONSTERS", board.TeamLabel.text);
        Assert.DoesNotContain("{Survivor}", Rows(board.gameObject)[0]);

        // Back to survivors before switching the filter, so the friends board is checked against
        // the same row as the global one.
        board.ChangeTeam();
        board.ChangeFilter();
        TestGame.Step(3);
        Assert.Equal("{Secondary} FRIENDS", board.FilterLabel.text);
        Assert.Equal("1 | " + player + " | Losses 1 Wins 1 | {Survivor} 2 GAMES", Rows(board.gameObject)[0]);
    }

    [Fact]
    public void AnEmptyLeaderboardSaysSo()
    {
        MenuScene.BootAndChoosePlayerOne();
        // The ranked board of the monsters, to which no ranked match has posted (an earlier test's may have).
        SteamUserStats.StandInClearLeaderboards();
        PanelManager.Instance.Push("UI/Menu/RankedLeaderboard", true);
        MenuScene.SettleOn("UI/Menu/RankedLeaderboard");
        LeaderboardScript board = MenuScene.TopPanel.GetComponent<LeaderboardScript>();

        Assert.Equal("No scores yet", board.InfoLabel.GetComponent<UILabel>().text);
        Assert.True(board.InfoLabel.activeSelf);
        Assert.False(board.Grid.gameObject.activeSelf);
    }

    [Fact]
    public void GalleryListsLockedUnlockedAndDlcItemsForThePlayersLevel()
    {
        MenuScene.BootAndChoosePlayerOne();
        // The SortIndex values 3, 1, 2 do not give the expected row order Eye, Skull, Dlc.
        Definition<TotemDefinition>("Characters/Totems/TotemEye", totem => totem.SortIndex = 3);
        // The player chosen here must be below level 5 for this totem to list as locked.
        Definition<TotemDefinition>("Characters/Totems/TotemSkull", totem => { totem.SortIndex = 1; totem.RequiredPlayerLevel = 5; });
        // The id matches the key DLC_640640, so the locked text reads "Needs Night Pack".
        Definition<TotemDefinition>("Characters/Totems/TotemDlc", totem => { totem.SortIndex = 2; totem.RequiredDLC = "640640"; });
        CharacterManager.RefreshCollection();

        MenuScene.TopPanel.GetComponent<MainMenu>().GalleryButtonClick();
        MenuScene.SettleOn("UI/Menu/Gallery");
        MenuScene.TopPanel.GetComponent<GalleryMenu>().Totems();
        MenuScene.SettleOn("GalleryTotemHandler");
        GalleryListMenu gallery = MenuScene.TopPanel.GetComponent<GalleryListMenu>();
        Assert.Equal(new[] { "Eye", "{Locked} Skull", "{DLC} Dlc totem" }, Rows(gallery.gameObject));

        UIGrid list = gallery.GetComponentInChildren<UIGrid>();
        MilkUIButtonController buttons = gallery.GetComponent<MilkUIButtonController>();
        buttons.selectedObject = list.transform.GetChild(1).gameObject;
        // The locked text follows the selection only after some frames.
        TestGame.Step(40);
        Assert.Equal("Reach level 5", gallery.Locked.text);
        buttons.selectedObject = list.transform.GetChild(2).gameObject;
        TestGame.Step(40);
        Assert.Equal("Needs Night Pack", gallery.Locked.text);
        Assert.Equal(1f, gallery.Locked.alpha);
    }

    [Fact]
    public void ChosenTutorialVideoPlaysItsFileAndAMissingFileOpensTheBackupAddress()
    {
        MenuScene.BootAndChoosePlayerOne();
        MenuScene.TopPanel.GetComponent<MainMenu>().TutorialsButtonClick();
        MenuScene.SettleOn("UI/Menu/Tutorials");
        MenuScene.TopPanel.GetComponent<TutorialMenu>().Videos();
        MenuScene.SettleOn("UI/Menu/TutorialVideos");
        GameObject videos = MenuScene.TopPanel;
        Assert.Equal(new[] { "BASICS", "THE CREATURE" }, Rows(videos));

        // The console is captured to catch the line logged when the backup address opens. It is
        // restored in finally, so a failed assertion leaves no redirect for later tests.
        TextWriter standard = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            EventDelegate.Execute(videos.GetComponentInChildren<UIGrid>().transform.GetChild(1).GetComponent<UIButton>().onClick);
            // The file is missing, so the later steps run the fallback to the backup address.
            Assert.Equal("file://" + Application.streamingAssetsPath + "/Videos/creature.mp4", MenuScene.TopPanel.GetComponent<UnityEngine.Video.VideoPlayer>().url);
            TestGame.Step(5);
        }
        finally
        {
            Console.SetOut(standard);
        }
        Assert.Contains("Opening URL https://videos.example/creature", log.ToString());
        MenuScene.SettleOn("UI/Menu/TutorialVideos");
        // The fallback leaves the videos panel on top.
        Assert.Same(videos, MenuScene.TopPanel);
    }

    [Fact]
    public void HowToPlayShowsTheTextOfTheChosenPage()
    {
        MenuScene.BootAndChoosePlayerOne();
        MenuScene.TopPanel.GetComponent<MainMenu>().TutorialsButtonClick();
        MenuScene.SettleOn("UI/Menu/Tutorials");
        MenuScene.TopPanel.GetComponent<TutorialMenu>().HowToPlay();
        MenuScene.SettleOn("UI/Menu/HowToPlay");
        HowToPlayMenu pages = MenuScene.TopPanel.GetComponent<HowToPlayMenu>();
        // Only the first two pages are checked.
        Assert.Equal(new[] { "Welcome", "The goal" }, Rows(pages.gameObject).GetRange(0, 2));

        pages.GetComponent<MilkUIButtonController>().selectedObject = pages.GetComponentInChildren<UIGrid>().transform.GetChild(1).gameObject;
        TestGame.Step(10);
        Assert.Equal("The goal", pages.Title.text);
        // Trimmed, so surrounding whitespace in the shown text does not matter.
        Assert.Equal("Find the 8 clues.", pages.Description.text.Trim());
        Assert.True(pages.Texture.gameObject.activeSelf);
    }
}
