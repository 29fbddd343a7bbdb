// Test helper: the online menus with the network prefabs and panels their handlers load, another host's lobby and a remote client.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Utils;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.StandIn;

public static class OnlineScene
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
    public static Loopback NewLoopback(bool clientRecords)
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
        Loopback atServer = NewLoopback(true);
        NetworkServer.AddExternalConnection(atServer);
        atServer.Peer.Send(MsgType.Ready, new EmptyMessage());
        atServer.Peer.Send(MsgType.AddPlayer, new AddPlayerRequest());
        TestGame.Step(3);
        return atServer.Peer;
    }

    /// <summary>The remote client's player sends its gamer (CmdSetGamer), as its OnStartLocalPlayer does.</summary>
    public static void SendRemoteGamer(Loopback remote, MilkNetworkPlayerBehaviour player, string gamerData)
    {
        NetworkWriter writer = new NetworkWriter();
        writer.StartMessage(MsgType.Command);
        writer.WritePackedUInt32((uint)(int)typeof(MilkNetworkPlayerBehaviour).GetField("kCmdCmdSetGamer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        writer.Write(player.netId);
        writer.Write(gamerData);
        writer.FinishMessage();
        remote.SendWriter(writer, 0);
        TestGame.Step(2);
    }

    private static Component AddScript(GameObject target, Type type)
    {
        return (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(target, null);
    }

    private static GameObject ScenePart(GameObject parent, string name, params Type[] components)
    {
        GameObject part = EngineLoop.NewPrefab(name);
        part.transform.parent = parent.transform;
        foreach (Type type in components)
        {
            AddScript(part, type);
        }
        return part;
    }

    private static GameObject PrefabAt(string path, params Type[] components)
    {
        GameObject prefab = EngineLoop.NewPrefab(Path.GetFileName(path));
        foreach (Type type in components)
        {
            AddScript(prefab, type);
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
        MilkNetworkManager manager = PrefabAt("Network/MilkNetworkManager", typeof(MilkNetworkManager)).GetComponent<MilkNetworkManager>();
        manager.playerPrefab = player;
        manager.ServerObjectPrefab = server;
        PrefabAt("Network/ServerNetworkLogic", typeof(NetworkIdentity), typeof(WhiteNoiseNetworkLogicBehaviour));
        PrefabAt("Network/NetworkPlayerTransform", typeof(NetworkIdentity), typeof(NetworkPlayerTransform), typeof(WhiteNoiseNetworkLogicBehaviour));
        PrefabAt("Network/NetworkBotTransform", typeof(NetworkIdentity), typeof(NetworkPlayerTransform), typeof(WhiteNoiseNetworkLogicBehaviour));
    }

    /// <summary>The menus' online panels as their prefabs hold them: play menu, matchmaking, custom game, browser, party and lobby.</summary>
    private static void RegisterOnlinePanels()
    {
        PlayMenu play = PrefabAt("UI/Menu/PlayMenu", typeof(UIPanel), typeof(PlayMenu)).GetComponent<PlayMenu>();
        play.Grid = ScenePart(play.gameObject, "Grid");
        GameObject teams = PrefabAt("UI/Menu/QuickJoinSelectTeam", typeof(UIPanel), typeof(QuickJoinSelectTeam));
        foreach (string side in new[] { "Monster", "Survivor", "Random" })
        {
            ScenePart(ScenePart(teams, "Button_" + side), "Label_Subtitle", typeof(UILabel));
        }
        GameObject quick = PrefabAt("UI/Menu/QuickJoin", typeof(UIPanel), typeof(QuickJoinScript));
        ScenePart(quick, "Label_Text", typeof(UILabel));
        ScenePart(quick, "Button_Back");
        CustomGame custom = PrefabAt("UI/Menu/CustomGame", typeof(UIPanel), typeof(CustomGame)).GetComponent<CustomGame>();
        custom.gameModeSelectorSuffix = "Mode";
        custom.gameVisibilitySelectorSuffix = "Visibility";
        custom.aiDifficultySelectorSuffix = "Difficulty";
        foreach (string selector in new[] { "Mode", "Visibility", "Difficulty" })
        {
            ScenePart(custom.gameObject, "Selector_" + selector, typeof(MilkUISelector)).GetComponent<MilkUISelector>().Options = new List<string>();
        }
        FindGames find = PrefabAt("UI/Menu/FindGames", typeof(UIPanel), typeof(FindGames)).GetComponent<FindGames>();
        ScenePart(find.gameObject, "Grid", typeof(UIGrid));
        find.infoLabel = ScenePart(find.gameObject, "Info");
        ScenePart(find.infoLabel, "Label", typeof(UILabel));
        find.GameFoundButtonPrefab = EngineLoop.NewPrefab("GameFound");
        find.GameFoundButtonPrefab.AddComponent<UIButton>();
        foreach (string label in new[] { "Text", "Mode", "Key", "Ping" })
        {
            ScenePart(find.GameFoundButtonPrefab, "Label_" + label, typeof(UILabel));
        }
        GameObject party = PrefabAt("UI/Menu/Party", typeof(UIPanel), typeof(MilkUIAutoButtonKeys), typeof(PartyMembers));
        ScenePart(party, "Group_PartyOff");
        ScenePart(ScenePart(party, "Group_PartyOn"), "Grid", typeof(UIGrid));

        ScenePart(PrefabAt("UI/Menu/LobbyCountdown", typeof(UIPanel), typeof(LobbyCountdown)), "Timeout", typeof(UILabel), typeof(TweenColor));
        GameObject team = PrefabAt("UI/Menu/LobbySelectTeam", typeof(UIPanel), typeof(LobbySelectTeam));
        ScenePart(ScenePart(team, "Monster", typeof(UIButton)), "Monster_Subtitle", typeof(UILabel));
        ScenePart(ScenePart(team, "Survivor", typeof(UIButton)), "Survivor_Subtitle", typeof(UILabel));
        ScenePart(team, "Random", typeof(UIButton));
        GameObject lobby = PrefabAt("UI/Menu/MatchLobby", typeof(UIPanel), typeof(MatchLobby), typeof(MilkUIAutoButtonKeys), typeof(MilkUIButtonController));
        lobby.GetComponent<MilkUIButtonController>().ButtonActions = new List<MilkUIButtonController.ButtonData>();
        ScenePart(lobby, "Level", typeof(UILabel));
        ScenePart(lobby, "GameMode", typeof(UILabel));
        ScenePart(lobby, "Lobby_PlayersReady", typeof(UIWidget));
        GameObject grid = ScenePart(lobby, "MenuGrid", typeof(UIGrid));
        foreach (string button in new[] { "StartGame", "SelectLevel", "ChangeVisibility", "SetAsReady", "SelectCreature", "Invite" })
        {
            ScenePart(ScenePart(grid, button, typeof(UIButton)), button + "_Label", typeof(UILabel));
        }
        GameObject details = PrefabAt("UI/Menu/LobbyPlayerDetails", typeof(UIPanel), typeof(LobbyPlayerDetails));
        ScenePart(details, "Mute", typeof(MilkUISelector)).GetComponent<MilkUISelector>().Options = new List<string>();
        ScenePart(details, "Kick", typeof(UIButton));
        ScenePart(details, "Ban", typeof(UIButton));
        details.GetComponent<LobbyPlayerDetails>().SectionTitle = ScenePart(details, "Title", typeof(UILabel)).GetComponent<UILabel>();
        ScenePart(PrefabAt("UI/Menu/LobbyPlayerName", typeof(MilkUIFollowTarget)), "Name_Label", typeof(UILabel));
        ScenePart(PrefabAt("UI/Menu/LobbyPlayerStats", typeof(MilkUIFollowTarget)), "Stats_Label", typeof(UILabel));
        PrefabAt("LobbyCharacterLight", typeof(Light));
        foreach (string preview in new[] { "RandomSurvivorPreview", "RandomMonsterPreview", "RandomFlashlightPreview" })
        {
            PrefabAt("Characters/" + preview);
        }
        PrefabAt("UI/Menu/Loading", typeof(UIPanel), typeof(StageLoader));
    }

    /// <summary>
    /// Boots to the main menu and chooses player One as the game does, with the network prefabs and
    /// online panels registered, and opens the play menu as its Play button does.
    /// </summary>
    public static PlayMenu StartPlayMenu()
    {
        MenuScene.BootAndChoosePlayerOne();
        RegisterNetworkPrefabs();
        RegisterOnlinePanels();
        MenuScene.TopPanel.GetComponent<MainMenu>().PlayButtonClick();
        return MenuPanelOnTop().GetComponent<PlayMenu>();
    }

    /// <summary>
    /// From the play menu, starts a custom game of that mode as its Start button does (a public
    /// game, normal bots) and waits until the local player is in the hosted session.
    /// </summary>
    public static MilkNetworkManager HostCustomGame(GameModes mode)
    {
        MenuScene.TopPanel.GetComponent<PlayMenu>().CustomGameButtonClick();
        GameObject panel = MenuPanelOnTop();
        panel.GetChild("Selector_Mode").GetComponent<MilkUISelector>().CurrentOptionIndex = (int)mode;
        panel.GetComponent<CustomGame>().StartGameButtonClick();
        TestGame.StepUntil(() => MilkNetworkManager.singleton != null && MilkNetworkManager.singleton.LocalPlayer != null);
        return MilkNetworkManager.singleton;
    }

    /// <summary>The panel on top once the fades are over.</summary>
    public static GameObject MenuPanelOnTop()
    {
        TestGame.StepUntil(() => !MenuScene.Panels.IsFading);
        return MenuScene.TopPanel;
    }

    /// <summary>The text of the first label under the object whose name ends with that suffix.</summary>
    public static string MenuLabel(GameObject panel, string suffix)
    {
        return SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(panel, suffix, true).text;
    }

    /// <summary>A session property as the Steam lobby publishes it.</summary>
    public static string LobbyData(ISession session, int property)
    {
        return SteamMatchmaking.GetLobbyData(((SteamSession)session).Lobby, property.ToString());
    }

    /// <summary>A lobby published as another host's would be, with its network version and free slots.</summary>
    public static ISession PublishOtherLobby(GameModes mode, int version, int freeMonster, SessionVisibility visibility = SessionVisibility.Public, string host = null)
    {
        ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
        properties[0] = version;
        properties[3] = 0;
        properties[4] = 0;
        properties[6] = (int)mode;
        properties[1] = 4;
        properties[2] = freeMonster;
        properties[5] = 1000;
        var created = new Future<ISession, SessionJoinError, long>();
        var gamers = new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(PlayerIndex.One) };
        RunToEnd(NetworkInterface.Instance.Create(SessionType.Online, visibility, gamers, GameGlobals.MaxPlayerCount(mode), properties, false, created));
        created.Value.SetJoinable(true);
        if (host != null)
        {
            SteamMatchmaking.SetLobbyData(((SteamSession)created.Value).Lobby, "host", host);
        }
        return created.Value;
    }

    private class Runner : MonoBehaviour
    {
    }

    /// <summary>Runs a coroutine on a scene object until it ends.</summary>
    public static void RunToEnd(IEnumerator routine)
    {
        bool done = false;
        new GameObject("Runner").AddComponent<Runner>().StartCoroutine(Then(routine, () => done = true));
        TestGame.StepUntil(() => done);
    }

    private static IEnumerator Then(IEnumerator routine, Action finished)
    {
        yield return routine;
        finished();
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

    /// <summary>Ends the party and the session, then the menu scene, the platform and the engine.</summary>
    public static void Stop()
    {
        MilkParty.Clear();
        NetworkClient.ShutdownAll();
        NetworkServer.Reset();
        MenuScene.Stop();
    }
}
