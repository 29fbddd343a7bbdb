using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Config;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using Unity;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// Online play: the game's messages on the wire, sessions found by searches, hosting through the
/// network manager, and a logic command sent by a remote client.
/// </summary>
public class NetworkTests : IDisposable
{
    public void Dispose()
    {
        // Client, server and config state are static and outlive the test instance, so each test
        // clears them.
        NetworkClient.ShutdownAll();
        NetworkServer.Reset();
        GameConfig.ClearInstance();
        TestGame.Stop();
    }

    [Fact]
    public void ChatMessageKeepsItsSlotAndText()
    {
        ChatNetworkMsg read = RoundTrip(new ChatNetworkMsg(250, "gg, one more?"));

        Assert.Equal(250, read.slot);
        Assert.Equal("gg, one more?", read.text);
    }

    [Fact]
    public void StartGameMessageReadsBackTheMatchTheHostSet()
    {
        TestGame.Stop();
        LevelDefinition level = ScriptableObject.CreateInstance<LevelDefinition>();
        level.Id = "Forest";
        EngineLoop.RegisterResource("Levels/Forest", level);
        // The level is registered and the collection refreshed before reading, since the message
        // must read it back as that same instance.
        LevelDefinitionManager.RefreshCollection();
        var tapes = new List<GoalSpawnSelection> { new GoalSpawnSelection(LandmarkGoals.Tape, 1, 4), new GoalSpawnSelection(LandmarkGoals.Books, 2, new List<byte> { 0, 3 }) };
        var consumibles = new List<KeyValuePair<short, ConsumibleItems>> { new KeyValuePair<short, ConsumibleItems>(6, ConsumibleItems.Flashbang) };

        // 1234567890123 is above int.MaxValue (2147483647), so the seed must travel as 64 bits.
        StartGameMessage read = RoundTrip(new StartGameMessage(GameModes.Coop, level, AIDifficulties.Hard, tapes, 1234567890123L, 2, new List<PlayerSpawnData>(), new List<short> { 5, 9 }, consumibles));

        Assert.Same(level, read.Level);
        Assert.Equal(new object[] { GameModes.Coop, AIDifficulties.Hard, 1234567890123L, 2 }, new object[] { read.GameMode, read.Difficulty, read.AudioRandSeed, read.SpawnPointGroup });
        Assert.Equal(new object[] { (byte)1, LandmarkGoals.Tape, (byte)4 }, new object[] { read.Tapes[0].Group, read.Tapes[0].Goal, read.Tapes[0].Index });
        Assert.Equal(new byte[] { 0, 3 }, read.Tapes[1].Indices);
        // An empty spawn list reads back empty, not null.
        Assert.Empty(read.SpawnList);
        Assert.Equal(new short[] { 5, 9 }, read.Batteries);
        Assert.Equal(consumibles, read.Consumibles);
    }

    [Fact]
    public void PlayerSnapshotTakes38BytesAndReadsBackEqual()
    {
        var sent = new NetworkPlayerTransform.PlayerSnapshot
        {
            position = new Vector3(1.5f, -2f, 30f),
            speed = new Vector3(0f, 0.25f, -4f),
            rotation = 270f,
            pitch = -12.5f,
            running_directLight = true,
            flashlight_dizzy = false,
            flashlightPower = 0.75f,
        };
        NetworkWriter writer = new NetworkWriter();

        GeneratedNetworkCode._WritePlayerSnapshot_NetworkPlayerTransform(writer, sent);

        // Two Vector3s of 12 bytes, two 4-byte floats, two one-byte bools and one more float: 24 +
        // 8 + 2 + 4 = 38.
        Assert.Equal(38, writer.Position);
        // Struct equality, so every float must come back bit-exact.
        Assert.Equal(sent, GeneratedNetworkCode._ReadPlayerSnapshot_NetworkPlayerTransform(new NetworkReader(writer.ToArray())));
    }

    [Fact]
    public void EndGameMessageReadOnTheHostGivesScoresWithTheirGamersAndWritesTheSameBytes()
    {
        StartOnline();
        MilkNetworkManager manager = HostSession();
        NetworkWriter sent = new NetworkWriter();
        // The bytes are written by hand in the order the message reads them.
        sent.Write((byte)GameModes.Standard);
        sent.Write((byte)StageScript.EndStageReasons.MonsterWon);
        sent.Write(312.5f);
        sent.Write(true);
        sent.Write((byte)1);
        foreach (short value in new short[] { 3, 1, 1, 0, 0, 2, 7 })
        {
            sent.Write(value);
        }
        sent.Write((short)1);
        sent.Write((byte)0);
        sent.Write(false);
        foreach (short value in new short[] { 2, 0, 1, 4, 1, 3, 2, 1, 0, 1, 5, 12 })
        {
            sent.Write(value);
        }

        EndGameMessage read = new EndGameMessage();
        read.Deserialize(new NetworkReader(sent.ToArray()));
        NetworkWriter again = new NetworkWriter();
        read.Serialize(again);

        // Writing back what was read must give the same bytes.
        Assert.Equal(sent.ToArray(), again.ToArray());
        Assert.Equal(0, read.Scoring.LocalSlot);
        // The survivor's gamer resolves to the host's own local player; the monster has none.
        Assert.Same(manager.LocalPlayer.Gamer, read.Scoring.Survivors[0].Gamer);
        Assert.Null(read.Scoring.Monster.Gamer);
        // 400 + 120 + 100 + 150 + 100 = 870.
        Assert.Equal(400 + 3 * 40 + 100 + 150 + 2 * 50, read.Scoring.Monster.TotalScore);
    }

