// Test helper: the boot and menu scenes and the menu's panel prefabs, as the scenes and Resources hold them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Config;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Scripts.Behaviours;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityStandardAssets.CinematicEffects;
using Xunit;

public static class MenuScene
{
    /// <summary>The pad device: pads whose plug and A button a test sets, read when the frame polls.</summary>
    private class MenuPads : GamepadManager
    {
        public readonly Dictionary<Gamepad, bool> Plugged = new Dictionary<Gamepad, bool>();
        public readonly Dictionary<Gamepad, bool> HoldingA = new Dictionary<Gamepad, bool>();

        public override void Poll()
        {
            foreach (Gamepad pad in Pads)
            {
                bool[] buttons = new bool[(int)Buttons.Count];
                buttons[(int)Buttons.A] = HoldingA[pad];
                pad.SetState(Plugged[pad], buttons, Vector2.zero, Vector2.zero, 0f, 0f);
            }
        }
    }

    private static MenuPads menuPads;

    /// <summary>The intro's slides, by id, as IntroScript shows them.</summary>
    public static readonly List<string> IntroSlidesShown = new List<string>();

    /// <summary>The scenes loaded since the boot, in order.</summary>
    public static readonly List<string> LoadedScenes = new List<string>();

    /// <summary>The game's audio mixer asset, which every scene's jukebox plays through.</summary>
    public static AudioMixer Mixer { get; private set; }

    public static PanelManager Panels
    {
        get { return PanelManager.Instance; }
    }

    /// <summary>The panel on top, or null.</summary>
    public static GameObject TopPanel
    {
        get { return Panels == null || Panels.CurrentPanel == null ? null : Panels.CurrentPanel.gameObject; }
    }

    /// <summary>
    /// Starts as a new process does: the boot scene (GameInit, its jukebox and GameInitScript) runs
    /// GameInit's one-time setup, with Steam storage in the folder given or a new one, until
    /// GameInitScript has loaded the next scene. The intro, menu and loading scenes and the menu's
    /// panels are registered.
    /// </summary>
    public static void BootTo(string nextScene, string storage = null)
    {
        TestGame.Stop();
        Environment.SetEnvironmentVariable("SteamAppId", TestGame.AppId.ToString());
        Environment.SetEnvironmentVariable("STEAM_STORAGE_DIR", storage ?? TestGame.NewFolder());
        // What a new process starts with: GameInit not set up yet, no network interface, no binds read yet.
        typeof(GameInit).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        typeof(Lorrevia.Game.Network.NetworkInterface).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(GameControllerManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ControllerBindsText.Reset();
        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Default;
        LoadedScenes.Clear();
        IntroSlidesShown.Clear();
        Mixer = new AudioMixer();
        SceneManager.sceneLoaded -= SceneLoaded;
        SceneManager.sceneLoaded += SceneLoaded;
        Localization.LoadCSV("KEY,English\nOK,OK\nYes,Yes\nNo,No\n");
        Localization.language = "English";

        EngineLoop.RegisterScene("GameInit", null);
        EngineLoop.RegisterScene("Intro", BuildIntroScene);
        EngineLoop.RegisterScene("MainMenu", BuildMenuScene);
        EngineLoop.RegisterScene("LoadStage", () => new GameObject("LoadStage").AddComponent<StageLoader>());
        GameObject analytics = EngineLoop.NewPrefab("GoogleAnalytics");
        analytics.AddComponent<GoogleAnalyticsV4>();
        analytics.SetActive(false);
        EngineLoop.RegisterResource("GoogleAnalytics", analytics);
        RegisterTitlePanels();
        RegisterSettingsPanels();
        RegisterExtrasPanels();
        RegisterPlayMenuPanels();

        EngineLoop.BuildScene(delegate
        {
            SceneSound("Main Camera");
            new GameObject("GameInit").AddComponent<GameInit>().AudioMixer = Mixer;
            GameObject error = new GameObject("InitializationError");
            error.SetActive(false);
            GameInitScript script = new GameObject("GameInitScript").AddComponent<GameInitScript>();
            script.NextScene = nextScene;
            script.ErrorObject = error;
            script.Text = error.AddComponent<UILabel>();
        });
        TestGame.StepUntil(() => LoadedScenes.Contains(nextScene));
        Assert.False(GameInit.Instance.InitializationError);
    }

    private static void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        LoadedScenes.Add(scene.name);
    }

