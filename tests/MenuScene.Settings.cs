// Test helper, settings and extras part: the menu scene after the title, with the panels the settings,
// leaderboards, gallery and tutorials menus push, laid out as their prefabs hold them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Config;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using UnityStandardAssets.CinematicEffects;
using Xunit;

public static partial class MenuScene
{
    /// <summary>
    /// The platform up as GameInit leaves it (Steam storage in the given folder, else a new one; global_config.xml
    /// loaded; the analytics tracker there), player One chosen as PressAToStart.PlayerChosen does it, then the menu
    /// scene on the main menu (MenuScreenScript.StartPanel MainMenu) with every settings and extras panel registered.
    /// </summary>
    public static PanelManager MenuWithPlayerOne(string storage = null)
    {
        // PressAToStart.Start: the last profile is saved where it came from and dropped.
        GameConfig.ClearInstance();
        GameStats.ClearInstance();
        PlayerProgressManager.ClearInstance();
        InputManager.ClearIndices();
        SteamPlatformInterface platform = TestGame.StartPlatform();
        if (GameInit.Instance == null)
        {
            TestGame.Stop();
            GameObject analytics = EngineLoop.NewPrefab("GoogleAnalytics");
            analytics.AddComponent<GoogleAnalyticsV4>();
            analytics.SetActive(false);
            EngineLoop.RegisterResource("GoogleAnalytics", analytics);
            new GameObject("GameInit").AddComponent<GameInit>();
            platform = TestGame.StartPlatform();
        }
        if (storage != null)
        {
            Environment.SetEnvironmentVariable("STEAM_STORAGE_DIR", storage);
        }
        if (GoogleAnalyticsV4.getInstance() == null)
        {
            // The tracker GameInit made at boot, kept across scene loads.
            new GameObject("GoogleAnalytics").AddComponent<GoogleAnalyticsV4>();
        }
        platform.InitStatManager();
        platform.InitAwardManager();
        platform.InitDLCManager();
        GameControllerManager.Init();
        bool globalLoaded = false;
        GlobalConfig.LoadConfig(() => globalLoaded = true);
        RegisterSettingsPanels();
        RegisterExtrasPanels();

        // The press on the title takes storage, then PlayerChosen loads the profile.
        ISignedInGamer gamer = platform.GetGamer(PlayerIndex.One);
        gamer.SetMainGamepad(GamepadIndex.Any);
        StorageManager.Instance.AskForStorageDevice(gamer.PlayerIndex, null);
        GameManager.Clear();
        GameManager.SetMainPlayer(gamer.PlayerIndex);
        InputManager.SetIndices(new List<GamepadIndex> { GamepadIndex.Any });
        GameConfig.InitInstance(gamer.PlayerIndex);
        GameStats.InitInstance(gamer.PlayerIndex);
        PlayerProgressManager.InitInstance(gamer.PlayerIndex);
        TestGame.StepUntil(() => globalLoaded && GameConfig.Initialized && GameStats.Initialized && PlayerProgressManager.Initialized);
        // A player who has seen the main menu's tutorial prompt.
        GameConfig.GameConfigSection.ShowTutorialMessage = false;

        PanelManager panels = null;
        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.MainMenu;
        EngineLoop.BuildScene(() =>
        {
            GameObject ui = new GameObject("UICamera");
            ui.AddComponent<Camera>();
            ui.AddComponent<UICamera>();
            GameObject camera = new GameObject("MenuCamera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            camera.AddComponent<TemporalAntiAliasing>();
            camera.AddComponent<DepthOfField>();
            camera.AddComponent<CameraEffects>();
            new GameObject("Jukebox").AddComponent<JukeboxScript>().MixerGroup = new AudioMixer().FindMatchingGroups("Music")[0];
            new GameObject("TotemPreviewPivot");
            GameObject root = new GameObject("UIRoot");
            panels = root.AddComponent<PanelManager>();
            root.AddComponent<MenuScreenScript>();
        });
        SettleMenu();
        Assert.Equal("UI/Menu/MainMenu", panels.CurrentPanel.name);
        return panels;
    }

    /// <summary>
    /// Saves and drops player One's profile, as the title does, then shuts the platform down.
    /// </summary>
    public static void CloseMenuWithPlayerOne()
    {
        GameConfig.ClearInstance();
        GameStats.ClearInstance();
        PlayerProgressManager.ClearInstance();
        TestGame.Stop();
        GameManager.Clear();
        GameManager.ClearMainPlayer();
    }

    /// <summary>
    /// Runs frames until the panels have stopped fading, and a few more for the panels' own Start and coroutines.
    /// </summary>
    public static void SettleMenu()
    {
        TestGame.StepUntil(() => PanelManager.Instance != null && PanelManager.Instance.CurrentPanel != null && !PanelManager.Instance.IsFading);
        TestGame.Step(3);
    }

    /// <summary>
    /// The text of an element of an XML file in Steam storage, by its path under the root ("Game/ShowTombs");
    /// null while the file is not there.
    /// </summary>
    public static string SavedValue(string file, string path)
    {
        string saved = Path.Combine(Environment.GetEnvironmentVariable("STEAM_STORAGE_DIR"), file);
        if (!File.Exists(saved))
        {
            return null;
        }
        XElement element = XDocument.Load(saved).Root;
        foreach (string name in path.Split('/'))
        {
            element = element == null ? null : element.Element(name);
        }
        return element == null ? null : element.Value;
    }

    private static GameObject NewMenuPanel(string path)
    {
        GameObject panel = EngineLoop.NewPrefab(path);
        panel.AddComponent<UIPanel>();
        EngineLoop.RegisterResource(path, panel);
        return panel;
    }

    private static T AddNamedChild<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = EngineLoop.NewPrefab(name);
        child.transform.parent = parent.transform;
        return child.AddComponent<T>();
    }

