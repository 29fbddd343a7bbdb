// Makers' framework: groups of input lists by action id.
using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// A set of input lists by id (an action or menu code), each with any number of inputs that
    /// count together. InputManager updates the registered groups once a frame; a disabled group
    /// (or a disabled manager) reads as nothing held, and holding on while re-enabled gives no
    /// press.
    /// </summary>
    public class InputGroup
    {
        class InputList
        {
            public InputType Type;
            public readonly List<IInput> Inputs = new List<IInput>();
            public InputState State;
            public bool LastHeld;

            public bool IsAxis
            {
                get { return Type == InputType.Axis || Type == InputType.StickAxis; }
            }
        }

        readonly Dictionary<int, InputList> lists = new Dictionary<int, InputList>();

        internal InputGroup()
        {
            Enabled = true;
        }

        public bool Enabled { get; set; }

        /// <summary>
        /// Creates (or resets to the type) the list of an id; its inputs are kept.
        /// </summary>
        public void CreateInputList(int id, InputType type)
        {
            InputList list;
            if (!lists.TryGetValue(id, out list))
            {
                list = new InputList();
                lists.Add(id, list);
            }
            list.Type = type;
            list.State = list.IsAxis ? (InputState)new Axis2InputState() : new ButtonInputState();
        }

        /// <summary>
        /// Adds an input to an id's list, creating the list with the input's type if needed.
        /// </summary>
        public void AddInput(int id, IInput input)
        {
            if (!lists.ContainsKey(id))
            {
                CreateInputList(id, input.Type);
            }
            lists[id].Inputs.Add(input);
        }

        internal void Update(bool active)
        {
            foreach (InputList list in lists.Values)
            {
                Vector2 axis = Vector2.zero;
                bool held = false;
                foreach (IInput input in list.Inputs)
                {
                    if (list.IsAxis)
                    {
                        axis += input.Axis2Value;
                    }
                    else
                    {
                        held |= input.ButtonValue;
                    }
                }

                Axis2InputState axisState = list.State as Axis2InputState;
                if (axisState != null)
                {
                    float magnitude = axis.magnitude;
                    axisState.Value = !active ? Vector2.zero : (magnitude > 1f ? axis / magnitude : axis);
                    continue;
                }

                ButtonInputState buttonState = (ButtonInputState)list.State;
                buttonState.Value = active && held;
                buttonState.Pressed = active && held && !list.LastHeld;
                buttonState.Released = active && !held && list.LastHeld;
                list.LastHeld = held;
            }
        }

        /// <summary>
        /// The state of an id's list this frame, or null if the group has no such list.
        /// </summary>
        public InputState GetInputState(int id)
        {
            InputList list;
            return lists.TryGetValue(id, out list) ? list.State : null;
        }

        ButtonInputState Button(int id)
        {
            return GetInputState(id) as ButtonInputState;
        }

        /// <summary>
        /// Whether the id's inputs went down this frame.
        /// </summary>
        public bool IsPressed(int id)
        {
            ButtonInputState state = Button(id);
            return state != null && state.Pressed;
        }

        /// <summary>
        /// Whether the id's inputs went up this frame.
        /// </summary>
        public bool IsReleased(int id)
        {
            ButtonInputState state = Button(id);
            return state != null && state.Released;
        }

        /// <summary>
        /// Whether the id's inputs are held; an axis list counts as held past half way.
        /// </summary>
        public bool GetButtonValue(int id)
        {
            InputState state = GetInputState(id);
            Axis2InputState axis = state as Axis2InputState;
            if (axis != null)
            {
                return axis.Value.magnitude >= Gamepad.PressThreshold;
            }
            return state != null && ((ButtonInputState)state).Value == true;
        }

        /// <summary>
        /// The id's axes; zero for a button list or a missing one.
        /// </summary>
        public Vector2 GetAxis2Value(int id)
        {
            Axis2InputState state = GetInputState(id) as Axis2InputState;
            return state != null ? state.Value : Vector2.zero;
        }
    }
}
