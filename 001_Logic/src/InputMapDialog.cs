using System;
using System.Collections.Generic;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using UnityEngine;

/// <summary>
/// The rebind dialog of the input settings: waits for the inputs a bind of its type needs on its
/// controller (one for a button, two for an axis, four for a stick from buttons), reports them
/// through the matching event and closes. Escape cancels; on a gamepad B reports an invalid input.
/// </summary>
public class InputMapDialog : MonoBehaviour
{
    public event Action<InputMapDialog> OnCancel;
    public event Action<InputMapDialog, bool, List<KeyCode>> OnKeyboardInteraction;
    public event Action<InputMapDialog, bool, List<Buttons>, List<Trigger>, List<Stick>, List<StickDirection>> OnGamepadInteraction;
    public event Action<InputMapDialog, bool, List<int>, int> OnMouseInteraction;

    /// <summary>Mouse buttons read, as Input.GetMouseButton numbers them.</summary>
    public const int MouseButtonCount = 7;

    private readonly List<KeyCode> keys = new List<KeyCode>();
    private readonly List<int> mouseButtons = new List<int>();
    private readonly List<Buttons> buttons = new List<Buttons>();
    private readonly List<Trigger> triggers = new List<Trigger>();
    private readonly List<Stick> sticks = new List<Stick>();
    private readonly List<StickDirection> directions = new List<StickDirection>();

    // Whether each trigger and stick was pushed last frame, so only new pushes count.
    private readonly bool[] triggerWasDown = new bool[2];
    private readonly bool[] stickWasPushed = new bool[2];

    private int initFrame = -1;
    private bool done = true;

    public Controller Controller { get; private set; }

    public GameControllerBinds Binds { get; private set; }

    /// <summary>Starts waiting for the inputs of the bind on the controller.</summary>
    public void Init(Controller controller, GameControllerBinds binds)
    {
        Controller = controller;
        Binds = binds;

        keys.Clear();
        mouseButtons.Clear();
        buttons.Clear();
        triggers.Clear();
        sticks.Clear();
        directions.Clear();

        // What is held when the dialog opens only counts once released and pushed again.
        ReadGamepad(false);

        initFrame = Time.frameCount;
        done = false;
    }

    /// <summary>Inputs of one kind a complete bind needs: 2 for an axis, 4 for a stick, else 1.</summary>
    private int InputsNeeded
    {
        get
        {
            switch (Binds.Type)
            {
                case InputType.Axis:
                    return 2;
                case InputType.StickAxis:
                    return 4;
                default:
                    return 1;
            }
        }
    }

    private void Update()
    {
        if (done || Binds == null || Time.frameCount == initFrame)
        {
            return;
        }

        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            Finish();
            if (OnCancel != null)
            {
                OnCancel(this);
            }
            return;
        }

