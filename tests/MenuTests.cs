using System;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The menus from boot: intro, title, main menu, loading screen, pads and sign-out, and what the
/// menus hand to the platform, the tracker and the mixer.
/// </summary>
public class MenuTests : IDisposable
{
    public void Dispose()
    {
        TestGame.Stop();
        GameManager.Clear();
        GameManager.ClearMainPlayer();
        Config.GameConfig.ClearInstance();
        GameStats.ClearInstance();
        PlayerProgressManager.ClearInstance();
    }

    private static string Presence()
    {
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
        Assert.Equal("", Presence());
    }

    [Fact]
    public void AudioMenuSendsTheChosenSoundVolumeToTheMixerInDecibels()
    {
        MenuScene.BootAndChoosePlayerOne();
        MenuScene.RegisterAudioSettingsPanels();
        MenuScene.TopPanel.GetComponent<MainMenu>().SettingsButtonClick();
        MenuScene.SettleOn("UI/Menu/Settings");
        MenuScene.TopPanel.GetComponent<SettingsMenu>().AudioSettings();
        MenuScene.SettleOn("UI/Menu/SettingsAudio");
        UISlider sound = MenuScene.TopPanel.GetChild("Settings_Sound").GetComponent<UISlider>();
        float db;

        sound.value = 0.3f;
        Assert.True(MenuScene.Mixer.GetFloat("SoundVolume", out db));
        Assert.Equal(-10.46f, db, 2);
        sound.value = 0f;
        Assert.True(MenuScene.Mixer.GetFloat("SoundVolume", out db));
        Assert.Equal(-80f, db);
    }

    [Fact]
    public void VideoChosenInTheTutorialsMenuReachesTheTrackerMadeAtBoot()
    {
        MenuScene.BootAndChoosePlayerOne();
        MenuScene.RegisterTutorialVideoPanels();
        MenuScene.TopPanel.GetComponent<MainMenu>().TutorialsButtonClick();
        MenuScene.SettleOn("UI/Menu/Tutorials");
        MenuScene.TopPanel.GetComponent<TutorialMenu>().Videos();
        MenuScene.SettleOn("UI/Menu/TutorialVideos");

        MenuScene.TopPanel.GetComponent<TutorialVideos>().PlayVideo(0);
        GoogleAnalyticsV4 tracker = GoogleAnalyticsV4.getInstance();
        Assert.True(tracker != null);
        Assert.Equal(GameGlobals.GAME_VERSION, tracker.bundleVersion);
        EventHitBuilder hit = Assert.Single(tracker.Events);
        Assert.Equal(new[] { "VideoTutorial", "PlayVideo", "VideoBasics" }, new[] { hit.GetEventCategory(), hit.GetEventAction(), hit.GetEventLabel() });
    }

    [Fact]
    public void CreditsPushedFromExtrasShowTheirPrefabsTextLocalized()
    {
        MenuScene.BootAndChoosePlayerOne();
        MenuScene.RegisterCreditsPanels("CreditsTeam\nAlice\n[BEGIN_PC_TRANSLATIONS]CreditsSpanishTranslation\nBob[END_PC_TRANSLATIONS]");
        Localization.LoadCSV("KEY,English\nCreditsTeam,The Team\nCreditsSpanishTranslation,Spanish translation\n");
        MenuScene.TopPanel.GetComponent<MainMenu>().ExtrasButtonClick();
        MenuScene.SettleOn("UI/Menu/Extras");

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
        TestGame.StepUntil(() => SteamRemoteStorage.FileExists(GameControllerManager.FileName));

        MenuScene.BootAndChoosePlayerOne(storage);
        Assert.Equal("{Key_Q}", ControllerBindsText.Get("{ActionCompass}"));
        TestGame.Step(5);
        Assert.Equal("{Key_H}", ControllerBindsText.Get("{ActionCompass}"));
    }
}
