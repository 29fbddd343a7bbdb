// Test helper: the online menus with the network prefabs and panels their handlers load, another host's lobby, a remote client, and the Stage scene.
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
using RootMotion.FinalIK;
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

    /// <summary>A scriptable asset at that path.</summary>
    private static T AssetAt<T>(string path) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = Path.GetFileName(path);
        if (asset is ItemDefinition)
        {
            // Unlocked from the start, for a remote player whose level the host doesn't know.
            (asset as ItemDefinition).RequiredPlayerLevel = 0;
        }
        EngineLoop.RegisterResource(path, asset);
        return asset;
    }

    /// <summary>A child of the level prefab at that spot, with its spawn definition.</summary>
    private static Vector3 SpawnSpot<T>(GameObject parent, Vector3 position) where T : Component
    {
        GameObject spot = ScenePart(parent, typeof(T).Name, typeof(T));
        spot.transform.position = position;
        return position;
    }

    /// <summary>
    /// The level: its definition (spawn groups for every goal kind, players, monster, totems,
    /// batteries, finale) and the prefab its resources hold, with the same spots as children.
    /// </summary>
    private static LevelDefinition RegisterStageLevel(string id)
    {
        LevelDefinition level = AssetAt<LevelDefinition>("Levels/" + id);
        level.Id = id;
        level.PreviewObject = EngineLoop.NewPrefab(id + "Preview");
        level.BatterySpawnCount = 10;
        GameObject prefab = EngineLoop.NewPrefab(id + "Level");
        AssetAt<LevelResources>("LevelResources/" + id).Prefab = prefab.AddComponent<LevelScript>();
        level.GoalSpawnGroups = new LevelDefinition.GoalSpawnGroup[13];
        for (int g = 0; g < level.GoalSpawnGroups.Length; g++)
        {
            var group = new LevelDefinition.GoalSpawnGroup { IsLandmark = g < 8, GoalSpawns = new LevelDefinition.SpawnGroup[(int)LandmarkGoalSpawns.Count] };
            GameObject groupObject = ScenePart(prefab, "Group" + g, typeof(TapeGroupDefinition));
            for (int kind = 0; kind < (int)LandmarkGoalSpawns.Count; kind++)
            {
                group.GoalSpawns[kind] = new LevelDefinition.SpawnGroup { Spawns = new Vector3[9] };
                for (int i = 0; i < 9; i++)
                {
                    GameObject spot = ScenePart(groupObject, "Goal", typeof(GoalSpawnDefinition));
                    spot.GetComponent<GoalSpawnDefinition>().Goal = (LandmarkGoalSpawns)kind;
                    spot.transform.position = group.GoalSpawns[kind].Spawns[i] = new Vector3(g * 100f + i * 5f, 0f, 300f + kind * 8f);
                }
            }
            level.GoalSpawnGroups[g] = group;
        }
        GameObject players = ScenePart(prefab, "PlayerSpawns", typeof(PlayerSpawnPointGroupDefinition));
        level.PlayerSpawnGroups = new[] { new LevelDefinition.SpawnGroup { Spawns = Enumerable.Range(0, 4).Select(i => SpawnSpot<SpawnPointDefinition>(players, new Vector3(i * 2f, 0f, -50f))).ToArray() } };
        level.MonsterSpawns = new[] { SpawnSpot<MonsterSpawnPointDefinition>(prefab, Vector3.zero) };
        level.TotemSpawns = new[] { new LevelDefinition.SpawnPoint(new Vector3(50f, 0f, 0f), Quaternion.identity), new LevelDefinition.SpawnPoint(new Vector3(-50f, 0f, 0f), Quaternion.identity) };
        level.BatterySpawns = Enumerable.Range(0, 48).Select(i => new LevelDefinition.SpawnPoint(SpawnSpot<BatterySpawnDefinition>(prefab, new Vector3(-300f + i * 6f, 0f, -300f)), Quaternion.identity)).ToArray();
        level.FinaleSpawnGroups = new LevelDefinition.FinaleGroup[2];
        for (int f = 0; f < 2; f++)
        {
            GameObject finale = ScenePart(prefab, "Finale" + f, typeof(FinaleGroupDefinition));
            Vector3 portal = SpawnSpot<FinalePortalSpawnDefinition>(finale, new Vector3(-150f + f * 300f, 0f, 20f));
            level.FinaleSpawnGroups[f] = new LevelDefinition.FinaleGroup { PortalSpawn = portal, Spawns = Enumerable.Range(0, 6).Select(k => SpawnSpot<FinaleKeySpawnDefinition>(finale, portal + new Vector3(k * 6f, 0f, 5f))).ToArray() };
        }
        return level;
    }

    /// <summary>A character's body: animator, IK rig, bones, mesh.</summary>
    private static GameObject CharacterBodyPrefab(string name)
    {
        GameObject body = EngineLoop.NewPrefab(name);
        AddScript(body, typeof(Animator));
        AddScript(body, typeof(SurvivorAnimation));
        AddScript(body, typeof(FullBodyBipedIK));
        AddScript(body, typeof(GrounderFBBIK));
        GameObject hips = ScenePart(body, "Bip Hips");
        foreach (string bone in BodyBones)
        {
            ScenePart(hips, "Bip " + bone);
        }
        ScenePart(body, "Mesh", typeof(SkinnedMeshRenderer));
        return body;
    }

    private static readonly string[] BodyBones = { "Head", "RightHand", "LeftHand", "Chest", "LeftKnee", "RightKnee" };

    /// <summary>A character prefab of the stage: controller, camera, input and movement of its kind, body rig.</summary>
    private static void CharacterPrefab(string path, bool survivor, Type input, Type movement)
    {
        GameObject character = PrefabAt(path, typeof(CharacterController), typeof(MilkFirstPersonController), input, typeof(MilkFirstPersonCamera), movement, survivor ? typeof(SurvivorController) : typeof(MonsterController));
        ScenePart(character, "Camera", typeof(Camera));
        CharacterBody body = character.AddComponent<CharacterBody>();
        body.RightHandIK = ScenePart(character, "RightHandIK");
        body.LeftHandIK = ScenePart(character, "LeftHandIK");
        body.LookAtIK = ScenePart(character, "LookAtIK");
        body.InteractionNode = ScenePart(character, "InteractionNode");
        if (survivor)
        {
            ScenePart(character, "AliveLight", typeof(Light));
            ScenePart(character, "GhostLight", typeof(Light));
            ScenePart(ScenePart(character, "Hand_ItemSlot"), "ItemRoot");
        }
    }

    /// <summary>One survivor (Anna), one monster, a flashlight and a totem, and the stage's character prefabs.</summary>
    private static void RegisterStageCharacters()
    {
        AssetAt<BoneNameDefinition>("BoneNames").BoneNameList = BodyBones.Select(b => new BoneNameDefinition.BoneName { BoneId = b, BoneNames = new[] { "Bip " + b } }).ToArray();
        AssetAt<SurvivorDefinition>("Characters/Bodies/Anna").Perks = new SurvivorPerk[0];
        AssetAt<SurvivorClothingDefinition>("Characters/Clothings/AnnaCasual").CharacterId = "Anna";
        ClothingResources anna = AssetAt<ClothingResources>("Characters/ClothingResources/Anna/AnnaCasual");
        anna.Prefab = CharacterBodyPrefab("AnnaBody");
        anna.VoicePack = EngineLoop.NewPrefab("AnnaVoice");
        anna.VoicePack.AddComponent<AudioSource>();
        SurvivorSounds sounds = anna.VoicePack.AddComponent<SurvivorSounds>();
        sounds.Cough = sounds.Strangled = sounds.Scream = sounds.Shout = sounds.GhostShout = sounds.Pickup = sounds.Emote = sounds.GhostEmote = sounds.Contextual = new AudioClip[0];
        MonsterDefinition wraith = AssetAt<MonsterDefinition>("Characters/Bodies/Wraith");
        wraith.Perks = new MonsterPerk[0];
        wraith.Powers = new[] { MonsterPowers.Decoy, MonsterPowers.SpeedBoost, MonsterPowers.Scream, MonsterPowers.Track };
        AssetAt<MonsterClothingDefinition>("Characters/Clothings/WraithShroud").CharacterId = "Wraith";
        AssetAt<ClothingResources>("Characters/ClothingResources/Wraith/WraithShroud").Prefab = CharacterBodyPrefab("WraithBody");
        AssetAt<FlashlightDefinition>("Characters/Flashlights/Lantern").ColorVariations = 1;
        FlashlightResources lantern = AssetAt<FlashlightResources>("Characters/FlashlightResources/Lantern");
        lantern.Prefab = EngineLoop.NewPrefab("LanternModel");
        lantern.Prefab.AddComponent<FlashlightScript>();
        ScenePart(lantern.Prefab, "Beam", typeof(Light));
        lantern.ColorVariations = new[] { new Material(Shader.Find("Standard")) };
        AssetAt<TotemDefinition>("Characters/Totems/Idol").Perks = new TotemPerk[0];
        TotemResources idol = AssetAt<TotemResources>("Characters/TotemResources/Idol");
        idol.Prefab = EngineLoop.NewPrefab("IdolTotem");
        idol.Prefab.AddComponent<Totem>();
        idol.PreviewPrefab = EngineLoop.NewPrefab("IdolPreview");
        idol.ColorVariations = new[] { new Material(Shader.Find("Standard")) };
        CharacterPrefab("Characters/PlayerLocal", true, typeof(WhiteNoiseLocalFirstPersonInput), typeof(LocalEntityMovement));
        CharacterPrefab("Characters/PlayerRemote", true, typeof(RemoteFirstPersonInput), typeof(RemoteEntityMovement));
        CharacterPrefab("Characters/MonsterLocal", false, typeof(WhiteNoiseLocalFirstPersonInput), typeof(LocalEntityMovement));
        CharacterPrefab("Characters/MonsterRemote", false, typeof(RemoteFirstPersonInput), typeof(RemoteEntityMovement));
    }

    /// <summary>The items the stage places: goals, batteries, consumables.</summary>
    private static void RegisterStageItems()
    {
        var items = new Dictionary<string, Type[]>
        {
            { "Items/Tape", new Type[0] }, { "Items/Book", new[] { typeof(BookInstance) } }, { "Items/Egg", new[] { typeof(EggInstance) } },
            { "Items/Lock_Lock", new[] { typeof(AudioSource), typeof(CombinationLockInstance) } }, { "Items/Lock_Button", new[] { typeof(AudioSource), typeof(CombinationLockButtonInstance) } },
            { "Items/Ritual_Item", new[] { typeof(RitualItemInstance) } }, { "Items/Ritual_Pentagram", new[] { typeof(RitualPentagramInstance) } },
            { "Items/Survivor/Battery", new Type[0] }, { "Items/FinaleKey", new Type[0] }, { "Items/FinalePortal", new Type[0] },
        };
        foreach (string consumible in new[] { "Medkit", "Transmitter", "Painkillers", "Bait", "Incense", "Flashbang", "EnergyBar" })
        {
            items["Items/Survivor/" + consumible] = new Type[0];
            PrefabAt("Items/Survivor/Models/" + consumible);
        }
        foreach (var item in items)
        {
            GameObject prefab = PrefabAt(item.Key, item.Value);
            ScenePart(prefab, "Mesh", typeof(MeshRenderer));
            ScenePart(prefab, "Audio", typeof(AudioSource), typeof(AudioLoopHelper));
            ScenePart(prefab, "Light", typeof(Light));
            AddScript(prefab, typeof(Collider));
        }
        GameObject pentagram = Resources.Load<GameObject>("Items/Ritual_Pentagram");
        pentagram.GetComponent<RitualPentagramInstance>().RitualItems = Enumerable.Range(0, 6).Select(i => ScenePart(pentagram, "Piece" + i, typeof(MeshRenderer))).ToArray();
        Material pieces = new Material(Shader.Find("Standard"));
        foreach (GameObject piece in pentagram.GetComponent<RitualPentagramInstance>().RitualItems)
        {
            piece.GetComponent<MeshRenderer>().sharedMaterial = pieces;
        }
        GameObject combinationLock = Resources.Load<GameObject>("Items/Lock_Lock");
        combinationLock.GetComponent<CombinationLockInstance>().Glyphs = Enumerable.Range(0, 6).Select(i => ScenePart(combinationLock, "Glyph" + i, typeof(MeshRenderer)).GetComponent<MeshRenderer>()).ToList();
        GameObject button = Resources.Load<GameObject>("Items/Lock_Button");
        button.GetComponent<CombinationLockButtonInstance>().Glyph = ScenePart(button, "Glyph", typeof(MeshRenderer));
        foreach (string path in items.Keys)
        {
            SerializedDefaults(Resources.Load<GameObject>(path));
        }
        PrefabAt("FX/SurvivorCaught", typeof(ParticleSystem));
    }

    /// <summary>
    /// What the editor's serializer leaves on the game's scripts of a prefab: arrays empty, and the
    /// placeholder objects, renderers, lights and materials the scripts are wired to.
    /// </summary>
    private static void SerializedDefaults(GameObject prefab)
    {
        foreach (MonoBehaviour script in prefab.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.GetType().Assembly == typeof(StageScript).Assembly))
        {
            foreach (var field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object value = field.GetValue(script);
                if (value != null && !(value is UnityEngine.Object && (UnityEngine.Object)value == null))
                {
                    continue;
                }
                Type type = field.FieldType;
                if (type.IsArray)
                {
                    field.SetValue(script, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type == typeof(GameObject))
                {
                    field.SetValue(script, ScenePart(script.gameObject, field.Name));
                }
                else if (type == typeof(Renderer) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform) && !typeof(MonoBehaviour).IsAssignableFrom(type)))
                {
                    field.SetValue(script, AddScript(ScenePart(script.gameObject, field.Name), type == typeof(Renderer) ? typeof(MeshRenderer) : type));
                }
                else if (type == typeof(Material))
                {
                    field.SetValue(script, new Material(Shader.Find("Standard")));
                }
                else if (type.IsClass && type.IsSerializable && !type.IsGenericType && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type != typeof(string) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    field.SetValue(script, Activator.CreateInstance(type));
                }
            }
        }
    }

    /// <summary>
    /// The Stage scene (the stage with its pathfinding, the level camera) and the assets it loads:
    /// the level, characters, items, HUD panels and cameras. Returns the level.
    /// </summary>
    public static LevelDefinition RegisterStageScene()
    {
        EngineLoop.RegisterScene("Stage", () =>
        {
            StageScript stage = new GameObject("Stage").AddComponent<StageScript>();
            stage.Mixer = GameInit.Instance.AudioMixer;
            new GameObject("Pathfinding").transform.parent = stage.transform;
            stage.transform.Find("Pathfinding").gameObject.AddComponent<AstarPath>();
            GameObject camera = new GameObject("Level Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
        });
        LevelDefinition level = RegisterStageLevel("Manor");
        RegisterStageCharacters();
        RegisterStageItems();
        PrefabAt("UI/HUD/UI Root", typeof(UIRoot), typeof(PanelManager));
        ScenePart(Resources.Load<GameObject>("UI/HUD/UI Root"), "HUD Camera", typeof(Camera), typeof(UICamera));
        PrefabAt("UI/HUD/Game", typeof(UIPanel));
        PrefabAt("UI/HUD/WaitingForPlayers", typeof(UIPanel));
        LevelIntroCamera intro = PrefabAt("LevelIntroCamera", typeof(Camera), typeof(LevelIntroCamera)).GetComponent<LevelIntroCamera>();
        intro.Duration = 1f;
        intro.Duration2 = 0.5f;
        ScenePart(intro.gameObject, "IntroLight", typeof(Light));
        foreach (string path in new[] { "Characters/PlayerLocal", "Characters/PlayerRemote", "Characters/MonsterLocal", "Characters/MonsterRemote", "LevelIntroCamera" })
        {
            SerializedDefaults(Resources.Load<GameObject>(path));
        }
        LevelDefinitionManager.RefreshCollection();
        CharacterManager.RefreshCollection();
        return level;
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