    /// <summary>What each scene holds for sound: the main camera with the listener, and its jukebox on the mixer's music group.</summary>
    private static GameObject SceneSound(string cameraName)
    {
        GameObject camera = new GameObject(cameraName);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();
        new GameObject("Jukebox").AddComponent<JukeboxScript>().MixerGroup = Mixer.FindMatchingGroups("Music")[0];
        return camera;
    }

    /// <summary>
    /// The MainMenu scene: its sound, the menu camera's effects, the UI camera, the UI root with
    /// PanelManager and MenuScreenScript, the galleries' preview pivots and the lobby's player pivots.
    /// </summary>
    private static void BuildMenuScene()
    {
        GameObject menuCamera = SceneSound("MenuCamera");
        menuCamera.AddComponent<TemporalAntiAliasing>();
        menuCamera.AddComponent<DepthOfField>();
        menuCamera.AddComponent<CameraEffects>();
        GameObject camera = new GameObject("UICamera");
        camera.AddComponent<Camera>();
        camera.AddComponent<UICamera>();
        GameObject root = new GameObject("UI Root");
        root.AddComponent<UIRoot>();
        root.AddComponent<PanelManager>();
        root.AddComponent<MenuScreenScript>();
        foreach (string pivot in new[] { "LevelPreviewPivot", "SurvivorPreviewPivot", "MonsterPreviewPivot", "FlashlightPreviewPivot", "TotemPreviewPivot" })
        {
            new GameObject(pivot);
        }
        for (int i = 0; i < 4; i++)
        {
            new GameObject("LobbySurvivorsPivot" + i);
        }
        new GameObject("LobbyMonsterPivot0");
    }

    /// <summary>
    /// The Intro scene: IntroScript with its skip label and five short slides (Warning alone
    /// unskippable), the widget fade and IntroLoadScript, which loads MainMenu.
    /// </summary>
    private static void BuildIntroScene()
    {
        SceneSound("Main Camera");
        GameObject intro = new GameObject("Intro");
        IntroScript script = intro.AddComponent<IntroScript>();
        script.SkipLabel = new GameObject("SkipLabel").AddComponent<UILabel>();
        foreach (string id in new[] { "Logo", "Studio", "Team", "Warning", "End" })
        {
            IntroSlideScript slide = intro.AddComponent<IntroSlideScript>();
            slide.Id = id;
            slide.SkipMode = id == "Warning" ? IntroSlideScript.SkipModes.Unskippable : IntroSlideScript.SkipModes.Skippable;
            slide.Scene = new GameObject("Scene_" + id);
            slide.Scene.AddComponent<UIWidget>();
            slide.Label = new GameObject("Label_" + id).AddComponent<UILabel>();
            slide.Texts = new[] { "Intro_" + id };
            slide.FadeInTime = slide.FadeOutTime = 0.2f;
            slide.StartWaitTime = slide.TextFadeTime = slide.BetweenTextsWaitTime = slide.EndWaitTime = 0.1f;
            slide.TextVisibleTime = 0.4f;
        }
        intro.AddComponent<WidgetIntroFadeHandler>();
        intro.AddComponent<IntroLoadScript>().SceneName = "MainMenu";
        script.OnSlideChange += slide => IntroSlidesShown.Add(slide.Id);
    }

    /// <summary>A pad plugged in, on a pad device the test drives.</summary>
    public static Gamepad PlugPad(int index)
    {
        if (menuPads == null || GamepadManager.Instance != menuPads)
        {
            menuPads = new MenuPads();
        }
        Gamepad pad = new Gamepad(new GamepadIndex(index));
        menuPads.Pads.Add(pad);
        menuPads.Plugged[pad] = true;
        menuPads.HoldingA[pad] = false;
        return pad;
    }

