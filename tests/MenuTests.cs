using System;
using System.IO;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Steam;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The menus from boot: intro, title, main menu, loading screen, pads and sign-out, and what the
/// menus hand to the platform, the tracker and the mixer.
/// </summary>
public class MenuTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so every test boots
    /// from a stopped scene.
    /// </summary>
    public void Dispose()
    {
        MenuScene.Stop();
    }

    private static string Presence()
    {
        // Reads the local user's own "status" key back from Steam, which is what friends see.
        return SteamFriends.GetFriendRichPresence(SteamUser.GetSteamID(), "status");
    }

    [Fact]
    public void TitleScreenClearsTheMenuPresence()
    {
        MenuScene.BootAndChoosePlayerOne();
        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.MainMenu;
        SceneManager.LoadScene("MainMenu");
        MenuScene.SettleOn("UI/Menu/MainMenu");
        Assert.Equal("In the menus", Presence());

        MenuScene.TopPanel.GetComponent<MainMenu>().Back();
        MenuScene.SettleOn("UI/Menu/PressAToStart");
        // Going back from the main menu to the title must clear the key to empty, not leave "In
        // the menus" behind.
        Assert.Equal("", Presence());
    }

    [Fact]
    public void AudioMenuSendsTheChosenSoundVolumeToTheMixerInDecibels()
    {
        MenuScene.BootAndChoosePlayerOne();
        MenuScene.TopPanel.GetComponent<MainMenu>().SettingsButtonClick();
        MenuScene.SettleOn("UI/Menu/Settings");
        MenuScene.TopPanel.GetComponent<SettingsMenu>().AudioSettings();
        MenuScene.SettleOn("UI/Menu/SettingsAudio");
        UISlider sound = MenuScene.TopPanel.GetChild("Settings_Sound").GetComponent<UISlider>();
        float db;

        // The mixer gets 20 × log10(0.3) ≈ -10.46 dB, compared to two decimals.
        sound.value = 0.3f;
        Assert.True(MenuScene.Mixer.GetFloat("SoundVolume", out db));
        Assert.Equal(-10.46f, db, 2);
        // Zero has no logarithm, so the mixer gets a floor of -80 dB instead.
        sound.value = 0f;
        Assert.True(MenuScene.Mixer.GetFloat("SoundVolume", out db));
        Assert.Equal(-80f, db);
    }

    [Fact]
    public void VideoChosenInTheTutorialsMenuReachesTheTrackerMadeAtBoot()
    {
        MenuScene.BootAndChoosePlayerOne();
        MenuScene.TopPanel.GetComponent<MainMenu>().TutorialsButtonClick();
        MenuScene.SettleOn("UI/Menu/Tutorials");
        MenuScene.TopPanel.GetComponent<TutorialMenu>().Videos();
        MenuScene.SettleOn("UI/Menu/TutorialVideos");

        MenuScene.TopPanel.GetComponent<TutorialVideos>().PlayVideo(0);
        GoogleAnalyticsV4 tracker = GoogleAnalyticsV4.getInstance();
        Assert.True(tracker != null);
        Assert.Equal(GameGlobals.GAME_VERSION, tracker.bundleVersion);
        // Single: neither boot nor the menus on the way record an event before the video is
        // played.
        EventHitBuilder hit = Assert.Single(tracker.Events);
        Assert.Equal(new[] { "VideoTutorial", "PlayVideo", "VideoBasics" }, new[] { hit.GetEventCategory(), hit.GetEventAction(), hit.GetEventLabel() });
    }

    [Fact]
    public void CreditsPushedFromExtrasShowTheirPrefabsTextLocalized()
    {
        MenuScene.BootAndChoosePlayerOne();
        // Only the bracket markers are dropped; each line that is a key is localized, and names
        // without an entry stay as written.
        MenuScene.RegisterCreditsPanel("CreditsTeam\nAlice\n[BEGIN_PC_TRANSLATIONS]CreditsSpanishTranslation\nBob[END_PC_TRANSLATIONS]");
        Localization.LoadCSV("KEY,English\nCreditsTeam,The Team\nCreditsSpanishTranslation,Spanish translation\n");
        MenuScene.TopPanel.GetComponent<MainMenu>().ExtrasButtonClick();
        MenuScene.SettleOn("UI/Menu/Extras");

        // The CSV has to be loaded before this panel opens, since the label is filled as it is
        // shown.
        MenuScene.TopPanel.GetComponent<ExtrasMenu>().Credits();
        MenuScene.SettleOn("UI/Menu/Credits");
        Assert.Equal("The Team\nAlice\nSpanish translation\nBob", MenuScene.PanelText("CreditsLabel"));
    }

    [Fact]
    public void PromptsShowTheSavedKeyAfterAFreshStart()
    {
        string storage = TestGame.NewFolder();
        MenuScene.BootAndChoosePlayerOne(storage);
        GameControllerBinds compass = GameControllerManager.Instance.GetPlayerController(PlayerIndex.One).GetBinds((int)CharacterInput.InputActions.Compass);
        compass.SetBind(new GameControllerBind(Controller.Keyboard, GameControllerBind.GetKeyboardEquivalent(compass.Type), (int)KeyCode.H));
        GameControllerManager.Instance.Save(PlayerIndex.One);
        // The save is asynchronous, so rebooting before the file exists would read no saved binds.
        TestGame.StepUntil(() => SteamRemoteStorage.FileExists(GameControllerManager.FileName));

        MenuScene.BootAndChoosePlayerOne(storage);
        // Straight after the reboot the prompt still reads Q; the saved H shows within five
        // frames, so the binds are read after boot returns.
        Assert.Equal("{Key_Q}", ControllerBindsText.Get("{ActionCompass}"));
        TestGame.Step(5);
        Assert.Equal("{Key_H}", ControllerBindsText.Get("{ActionCompass}"));
    }

    [Fact]
    public void IntroShowsItsSlidesInOrderThenLoadsTheMenuAndADoublePressSkipsOnlySkippableSlides()
    {
        MenuScene.BootTo("Intro");
        Gamepad pad = MenuScene.PlugPad(0);
        TestGame.StepUntil(() => MenuScene.IntroSlidesShown.Contains("Studio"));
        // Two presses six frames apart, while the Studio slide shows.
        MenuScene.PressA(pad);
        TestGame.Step(6);
        MenuScene.PressA(pad);

        TestGame.StepUntil(() => MenuScene.LoadedScenes.Contains("MainMenu"), 1200);
        // All four slides still appear in order, so the double press never drops one from the
        // sequence.
        Assert.Equal(new[] { "Logo", "Studio", "Warning", "End" }, MenuScene.IntroSlidesShown);
    }

    [Theory]
    [InlineData("<Config><Game><MouseSensitivity>0.8</MouseSensitivity></Game></Config>", "<Stats><BannedPlayers><Player id=\"76561190000000042\" /></BannedPlayers></Stats>",
        "<Player level=\"7\" level_progress=\"300\" />", 0.8f, 1, 7)]
    [InlineData("<Config><Game>oops", "garbage", "<Player level=", 0.5f, 0, 1)]
    public void TitlePressChoosesPlayerOneReadsTheSavedProfileAndOpensTheMainMenu(string config, string stats, string progress, float mouse, int bans, int level)
    {
        string storage = TestGame.NewFolder();
        // In the second row the files are cut short or garbage; reading them must not throw, and
        // the values fall back to 0.5 mouse sensitivity, no bans and level 1.
        File.WriteAllText(Path.Combine(storage, "config.xml"), config);
        File.WriteAllText(Path.Combine(storage, "game_stats.xml"), stats);
        File.WriteAllText(Path.Combine(storage, "player_progress.xml"), progress);

        Gamepad pad = MenuScene.BootAndChoosePlayerOne(storage, withPad: true);
        Assert.Equal(PlayerIndex.One, GameManager.MainPlayerIndex);
        Assert.Equal(pad.Index, PlatformInterface.Instance.GetGamer(PlayerIndex.One).MainGamepad);
        Assert.Equal(mouse, Config.GameConfig.GameConfigSection.MouseSensitivity);
        Assert.Equal(bans, GameStats.Instance.BannedPlayers.Count);
        Assert.Equal(level, PlayerProgressManager.Instance.PlayerLevel);
        // Only the main menu is on the panel stack after the title press.
        Assert.Equal(1, MenuScene.Panels.PanelCount);
    }

    [Fact]
    public void MainMenuOpensAsAskedAndPlaySoloBackAndExitNoKeepItUp()
    {
        MenuScene.BootAndChoosePlayerOne();
        // Set before the scene loads, since the menu opens on the panel it names.
        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.MainMenu;
        SceneManager.LoadScene("MainMenu");
        MenuScene.SettleOn("UI/Menu/MainMenu");

        MenuScene.TopPanel.GetComponent<MainMenu>().PlayButtonClick();
        MenuScene.SettleOn("UI/Menu/PlayMenuOld");
        MenuScene.TopPanel.GetComponent<PlayMenu>().StartSoloGameButtonClick();
        MenuScene.SettleOn("UI/Menu/SinglePlayerSelectTeam");
        Assert.NotNull(GameManager.CurrentSetup);
        MenuScene.TopPanel.GetComponent<SinglePlayerSelectTeam>().OnBack();
        MenuScene.SettleOn("UI/Menu/PlayMenuOld");
        MenuScene.TopPanel.GetComponent<PlayMenu>().Back();
        MenuScene.SettleOn("UI/Menu/MainMenu");
        // Each Back pops what was pushed on the way, leaving the main menu alone on the stack.
        Assert.Equal(1, MenuScene.Panels.PanelCount);

        MenuScene.TopPanel.GetComponent<MainMenu>().ExitButtonClick();
        MenuScene.SettleOn(PanelManager.DefaultDialog);
        // No CSV is loaded in this test, so the labels show their keys.
        Assert.Equal("ExitGame", MenuScene.PanelText("Dialog_Title"));
        MenuScene.ClickPanelButton("Dialog_No");
        MenuScene.SettleOn("UI/Menu/MainMenu");
        Assert.False(EngineLoop.QuitRequested);
    }

    [Fact]
    public void LoadingScreenShowsTheLevelsArtAndATipThenReloadsTheMenuOnTheAskedPanel()
    {
        MenuScene.BootAndChoosePlayerOne();
        Texture2D[] forest = MenuScene.RegisterLoadingPanels("Forest", "TipStayTogether");
        LevelDefinition level = ScriptableObject.CreateInstance<LevelDefinition>();
        level.Id = "Forest";
        GameManager.SetSetup(new WhiteNoiseGameSetup(PlayerIndex.One));
        GameManager.StartGame();
        // The loading panel picks its art by this level's Id; the persistent data exists only once
        // StartGame has run.
        GameManager.GetPersistentData<WhiteNoisePersistentGameData>().SetSinglePlayerLevel(level);

        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.MainMenu;
        StageLoader.LoadSection = StageLoader.Sections.MainMenu;
        MenuScene.Panels.Push("UI/Menu/Loading");
        MenuScene.SettleOn("UI/Menu/Loading");
        Assert.Contains(MenuScene.TopPanel.GetComponentInChildren<UITexture>().mainTexture, forest);
        Assert.Equal("TipStayTogether", MenuScene.PanelText("Tip"));
        MenuScene.SettleOn("UI/Menu/MainMenu");
        // Going back to the menu through the loading panel ends the game's setup.
        Assert.Null(GameManager.CurrentSetup);

        StageLoader.LoadSection = StageLoader.Sections.EndGame;
        MenuScene.Panels.Push("UI/Menu/Loading");
        MenuScene.SettleOn("UI/Menu/EndGame");
        // The loading panel loads the MainMenu scene for either section; EndGame is a panel inside
        // that scene.
        Assert.Equal(new[] { "MainMenu", "MainMenu", "MainMenu" }, MenuScene.LoadedScenes);
    }

    [Fact]
    public void UnpluggedPadAsksForAnotherPadAndSigningOutReturnsToTheTitle()
    {
        Gamepad first = MenuScene.BootAndChoosePlayerOne(withPad: true);
        Gamepad second = MenuScene.PlugPad(1);

        MenuScene.UnplugPad(first);
        MenuScene.SettleOn("UI/Menu/GamepadDisconnected");
        // Once the main pad is gone, an A press on any other plugged pad makes it player one's
        // main pad.
        MenuScene.PressA(second);
        MenuScene.SettleOn("UI/Menu/MainMenu");
        Assert.Equal(second.Index, PlatformInterface.Instance.GetGamer(PlayerIndex.One).MainGamepad);

        SteamPlatformInterface.Instance.SignOut(PlayerIndex.One);
        MenuScene.SettleOn(PanelManager.DefaultDialog);
        // Signing out drops the main player before the dialog is answered.
        Assert.Null(GameManager.MainPlayerIndex);
        Assert.Equal(new[] { "SIGNEDOUTTITLE", "SignedOutText" }, new[] { MenuScene.PanelText("Dialog_Title"), MenuScene.PanelText("Dialog_Body") });
        MenuScene.ClickPanelButton("Dialog_Ok");
        MenuScene.SettleOn("UI/Menu/PressAToStart");
    }
}
