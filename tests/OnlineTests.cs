using System;
using System.IO;
using System.Linq;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// Online play from the menus: quick match, ranked, custom and found games, parties and invites,
/// and a lost lobby, each entered through the handler a click reaches.
/// </summary>
public class OnlineTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test and disposes it afterwards, so each test leaves
    /// the online scene stopped.
    /// </summary>
    public void Dispose()
    {
        OnlineScene.Stop();
    }

    /// <summary>
    /// Coop games go straight to MatchLobby and put "0" under key 2. Other modes go to team
    /// selection and put "1" there. Key 6 holds the mode's number.
    /// </summary>
    [Theory]
    [InlineData(GameModes.Coop, "0", "UI/Menu/MatchLobby")]
    [InlineData(GameModes.Standard, "1", "UI/Menu/LobbySelectTeam")]
    public void ACustomGameAdvertisesAMonsterSlotOnlyWhenNotCoop(GameModes mode, string freeMonster, string lobbyPanel)
    {
        OnlineScene.StartPlayMenu();
        OnlineScene.HostCustomGame(mode);
        // Hosting finishes over several frames, so the test steps until the lobby panel is
        // showing.
        TestGame.StepUntil(() => PanelManager.Instance.CurrentPanel.name == lobbyPanel);

        MilkNetworkManager manager = MilkNetworkManager.singleton;
        Assert.True(manager.IsHost);
        Assert.Equal(((int)mode).ToString(), OnlineScene.LobbyData(manager.Session, 6));
        Assert.Equal(freeMonster, OnlineScene.LobbyData(manager.Session, 2));
    }

    [Fact]
    public void QuickMatchHostsALobbyWhenNoneIsFoundAndElseJoinsOneWithASlotForTheChosenTeam()
    {
        OnlineScene.StartPlayMenu().QuickPlayButtonClick();
        OnlineScene.MenuPanelOnTop().GetComponent<QuickJoinSelectTeam>().SelectRandom();
        // Keep the quick-match panel now, because CurrentPanel moves on to MatchLobby and its
        // label is read afterwards.
        GameObject quick = PanelManager.Instance.CurrentPanel.gameObject;
        TestGame.StepUntil(() => PanelManager.Instance.CurrentPanel.name == "UI/Menu/MatchLobby");

        ISession hosted = MilkNetworkManager.singleton.Session;
        Assert.Equal("Game created", OnlineScene.MenuLabel(quick, "Text"));
        Assert.Equal(new[] { "89", "4", "1", "0", "0", "0" }, new[] { 0, 1, 2, 3, 4, 6 }.Select(i => OnlineScene.LobbyData(hosted, i)));

        // Leave the hosted lobby, so the second quick match searches instead of staying host.
        GameManager.GetPersistentData<WhiteNoisePersistentGameData>().StopOnline();
        // Of the three lobbies, only `open` has 89 and a free monster slot, so choosing the
        // monster must join that one.
        ISession noMonsterSlot = OnlineScene.PublishOtherLobby(GameModes.Standard, 89, 0);
        noMonsterSlot.SessionProperties[5] = 1000 << 16;
        ISession open = OnlineScene.PublishOtherLobby(GameModes.Standard, 89, 1);
        OnlineScene.PublishOtherLobby(GameModes.Standard, 88, 1);
        PanelManager.Instance.Switch("UI/Menu/PlayMenu", true, true);
        OnlineScene.MenuPanelOnTop().GetComponent<PlayMenu>().QuickPlayButtonClick();
        OnlineScene.MenuPanelOnTop().GetComponent<QuickJoinSelectTeam>().SelectMonster();
        quick = PanelManager.Instance.CurrentPanel.gameObject;
        // The join connects over frames, and the singleton can be null until then, hence both
        // checks.
        TestGame.StepUntil(() => MilkNetworkManager.singleton != null && MilkNetworkManager.singleton.LocalPlayer != null);

        Assert.Equal(((SteamSession)open).Lobby, ((SteamSession)MilkNetworkManager.singleton.Session).Lobby);
        Assert.Equal("JoiningGame 2/2", OnlineScene.MenuLabel(quick, "Text"));
    }

    [Fact]
    public void ARankedWinAndLossMoveTheRatingsByTheirEloChangeAndTheRatingsAreSaved()
    {
        OnlineScene.StartPlayMenu();
        PlayerProgressManager progress = PlayerProgressManager.Instance;

        progress.StartRankedMatch(Teams.Survivors, 1000);
        // Starting a ranked match already takes 36 off. The result at the end replaces that
        // deduction, as the 1012 below shows.
        Assert.Equal(1000 - 3 * 12, progress.GetRank(Teams.Survivors));
        progress.EndRankedMatch(Teams.Survivors, 1000, 1f, true, true, false);
        progress.StartRankedMatch(Teams.Monster, 1100);
        progress.EndRankedMatch(Teams.Monster, 1100, -1f, true, true, false);
        // Clearing the instance and initialising it again reads the ratings from storage, so the
        // asserts below check what was saved.
        PlayerProgressManager.ClearInstance();
        PlayerProgressManager.InitInstance(PlayerIndex.One);
        TestGame.StepUntil(() => PlayerProgressManager.Initialized);

        // Equal ranks expect 0.5, so a win gives round(12.5) = 12; 100 points below expects 0.36, a loss -9.
        Assert.Equal(1012, PlayerProgressManager.Instance.GetRank(Teams.Survivors));
        Assert.Equal(991, PlayerProgressManager.Instance.GetRank(Teams.Monster));
        Assert.Single(Directory.GetFiles(Environment.GetEnvironmentVariable("STEAM_STORAGE_DIR"), PlayerProgressManager.SAVE_FILE, SearchOption.AllDirectories));
    }

    [Fact]
    public void BrowseListsTheFoundGamesWithModeAndSlotsButNotAPrivateOneAndJoinsNoneThatIsPlaying()
    {
        PlayMenu play = OnlineScene.StartPlayMenu();
        OnlineScene.PublishOtherLobby(GameModes.Standard, 89, 0, SessionVisibility.Public, "Alice");
        OnlineScene.PublishOtherLobby(GameModes.Coop, 89, 0, SessionVisibility.Public, "Bob");
        // Carol's lobby has started playing. It is still listed, but as not joinable.
        OnlineScene.PublishOtherLobby(GameModes.Standard, 89, 1, SessionVisibility.Public, "Carol").StartGame();
        // A private lobby is never listed, so only three rows appear.
        OnlineScene.PublishOtherLobby(GameModes.Standard, 89, 1, SessionVisibility.Private, "Dave");

        play.FindGamesButtonClick();
        GameObject find = OnlineScene.MenuPanelOnTop();
        Transform grid = find.GetComponentInChildren<UIGrid>(true).transform;
        // The list fills over frames once the search answers.
        TestGame.StepUntil(() => grid.childCount > 0);

        string[] rows = Enumerable.Range(0, grid.childCount).Select(i => string.Join("|", new[] { "Text", "Mode", "Key" }.Select(part => OnlineScene.MenuLabel(grid.GetChild(i).gameObject, part)))).ToArray();
        // The first two rows come in no fixed order. Dropping their three-character numbering such
        // as "1. " lets them be sorted.
        Assert.Equal(new[] { "Alice|GameMode_Standard|{Monster}", "Bob|GameMode_Coop|{Random}" }, rows.Take(2).Select(row => row.Substring(3)).OrderBy(row => row));
        Assert.Equal("3. Carol|NOT JOINABLE|{Random}", rows[2]);

        // Clicking the playing game leaves the find panel on top and creates no network manager.
        grid.GetChild(2).gameObject.SendMessage("OnClick");
        Assert.Same(find, OnlineScene.MenuPanelOnTop());
        Assert.True(MilkNetworkManager.singleton == null);
    }

    [Fact]
    public void APartyIsCreatedAndLeftAndAnInviteToAnotherNetworkVersionShowsTheJoinErrorThenTheMainMenu()
    {
        OnlineScene.StartPlayMenu();
        PanelManager.Instance.Push("UI/Menu/Party", true);
        GameObject panel = OnlineScene.MenuPanelOnTop();
        panel.GetComponent<PartyMembers>().CreateParty();
        // Both the party flag and the panel's party group have to be on before the lobby data is
        // read.
        TestGame.StepUntil(() => MilkParty.HasParty && panel.GetChild("Group_PartyOn", true).activeSelf);
        SteamParty party = (SteamParty)MilkParty.Instance.Party;
        Assert.True(party.IsHost);
        // The lobby marks itself as a party with "party" = "1". Leaving clears it to "".
        Assert.Equal("1", SteamMatchmaking.GetLobbyData(party.Lobby, "party"));

        panel.GetComponent<PartyMembers>().LeaveParty();
        // Leaving asks for confirmation first.
        OnlineScene.MenuPanelOnTop().GetChild("Dialog_Yes").SendMessage("OnClick");
        Assert.False(MilkParty.HasParty);
        Assert.Equal("", SteamMatchmaking.GetLobbyData(party.Lobby, "party"));

        ISession oldVersion = OnlineScene.PublishOtherLobby(GameModes.Standard, 88, 1);
        SteamMatchmaking.StandInAcceptInvite(((SteamSession)oldVersion).Lobby);
        // The failed join takes the menus down, so Instance and CurrentPanel can be null between
        // frames.
        TestGame.StepUntil(() => PanelManager.Instance != null && PanelManager.Instance.CurrentPanel != null && PanelManager.Instance.CurrentPanel.name == PanelManager.DefaultDialog);
        GameObject box = OnlineScene.MenuPanelOnTop();
        Assert.Equal("JOINERRORTITLE", OnlineScene.MenuLabel(box, "Title"));
        box.GetChild("Dialog_Ok").SendMessage("OnClick");
        Assert.Equal("UI/Menu/MainMenu", OnlineScene.MenuPanelOnTop().name);
        Assert.True(MilkNetworkManager.singleton == null);
    }

    [Fact]
    public void AHostThatLosesItsLobbySavesItsStatsAndReturnsToTheMainMenuWithTheDisconnectedBox()
    {
        OnlineScene.StartPlayMenu().QuickPlayButtonClick();
        OnlineScene.MenuPanelOnTop().GetComponent<QuickJoinSelectTeam>().SelectRandom();
        TestGame.StepUntil(() => PanelManager.Instance.CurrentPanel.name == "UI/Menu/MatchLobby");
        string storage = Environment.GetEnvironmentVariable("STEAM_STORAGE_DIR");
        // No stats file exists before the disconnect, so the one found afterwards was written by
        // it.
        Assert.Empty(Directory.GetFiles(storage, GameStats.SAVE_FILE, SearchOption.AllDirectories));

        // Leaving the lobby directly through Steam, not through the game, makes the host lose it.
        SteamMatchmaking.LeaveLobby(((SteamSession)MilkNetworkManager.singleton.Session).Lobby);
        TestGame.StepUntil(() => PanelManager.Instance != null && PanelManager.Instance.CurrentPanel != null && PanelManager.Instance.CurrentPanel.name == PanelManager.DefaultDialog);

        GameObject box = OnlineScene.MenuPanelOnTop();
        Assert.Equal("DisconnectedTitle", OnlineScene.MenuLabel(box, "Title"));
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(MilkNetworkManager.singleton == null);
        // The stats file can appear after the dialog, so the test waits for it.
        TestGame.StepUntil(() => Directory.GetFiles(storage, GameStats.SAVE_FILE, SearchOption.AllDirectories).Length == 1);
    }
}
