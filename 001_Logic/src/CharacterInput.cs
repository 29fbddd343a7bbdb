/*
 * Maps a player's controller bindings onto an input group keyed by InputActions values and exposes
 * each action as a property. The constructor builds the group. CreateInputGroup can run again to
 * rebuild it from the current binds, replacing the old group while keeping its enabled state. The
 * properties read the group directly, so they need a group to exist, and one is created only while
 * InputManager.Instance is set.
 */
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using System.Collections.Generic;
using UnityEngine;

public class CharacterInput
{
    /// <summary>
    /// Each member's integer value is the id of its input list and must match the Id of the
    /// controller binds. Count comes last.
    /// </summary>
    public enum InputActions
    {
        Move,
        Aim,
        Sprint,
        Interact,
        Compass,
        Flashlight,
        Shout,
        Flare,
        Teleport,
        MonsterPower1,
        MonsterPower2,
        MonsterPower3,
        MonsterPower4,
        QuickChat1,
        QuickChat2,
        QuickChat3,
        QuickChat4,
        TextChat,
        VoiceChat,
        ShowPlayers,
        ConsumibleItem,
        ContextualChat,
        Pause,
        Count
    }

    protected InputGroup inputGroup;

    public CharacterInput()
    {
        CreateInputGroup();
    }

    public InputGroup InputGroup
    {
        get { return inputGroup; }
    }

    public void CreateInputGroup()
    {
        // Without an InputManager nothing happens, and inputGroup stays as it was, which is null
        // on first construction.
        if (InputManager.Instance != null)
        {
            // A first group starts enabled; a rebuilt group copies the old group's flag.
            bool wasEnabled = true;
            if (inputGroup != null)
            {
                wasEnabled = inputGroup.Enabled;
                // The old group is removed before the new one is created and added, so only the
                // new group stays registered with the manager.
                InputManager.Instance.RemoveGroup(inputGroup);
            }

            inputGroup = InputManager.Instance.CreateInputGroup();

            // The lists and binds are set up before the group is registered, so it is complete
            // when added.
            SetupInputGroup();

            InputManager.Instance.AddInputGroup(inputGroup);
            inputGroup.Enabled = wasEnabled;
        }
    }

    protected void SetupInputGroup()
    {
        // Each action id gets a list typed as an axis or a button; inputs added later attach to
        // these lists by id.
        inputGroup.CreateInputList((int) InputActions.Move, InputType.Axis);
        inputGroup.CreateInputList((int) InputActions.Aim, InputType.Axis);
        inputGroup.CreateInputList((int) InputActions.Sprint, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.Interact, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.Compass, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.Flashlight, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.Shout, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.Flare, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.Teleport, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.MonsterPower1, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.MonsterPower2, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.MonsterPower3, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.MonsterPower4, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.QuickChat1, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.QuickChat2, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.QuickChat3, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.QuickChat4, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.TextChat, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.ShowPlayers, InputType.Button);
        inputGroup.CreateInputList((int) InputActions.ConsumibleItem, InputType.Button);
        inputGroup.CreateInputList((int)InputActions.Pause, InputType.Button);

        WhiteNoiseGameSetup setup = GameManager.CurrentSetup as WhiteNoiseGameSetup;
        // Binds come from the controller for the player index in the current game setup.
        GameController playerController = GameControllerManager.Instance.GetPlayerController(setup.PlayerIndex);

        List<GameControllerBinds> binds = playerController.GetBindList();
        foreach (GameControllerBinds bind in binds)
        {
            List<IInput> inputs = bind.GetInputs();
            foreach (IInput input in inputs)
            {
                // bind.Id is used as the action id, so bind ids must follow the InputActions
                // values.
                inputGroup.AddInput(bind.Id, input);

                GamepadAxis2Input g2a = input as GamepadAxis2Input;
                if (g2a != null)
                {
                    // Every two-axis gamepad input gets the same circular dead zone.
                    g2a.SetDeadZone(new DeadZoneSetting(DeadZoneTypes.Circular, 0.3f, 0.15f));
                }
            }
        }
        // Pause also always responds to the gamepad Start button and Escape, on top of any bound
        // inputs.
        inputGroup.AddInput((int)InputActions.Pause, new GamepadButtonInput(Buttons.Start));
        inputGroup.AddInput((int)InputActions.Pause, new KeyboardButtonInput(KeyCode.Escape));

        // Refreshed after all binds are in place.
        ControllerBindsText.Refresh();
    }

    public void ResetInputGroup()
    {
        // Rebuilds the group from the current controller binds, the same as CreateInputGroup.
        CreateInputGroup();
    }

    public void RemoveInputGroup()
    {
        if (InputManager.Instance != null)
        {
            if (inputGroup != null)
            {
                // The field still refers to the removed group afterward.
                InputManager.Instance.RemoveGroup(inputGroup);
            }
        }
    }

    public Vector2 Movement
    {
        get { return inputGroup.GetAxis2Value((int) InputActions.Move); }
    }

    public Vector2 Aim
    {
        get { return inputGroup.GetAxis2Value((int)InputActions.Aim); }
    }

    public bool Sprint
    {
        // Sprint reads the held state, while the other buttons use IsPressed.
        get { return inputGroup.GetButtonValue((int) InputActions.Sprint); }
    }

    public bool Interact
    {
        get { return inputGroup.IsPressed((int) InputActions.Interact); }
    }

    public bool Teleport
    {
        get { return inputGroup.IsPressed((int) InputActions.Teleport); }
    }

    public bool CancelAction
    {
        // Reads the Interact action, not a separate cancel action.
        get { return inputGroup.IsPressed((int)InputActions.Interact); }
    }

    public bool MonsterPower(out MonsterPowerIndices powerIndex)
    {
        // The four power actions are consecutive enum members, so MonsterPower1 + i addresses each
        // one, and the first one pressed wins. For example, pressing MonsterPower3 gives i = 2.
        for (int i = 0; i < 4; ++i)
        {
            int powerInputIndex = (int) InputActions.MonsterPower1 + i;
            if (inputGroup.IsPressed(powerInputIndex))
            {
                powerIndex = (MonsterPowerIndices) i;
                return true;
            }
        }

        // With nothing pressed, the out value is One and the result is false.
        powerIndex = MonsterPowerIndices.One;
        return false;
    }

    public bool Compass
    {
        get { return inputGroup.IsPressed((int) InputActions.Compass); }
    }

    public bool FlashlightSwitch
    {
        get { return inputGroup.IsPressed((int) InputActions.Flashlight); }
    }

    public ButtonInputState Flare
    {
        // The state is cast with as, so the result is null if the stored state is not a
        // ButtonInputState.
        get { return inputGroup.GetInputState((int) InputActions.Flare) as ButtonInputState; }
    }

    public bool Shout
    {
        get { return inputGroup.IsPressed((int) InputActions.Shout); }
    }

    public ButtonInputState ConsumibleItem
    {
        get { return inputGroup.GetInputState((int) InputActions.ConsumibleItem) as ButtonInputState; }
    }
}
