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
        OnlineScene.StartMenu();
        manager = OnlineScene.HostGame(GameModes.Standard);
        remote = OnlineScene.JoinRemoteClient();
        PanelManager.Instance.CurrentPanel.GetComponent<LobbySelectTeam>().SelectRandom();
        TestGame.StepUntil(() => OnlineScene.IsShown("UI/Menu/MatchLobby"));
        return PanelManager.Instance.CurrentPanel.GetComponent<MatchLobby>();
    }

    [Fact]
    public void TheHostsLobbyRunsItsFramesAndShowsTheReadyBannerOnceAllAreReady()
    {
        MilkNetworkManager manager;
        OnlineScene.Loopback remote;
        MatchLobby lobby = HostLobby(out manager, out remote);
        GameObject banner = lobby.gameObject.GetChild("Lobby_PlayersReady", true);
        Assert.False(banner.activeSelf);

        string log = OnlineScene.CaptureLog(() =>
        {
            remote.Send(MsgType.LobbyReadyToBegin, new LobbyReadyToBeginMessage { slotId = 1, readyState = true });
            TestGame.StepUntil(() => manager.ReadyToBegin);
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
        LevelDefinition manor = OnlineScene.RegisterStage();
        manager.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().SetLevel(manor);
        remote.Send(MsgType.LobbyReadyToBegin, new LobbyReadyToBeginMessage { slotId = 1, readyState = true });
        TestGame.StepUntil(() => manager.ReadyToBegin);
        MilkNetworkPlayerBehaviour[] players = manager.PlayerList.ToArray();

        lobby.StartCountdown();
        TestGame.Step(3);
        Assert.True(LobbyCountdown.Instance.IsCountdown);
        TestGame.StepUntil(() => remote.Received(MsgType.Highest + 1).Any(), 60 * 8);

        StartGameMessage sent = new StartGameMessage();
        sent.Deserialize(remote.Received(MsgType.Highest + 1).Single());
        TestGame.StepUntil(() => StageScript.Instance != null && StageScript.Instance.Loaded, 900);
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        Assert.Equal(new object[] { GameModes.Standard, manor, data.AudioRandSeed }, new object[] { sent.GameMode, sent.Level, sent.AudioRandSeed });
        Assert.Equal(new[] { 0, 1 }, sent.SpawnList.Select(p => (int)p.Slot).OrderBy(slot => slot));
        Assert.Equal(data.SpawnList.Select(p => p.Slot + ":" + p.Team), sent.SpawnList.Select(p => p.Slot + ":" + p.Team));
        remote.Send(WNMsgType.WN_GameLoaded, new EmptyMessage());
        TestGame.StepUntil(() => StageScript.Instance.State == StageScript.StageState.Playing, 600);

        Assert.Equal(players, manager.PlayerList);
        Assert.All(players, player => Assert.True(player != null));
    }
}
