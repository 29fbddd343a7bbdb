/*
 * Tests a hosted custom lobby with one loopback remote client, end to end. HostLobby brings the
 * host's lobby on screen; each test then sends messages as the remote, runs frames and checks the
 * lobby's panels, the manager's player list and what the remote received. Details opens a player's
 * details panel and Confirm answers Yes on the dialog that follows, returning to the lobby, so
 * moderation steps chain as Details, an action, then Confirm. Dispose stops the online scene after
 * every test.
 */
using System;
using System.Linq;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Xunit;

/// <summary>
/// The match lobby of a hosted game with a remote client: its frames and ready banner, the
/// countdown and the match start, moderation and quick chat.
/// </summary>
public class LobbyTests : IDisposable
{
    public void Dispose()
    {
        OnlineScene.Stop();
    }

    /// <summary>The host's lobby, from the team screen's Random button, with a remote client in slot 1.</summary>
    private static MatchLobby HostLobby(out MilkNetworkManager manager, out OnlineScene.Loopback remote)
    {
        OnlineScene.StartPlayMenu();
        manager = OnlineScene.HostCustomGame(GameModes.Standard);
        MenuScene.SettleOn("UI/Menu/LobbySelectTeam");
        remote = OnlineScene.JoinRemoteClient();
        // The remote has joined while the team screen is up, before the host's Random choice takes
        // the host on to the lobby.
        PanelManager.Instance.CurrentPanel.GetComponent<LobbySelectTeam>().SelectRandom();
        MenuScene.SettleOn("UI/Menu/MatchLobby");
        return PanelManager.Instance.CurrentPanel.GetComponent<MatchLobby>();
    }

    [Fact]
    public void TheHostsLobbyRunsItsFramesAndShowsTheReadyBannerOnceAllAreReady()
    {
        MilkNetworkManager manager;
        OnlineScene.Loopback remote;
        MatchLobby lobby = HostLobby(out manager, out remote);
        GameObject banner = lobby.gameObject.GetChild("Lobby_PlayersReady", true);
        // The banner stays hidden while the remote has not yet sent its ready message.
        Assert.False(banner.activeSelf);

        // The log is captured across the ready exchange, so an exception logged while the lobby's
        // frames run fails the test.
        string log = OnlineScene.CaptureLog(() =>
        {
            remote.Send(MsgType.LobbyReadyToBegin, new LobbyReadyToBeginMessage { slotId = 1, readyState = true });
            TestGame.StepUntil(() => manager.ReadyToBegin);
            // Two extra frames give the lobby panel time to react to ReadyToBegin before the
            // banner is checked.
            TestGame.Step(2);
        });

        Assert.Equal(2, manager.PlayerList.Count);
        Assert.DoesNotContain("Exception", log);
        Assert.True(banner.activeSelf);
    }

