using System;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// Binds: remapped, saved and loaded back, checked for conflicts, shown in prompt texts, and read
/// through the player's input group.
/// </summary>
public class InputTests : IDisposable
{
    private const int Compass = (int)CharacterInput.InputActions.Compass;
    private const int Interact = (int)CharacterInput.InputActions.Interact;

    public void Dispose()
    {
        // Puts back the gamepad setup and the main player, which the tests change in shared state.
        DummyGamepadManager.Init();
        GameManager.ClearMainPlayer();
    }

    /// <summary>
    /// GameInit as the boot scene makes it (it stays GameInit.Instance for the process), then a fresh platform.
    /// </summary>
    private static void StartGame()
    {
        TestGame.StartPlatform();
        // GameInit is built only once per process. Later calls reuse it and start just a fresh
        // platform.
        if (GameInit.Instance == null)
        {
            TestGame.Stop();
            // The GoogleAnalytics resource is registered before GameInit is added, so it exists
            // when GameInit is created.
            GameObject analytics = EngineLoop.NewPrefab("GoogleAnalytics");
            analytics.AddComponent<GoogleAnalyticsV4>();
            analytics.SetActive(false);
            EngineLoop.RegisterResource("GoogleAnalytics", analytics);
            new GameObject("GameInit").AddComponent<GameInit>();
            // GameInit must come up without an error, or every later test would run on a broken
            // instance.
            Assert.False(GameInit.Instance.InitializationError);
            // The platform was stopped to build GameInit, so it is started again here.
            TestGame.StartPlatform();
        }
        // Each test gets a fresh controller manager, so binds from earlier tests do not carry
        // over.
        GameControllerManager.Init();
    }

    private static void RemapKey(GameControllerBinds action, KeyCode key)
    {
        // The bind keeps the keyboard input type that matches the action. Only the key code
        // changes.
        action.SetBind(new GameControllerBind(Controller.Keyboard, GameControllerBind.GetKeyboardEquivalent(action.Type), (int)key));
    }

    [Fact]
    public void RemappedKeyIsSavedAndLoadedBackOnTheNextStart()
    {
        TestGame.StartPlatform();
        StorageManager.Instance.AskForStorageDevice(PlayerIndex.One, null);
        GameControllerManager session = new GameControllerManager();
        RemapKey(session.GetPlayerController(PlayerIndex.One).GetBinds(Compass), KeyCode.F10);
        session.Save(PlayerIndex.One);
        // Saving finishes over later frames, so the test steps until the file is in Steam remote
        // storage.
        TestGame.StepUntil(() => SteamRemoteStorage.FileExists(GameControllerManager.FileName));

        GameControllerBinds loaded = new GameControllerManager().GetPlayerController(PlayerIndex.One).GetBinds(Compass);
        // A freshly made manager still holds the default Q. The saved F10 arrives only after some
        // frames.
        Assert.Equal((long)KeyCode.Q, loaded.GetBindList(Controller.Keyboard)[0].Id);
        TestGame.StepUntil(() => loaded.GetBindList(Controller.Keyboard)[0].Id == (long)KeyCode.F10);
        Assert.Equal(GameControllerBind.InputCodeTypes.ButtonAction, loaded.GetBindList(Controller.Keyboard)[0].InputCodeType);
        // Only the keyboard bind was remapped. The XBox360 bind keeps its default Y.
        Assert.Equal((long)Buttons.Y, loaded.GetBindList(Controller.XBox360)[0].Id);
    }

    [Fact]
    public void ConflictCheckFindsOnlyTheSameInputOnTheSameDevice()
    {
        GameController player = new GameControllerManager().GetDefaultController();
        GameControllerBinds compass = player.GetBinds(Compass);
        GameControllerBinds interact = player.GetBinds(Interact);
        RemapKey(compass, KeyCode.E);
        GameControllerBind onE = compass.GetBindList(Controller.Keyboard)[0];
        // The same key on the same device conflicts. The same action's mouse bind does not.
        Assert.True(interact.GetBindList(Controller.Keyboard)[0].CheckConflict(onE));
        Assert.False(interact.GetBindList(Controller.Mouse)[0].CheckConflict(onE));
        RemapKey(compass, KeyCode.H);
        // Once compass moves off E, Interact's key no longer clashes with it.
        Assert.False(interact.GetBindList(Controller.Keyboard)[0].CheckConflict(compass.GetBindList(Controller.Keyboard)[0]));

        GameControllerBind stickUp = new GameControllerBind(Controller.XBox360, GameControllerBind.InputCodeTypes.StickDirectionAction, (int)Stick.Left, (int)StickDirection.Up);
        // Stick binds conflict only on the same stick and direction. Move's first XBox360 bind is
        // left stick up, and Aim's is not.
        Assert.True(player.GetBinds((int)CharacterInput.InputActions.Move).GetBindList(Controller.XBox360)[0].CheckConflict(stickUp));
        Assert.False(player.GetBinds((int)CharacterInput.InputActions.Aim).GetBindList(Controller.XBox360)[0].CheckConflict(stickUp));
    }

    [Fact]
    public void ActionTokensBecomeTheGlyphsOfTheirBinds()
    {
        StartGame();
        GameManager.SetMainPlayer(PlayerIndex.One);
        // GameControllerManager.Instance outlives tests, so its remaps are cleared before this one
        // remaps Z.
        GameControllerManager.Instance.ClearPlayerController(PlayerIndex.One);
        RemapKey(GameControllerManager.Instance.GetPlayerController(PlayerIndex.One).GetBinds(Compass), KeyCode.Z);
        // The texts are built from the binds, so they are refreshed after the remap.
        ControllerBindsText.Refresh();

        // Each action token becomes the glyph of its first bind. {ActionNone} has none and is left
        // as written.
        Assert.Equal("{Key_Z} compass, {Key_1} chat, {Mouse_Button1} use, {Key_WSAD} walk, {ActionNone} stays",
            ControllerBindsText.Get("{ActionCompass} compass, {ActionQuickChat1} chat, {ActionInteract} use, {ActionMove} walk, {ActionNone} stays"));
    }

    [Fact]
    public void DisabledInputGroupReadsNothingAndStaysDisabledWhenRebuilt()
    {
        StartGame();
        GameManager.SetSetup(new WhiteNoiseGameSetup(PlayerIndex.One));
        DummyGamepadManager.Init();
        Gamepad pad = new Gamepad(new GamepadIndex(1));
        GamepadManager.Instance.Pads.Add(pad);
        bool[] buttons = new bool[(int)Buttons.Count];
        buttons[(int)Buttons.A] = true;
        pad.SetState(true, buttons, Vector2.zero, Vector2.zero, 0f, 0f);

        CharacterInput input = new CharacterInput();
        // The group is disabled before it is rebuilt, to check that the rebuild keeps the flag.
        input.InputGroup.Enabled = false;
        input.ResetInputGroup();
        // Pad 1 holds A through this frame, yet the disabled group reports nothing.
        Frame();
        Assert.False(input.InputGroup.Enabled);
        Assert.False(input.InputGroup.GetButtonValue(Interact));
        Assert.False(input.Interact);

        input.InputGroup.Enabled = true;
        Frame();
        // Enabling alone is enough. The same held A now reads as Interact on the next frame.
        Assert.True(input.InputGroup.GetButtonValue(Interact));
        input.RemoveInputGroup();
    }

    /// <summary>
    /// The input part of a frame, as GameInit.Update does it.
    /// </summary>
    private static void Frame()
    {
        Gamepad.UpdateStatus();
        InputManager.Instance.Update();
    }
}