    public static void UnplugPad(Gamepad pad)
    {
        menuPads.Plugged[pad] = false;
    }

    /// <summary>A press of the pad's A button: down for a frame, then up for a frame.</summary>
    public static void PressA(Gamepad pad)
    {
        menuPads.HoldingA[pad] = true;
        TestGame.Step();
        menuPads.HoldingA[pad] = false;
        TestGame.Step();
    }

    /// <summary>
    /// Boots to the menu scene and presses "A" on the title with the mouse (or pad 0's A), which
    /// chooses player One and loads the profile; a first start's tutorial prompt is answered No.
    /// </summary>
    public static Gamepad BootAndChoosePlayerOne(string storage = null, bool withPad = false)
    {
        BootTo("MainMenu", storage);
        SettleOn("UI/Menu/PressAToStart");
        Gamepad pad = withPad ? PlugPad(0) : null;
        if (withPad)
        {
            PressA(pad);
        }
        else
        {
            TopPanel.GetComponent<PressAToStart>().OnClick();
        }
        TestGame.StepUntil(() => TopPanel != null && TopPanel.name == "UI/Menu/MainMenu");
        TestGame.Step(3);
        if (TopPanel.name == PanelManager.DefaultDialog)
        {
            ClickPanelButton("Dialog_No");
        }
        SettleOn("UI/Menu/MainMenu");
        return pad;
    }

    /// <summary>
    /// Shuts the platform and the engine down, gives the pads back to the dummy device and drops
    /// the setup, the main player and player One's profile.
    /// </summary>
    public static void Stop()
    {
        TestGame.Stop();
        DummyGamepadManager.Init();
        GameManager.Clear();
        GameManager.ClearMainPlayer();
        GameConfig.ClearInstance();
        GameStats.ClearInstance();
        PlayerProgressManager.ClearInstance();
    }

    /// <summary>Runs frames until the panel is on top and no fade runs.</summary>
    public static void SettleOn(string path)
    {
        TestGame.StepUntil(() => TopPanel != null && TopPanel.name == path && !Panels.IsFading);
        TestGame.Step(2);
    }

    /// <summary>The click on a named button of the panel on top.</summary>
    public static void ClickPanelButton(string name)
    {
        TopPanel.GetChild(name, true).SendMessage("OnClick");
    }