        switch (Controller)
        {
            case Controller.Keyboard:
                UpdateKeyboard();
                break;
            case Controller.Mouse:
                UpdateMouse();
                break;
            default:
                UpdateGamepad();
                break;
        }
    }

    private void UpdateKeyboard()
    {
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
        {
            if (key == KeyCode.None || key >= KeyCode.Mouse0 || keys.Contains(key))
            {
                continue;
            }
            if (UnityEngine.Input.GetKeyDown(key))
            {
                keys.Add(key);
                if (keys.Count >= InputsNeeded)
                {
                    Finish();
                    if (OnKeyboardInteraction != null)
                    {
                        OnKeyboardInteraction(this, true, keys);
                    }
                    return;
                }
            }
        }
    }

    private void UpdateMouse()
    {
        // The wheel binds only a button-like action, turned one way.
        if (Binds.Type == InputType.Digital || Binds.Type == InputType.DigitalAction)
        {
            float wheel = UnityEngine.Input.GetAxisRaw("Mouse ScrollWheel");
            if (wheel != 0f)
            {
                Finish();
                if (OnMouseInteraction != null)
                {
                    OnMouseInteraction(this, true, mouseButtons, wheel > 0f ? 1 : -1);
                }
                return;
            }
        }

        for (int i = 0; i < MouseButtonCount; ++i)
        {
            if (mouseButtons.Contains(i) || !UnityEngine.Input.GetMouseButtonDown(i))
            {
                continue;
            }
            mouseButtons.Add(i);
            if (mouseButtons.Count >= InputsNeeded)
            {
                Finish();
                if (OnMouseInteraction != null)
                {
                    OnMouseInteraction(this, true, mouseButtons, 0);
                }
                return;
            }
        }
    }

    private void UpdateGamepad()
    {
        List<Gamepad> pads = Gamepad.Pads(InputManager.PlayerIndices);

        // B backs out of the dialog on a pad, as it does on the menus.
        if (pads.Exists(p => p.IsPressed(Buttons.B)))
        {
            Finish();
            ReportGamepad(false);
            return;
        }

        foreach (Gamepad pad in pads)
        {
            for (int i = 0; i < (int)Buttons.Count; ++i)
            {
                Buttons button = (Buttons)i;
                if (button != Buttons.B && pad.IsPressed(button) && !buttons.Contains(button))
                {
                    buttons.Add(button);
                }
            }
        }
        ReadGamepad(true);

        bool complete;
        switch (Binds.Type)
        {
            case InputType.Axis:
                // One stick direction gives its axis; else two buttons.
                complete = sticks.Count > 0 || buttons.Count >= 2;
                break;
            case InputType.StickAxis:
                // A whole stick; else four buttons.
                complete = sticks.Count > 0 || buttons.Count >= 4;
                break;
            default:
                complete = buttons.Count > 0 || triggers.Count > 0 || sticks.Count > 0;
                break;
        }

        if (complete)
        {
            Finish();
            ReportGamepad(true);
        }
    }

    /// <summary>
    /// Reads the triggers and sticks of the player's pads; with record, keeps those pushed past
    /// the press threshold since the last frame (a stick with its main direction).
    /// </summary>
    private void ReadGamepad(bool record)
    {
        List<Gamepad> pads = Gamepad.Pads(InputManager.PlayerIndices);

        for (int t = 0; t < triggerWasDown.Length; ++t)
        {
            Trigger trigger = (Trigger)t;
            bool down = pads.Exists(p => p.TriggerValue(trigger) >= Gamepad.PressThreshold);
            if (record && down && !triggerWasDown[t] && Binds.Type != InputType.Axis && Binds.Type != InputType.StickAxis && !triggers.Contains(trigger))
            {
                triggers.Add(trigger);
            }
            triggerWasDown[t] = down;
        }

        for (int s = 0; s < stickWasPushed.Length; ++s)
        {
            Stick stick = (Stick)s;
            Vector2 value = Vector2.zero;
            foreach (Gamepad pad in pads)
            {
                Vector2 v = pad.StickValue(stick);
                if (v.sqrMagnitude > value.sqrMagnitude)
                {
                    value = v;
                }
            }

            bool pushed = Mathf.Abs(value.x) >= Gamepad.PressThreshold || Mathf.Abs(value.y) >= Gamepad.PressThreshold;
            if (record && pushed && !stickWasPushed[s] && !sticks.Contains(stick))
            {
                StickDirection direction = Mathf.Abs(value.x) > Mathf.Abs(value.y)
                    ? (value.x > 0f ? StickDirection.Right : StickDirection.Left)
                    : (value.y > 0f ? StickDirection.Up : StickDirection.Down);
                sticks.Add(stick);
                directions.Add(direction);
            }
            stickWasPushed[s] = pushed;
        }
    }

    private void ReportGamepad(bool valid)
    {
        if (OnGamepadInteraction != null)
        {
            OnGamepadInteraction(this, valid, buttons, triggers, sticks, directions);
        }
    }

    /// <summary>Stops listening and closes the dialog; the event follows.</summary>
    private void Finish()
    {
        done = true;
        if (PanelManager.Instance != null)
        {
            PanelManager.Instance.Pop(true);
        }
    }
}
