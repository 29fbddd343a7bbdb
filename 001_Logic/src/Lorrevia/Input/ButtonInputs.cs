// Makers' framework: inputs read as buttons (keys, mouse, pad buttons, triggers, stick directions).
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// Base of the inputs that are held or not.
    /// </summary>
    public abstract class ButtonInput : IInput
    {
        public InputType Type => InputType.Button;

        public abstract bool ButtonValue { get; }

        public Vector2 Axis2Value => Vector2.zero;
    }

    /// <summary>
    /// A keyboard key.
    /// </summary>
    public class KeyboardButtonInput : ButtonInput
    {
        readonly KeyCode key;

        public KeyboardButtonInput(KeyCode key)
        {
            this.key = key;
        }

        public override bool ButtonValue => UnityEngine.Input.GetKey(key);
    }

    /// <summary>
    /// A mouse button, 0 being the left one.
    /// </summary>
    public class MouseButtonInput : ButtonInput
    {
        readonly int button;

        public MouseButtonInput(int button)
        {
            this.button = button;
        }

        public override bool ButtonValue => UnityEngine.Input.GetMouseButton(button);
    }

    /// <summary>
    /// The mouse wheel turned one way: up for a positive direction, down for a negative one.
    /// </summary>
    public class MouseWheelInput : ButtonInput
    {
        readonly int direction;

        public MouseWheelInput(int direction)
        {
            this.direction = direction;
        }

        public override bool ButtonValue => UnityEngine.Input.GetAxisRaw("Mouse ScrollWheel") * direction > 0f;
    }

    /// <summary>
    /// A gamepad button on any of the pads InputManager listens to.
    /// </summary>
    public class GamepadButtonInput : ButtonInput
    {
        readonly Buttons button;

        public GamepadButtonInput(Buttons button)
        {
            this.button = button;
        }

        public override bool ButtonValue => Gamepad.ButtonStatus(InputManager.PlayerIndices, button);
    }

    /// <summary>
    /// A gamepad trigger read as a button: held past half way.
    /// </summary>
    public class GamepadTrigger2ButtonInput : ButtonInput
    {
        readonly Trigger trigger;

        public GamepadTrigger2ButtonInput(Trigger trigger)
        {
            this.trigger = trigger;
        }

        public override bool ButtonValue
        {
            get { return Gamepad.Pads(InputManager.PlayerIndices).Exists(p => p.TriggerValue(trigger) >= Gamepad.PressThreshold); }
        }
    }

    /// <summary>
    /// A stick pushed past half way in one direction (up is positive y), read as a button.
    /// </summary>
    public class GamepadStickDirectionInput : ButtonInput
    {
        readonly Stick stick;
        readonly StickDirection direction;

        public GamepadStickDirectionInput(Stick stick, StickDirection direction)
        {
            this.stick = stick;
            this.direction = direction;
        }

        public override bool ButtonValue
        {
            get { return Gamepad.Pads(InputManager.PlayerIndices).Exists(p => IsPushed(p.StickValue(stick))); }
        }

        bool IsPushed(Vector2 value)
        {
            float along = Gamepad.DirectionToAxis(direction) == Axis.Horizontal ? value.x : value.y;
            return (direction == StickDirection.Up || direction == StickDirection.Right ? along : -along) >= Gamepad.PressThreshold;
        }
    }
}