    [Fact]
    public void AfterTheCountdownTheStartMessageCarriesTheHostsMatchAndTheMatchBeginsWithBothPlayers()
    {
        MilkNetworkManager manager;
        OnlineScene.Loopback remote;
        MatchLobby lobby = HostLobby(out manager, out remote);
        LevelDefinition manor = StageScene.Register("Manor");
        manager.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().SetLevel(manor);
        // This first attempt comes before the remote is ready: instead of a countdown it opens the
        // not-ready dialog, and OK returns to the lobby.
        lobby.StartCountdown();
        MenuScene.SettleOn(PanelManager.DefaultDialog);
        Assert.Equal("LOBBYNOTREADYTITLE", PanelManager.Instance.CurrentPanel.gameObject.GetChild("Dialog_Title", true).GetComponent<UILabel>().text);
        Assert.False(LobbyCountdown.Instance.IsCountdown);
        PanelManager.Instance.CurrentPanel.gameObject.GetChild("Dialog_Ok", true).SendMessage("OnClick");
        MenuScene.SettleOn("UI/Menu/MatchLobby");
        remote.Send(MsgType.LobbyReadyToBegin, new LobbyReadyToBeginMessage { slotId = 1, readyState = true });
        TestGame.StepUntil(() => manager.ReadyToBegin);
        MilkNetworkPlayerBehaviour[] players = manager.PlayerList.ToArray();

        lobby.StartCountdown();
        TestGame.Step(3);
        Assert.True(LobbyCountdown.Instance.IsCountdown);
        // The start message is the first message type above MsgType.Highest; up to 60 * 8 = 480
        // frames are allowed for the countdown to run out.
        TestGame.StepUntil(() => remote.Received(MsgType.Highest + 1).Any(), 60 * 8);
        TestGame.Step();
        Assert.Equal("MATCHSTARTSIN 0", LobbyCountdown.Instance.gameObject.GetChild("Timeout", true).GetComponent<UILabel>().text);

        StartGameMessage sent = new StartGameMessage();
        // The message is decoded from the bytes the remote received, so the checks cover what
        // actually went over the wire.
        sent.Deserialize(remote.Received(MsgType.Highest + 1).Single());
        TestGame.StepUntil(() => StageScript.Instance != null && StageScript.Instance.Loaded, 900);
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        Assert.Equal(new object[] { GameModes.Standard, manor, data.AudioRandSeed }, new object[] { sent.GameMode, sent.Level, sent.AudioRandSeed });
        Assert.Equal(new[] { 0, 1 }, sent.SpawnList.Select(p => (int)p.Slot).OrderBy(slot => slot));
        // The slot and team pairs must come in the same order as in the host's own spawn list, not
        // merely as the same set.
        Assert.Equal(data.SpawnList.Select(p => p.Slot + ":" + p.Team), sent.SpawnList.Select(p => p.Slot + ":" + p.Team));
        remote.Send(WNMsgType.WN_GameLoaded, new EmptyMessage());
        // The stage is only expected to reach Playing after the remote reports that it has loaded.
        TestGame.StepUntil(() => StageScript.Instance.State == StageScript.StageState.Playing, 600);

        // The lobby's player objects are the same ones that carry on into the match.
        Assert.Equal(players, manager.PlayerList);
        Assert.All(players, player => Assert.True(player != null));
        // A loaded notice repeated after the start does not start the match again.
        remote.Send(WNMsgType.WN_GameLoaded, new EmptyMessage());
        TestGame.Step(3);
        // One WN_StartGame in total, even after the second loaded notice.
        Assert.Single(remote.Received(WNMsgType.WN_StartGame));
    }

    /// <summary>Opens the details of a lobby player, as a click on its name does.</summary>
    private static LobbyPlayerDetails Details(MilkNetworkPlayerBehaviour player)
    {
        LobbyPlayerDetails details = PanelManager.Instance.Push("UI/Menu/LobbyPlayerDetails", true).GetComponent<LobbyPlayerDetails>();
        details.SetPlayer(player);
        MenuScene.SettleOn("UI/Menu/LobbyPlayerDetails");
        return details;
    }

    private static void Confirm()
    {
        MenuScene.SettleOn(PanelManager.DefaultDialog);
        PanelManager.Instance.CurrentPanel.gameObject.GetChild("Dialog_Yes", true).SendMessage("OnClick");
        MenuScene.SettleOn("UI/Menu/MatchLobby");
    }

