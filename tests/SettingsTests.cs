/*
 * Each test boots to the main menu as player One through MenuScene, opens a panel, changes values
 * the way clicks and selector arrows do, and then checks the saved config files, the engine or
 * camera state, or the pad and audio side effects. Settings sub-panels are always reached through
 * OpenSettings: the main menu's Settings button first, then the SettingsMenu method for that page.
 * The constructor loads the localization table that every test reads, and Dispose stops the menu
 * scene, so each test starts from a fresh boot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Utils;
using UnityEngine;
using UnityStandardAssets.CinematicEffects;
using Xunit;

/// <summary>
/// The settings menus and the game's atmosphere, driven from the main menu as clicks and frames would.
/// </summary>
public class SettingsTests : IDisposable
{
    /// <summary>
    /// A pad the test plugs in: connected, and it records each motor speed the game sends it.
    /// </summary>
    private class RumblePad : GamepadManager
    {
        /// <summary>
        /// Only the left motor speed of each SetVibration call is kept, so assertions compare
        /// against left-motor values alone.
        /// </summary>
        public readonly List<float> Sent = new List<float>();

        public RumblePad()
        {
            // A single pad at index 0 is added, and it is polled once so it already has a state
            // before any menu code reads it.
            Pads.Add(new Gamepad(new Lorrevia.GamepadIndex(0)));
            Poll();
        }

        public override void Poll()
        {
            // Each poll sets pad 0 to the same fixed state, with the first argument true and every
            // vector and float zero, so the pad never moves focus or presses anything in the
            // menus.
            Pads[0].SetState(true, null, Vector2.zero, Vector2.zero, 0f, 0f);
        }

        public override void SetVibration(Gamepad pad, float leftMotor, float rightMotor)
        {
            Sent.Add(leftMotor);
        }
    }

    public SettingsTests()
    {
        // The table holds only the keys these tests read: the Yes and No dialog labels and the
        // reset-progress title and body. The body text is asserted word for word later. The header
        // row names the English column, which the next line selects.
        Localization.LoadCSV("KEY,English\nYes,Yes\nNo,No\nResetProgress,Reset progress\nResetProgressText,Back to level 1?\n");
        Localization.language = "English";
    }

    public void Dispose()
    {
        MenuScene.Stop();
    }

    /// <summary>
    /// The Settings panel has to finish settling before which runs, because which receives the
    /// SettingsMenu taken from whichever panel is on top at that moment. The method then waits for
    /// the sub-panel at path and returns it.
    /// </summary>
    private static GameObject OpenSettings(string path, Action<SettingsMenu> which)
    {
        MenuScene.TopPanel.GetComponent<MainMenu>().SettingsButtonClick();
        MenuScene.SettleOn("UI/Menu/Settings");
        which(MenuScene.TopPanel.GetComponent<SettingsMenu>());
        MenuScene.SettleOn(path);
        return MenuScene.TopPanel;
    }

    private static MilkUISelector Selector(GameObject panel, string name)
    {
        return panel.GetChild("Settings_" + name).GetComponent<MilkUISelector>();
    }

    private static UIToggle Toggle(GameObject panel, string name)
    {
        return panel.GetChild("Settings_" + name).GetComponent<UIToggle>();
    }

    [Fact]
    public void GameSettingsChangedInTheMenuAreSavedAndComeBackAfterAFreshStart()
    {
        // A fresh storage folder keeps config written by other tests out of this one. The seeded
        // progress file puts the player at level 7, so the test can tell whether a reset took
        // place.
        string storage = TestGame.NewFolder();
        File.WriteAllText(Path.Combine(storage, "player_progress.xml"), "<Player level=\"7\" level_progress=\"300\" />");
        MenuScene.BootAndChoosePlayerOne(storage);
        GameObject game = OpenSettings("UI/Menu/SettingsGame", menu => menu.GameSettings());
        // These are the values a first start shows: help at option 2, lightstick colour at option
        // 5 and tombs shown.
        Assert.Equal(2, Selector(game, "GameHelp").CurrentOptionIndex);
        Assert.Equal(5, Selector(game, "LightstickColor").CurrentOptionIndex);
        Assert.True(Toggle(game, "ShowTombs").value);

        game.GetComponent<SettingsGameMenu>().ResetProgress();
        MenuScene.SettleOn(PanelManager.DefaultDialog);
        Assert.Equal("Back to level 1?", MenuScene.TopPanel.GetChild("Dialog_Body").GetComponent<UILabel>().text);
        // Answering No closes the dialog and returns to the game settings page with the level
        // still 7.
        MenuScene.ClickPanelButton("Dialog_No");
        MenuScene.SettleOn("UI/Menu/SettingsGame");
        Assert.Equal(7, PlayerProgressManager.Instance.PlayerLevel);

        // Help goes from 2 to 1, the colour from 5 to 6, and the click turns ShowTombs from true
        // to false. Back then saves, and the wait lasts until the toggle's value has reached
        // config.xml.
        Selector(game, "GameHelp").SelectPrev();
        Selector(game, "LightstickColor").SelectNext();
        Toggle(game, "ShowTombs").gameObject.SendMessage("OnClick");
        game.GetComponent<SettingsGameMenu>().Back();
        TestGame.StepUntil(() => MenuScene.SavedValue("config.xml", "Game/ShowTombs") == "false");
        Assert.Equal("1", MenuScene.SavedValue("config.xml", "Game/IngameHelp"));
        Assert.Equal("6", MenuScene.SavedValue("config.xml", "Game/LightstickColor"));

        // A second boot on the same storage must read the three values back from config.xml and
        // leave the progress untouched.
        MenuScene.BootAndChoosePlayerOne(storage);
        game = OpenSettings("UI/Menu/SettingsGame", menu => menu.GameSettings());
        Assert.Equal(1, Selector(game, "GameHelp").CurrentOptionIndex);
        Assert.Equal(6, Selector(game, "LightstickColor").CurrentOptionIndex);
        Assert.False(Toggle(game, "ShowTombs").value);
        Assert.Equal(7, PlayerProgressManager.Instance.PlayerLevel);

        // A layout without the language selector saves and closes as well.
        game.GetComponent<SettingsGameMenu>().Back();
        MenuScene.SettleOn("UI/Menu/Settings");
        // Removing the child from the loaded SettingsGame resource changes every panel opened from
        // it later in this test. The page opened next therefore has no Settings_Language, and Back
        // still has to save help, which moves from 1 to 2.
        UnityEngine.Object.DestroyImmediate(Resources.Load<GameObject>("UI/Menu/SettingsGame").GetChild("Settings_Language"));
        MenuScene.TopPanel.GetComponent<SettingsMenu>().GameSettings();
        MenuScene.SettleOn("UI/Menu/SettingsGame");
        game = MenuScene.TopPanel;
        Selector(game, "GameHelp").SelectNext();
        game.GetComponent<SettingsGameMenu>().Back();
        MenuScene.SettleOn("UI/Menu/Settings");
        Assert.Equal("2", MenuScene.SavedValue("config.xml", "Game/IngameHelp"));
    }

    [Fact]
    public void VideoSettingsChosenAreSavedAndAppliedToQualityAndTheCamera()
    {
        MenuScene.BootAndChoosePlayerOne();
        GameObject camera = GameObject.Find("MenuCamera");
        GameObject video = OpenSettings("UI/Menu/SettingsVideo", menu => menu.VideoSettings());
        MilkUISelector quality = Selector(video, "Quality");
        // The quality selector starts on the engine's current quality level, whatever that level
        // is.
        Assert.Equal(QualitySettings.GetQualityLevel(), quality.CurrentOptionIndex);
        Assert.True(Toggle(video, "Antialiasing").value);
        Assert.Equal(1, Selector(video, "DepthOfField").CurrentOptionIndex);

        // Two steps down on quality, antialiasing switched off and depth of field moved from 1 to
        // 0. The saved quality is then compared with the selector's new index rather than a fixed
        // number.
        quality.SelectPrev();
        quality.SelectPrev();
        Toggle(video, "Antialiasing").gameObject.SendMessage("OnClick");
        Selector(video, "DepthOfField").SelectPrev();
        video.GetComponent<SettingsVideoMenu>().Back();
        TestGame.StepUntil(() => MenuScene.SavedValue("global_config.xml", "DepthOfField") == "0");

        Assert.Equal(quality.CurrentOptionIndex.ToString(), MenuScene.SavedValue("global_config.xml", "Graphics/Quality"));
        Assert.Equal("false", MenuScene.SavedValue("global_config.xml", "Antialiasing"));
        Assert.Equal(quality.CurrentOptionIndex, QualitySettings.GetQualityLevel());
        // The two cinematic effects on MenuCamera are disabled when their settings are off.
        Assert.False(camera.GetComponent<TemporalAntiAliasing>().enabled);
        Assert.False(camera.GetComponent<DepthOfField>().enabled);
    }

    [Fact]
    public void SwitchingVibrationOnInTheInputMenuRumblesThePadAndOffDoesNot()
    {
        MenuScene.BootAndChoosePlayerOne();
        RumblePad pad = new RumblePad();
        GameObject input = OpenSettings("UI/Menu/SettingsInput", menu => menu.InputSettings());
        UIToggle vibration = Toggle(input, "Vibration");
        Assert.True(vibration.value);

        // The toggle starts on, so the first click turns vibration off and sends nothing. The
        // second click turns it back on and sends exactly one rumble, 0.7 on the left motor.
        vibration.gameObject.SendMessage("OnClick");
        Assert.Empty(pad.Sent);
        vibration.gameObject.SendMessage("OnClick");
        Assert.Equal(new[] { 0.7f }, pad.Sent);
    }

    [Fact]
    public void AmbienceGoingFromCalmToChaseFadesTheMusicOverToTheChaseClip()
    {
        MenuScene.BootAndChoosePlayerOne();
        // The clips carry no audio data, and their names only tell them apart.
        AudioClip calm = new AudioClip { name = "Calm" };
        AudioClip chase = new AudioClip { name = "Chase" };
        GameAmbience ambience = new GameObject("Ambience").AddComponent<GameAmbience>();
        ambience.Calm = new[] { calm };
        ambience.Chase = new[] { chase };
        // After 150 frames the calm clip plays on one of the jukebox's AudioSources at full
        // volume.
        TestGame.Step(150);
        AudioSource[] channels = JukeboxScript.Instance.GetComponentsInChildren<AudioSource>();
        AudioSource calmChannel = Array.Find(channels, channel => channel.clip == calm);
        Assert.Equal(1f, calmChannel.volume);

        ambience.PlayChase();
        TestGame.Step(150);
        // The chase channel is searched for in the array gathered before PlayChase, so the jukebox
        // must already have had that AudioSource. A null result would make the volume check throw.
        AudioSource chaseChannel = Array.Find(channels, channel => channel.clip == chase);
        Assert.NotSame(calmChannel, chaseChannel);
        Assert.Equal(1f, chaseChannel.volume);
        Assert.Equal(0f, calmChannel.volume);
    }
}
