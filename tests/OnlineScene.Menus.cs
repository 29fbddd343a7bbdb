// Test helper: the boot and main menu scenes and the prefabs the online menu handlers load, as the game's scenes hold them.
using System;
using System.Collections.Generic;
using System.Reflection;
using Config;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Steamworks;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public static partial class OnlineScene
{
    private class MenuRunner : MonoBehaviour
    {
    }

    /// <summary>
    /// Boots as the platform starts the game (GameInit's one-time setup runs as in a new process),
    /// loads the main menu and player One's saves as pressing start does, and opens the play menu.
    /// </summary>
    public static PlayMenu StartPlayMenu()
    {
        TestGame.Stop();
        Environment.SetEnvironmentVariable("SteamAppId", TestGame.AppId.ToString());
        Environment.SetEnvironmentVariable("STEAM_STORAGE_DIR", TestGame.NewFolder());
        // A new process starts with GameInit's one-time setup not done and no network interface
        // (the last one's Steam callbacks went with the last Steam shutdown).
        typeof(GameInit).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        typeof(NetworkInterface).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        EngineLoop.RegisterScene("MainMenu", BuildMainMenu);
        EngineLoop.RegisterScene("LoadStage", () => new GameObject("StageLoader").AddComponent<StageLoader>());
        RegisterMenuPrefabs();
        EngineLoop.BuildScene(() => new GameObject("GameInit").AddComponent<GameInit>().AudioMixer = AddJukebox());
        SceneManager.LoadScene("MainMenu");
        GameManager.SetMainPlayer(PlayerIndex.One);
        GameConfig.InitInstance(PlayerIndex.One);
        GameStats.InitInstance(PlayerIndex.One);
        PlayerProgressManager.InitInstance(PlayerIndex.One);
        StepMenusUntil(() => GameConfig.Initialized && GameStats.Initialized && PlayerProgressManager.Initialized && PanelManager.Instance != null);
        PanelManager.Instance.Switch("UI/Menu/PlayMenu", true, true);
        StepMenusUntil(() => !PanelManager.Instance.IsFading);
        return PanelManager.Instance.CurrentPanel.GetComponent<PlayMenu>();
    }

    public static void StopMenus()
    {
        MilkParty.Clear();
        NetworkClient.ShutdownAll();
        NetworkServer.Reset();
        GameStats.ClearInstance();
        PlayerProgressManager.ClearInstance();
        GameConfig.ClearInstance();
        GameManager.Clear();
        TestGame.Stop();
    }

    /// <summary>Runs frames (GameInit pumps the platform) until done is true.</summary>
    public static void StepMenusUntil(Func<bool> done, int maxFrames = 1800)
    {
        for (int frame = 0; frame < maxFrames && !done(); frame++)
        {
            EngineLoop.Step();
        }
        Assert.True(done(), "not done after " + maxFrames + " frames");
    }

    /// <summary>The panel on top once the fades are over.</summary>
    public static GameObject MenuPanelOnTop()
    {
        StepMenusUntil(() => !PanelManager.Instance.IsFading);
        return PanelManager.Instance.CurrentPanel.gameObject;
    }

    public static string MenuLabel(GameObject panel, string suffix)
    {
        return SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(panel, suffix, true).text;
    }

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
        bool done = false;
        new GameObject("Runner").AddComponent<MenuRunner>().StartCoroutine(NetworkInterface.Instance.Create(SessionType.Online, visibility, gamers, GameGlobals.MaxPlayerCount(mode), properties, false, created).ThenForMenus(() => done = true));
        StepMenusUntil(() => done);
        created.Value.SetJoinable(true);
        if (host != null)
        {
            SteamMatchmaking.SetLobbyData(((SteamSession)created.Value).Lobby, "host", host);
        }
        return created.Value;
    }

    private static System.Collections.IEnumerator ThenForMenus(this System.Collections.IEnumerator routine, Action finished)
    {
        yield return routine;
        finished();
    }

    private static AudioMixer AddJukebox()
    {
        AudioMixer mixer = new AudioMixer();
        new GameObject("Jukebox").AddComponent<JukeboxScript>().MixerGroup = mixer.FindMatchingGroups("Music")[0];
        return mixer;
    }

    private static void BuildMainMenu()
    {
        AddJukebox();
        GameObject camera = new GameObject("UICamera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<UICamera>();
        GameObject root = new GameObject("UIRoot");
        root.AddComponent<PanelManager>();
        root.AddComponent<MenuScreenScript>();
    }

    private static GameObject MenuPart(GameObject parent, string name)
    {
        GameObject part = EngineLoop.NewPrefab(name);
        part.transform.parent = parent.transform;
        return part;
    }

    private static GameObject MenuPanelPrefab(string path)
    {
        GameObject prefab = EngineLoop.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
        prefab.AddComponent<UIPanel>();
        EngineLoop.RegisterResource(path, prefab);
        return prefab;
    }

    private static GameObject NetworkPrefab<T>(string name) where T : NetworkBehaviour
    {
        GameObject prefab = EngineLoop.NewPrefab(name);
        prefab.AddComponent<NetworkIdentity>();
        prefab.AddComponent<T>();
        return prefab;
    }

    private static void RegisterMenuPrefabs()
    {
        GameObject analytics = EngineLoop.NewPrefab("GoogleAnalytics");
        analytics.AddComponent<GoogleAnalyticsV4>();
        analytics.SetActive(false);
        EngineLoop.RegisterResource("GoogleAnalytics", analytics);
        foreach (string plain in new[] { "UI/Menu/PressAToStart", "UI/Menu/MainMenu", "UI/Menu/MatchLobby", "UI/Menu/LobbySelectTeam", "UI/Menu/Loading" })
        {
            MenuPanelPrefab(plain);
        }
        EngineLoop.RegisterResource("UI/Menu/LobbyCountdown", EngineLoop.NewPrefab("LobbyCountdown"));

        GameObject dialog = MenuPanelPrefab(PanelManager.DefaultDialog);
        dialog.AddComponent<UIMessageBoxContainer>();
        MenuPart(dialog, "Dialog_Title").AddComponent<UILabel>();
        MenuPart(dialog, "Dialog_Body").AddComponent<UILabel>();
        foreach (string button in new[] { "Dialog_Ok", "Dialog_Yes", "Dialog_No" })
        {
            GameObject part = MenuPart(dialog, button);
            part.AddComponent<UIButton>();
            MenuPart(part, "Label").AddComponent<UILabel>();
        }

        GameObject play = MenuPanelPrefab("UI/Menu/PlayMenu");
        play.AddComponent<PlayMenu>().Grid = MenuPart(play, "Grid");
        GameObject teams = MenuPanelPrefab("UI/Menu/QuickJoinSelectTeam");
        teams.AddComponent<QuickJoinSelectTeam>();
        foreach (string side in new[] { "Monster", "Survivor", "Random" })
        {
            MenuPart(MenuPart(teams, "Button_" + side), "Label_Subtitle").AddComponent<UILabel>();
        }
        GameObject quick = MenuPanelPrefab("UI/Menu/QuickJoin");
        quick.AddComponent<QuickJoinScript>();
        MenuPart(quick, "Label_Text").AddComponent<UILabel>();
        MenuPart(quick, "Button_Back");
        GameObject custom = MenuPanelPrefab("UI/Menu/CustomGame");
        CustomGame customGame = custom.AddComponent<CustomGame>();
        customGame.gameModeSelectorSuffix = "Mode";
        customGame.gameVisibilitySelectorSuffix = "Visibility";
        customGame.aiDifficultySelectorSuffix = "Difficulty";
        foreach (string selector in new[] { "Mode", "Visibility", "Difficulty" })
        {
            MenuPart(custom, "Selector_" + selector).AddComponent<MilkUISelector>().Options = new List<string>();
        }

        GameObject find = MenuPanelPrefab("UI/Menu/FindGames");
        MenuPart(find, "Grid").AddComponent<UIGrid>();
        GameObject info = MenuPart(find, "Info");
        MenuPart(info, "Label").AddComponent<UILabel>();
        GameObject found = EngineLoop.NewPrefab("GameFound");
        found.AddComponent<UIButton>();
        foreach (string label in new[] { "Text", "Mode", "Key", "Ping" })
        {
            MenuPart(found, "Label_" + label).AddComponent<UILabel>();
        }
        FindGames findGames = find.AddComponent<FindGames>();
        findGames.infoLabel = info;
        findGames.GameFoundButtonPrefab = found;

        GameObject party = MenuPanelPrefab("UI/Menu/Party");
        party.AddComponent<MilkUIAutoButtonKeys>();
        party.AddComponent<PartyMembers>();
        MenuPart(party, "Group_PartyOff");
        MenuPart(MenuPart(party, "Group_PartyOn"), "Grid").AddComponent<UIGrid>();

        // Network/MilkNetworkManager as its prefab holds it, with the player and server prefabs it spawns.
        GameObject player = NetworkPrefab<MilkNetworkPlayerBehaviour>("NetworkPlayer");
        player.AddComponent<WhiteNoiseNetworkPlayerBehaviour>();
        GameObject server = NetworkPrefab<MilkNetworkServerBehaviour>("NetworkServer");
        server.AddComponent<WhiteNoiseNetworkServerBehaviour>();
        GameObject manager = EngineLoop.NewPrefab("MilkNetworkManager");
        MilkNetworkManager milk = manager.AddComponent<MilkNetworkManager>();
        milk.playerPrefab = player;
        milk.ServerObjectPrefab = server;
        EngineLoop.RegisterResource("Network/MilkNetworkManager", manager);
        EngineLoop.RegisterResource("Network/NetworkPlayerTransform", NetworkPrefab<NetworkPlayerTransform>("NetworkPlayerTransform"));
        EngineLoop.RegisterResource("Network/NetworkBotTransform", NetworkPrefab<NetworkPlayerTransform>("NetworkBotTransform"));
        EngineLoop.RegisterResource("Network/ServerNetworkLogic", NetworkPrefab<WhiteNoiseNetworkLogicBehaviour>("ServerNetworkLogic"));
        foreach (string id in new[] { "Forest", "Asylum" })
        {
            LevelDefinition level = ScriptableObject.CreateInstance<LevelDefinition>();
            level.Id = id;
            EngineLoop.RegisterResource("Levels/" + id, level);
        }
        LevelDefinitionManager.RefreshCollection();
    }
}