    /// <summary>The text of the label at or under a named part of the panel on top.</summary>
    public static string PanelText(string part)
    {
        return TopPanel.GetChild(part, true).GetComponentInChildren<UILabel>(true).text;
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

    /// <summary>A panel prefab registered under its Resources path, with its script.</summary>
    private static T MenuPanel<T>(string path) where T : Component
    {
        GameObject panel = EngineLoop.NewPrefab(path);
        panel.AddComponent<UIPanel>();
        EngineLoop.RegisterResource(path, panel);
        return typeof(T) == typeof(UIPanel) ? panel.GetComponent<T>() : panel.AddComponent<T>();
    }

    /// <summary>A named child of a prefab.</summary>
    private static GameObject PanelPart(GameObject parent, string name)
    {
        GameObject part = EngineLoop.NewPrefab(name);
        part.transform.parent = parent.transform;
        return part;
    }

    /// <summary>A selector of options with its label.</summary>
    private static void AddSelector(GameObject panel, string name)
    {
        MilkUISelector selector = PanelPart(panel, name).AddComponent<MilkUISelector>();
        selector.Options = new List<string>();
        selector.label = PanelPart(selector.gameObject, "Label").AddComponent<UILabel>();
    }

    /// <summary>The panel's button controller and the named grid its list buttons go in.</summary>
    private static UIGrid AddButtonList(GameObject panel, string name)
    {
        panel.AddComponent<MilkUIButtonController>().ButtonActions = new List<MilkUIButtonController.ButtonData>();
        GameObject grid = PanelPart(panel, name);
        grid.AddComponent<MilkUIAutoButtonKeys>();
        return grid.AddComponent<UIGrid>();
    }

    /// <summary>A list button prefab with its label.</summary>
    private static UIButton NewListButton(string name)
    {
        GameObject button = EngineLoop.NewPrefab(name);
        PanelPart(button, "Label").AddComponent<UILabel>();
        return button.AddComponent<UIButton>();
    }

    /// <summary>The title, the profile loading, the main menu, the dialog and the pad-disconnected panels.</summary>
    private static void RegisterTitlePanels()
    {
        MenuPanel<PressAToStart>("UI/Menu/PressAToStart");
        MenuPanel<LoadingPlayerScript>("UI/Menu/LoadingPlayer");
        MenuPanel<GamepadDisconnectedScript>("UI/Menu/GamepadDisconnected");
        MainMenu main = MenuPanel<MainMenu>("UI/Menu/MainMenu");
        main.exitButtonSuffix = "Exit";
        main.changeUserButtonSuffix = "ChangeUser";
        PanelPart(main.gameObject, "Button_Exit").AddComponent<UIButton>();
        PanelPart(main.gameObject, "Button_ChangeUser").AddComponent<UIButton>();
        UIMessageBoxContainer dialog = MenuPanel<UIMessageBoxContainer>(PanelManager.DefaultDialog);
        PanelPart(dialog.gameObject, "Dialog_Title").AddComponent<UILabel>();
        PanelPart(dialog.gameObject, "Dialog_Body").AddComponent<UILabel>();
        foreach (string button in new[] { "Dialog_Ok", "Dialog_Yes", "Dialog_No" })
        {
            GameObject part = PanelPart(dialog.gameObject, button);
            part.AddComponent<UIButton>();
            PanelPart(part, "Label").AddComponent<UILabel>();
        }
    }

    /// <summary>The settings menu and its game, video, audio and input panels.</summary>
    private static void RegisterSettingsPanels()
    {
        MenuPanel<SettingsMenu>("UI/Menu/Settings");

        GameObject game = MenuPanel<SettingsGameMenu>("UI/Menu/SettingsGame").gameObject;
        foreach (string name in new[] { "Settings_Language", "Settings_GameHelp", "Settings_LightstickColor" })
        {
            AddSelector(game, name);
        }
        PanelPart(game, "Settings_HideLevel").AddComponent<UIToggle>();
        PanelPart(game, "Settings_ShowTombs").AddComponent<UIToggle>();
        GameObject clearBans = PanelPart(game, "Settings_ClearBans");
        clearBans.AddComponent<UIButton>();
        PanelPart(clearBans, "Label").AddComponent<UILabel>();

        SettingsVideoMenu video = MenuPanel<SettingsVideoMenu>("UI/Menu/SettingsVideo");
        video.ResolutionSelectorTag = "Resolution";
        video.FullscreenCheckboxTag = "Fullscreen";
        video.QualitySelectorTag = "Quality";
        video.VSyncTag = "VSync";
        video.AntialiasingTag = "Antialiasing";
        video.AmbientOcclusionTag = "AmbientOcclusion";
        video.DepthOfFieldTag = "DepthOfField";
        foreach (string name in new[] { "Resolution", "Quality", "AmbientOcclusion", "DepthOfField" })
        {
            AddSelector(video.gameObject, "Settings_" + name);
        }
        foreach (string name in new[] { "Fullscreen", "VSync", "Antialiasing", "DOFToggle", "FilmGrain", "ViewBob" })
        {
            PanelPart(video.gameObject, "Settings_" + name).AddComponent<UIToggle>();
        }

        GameObject audio = MenuPanel<SettingsAudioMenu>("UI/Menu/SettingsAudio").gameObject;
        foreach (string slider in new[] { "Settings_Sound", "Settings_Music", "Settings_Chat" })
        {
            PanelPart(audio, slider).AddComponent<UISlider>();
        }
        AddSelector(audio, "Settings_ChatSettings");

        GameObject input = MenuPanel<SettingsInputMenu>("UI/Menu/SettingsInput").gameObject;
        PanelPart(input, "Settings_MouseSensitivity").AddComponent<UISlider>();
        PanelPart(input, "Settings_GamepadSensitivity").AddComponent<UISlider>();
        foreach (string name in new[] { "InvertX", "InvertY", "Vibration" })
        {
            PanelPart(input, "Settings_" + name).AddComponent<UIToggle>();
        }
        foreach (string name in new[] { "CustomizeKeyboard", "CustomizeMouse", "CustomizeController" })
        {
            PanelPart(input, "Settings_" + name).AddComponent<UIButton>();
        }
    }

    /// <summary>
    /// The extras menu and its leaderboards, the gallery and its list, the tutorials menu with its
    /// two videos, the video panel and the how-to-play pages.
    /// </summary>
    private static void RegisterExtrasPanels()
    {
        PanelPart(MenuPanel<ExtrasMenu>("UI/Menu/Extras").gameObject, "Extras_Leaderboards").AddComponent<UIButton>();
        GameObject row = EngineLoop.NewPrefab("Row");
        foreach (string name in new[] { "Row_Position", "Row_Name", "Row_Matches", "Row_Score" })
        {
            PanelPart(row, name).AddComponent<UILabel>();
        }
        foreach (string path in new[] { "UI/Menu/GamesLeaderboard", "UI/Menu/RankedLeaderboard" })
        {
            GameObject board = MenuPanel<UIPanel>(path).gameObject;
            UIGrid grid = AddButtonList(board, "Leaderboard_Grid");
            grid.maxPerLine = 5;
            GameObject info = PanelPart(board, "Leaderboard_Info");
            info.AddComponent<UILabel>();
            LeaderboardScript script = board.AddComponent<LeaderboardScript>();
            script.RowPrefab = row;
            script.Grid = grid;
            script.InfoLabel = info;
            script.FilterLabel = PanelPart(board, "Leaderboard_Filter").AddComponent<UILabel>();
            script.TeamLabel = PanelPart(board, "Leaderboard_Team").AddComponent<UILabel>();
            script.Team = path.Contains("Ranked") ? Teams.Monster : Teams.Survivors;
            script.LeaderboardType = path.Contains("Ranked") ? Leaderboard.LeaderboardTypes.Ranked : Leaderboard.LeaderboardTypes.Games;
        }

        MenuPanel<GalleryMenu>("UI/Menu/Gallery");
        // Inactive, as GalleryListMenu.CreateGalleryList needs it to be.
        GameObject list = EngineLoop.NewPrefab("GalleryList");
        list.SetActive(false);
        list.AddComponent<UIPanel>();
        AddButtonList(list, "Gallery_List");
        GalleryListMenu gallery = list.AddComponent<GalleryListMenu>();
        gallery.ListButton = NewListButton("GalleryButton");
        gallery.SectionTitle = PanelPart(list, "Gallery_Title").AddComponent<UILabel>();
        gallery.Description = PanelPart(list, "Gallery_Description").AddComponent<UILabel>();
        gallery.Locked = PanelPart(list, "Gallery_Locked").AddComponent<UILabel>();
        EngineLoop.RegisterResource("UI/Menu/GalleryList", list);

        MenuPanel<TutorialMenu>("UI/Menu/Tutorials");
        GameObject videos = MenuPanel<UIPanel>("UI/Menu/TutorialVideos").gameObject;
        AddButtonList(videos, "Videos_List");
        TutorialVideos videoList = videos.AddComponent<TutorialVideos>();
        videoList.ListButton = NewListButton("VideoButton");
        videoList.Videos = new[]
        {
            new TutorialVideos.Video { Name = "VideoBasics", LocalPath = "Videos/basics", URL = "https://videos.example/basics" },
            new TutorialVideos.Video { Name = "VideoCreature", LocalPath = "Videos/creature", URL = "https://videos.example/creature" },
        };
        PanelPart(MenuPanel<MilkVideoPanel>("UI/Menu/VideoPanel").gameObject, "VideoCamera").AddComponent<Camera>();

        GameObject howTo = MenuPanel<UIPanel>("UI/Menu/HowToPlay").gameObject;
        AddButtonList(howTo, "HowToPlay_List");
        HowToPlayMenu pages = howTo.AddComponent<HowToPlayMenu>();
        pages.ListButton = NewListButton("HowToPlayButton");
        pages.Title = PanelPart(howTo, "HowToPlay_Title").AddComponent<UILabel>();
        pages.Description = PanelPart(howTo, "HowToPlay_Description").AddComponent<UILabel>();
        pages.Texture = PanelPart(howTo, "HowToPlay_Picture").AddComponent<UITexture>();
        EngineLoop.RegisterResource("HowToPlay/Goal", new Texture2D(4, 4, TextureFormat.RGBA32, false, false));
    }

    /// <summary>The play menu (quick and solo buttons) and the solo team picker.</summary>
    private static void RegisterPlayMenuPanels()
    {
        PlayMenu play = MenuPanel<PlayMenu>("UI/Menu/PlayMenuOld");
        play.Grid = PanelPart(play.gameObject, "Grid");
        PanelPart(play.Grid, "Button_Quick").AddComponent<UISprite>();
        PanelPart(play.Grid, "Button_Solo").AddComponent<UISprite>();
        GameObject team = MenuPanel<MilkUIButtonController>("UI/Menu/SinglePlayerSelectTeam").gameObject;
        team.GetComponent<MilkUIButtonController>().ButtonActions = new List<MilkUIButtonController.ButtonData>();
        team.AddComponent<SinglePlayerSelectTeam>();
        PanelPart(PanelPart(team, "Side_Monster"), "Label_Subtitle").AddComponent<UILabel>();
        PanelPart(PanelPart(team, "Side_Survivor"), "Label_Subtitle").AddComponent<UILabel>();
    }

    /// <summary>The credits panel, whose label holds the credits text with its title keys.</summary>
    public static void RegisterCreditsPanel(string creditsText)
    {
        GameObject label = PanelPart(MenuPanel<Credits>("UI/Menu/Credits").gameObject, "CreditsLabel");
        label.AddComponent<UILabel>().text = creditsText;
        TweenPosition scroll = label.AddComponent<TweenPosition>();
        scroll.from = new Vector3(0f, -250f, 0f);
        scroll.to = new Vector3(0f, 250f, 0f);
    }

    /// <summary>
    /// The loading panel (StageLoader, the artwork with LoadScreen, the tip with LoadingTip), the
    /// end-game panel, one tip and the level's loading artwork; gives the artwork.
    /// </summary>
    public static Texture2D[] RegisterLoadingPanels(string levelId, string tip)
    {
        GameObject loading = MenuPanel<StageLoader>("UI/Menu/Loading").gameObject;
        GameObject artwork = PanelPart(loading, "Artwork");
        artwork.AddComponent<UITexture>();
        artwork.AddComponent<LoadScreen>();
        GameObject tipLabel = PanelPart(loading, "Tip");
        tipLabel.AddComponent<UILabel>();
        tipLabel.AddComponent<LoadingTip>();
        MenuPanel<UIPanel>("UI/Menu/EndGame");
        GameTips tips = ScriptableObject.CreateInstance<GameTips>();
        tips.SurvivorTips = new List<string> { tip };
        tips.MonsterTips = new List<string> { tip };
        EngineLoop.RegisterResource("GameTips", tips);
        TextureGroup art = ScriptableObject.CreateInstance<TextureGroup>();
        art.Textures = new[] { new Texture2D(4, 4, TextureFormat.RGBA32, false, false), new Texture2D(4, 4, TextureFormat.RGBA32, false, false) };
        EngineLoop.RegisterResource("Loading/" + levelId, art);
        return art.Textures;
    }
}
