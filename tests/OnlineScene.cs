// Test helper: the menu scene with the network prefabs and lobby panels its handlers load, and a remote client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Config;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Input.Controller;
using Lorrevia.GameUtils.Mode;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.StandIn;
using Xunit;

public static partial class OnlineScene
{
    /// <summary>
    /// One end of a connection to a remote client in this process: what it sends reaches its peer.
    /// A recording end keeps each message it receives (type, body) instead of handling it.
    /// </summary>
    public sealed class Loopback : NetworkConnection
    {
        public Loopback Peer;
        public bool Records;
        public readonly List<KeyValuePair<short, byte[]>> Inbox = new List<KeyValuePair<short, byte[]>>();

        public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
        {
            error = 0;
            byte[] copy = new byte[numBytes];
            Buffer.BlockCopy(bytes, 0, copy, 0, numBytes);
            Peer.TransportReceive(copy, numBytes, channelId);
            return true;
        }

        public override void TransportReceive(byte[] bytes, int numBytes, int channelId)
        {
            if (!Records)
            {
                base.TransportReceive(bytes, numBytes, channelId);
                return;
            }
            NetworkReader reader = new NetworkReader(bytes);
            while (reader.Position < numBytes)
            {
                ushort size = reader.ReadUInt16();
                short type = reader.ReadInt16();
                Inbox.Add(new KeyValuePair<short, byte[]>(type, reader.ReadBytes(size)));
            }
        }

        public IEnumerable<NetworkReader> Received(short type)
        {
            return Inbox.Where(m => m.Key == type).Select(m => new NetworkReader(m.Value));
        }
    }

