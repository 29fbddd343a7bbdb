// Makers' framework: one bind of an action on one device.
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace Lorrevia.Input.Controller
{
    /// <summary>
    /// One bind of an action on one Controller. A one-code bind keeps its code in Id; a two-code
    /// bind in IdDown and IdUp (negative then positive key, or stick then axis or direction); a
    /// four-code bind in IdUp, IdDown, IdLeft, IdRight. Unused codes are -1. Codes are KeyCodes on
    /// the keyboard, button numbers or a wheel direction on the mouse, Buttons, Trigger, Stick,
    /// Axis or StickDirection values on a gamepad.
    /// </summary>
    public class GameControllerBind
    {
        public enum InputCodeTypes
        {
            /// <summary>A button (key, mouse button, pad button) held.</summary>
            Button,
            /// <summary>A button used for a one-shot action.</summary>
            ButtonAction,
            /// <summary>Two buttons as one axis (negative, positive).</summary>
            ButtonAxis,
            /// <summary>Four buttons as two axes (up, down, left, right).</summary>
            ButtonBoth,
            Trigger,
            TriggerAction,
            /// <summary>A whole stick.</summary>
            Stick,
            /// <summary>One axis of a stick (stick, axis).</summary>
            StickAxis,
            /// <summary>A stick pushed one way (stick, direction), or the mouse wheel turned one way.</summary>
            StickDirection,
            StickDirectionAction
        }

        public GameControllerBind(Controller controller, InputCodeTypes inputCodeType, long id)
            : this(controller, inputCodeType, id, -1, -1, -1, -1)
        {
        }

        public GameControllerBind(Controller controller, InputCodeTypes inputCodeType, long idDown, long idUp)
            : this(controller, inputCodeType, -1, idDown, idUp, -1, -1)
        {
        }

        public GameControllerBind(Controller controller, InputCodeTypes inputCodeType, long idUp, long idDown, long idLeft, long idRight)
            : this(controller, inputCodeType, -1, idDown, idUp, idLeft, idRight)
        {
        }

        GameControllerBind(Controller controller, InputCodeTypes inputCodeType, long id, long idDown, long idUp, long idLeft, long idRight)
        {
            Controller = controller;
            InputCodeType = inputCodeType;
            Id = id;
            IdDown = idDown;
            IdUp = idUp;
            IdLeft = idLeft;
            IdRight = idRight;
        }

        public Controller Controller { get; private set; }
        public InputCodeTypes InputCodeType { get; private set; }
        public long Id { get; private set; }
        public long IdDown { get; private set; }
        public long IdUp { get; private set; }
        public long IdLeft { get; private set; }
        public long IdRight { get; private set; }

        /// <summary>
        /// The code type keys take for an action type: one key, two keys as an axis or four keys
        /// as a stick.
        /// </summary>
        public static InputCodeTypes GetKeyboardEquivalent(InputType type)
        {
            return type == InputType.Axis ? InputCodeTypes.ButtonAxis
                : type == InputType.StickAxis ? InputCodeTypes.ButtonBoth
                : type == InputType.DigitalAction ? InputCodeTypes.ButtonAction
                : InputCodeTypes.Button;
        }

        /// <summary>
        /// Mouse buttons bind as keys do.
        /// </summary>
        public static InputCodeTypes GetMouseEquivalent(InputType type) => GetKeyboardEquivalent(type);

        /// <summary>
        /// The mouse wheel binds as a direction, its Id being the wheel's sign.
        /// </summary>
        public static InputCodeTypes GetMouseWheelEquivalent(InputType type)
            => type == InputType.DigitalAction ? InputCodeTypes.StickDirectionAction : InputCodeTypes.StickDirection;

        /// <summary>
        /// Whether both binds use some same input of the same Controller (a key, a button, a trigger,
        /// a direction of a stick, a way of the wheel).
        /// </summary>
        public bool CheckConflict(GameControllerBind other)
        {
            if (other == null || other.Controller != Controller)
            {
                return false;
            }
            List<string> mine = Parts();
            return other.Parts().Exists(mine.Contains);
        }

        List<string> Parts()
        {
            List<string> parts = new List<string>();
            switch (InputCodeType)
            {
                case InputCodeTypes.Button:
                case InputCodeTypes.ButtonAction:
                case InputCodeTypes.ButtonAxis:
                case InputCodeTypes.ButtonBoth:
                    foreach (long code in new[] { Id, IdDown, IdUp, IdLeft, IdRight })
                    {
                        if (code != -1)
                        {
                            parts.Add("b" + code);
                        }
                    }
                    break;
                case InputCodeTypes.Trigger:
                case InputCodeTypes.TriggerAction:
                    if (Id == (long)Lorrevia.Input.Trigger.Trigger2_CrossTypeTrigger)
                    {
                        parts.Add("t" + (int)Lorrevia.Input.Trigger.Left);
                        parts.Add("t" + (int)Lorrevia.Input.Trigger.Right);
                    }
                    else
                    {
                        parts.Add("t" + Id);
                    }
                    break;
                case InputCodeTypes.Stick:
                    AddStickDirections(parts, Id, true, true);
                    break;
                case InputCodeTypes.StickAxis:
                    AddStickDirections(parts, IdDown, IdUp == (long)Axis.Horizontal, IdUp == (long)Axis.Vertical);
                    break;
                default:
                    parts.Add(Controller == Controller.Mouse ? "w" + System.Math.Sign(Id) : "s" + IdDown + "/" + (StickDirection)IdUp);
                    break;
            }
            return parts;
        }

        static void AddStickDirections(List<string> parts, long stick, bool horizontal, bool vertical)
        {
            foreach (StickDirection direction in new[] { StickDirection.Up, StickDirection.Down, StickDirection.Left, StickDirection.Right })
            {
                if (Gamepad.DirectionToAxis(direction) == Axis.Horizontal ? horizontal : vertical)
                {
                    parts.Add("s" + stick + "/" + direction);
                }
            }
        }

        IInput Button(long code)
        {
            if (code == -1)
            {
                return null;
            }
            switch (Controller)
            {
                case Controller.Keyboard:
                    return new KeyboardButtonInput((KeyCode)code);
                case Controller.Mouse:
                    return new MouseButtonInput((int)code);
                default:
                    return new GamepadButtonInput((Buttons)code);
            }
        }

        /// <summary>
        /// The input that reads this bind, or null when it is not set.
        /// </summary>
        internal IInput CreateInput()
        {
            switch (InputCodeType)
            {
                case InputCodeTypes.Button:
                case InputCodeTypes.ButtonAction:
                    return Button(Id);
                case InputCodeTypes.ButtonAxis:
                    return new ButtonAxis2Input(Button(IdDown), Button(IdUp));
                case InputCodeTypes.ButtonBoth:
                    return new ButtonAxis2Input(Button(IdUp), Button(IdDown), Button(IdLeft), Button(IdRight));
                case InputCodeTypes.Trigger:
                case InputCodeTypes.TriggerAction:
                    return new GamepadTrigger2ButtonInput((Trigger)Id);
                case InputCodeTypes.Stick:
                    return new GamepadAxis2Input((Stick)Id);
                case InputCodeTypes.StickAxis:
                    return new GamepadAxis2Input((Stick)IdDown, (Axis)IdUp);
                default:
                    if (Controller == Controller.Mouse)
                    {
                        return Id == 0 ? null : new MouseWheelInput((int)Id);
                    }
                    return new GamepadStickDirectionInput((Stick)IdDown, (StickDirection)IdUp);
            }
        }

        static readonly string[] CodeNames = { "id", "down", "up", "left", "right" };

        internal XElement ToXml()
        {
            XElement element = new XElement("Bind", new XAttribute("type", InputCodeType));
            long[] codes = { Id, IdDown, IdUp, IdLeft, IdRight };
            for (int i = 0; i < codes.Length; ++i)
            {
                if (codes[i] != -1)
                {
                    element.SetAttributeValue(CodeNames[i], codes[i].ToString(CultureInfo.InvariantCulture));
                }
            }
            return element;
        }

        /// <summary>
        /// Reads a bind written by ToXml; throws on a malformed one.
        /// </summary>
        internal static GameControllerBind FromXml(Controller controller, XElement element)
        {
            long[] codes = new long[CodeNames.Length];
            for (int i = 0; i < codes.Length; ++i)
            {
                XAttribute attribute = element.Attribute(CodeNames[i]);
                codes[i] = attribute == null ? -1 : long.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }
            InputCodeTypes type = (InputCodeTypes)System.Enum.Parse(typeof(InputCodeTypes), (string)element.Attribute("type"));
            return new GameControllerBind(controller, type, codes[0], codes[1], codes[2], codes[3], codes[4]);
        }
    }
}
