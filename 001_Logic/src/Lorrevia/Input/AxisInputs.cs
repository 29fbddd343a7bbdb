// Makers' framework: inputs read as two axes (sticks, buttons as axes).
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// Base of the inputs read as two axes; one counts as held when pushed past half way.
    /// </summary>
    public abstract class Axis2Input : IInput
    {
        public InputType Type => InputType.Axis;

        public bool ButtonValue => Axis2Value.magnitude >= Gamepad.PressThreshold;

        public abstract Vector2 Axis2Value { get; }
    }

    /// <summary>
    /// A gamepad stick, or one axis of it (reported on x), with an optional dead zone. With several
    /// pads listened to, the one pushed furthest wins.
    /// </summary>
    public class GamepadAxis2Input : Axis2Input
    {
        readonly Stick stick;
        readonly Axis? axis;
        DeadZoneSetting deadZone;

        public GamepadAxis2Input(Stick stick)
        {
            this.stick = stick;
        }

        public GamepadAxis2Input(Stick stick, Axis axis)
        {
            this.stick = stick;
            this.axis = axis;
        }

        public void SetDeadZone(DeadZoneSetting deadZone) => this.deadZone = deadZone;

        public override Vector2 Axis2Value
        {
            get
            {
                Vector2 best = Vector2.zero;
                foreach (Gamepad pad in Gamepad.Pads(InputManager.PlayerIndices))
                {
                    Vector2 value = pad.StickValue(stick);
                    if (axis.HasValue)
                    {
                        value = new Vector2(axis.Value == Axis.Horizontal ? value.x : value.y, 0f);
                    }
                    if (deadZone != null)
                    {
                        value = deadZone.Apply(value);
                    }
                    if (value.sqrMagnitude > best.sqrMagnitude)
                    {
                        best = value;
                    }
                }
                return best;
            }
        }
    }

    /// <summary>
    /// Buttons (keys, mouse or pad buttons) read as axes: two give x (negative, positive), four
    /// give x and y (up, down, left, right).
    /// </summary>
    public class ButtonAxis2Input : Axis2Input
    {
        readonly IInput up, down, left, right;

        public ButtonAxis2Input(IInput negative, IInput positive)
        {
            left = negative;
            right = positive;
        }

        public ButtonAxis2Input(IInput up, IInput down, IInput left, IInput right)
        {
            this.up = up;
            this.down = down;
            this.left = left;
            this.right = right;
        }

        static float Read(IInput input) => input != null && input.ButtonValue ? 1f : 0f;

        public override Vector2 Axis2Value
        {
            get
            {
                Vector2 value = new Vector2(Read(right) - Read(left), Read(up) - Read(down));
                float magnitude = value.magnitude;
                return magnitude > 1f ? value / magnitude : value;
            }
        }
    }
}