    [Fact]
    public void AnOpenSessionIsFoundBySearchesForItsModeAndNotByOthers()
    {
        StartOnline();
        CreateSession(GameModes.Standard).SetJoinable(true);

        IAvailableSession found = Assert.Single(Find(GameModes.Standard).Sessions);
        // Property 6 holds the mode, and the search asks for it to be equal.
        Assert.Empty(Find(GameModes.Ranked).Sessions);
        // The values CreateSession set, read in index order.
        Assert.Equal(new int?[] { 89, 4, 1, 0, 0, 3, (int)GameModes.Standard }, Enumerable.Range(0, 7).Select(i => found.SessionProperties[i]));
        // The host alone.
        Assert.Equal(1, found.CurrentGamerCount);
    }

    [Fact]
    public void ASessionPropertyTheHostClearsReadsNullInTheFoundSession()
    {
        StartOnline();
        ISession session = CreateSession(GameModes.Standard);
        session.SetJoinable(true);

        // Changed after the session is open; the search does not filter on index 5, so it still
        // finds the session.
        session.SessionProperties[5] = null;

        Assert.Null(Assert.Single(Find(GameModes.Standard).Sessions).SessionProperties[5]);
    }

    [Fact]
    public void ASessionIsListedForJoiningOnlyOnceOpenAndWhilePlayingOnlyIfItTakesJoinsInProgress()
    {
        StartOnline();
        ISession session = CreateSession(GameModes.Standard);
        // Not joinable yet, so not listed.
        Assert.Empty(Find(GameModes.Standard).Sessions);

        session.SetJoinable(true);
        session.StartGame();
        // A started game is hidden from searches unless it takes joins in progress.
        Assert.Empty(Find(GameModes.Standard).Sessions);

        session.AllowJoinInProgress = true;
        Assert.Single(Find(GameModes.Standard).Sessions);
    }

    [Fact]
    public void HostingASessionGivesTheLocalPlayerTheFirstSlotAndItsGamer()
    {
        ISignedInGamer gamer = StartOnline();

        MilkNetworkManager manager = HostSession();

        Assert.True(manager.IsHost);
        Assert.Equal(1, manager.numPlayers);
        Assert.Equal(0, manager.LocalSlot);
        Assert.Same(manager.LocalPlayer, manager.GetPlayerFromSlot(0));
        Assert.True(manager.LocalPlayer.IsHost);
        Assert.Same(gamer, manager.LocalPlayer.Gamer);
    }

    [Fact]
    public void TheHostsReadyMessageMakesTheLobbyReadyToBegin()
    {
        StartOnline();
        MilkNetworkManager manager = HostSession();
        // Stays false until the ready message is handled, which takes frames.
        Assert.False(manager.ReadyToBegin);

        manager.LocalPlayer.SendReadyToBeginMessage(true);
        TestGame.StepUntil(() => manager.ReadyToBegin);

        Assert.True(manager.LocalPlayer.readyToBegin);
    }

    [Fact]
    public void AHostWhoseSessionIsGoneStopsHostingWhenOnlinePlayStops()
    {
        StartOnline();
        MilkNetworkManager manager = HostSession();
        GameManager.SetSetup(new WhiteNoiseGameSetup(PlayerIndex.One));
        GameManager.StartGame();
        manager.LeaveSession();
        // Two frames for the leave to take effect; the server stays up afterwards.
        TestGame.Step(2);
        Assert.Null(manager.Session);
        Assert.True(NetworkServer.active);

        // Only stopping online play shuts the server down.
        GameManager.GetPersistentData<WhiteNoisePersistentGameData>().StopOnline();

        Assert.False(NetworkServer.active);
    }

    [Fact]
    public void ALogicCommandFromAClientRunsOnTheServerAndItsRpcReachesTheClient()
    {
        WhiteNoiseNetworkLogicBehaviour onServer;
        var onClient = SpawnForRemoteClient(out onServer);

        // The command completes over the loopback within the call, so the log is whole when it
        // returns.
        string log = OnlineScene.CaptureLog(() => onClient.CallCmdTapeFound(3, 7));

        Assert.Contains("CmdTapeFound 3,7", log);
        // Counted rather than Contains: one command must log the RPC exactly twice.
        Assert.Equal(2, Regex.Matches(log, "RpcTapeFound 3,7").Count);
    }

