// Makers' framework: the input manager, its menu group and menu queries.
using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// Updates the registered input groups once a frame (GameInit calls Update) and owns the menu
    /// group with its queries. Gamepad inputs read the pads listed in PlayerIndices.
    /// </summary>
    public class InputManager
    {
        /// <summary>
        /// Ids of the menu group's lists.
        /// </summary>
        public enum MenuInputCodes
        {
            Select,
            Back,
            Up,
            Down,
            Left,
            Right,
            PrevPage,
            NextPage,
            First,
            Last,
            Move,
            Look
        }

        /// <summary>
        /// Seconds a held direction waits before repeating, and between repeats.
        /// </summary>
        const float RepeatDelay = 0.4f;
        const float RepeatInterval = 0.1f;

        static readonly MenuInputCodes[] RepeatCodes =
        {
            MenuInputCodes.Up, MenuInputCodes.Down, MenuInputCodes.Left, MenuInputCodes.Right,
            MenuInputCodes.PrevPage, MenuInputCodes.NextPage
        };

        static InputManager instance;
        static readonly List<GamepadIndex> playerIndices = new List<GamepadIndex> { GamepadIndex.Any };

        readonly List<InputGroup> groups = new List<InputGroup>();
        readonly InputGroup menuGroup;
        readonly Dictionary<MenuInputCodes, float> nextRepeat = new Dictionary<MenuInputCodes, float>();
        readonly HashSet<MenuInputCodes> repeating = new HashSet<MenuInputCodes>();

        InputManager()
        {
            Enabled = true;
            menuGroup = CreateMenuGroup();
            AddInputGroup(menuGroup);
        }

        /// <summary>
        /// The one input manager, made on first use.
        /// </summary>
        public static InputManager Instance => instance ?? (instance = new InputManager());

        /// <summary>
        /// While false (the window lost focus, the overlay is shown) every group reads nothing.
        /// </summary>
        public bool Enabled { get; set; }

        public InputGroup MenuGroup => menuGroup;

        /// <summary>
        /// The gamepads whose input the groups read; Any reads them all.
        /// </summary>
        public static List<GamepadIndex> PlayerIndices => playerIndices;

        public static void SetIndices(List<GamepadIndex> indices)
        {
            playerIndices.Clear();
            playerIndices.AddRange(indices);
        }

        /// <summary>
        /// Back to the default: every pad is read.
        /// </summary>
        public static void ClearIndices()
        {
            playerIndices.Clear();
            playerIndices.Add(GamepadIndex.Any);
        }

        /// <summary>
        /// A new group, not updated until added with AddInputGroup.
        /// </summary>
        public InputGroup CreateInputGroup() => new InputGroup();

        public void AddInputGroup(InputGroup group)
        {
            if (!groups.Contains(group))
            {
                groups.Add(group);
            }
        }

        public void RemoveGroup(InputGroup group)
        {
            groups.Remove(group);
        }

        public void Update()
        {
            foreach (InputGroup group in groups.ToArray())
            {
                group.Update(Enabled && group.Enabled);
            }

            float now = Time.realtimeSinceStartup;
            repeating.Clear();
            foreach (MenuInputCodes code in RepeatCodes)
            {
                if (menuGroup.IsPressed((int)code))
                {
                    repeating.Add(code);
                    nextRepeat[code] = now + RepeatDelay;
                }
                else if (!menuGroup.GetButtonValue((int)code))
                {
                    nextRepeat.Remove(code);
                }
                else if (nextRepeat.TryGetValue(code, out float next) && now >= next)
                {
                    repeating.Add(code);
                    nextRepeat[code] = now + RepeatInterval;
                }
            }
        }

        InputGroup CreateMenuGroup()
        {
            InputGroup group = CreateInputGroup();
            AddMenuButton(group, MenuInputCodes.Select, Buttons.A, KeyCode.Return, KeyCode.Space);
            AddMenuButton(group, MenuInputCodes.Back, Buttons.B, KeyCode.Escape);
            AddMenuButton(group, MenuInputCodes.Up, Buttons.DPadUp, KeyCode.UpArrow);
            AddMenuButton(group, MenuInputCodes.Down, Buttons.DPadDown, KeyCode.DownArrow);
            AddMenuButton(group, MenuInputCodes.Left, Buttons.DPadLeft, KeyCode.LeftArrow);
            AddMenuButton(group, MenuInputCodes.Right, Buttons.DPadRight, KeyCode.RightArrow);
            AddMenuButton(group, MenuInputCodes.PrevPage, Buttons.LeftShoulder, KeyCode.PageUp);
            AddMenuButton(group, MenuInputCodes.NextPage, Buttons.RightShoulder, KeyCode.PageDown);
            AddMenuButton(group, MenuInputCodes.First, null, KeyCode.Home);
            AddMenuButton(group, MenuInputCodes.Last, null, KeyCode.End);
            group.AddInput((int)MenuInputCodes.Up, new GamepadStickDirectionInput(Stick.Left, StickDirection.Up));
            group.AddInput((int)MenuInputCodes.Down, new GamepadStickDirectionInput(Stick.Left, StickDirection.Down));
            group.AddInput((int)MenuInputCodes.Left, new GamepadStickDirectionInput(Stick.Left, StickDirection.Left));
            group.AddInput((int)MenuInputCodes.Right, new GamepadStickDirectionInput(Stick.Left, StickDirection.Right));
            group.AddInput((int)MenuInputCodes.First, new GamepadTrigger2ButtonInput(Trigger.Left));
            group.AddInput((int)MenuInputCodes.Last, new GamepadTrigger2ButtonInput(Trigger.Right));

            DeadZoneSetting deadZone = new DeadZoneSetting(DeadZoneTypes.Circular, 0.3f, 0.15f);
            GamepadAxis2Input move = new GamepadAxis2Input(Stick.Left);
            GamepadAxis2Input look = new GamepadAxis2Input(Stick.Right);
            move.SetDeadZone(deadZone);
            look.SetDeadZone(deadZone);
            group.CreateInputList((int)MenuInputCodes.Move, InputType.Axis);
            group.CreateInputList((int)MenuInputCodes.Look, InputType.Axis);
            group.AddInput((int)MenuInputCodes.Move, move);
            group.AddInput((int)MenuInputCodes.Look, look);
            return group;
        }

        static void AddMenuButton(InputGroup group, MenuInputCodes code, Buttons? button, params KeyCode[] keys)
        {
            group.CreateInputList((int)code, InputType.Button);
            if (button.HasValue)
            {
                group.AddInput((int)code, new GamepadButtonInput(button.Value));
            }
            foreach (KeyCode key in keys)
            {
                group.AddInput((int)code, new KeyboardButtonInput(key));
            }
        }

        static bool Repeat(MenuInputCodes code) => Instance.repeating.Contains(code);

        static bool MenuPressed(MenuInputCodes code) => Instance.menuGroup.IsPressed((int)code);

        /// <summary>
        /// The menu directions and pages: pressed, or held long enough to repeat, this frame.
        /// </summary>
        public static bool MenuUpRepeat() => Repeat(MenuInputCodes.Up);

        public static bool MenuDownRepeat() => Repeat(MenuInputCodes.Down);

        public static bool MenuLeftRepeat() => Repeat(MenuInputCodes.Left);

        public static bool MenuRightRepeat() => Repeat(MenuInputCodes.Right);

        public static bool MenuPrevPageRepeat() => Repeat(MenuInputCodes.PrevPage);

        public static bool MenuNextPageRepeat() => Repeat(MenuInputCodes.NextPage);

        public static bool MenuGoToFirst() => MenuPressed(MenuInputCodes.First);

        public static bool MenuGoToLast() => MenuPressed(MenuInputCodes.Last);

        /// <summary>
        /// Select was pressed this frame.
        /// </summary>
        public static bool MenuInteract() => MenuPressed(MenuInputCodes.Select);

        /// <summary>
        /// Select was pressed this frame; gives the pad that pressed it, or KeyboardMouse when a key
        /// did.
        /// </summary>
        public static bool MenuInteract(out GamepadIndex gamepad)
        {
            if (!MenuInteract())
            {
                gamepad = GamepadIndex.None;
                return false;
            }
            if (!Gamepad.ButtonPressed(playerIndices, Buttons.A, out gamepad))
            {
                gamepad = GamepadIndex.KeyboardMouse;
            }
            return true;
        }
    }
}