    private static void AddOptionSelector(GameObject panel, string name)
    {
        MilkUISelector selector = AddNamedChild<MilkUISelector>(panel, name);
        selector.Options = new List<string>();
        selector.label = AddNamedChild<UILabel>(selector.gameObject, "Label");
    }

    private static UIGrid AddButtonList(GameObject panel, string name)
    {
        MilkUIButtonController controller = panel.AddComponent<MilkUIButtonController>();
        controller.ButtonActions = new List<MilkUIButtonController.ButtonData>();
        UIGrid grid = AddNamedChild<UIGrid>(panel, name);
        grid.gameObject.AddComponent<MilkUIAutoButtonKeys>();
        return grid;
    }

    private static UIButton NewListButton(string name)
    {
        GameObject button = EngineLoop.NewPrefab(name);
        AddNamedChild<UILabel>(button, "Label");
        return button.AddComponent<UIButton>();
    }

    private static void RegisterSettingsPanels()
    {
        GameObject main = NewMenuPanel("UI/Menu/MainMenu");
        AddNamedChild<UIButton>(main, "MainMenu_Exit");
        AddNamedChild<UIButton>(main, "MainMenu_ChangeUser");
        MainMenu menu = main.AddComponent<MainMenu>();
        menu.exitButtonSuffix = "Exit";
        menu.changeUserButtonSuffix = "ChangeUser";
        NewMenuPanel("UI/Menu/Settings").AddComponent<SettingsMenu>();

        GameObject game = NewMenuPanel("UI/Menu/SettingsGame");
        game.AddComponent<SettingsGameMenu>();
        foreach (string name in new[] { "Settings_Language", "Settings_GameHelp", "Settings_LightstickColor" })
        {
            AddOptionSelector(game, name);
        }
        AddNamedChild<UIToggle>(game, "Settings_HideLevel");
        AddNamedChild<UIToggle>(game, "Settings_ShowTombs");
        AddNamedChild<UILabel>(AddNamedChild<UIButton>(game, "Settings_ClearBans").gameObject, "Label");

        GameObject video = NewMenuPanel("UI/Menu/SettingsVideo");
        SettingsVideoMenu videoMenu = video.AddComponent<SettingsVideoMenu>();
        videoMenu.ResolutionSelectorTag = "Resolution";
        videoMenu.FullscreenCheckboxTag = "Fullscreen";
        videoMenu.QualitySelectorTag = "Quality";
        videoMenu.VSyncTag = "VSync";
        videoMenu.AntialiasingTag = "Antialiasing";
        videoMenu.AmbientOcclusionTag = "AmbientOcclusion";
        videoMenu.DepthOfFieldTag = "DepthOfField";
        foreach (string name in new[] { "Resolution", "Quality", "AmbientOcclusion", "DepthOfField" })
        {
            AddOptionSelector(video, "Settings_" + name);
        }
        foreach (string name in new[] { "Fullscreen", "VSync", "Antialiasing", "DOFToggle", "FilmGrain", "ViewBob" })
        {
            AddNamedChild<UIToggle>(video, "Settings_" + name);
        }

        GameObject input = NewMenuPanel("UI/Menu/SettingsInput");
        input.AddComponent<SettingsInputMenu>();
        AddNamedChild<UISlider>(input, "Settings_MouseSensitivity");
        AddNamedChild<UISlider>(input, "Settings_GamepadSensitivity");
        foreach (string name in new[] { "InvertX", "InvertY", "Vibration" })
        {
            AddNamedChild<UIToggle>(input, "Settings_" + name);
        }
        foreach (string name in new[] { "CustomizeKeyboard", "CustomizeMouse", "CustomizeController" })
        {
            AddNamedChild<UIButton>(input, "Settings_" + name);
        }

        GameObject dialog = NewMenuPanel(PanelManager.DefaultDialog);
        dialog.AddComponent<UIMessageBoxContainer>();
        AddNamedChild<UILabel>(dialog, "Dialog_Title");
        AddNamedChild<UILabel>(dialog, "Dialog_Body");
        foreach (string name in new[] { "Dialog_Ok", "Dialog_Yes", "Dialog_No" })
        {
            AddNamedChild<UILabel>(AddNamedChild<UIButton>(dialog, name).gameObject, "Label");
        }
    }