    [Fact]
    public void ALobbyChoiceOnARemoteClientReachesTheServerAndItsAnswerReachesTheClient()
    {
        WhiteNoiseNetworkPlayerBehaviour onServer;
        var onClient = SpawnForRemoteClient(out onServer);

        // No frames are stepped; the loopback delivers both ways within the call.
        onClient.SelectFlashlight(null, 3);

        Assert.Equal(3, onServer.SelectedFlashlightSkin);
        Assert.Equal(3, onClient.SelectedFlashlightSkin);
    }

    /// <summary>
    /// A server with one remote client over a loopback connection, and an object with T spawned
    /// with the client's authority; returns the client's copy.
    /// </summary>
    private static T SpawnForRemoteClient<T>(out T onServer) where T : NetworkBehaviour
    {
        // Stops the running game so this server and client start alone.
        TestGame.Stop();
        new GameObject("MilkNetworkManager").AddComponent<MilkNetworkManager>();
        GameObject prefab = EngineLoop.NewPrefab(typeof(T).Name);
        prefab.AddComponent<NetworkIdentity>();
        prefab.AddComponent<T>();
        // Registered so the client can spawn its copy from the same prefab.
        ClientScene.RegisterPrefab(prefab);
        OnlineScene.Loopback atServer = OnlineScene.NewLoopback(false);
        NetworkServer.Listen(7777);
        NetworkServer.AddExternalConnection(atServer);
        // The client talks to the server through the loopback's other end.
        new NetworkClient(atServer.Peer);
        ClientScene.Ready(atServer.Peer);
        GameObject spawned = UnityEngine.Object.Instantiate(prefab);
        NetworkServer.SpawnWithClientAuthority(spawned, atServer);
        onServer = spawned.GetComponent<T>();
        // Single: the spawned object must be the only one in the client's scene.
        return ClientScene.objects.Values.Single().GetComponent<T>();
    }

    private static T RoundTrip<T>(T sent) where T : MessageBase, new()
    {
        NetworkWriter writer = new NetworkWriter();
        sent.Serialize(writer);
        // Reads into a fresh instance, so nothing carries over from the one sent.
        T read = new T();
        read.Deserialize(new NetworkReader(writer.ToArray()));
        return read;
    }

    internal static ISignedInGamer StartOnline()
    {
        // The platform comes first, then the network interface, then player one with its config
        // and controllers.
        TestGame.StartPlatform();
        SteamNetworkInterface.Init();
        GameManager.SetMainPlayer(PlayerIndex.One);
        GameConfig.InitInstance(PlayerIndex.One);
        GameControllerManager.Init();
        return PlatformInterface.Instance.GetGamer(PlayerIndex.One);
    }

    private static ISession CreateSession(GameModes mode)
    {
        ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
        // Values are set by index; Find filters on 0, 3, 4 and 6 only.
        properties[0] = 89;
        properties[3] = 0;
        properties[4] = 0;
        properties[6] = (int)mode;
        properties[2] = 1;
        properties[1] = 4;
        properties[5] = 3;
        var created = new Future<ISession, SessionJoinError, long>();
        var gamers = new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(PlayerIndex.One) };
        OnlineScene.RunToEnd(NetworkInterface.Instance.Create(SessionType.Online, SessionVisibility.Public, gamers, GameGlobals.MaxPlayerCount(mode), properties, false, created));
        Assert.NotNull(created.Value);
        return created.Value;
    }

    private static IAvailableSessionCollection Find(GameModes mode)
    {
        SessionFindProperties findProperties = new SessionFindProperties();
        findProperties[0] = new FindCondition(89, FindCondition.Conditions.Equals);
        findProperties[3] = new FindCondition(0, FindCondition.Conditions.Equals);
        findProperties[4] = new FindCondition(0, FindCondition.Conditions.Equals);
        findProperties[6] = new FindCondition((int)mode, FindCondition.Conditions.Equals);
        var found = new Future<IAvailableSessionCollection>();
        var gamers = new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(PlayerIndex.One) };
        OnlineScene.RunToEnd(NetworkInterface.Instance.Find(SessionType.Online, SearchRange.Close, gamers, findProperties, found, true));
        Assert.NotNull(found.Value);
        return found.Value;
    }

    internal static MilkNetworkManager HostSession()
    {
        ISession session = CreateSession(GameModes.Standard);
        GameObject player = EngineLoop.NewPrefab("NetworkPlayer");
        player.AddComponent<NetworkIdentity>();
        player.AddComponent<MilkNetworkPlayerBehaviour>();
        GameObject server = EngineLoop.NewPrefab("NetworkServer");
        server.AddComponent<NetworkIdentity>();
        server.AddComponent<MilkNetworkServerBehaviour>();
        MilkNetworkManager manager = new GameObject("MilkNetworkManager").AddComponent<MilkNetworkManager>();
        manager.playerPrefab = player;
        manager.ServerObjectPrefab = server;
        // The manager gets the session before the transport is set up on it, and the session opens
        // last.
        manager.SetSession(session);
        session.InitializeTransport(manager);
        session.SetJoinable(true);
        // Hosting is ready once the local player and the server object both exist.
        TestGame.StepUntil(() => manager.LocalPlayer != null && manager.ServerBehaviour != null);
        return manager;
    }
}
