// Makers' framework: the input interface and the per-frame input states.
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// One physical input (a key, a button, a stick...) read once per frame by its group.
    /// </summary>
    public interface IInput
    {
        /// <summary>
        /// Button or Axis: the kind of list the input fits when added to a list not created yet.
        /// </summary>
        InputType Type { get; }

        /// <summary>
        /// Whether the input is held now; an axis counts as held past half way.
        /// </summary>
        bool ButtonValue { get; }

        /// <summary>
        /// The input's value as two axes; a button reads as zero.
        /// </summary>
        Vector2 Axis2Value { get; }
    }

    /// <summary>
    /// The state of one input list of a group for the current frame.
    /// </summary>
    public abstract class InputState { }

    /// <summary>
    /// A button list: held (Value), went down this frame (Pressed), went up this frame (Released).
    /// </summary>
    public class ButtonInputState : InputState
    {
        public bool? Value { get; internal set; } = false;
        public bool Pressed { get; internal set; }
        public bool Released { get; internal set; }
    }

    /// <summary>
    /// An axis list: the summed value of its inputs, at most 1 long.
    /// </summary>
    public class Axis2InputState : InputState
    {
        public Vector2 Value { get; internal set; }
    }
}