    private static void RegisterExtrasPanels()
    {
        GameObject extras = NewMenuPanel("UI/Menu/Extras");
        AddNamedChild<UIButton>(extras, "Extras_Leaderboards");
        extras.AddComponent<ExtrasMenu>();
        GameObject row = EngineLoop.NewPrefab("Row");
        foreach (string name in new[] { "Row_Position", "Row_Name", "Row_Matches", "Row_Score" })
        {
            AddNamedChild<UILabel>(row, name);
        }
        foreach (string path in new[] { "UI/Menu/GamesLeaderboard", "UI/Menu/RankedLeaderboard" })
        {
            GameObject board = NewMenuPanel(path);
            UIGrid grid = AddButtonList(board, "Leaderboard_Grid");
            grid.maxPerLine = 5;
            GameObject info = AddNamedChild<UILabel>(board, "Leaderboard_Info").gameObject;
            LeaderboardScript script = board.AddComponent<LeaderboardScript>();
            script.RowPrefab = row;
            script.Grid = grid;
            script.InfoLabel = info;
            script.FilterLabel = AddNamedChild<UILabel>(board, "Leaderboard_Filter");
            script.TeamLabel = AddNamedChild<UILabel>(board, "Leaderboard_Team");
            script.Team = path.Contains("Ranked") ? Teams.Monster : Teams.Survivors;
            script.LeaderboardType = path.Contains("Ranked") ? Leaderboard.LeaderboardTypes.Ranked : Leaderboard.LeaderboardTypes.Games;
        }

        NewMenuPanel("UI/Menu/Gallery").AddComponent<GalleryMenu>();
        // Inactive, as GalleryListMenu.CreateGalleryList needs it to be.
        GameObject list = EngineLoop.NewPrefab("GalleryList");
        list.SetActive(false);
        list.AddComponent<UIPanel>();
        AddButtonList(list, "Gallery_List");
        GalleryListMenu gallery = list.AddComponent<GalleryListMenu>();
        gallery.ListButton = NewListButton("GalleryButton");
        gallery.SectionTitle = AddNamedChild<UILabel>(list, "Gallery_Title");
        gallery.Description = AddNamedChild<UILabel>(list, "Gallery_Description");
        gallery.Locked = AddNamedChild<UILabel>(list, "Gallery_Locked");
        EngineLoop.RegisterResource("UI/Menu/GalleryList", list);

        NewMenuPanel("UI/Menu/Tutorials").AddComponent<TutorialMenu>();
        GameObject videos = NewMenuPanel("UI/Menu/TutorialVideos");
        AddButtonList(videos, "Videos_List");
        TutorialVideos videoList = videos.AddComponent<TutorialVideos>();
        videoList.ListButton = NewListButton("VideoButton");
        videoList.Videos = new[]
        {
            new TutorialVideos.Video { Name = "VideoBasics", LocalPath = "Videos/basics", URL = "https://videos.example/basics" },
            new TutorialVideos.Video { Name = "VideoCreature", LocalPath = "Videos/creature", URL = "https://videos.example/creature" },
        };
        GameObject player = NewMenuPanel("UI/Menu/VideoPanel");
        player.AddComponent<MilkVideoPanel>();
        AddNamedChild<Camera>(player, "VideoCamera");

        GameObject howTo = NewMenuPanel("UI/Menu/HowToPlay");
        AddButtonList(howTo, "HowToPlay_List");
        HowToPlayMenu pages = howTo.AddComponent<HowToPlayMenu>();
        pages.ListButton = NewListButton("HowToPlayButton");
        pages.Title = AddNamedChild<UILabel>(howTo, "HowToPlay_Title");
        pages.Description = AddNamedChild<UILabel>(howTo, "HowToPlay_Description");
        pages.Texture = AddNamedChild<UITexture>(howTo, "HowToPlay_Picture");
        EngineLoop.RegisterResource("HowToPlay/Goal", new Texture2D(4, 4, TextureFormat.RGBA32, false, false));
    }
}