    [Fact]
    public void TheMuteChosenInDetailsIsAppliedOnBackAndAKickedPlayerIsDisconnectedAndABannedOneKeptOut()
    {
        MilkNetworkManager manager;
        OnlineScene.Loopback remote;
        HostLobby(out manager, out remote);
        const string RemoteGamer = "76561197960287930";
        LobbyPlayerDetails own = Details(manager.LocalPlayer);
        // The host's own details panel offers neither Kick nor Ban.
        Assert.False(own.gameObject.GetChild("Kick", true).activeSelf || own.gameObject.GetChild("Ban", true).activeSelf);
        own.Back();
        MenuScene.SettleOn("UI/Menu/MatchLobby");
        OnlineScene.SendRemoteGamer(remote, manager.GetPlayerFromSlot(1), RemoteGamer);

        LobbyPlayerDetails details = Details(manager.GetPlayerFromSlot(1));
        details.gameObject.GetChild("Mute", true).GetComponent<MilkUISelector>().CurrentOptionIndex = (int)MilkNetworkPlayerBehaviour.MuteLevels.Quick;
        // Choosing Quick in the selector does not change Muted yet; only Back applies it.
        Assert.Equal(MilkNetworkPlayerBehaviour.MuteLevels.None, manager.GetPlayerFromSlot(1).Muted);
        details.Back();
        MenuScene.SettleOn("UI/Menu/MatchLobby");
        Assert.Equal(MilkNetworkPlayerBehaviour.MuteLevels.Quick, manager.GetPlayerFromSlot(1).Muted);

        Details(manager.GetPlayerFromSlot(1)).Kick();
        Confirm();
        // A kicked client gets exactly one Disconnect and drops out of the player list.
        Assert.Single(remote.Received(MsgType.Disconnect));
        Assert.Single(manager.PlayerList);

        remote = OnlineScene.JoinRemoteClient();
        OnlineScene.SendRemoteGamer(remote, manager.GetPlayerFromSlot(1), RemoteGamer);
        Details(manager.GetPlayerFromSlot(1)).Ban();
        Confirm();
        Assert.Single(manager.PlayerList);
        // A banned client can still connect and is counted, giving 2 players, until it sends the
        // banned gamer id; then it gets one Disconnect and the list is back to the host alone.
        remote = OnlineScene.JoinRemoteClient();
        Assert.Equal(2, manager.PlayerList.Count);
        OnlineScene.SendRemoteGamer(remote, manager.GetPlayerFromSlot(1), RemoteGamer);

        Assert.Single(remote.Received(MsgType.Disconnect));
        Assert.Single(manager.PlayerList);
    }

    [Fact]
    public void AQuickChatLineAndAContextualPingAreShownInTheChatWithTheSendersName()
    {
        MilkNetworkManager manager;
        OnlineScene.Loopback remote;
        HostLobby(out manager, out remote);
        // Only the keys these chat lines use are loaded: quick chat (0, 1) shows as Emote_0_1, and
        // Emote_Auto formats the contextual item's name into its {0}.
        Localization.LoadCSV("KEY,English\nEmote_0_1,Over here!\nEmote_Auto,Found: {0}\nContextual_Battery,a battery\n");
        Localization.language = "English";
        UILabel chat = UiTests.OpenChat();
        WhiteNoiseNetworkLogic network = GameManager.GetPersistentData<WhiteNoisePersistentGameData>().NetworkLogic;
        // The chat prefixes each line with the sender's gamertag, coloured ff6600, then ": ".
        string sender = "[ff6600]" + manager.LocalPlayer.Gamer.Gamertag + "[-]: ";

        network.SendQuickChat(0, 1);
        network.SendContextualChat((short)ContextualTypes.Battery, 0, 0, 0);
        TestGame.Step(3);

        // EndsWith, since the chat may already hold earlier lines.
        Assert.EndsWith("\n" + sender + "Over here!\n" + sender + "Found: a battery", chat.text);
        Assert.Single(remote.Received(WNMsgType.WN_QuickChatMsg));
        Assert.Single(remote.Received(WNMsgType.WN_ContextualChatMsg));

        // Three more quick lines straight after: 1 + 3 = 4 quick sends, but the remote receives
        // only 3, and the local chat gains a single ChatLimitWarning entry.
        network.SendQuickChat(0, 1);
        network.SendQuickChat(0, 1);
        network.SendQuickChat(0, 1);
        TestGame.Step(3);
        Assert.Single(network.ChatEntries, entry => entry.msgType == WhiteNoiseNetworkLogic.ChatMsgTypes.ChatLimitWarning);
        Assert.Equal(3, remote.Received(WNMsgType.WN_QuickChatMsg).Count());
    }
}