    /// <summary>The AddPlayer request a client's ClientScene.AddPlayer sends: controller 0, no extra data.</summary>
    private sealed class AddPlayerRequest : MessageBase
    {
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((ushort)0);
            writer.WriteBytesAndSize(null, 0);
        }
    }

    /// <summary>Both ends of a new connection; the server's end is returned, its Peer is the client's.</summary>
    public static Loopback NewConnection(bool clientRecords)
    {
        Loopback atServer = new Loopback { Peer = new Loopback { Records = clientRecords } };
        atServer.Peer.Peer = atServer;
        atServer.Initialize("remote", 1, 5, null);
        atServer.Peer.Initialize("host", 1, 5, null);
        return atServer;
    }

    /// <summary>
    /// A remote client joins the hosted session: its connection, then the Ready and AddPlayer its
    /// ClientScene sends. Returns the client's end, which records what the server sends it.
    /// </summary>
    public static Loopback JoinRemoteClient()
    {
        Loopback atServer = NewConnection(true);
        NetworkServer.AddExternalConnection(atServer);
        atServer.Peer.Send(MsgType.Ready, new EmptyMessage());
        atServer.Peer.Send(MsgType.AddPlayer, new AddPlayerRequest());
        TestGame.Step(3);
        return atServer.Peer;
    }

    private static void Add(GameObject target, Type type)
    {
        typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(target, null);
    }

    private static GameObject Part(GameObject parent, string name, params Type[] components)
    {
        GameObject part = EngineLoop.NewPrefab(name);
        part.transform.parent = parent.transform;
        foreach (Type type in components)
        {
            Add(part, type);
        }
        return part;
    }

    private static GameObject Prefab(string path, params Type[] components)
    {
        GameObject prefab = EngineLoop.NewPrefab(Path.GetFileName(path));
        foreach (Type type in components)
        {
            Add(prefab, type);
        }
        EngineLoop.RegisterResource(path, prefab);
        return prefab;
    }

    /// <summary>The network manager with its player and server prefabs, and the Network/* objects the game spawns.</summary>
    private static void RegisterNetworkPrefabs()
    {
        GameObject player = EngineLoop.NewPrefab("NetworkPlayer");
        player.AddComponent<NetworkIdentity>();
        player.AddComponent<MilkNetworkPlayerBehaviour>();
        player.AddComponent<WhiteNoiseNetworkPlayerBehaviour>();
        GameObject server = EngineLoop.NewPrefab("NetworkServer");
        server.AddComponent<NetworkIdentity>();
        server.AddComponent<MilkNetworkServerBehaviour>();
        server.AddComponent<WhiteNoiseNetworkServerBehaviour>();
        MilkNetworkManager manager = Prefab("Network/MilkNetworkManager", typeof(MilkNetworkManager)).GetComponent<MilkNetworkManager>();
        manager.playerPrefab = player;
        manager.ServerObjectPrefab = server;
        Prefab("Network/ServerNetworkLogic", typeof(NetworkIdentity), typeof(WhiteNoiseNetworkLogicBehaviour));
        Prefab("Network/NetworkPlayerTransform", typeof(NetworkIdentity), typeof(NetworkPlayerTransform), typeof(WhiteNoiseNetworkLogicBehaviour));
        Prefab("Network/NetworkBotTransform", typeof(NetworkIdentity), typeof(NetworkPlayerTransform), typeof(WhiteNoiseNetworkLogicBehaviour));
    }

    /// <summary>The lobby's panels as their prefabs hold them.</summary>
    private static void RegisterLobbyPanels()
    {
        Part(Prefab("UI/Menu/QuickJoin", typeof(UIPanel), typeof(QuickJoinScript)), "QuickJoin_Text", typeof(UILabel));
        Part(Prefab("UI/Menu/LobbyCountdown", typeof(UIPanel), typeof(LobbyCountdown)), "Timeout", typeof(UILabel), typeof(TweenColor));
        GameObject team = Prefab("UI/Menu/LobbySelectTeam", typeof(UIPanel), typeof(LobbySelectTeam));
        Part(Part(team, "Monster", typeof(UIButton)), "Monster_Subtitle", typeof(UILabel));
        Part(Part(team, "Survivor", typeof(UIButton)), "Survivor_Subtitle", typeof(UILabel));
        Part(team, "Random", typeof(UIButton));
        GameObject lobby = Prefab("UI/Menu/MatchLobby", typeof(UIPanel), typeof(MatchLobby), typeof(MilkUIAutoButtonKeys), typeof(MilkUIButtonController));
        lobby.GetComponent<MilkUIButtonController>().ButtonActions = new List<MilkUIButtonController.ButtonData>();
        Part(lobby, "Level", typeof(UILabel));
        Part(lobby, "GameMode", typeof(UILabel));
        Part(lobby, "Lobby_PlayersReady", typeof(UIWidget));
        GameObject grid = Part(lobby, "MenuGrid", typeof(UIGrid));
        foreach (string button in new[] { "StartGame", "SelectLevel", "ChangeVisibility", "SetAsReady", "SelectCreature", "Invite" })
        {
            Part(Part(grid, button, typeof(UIButton)), button + "_Label", typeof(UILabel));
        }
        GameObject details = Prefab("UI/Menu/LobbyPlayerDetails", typeof(UIPanel), typeof(LobbyPlayerDetails));
        Part(details, "Mute", typeof(MilkUISelector));
        Part(details, "Kick", typeof(UIButton));
        Part(details, "Ban", typeof(UIButton));
        details.GetComponent<LobbyPlayerDetails>().SectionTitle = Part(details, "Title", typeof(UILabel)).GetComponent<UILabel>();
        GameObject dialog = Prefab(PanelManager.DefaultDialog, typeof(UIPanel), typeof(UIMessageBoxContainer));
        Part(dialog, "Dialog_Title", typeof(UILabel));
        Part(dialog, "Dialog_Body", typeof(UILabel));
        foreach (string button in new[] { "Dialog_Ok", "Dialog_Yes", "Dialog_No" })
        {
            Part(Part(dialog, button, typeof(UIButton)), "Label", typeof(UILabel));
        }
        Prefab("UI/Menu/Loading", typeof(UIPanel), typeof(StageLoader));
        Part(Prefab("UI/Menu/LobbyPlayerName", typeof(MilkUIFollowTarget)), "Name_Label", typeof(UILabel));
        Part(Prefab("UI/Menu/LobbyPlayerStats", typeof(MilkUIFollowTarget)), "Stats_Label", typeof(UILabel));
        Prefab("LobbyCharacterLight", typeof(Light));
        foreach (string preview in new[] { "RandomSurvivorPreview", "RandomMonsterPreview", "RandomFlashlightPreview" })
        {
            Prefab("Characters/" + preview);
        }
        Prefab("UI/Menu/MainMenu", typeof(UIPanel));
    }

    /// <summary>
    /// The menu scene (boot object, camera, panel manager, lobby pivots) with the network prefabs
    /// and lobby panels registered, and player One's profile loaded as PressAToStart leaves it.
    /// </summary>
    public static void StartMenu()
    {
        // The first GameInit of the process brings the platform up itself; later ones only take
        // their place as GameInit.Instance. A fresh platform follows, with what GameInit adds to it.
        TestGame.StartPlatform();
        TestGame.Stop();
        Prefab("GoogleAnalytics", typeof(GoogleAnalyticsV4)).SetActive(false);
        new GameObject("GameInit").AddComponent<GameInit>();
        TestGame.StartPlatform();
        SteamNetworkInterface.Init();
        GameControllerManager.Init();
        EngineLoop.RegisterScene("MainMenu", null);
        RegisterNetworkPrefabs();
        RegisterLobbyPanels();
        EngineLoop.BuildScene(() =>
        {
            GameObject camera = new GameObject("UICamera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<UICamera>();
            new GameObject("GameInit").AddComponent<GameInit>().AudioMixer = new AudioMixer();
            new GameObject("UIRoot").AddComponent<PanelManager>();
            for (int i = 0; i < 4; i++)
            {
                new GameObject("LobbySurvivorsPivot" + i);
            }
            new GameObject("LobbyMonsterPivot0");
        });
        GameManager.SetMainPlayer(PlayerIndex.One);
        GameConfig.InitInstance(PlayerIndex.One);
        GameStats.InitInstance(PlayerIndex.One);
        PlayerProgressManager.InitInstance(PlayerIndex.One);
        TestGame.StepUntil(() => GameConfig.Initialized && GameStats.Initialized && PlayerProgressManager.Initialized);
    }

    /// <summary>
    /// Hosts a public game of that mode as the custom game menu does (QuickJoin in CreatePublicGame
    /// mode) and waits for the team choice the host is then asked for.
    /// </summary>
    public static MilkNetworkManager HostGame(GameModes mode)
    {
        GameManager.SetSetup(new WhiteNoiseGameSetup(PlayerIndex.One));
        GameManager.StartGame();
        PanelManager.Instance.Push("UI/Menu/QuickJoin", true).GetComponent<QuickJoinScript>().SetMode(QuickJoinScript.Mode.CreatePublicGame, null, mode, AIDifficulties.Normal);
        TestGame.StepUntil(() => IsShown("UI/Menu/LobbySelectTeam"), 900);
        return MilkNetworkManager.singleton;
    }

    /// <summary>Whether that panel is on top and done fading.</summary>
    public static bool IsShown(string panel)
    {
        PanelManager panels = PanelManager.Instance;
        return panels.CurrentPanel != null && panels.CurrentPanel.name == panel && !panels.IsFading;
    }

    /// <summary>Runs action and returns what the game logged meanwhile.</summary>
    public static string CaptureLog(Action action)
    {
        TextWriter standard = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(standard);
        }
        return log.ToString();
    }

    /// <summary>Ends the session, the platform and the engine.</summary>
    public static void Stop()
    {
        NetworkClient.ShutdownAll();
        NetworkServer.Reset();
        GameConfig.ClearInstance();
        GameStats.ClearInstance();
        PlayerProgressManager.ClearInstance();
        TestGame.Stop();
        GameManager.Clear();
    }
}
