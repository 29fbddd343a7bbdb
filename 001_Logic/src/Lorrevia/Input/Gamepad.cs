// Makers' framework: gamepad state, vibration and the gamepad queries.
using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// One gamepad's state as polled by the GamepadManager this frame and the last, plus the static
    /// queries over lists of gamepad indices. Any reads every pad; None and KeyboardMouse read none
    /// and, being no device, never disconnect.
    /// </summary>
    public class Gamepad
    {
        /// <summary>
        /// How far a trigger or stick must be pushed to count as a held button.
        /// </summary>
        public const float PressThreshold = 0.5f;

        static readonly Dictionary<GamepadIndex, Gamepad> others = new Dictionary<GamepadIndex, Gamepad>();
        static bool vibrationEnabled = true;

        readonly bool[] buttons = new bool[(int)Buttons.Count];
        readonly bool[] lastButtons = new bool[(int)Buttons.Count];
        Vector2 leftStick, rightStick;
        float leftTrigger, rightTrigger, vibrationEnd;

        public Gamepad(GamepadIndex index)
        {
            Index = index;
        }

        public GamepadIndex Index { get; private set; }

        public bool Connected { get; private set; }

        public float LeftMotor { get; private set; }

        public float RightMotor { get; private set; }

        /// <summary>
        /// Rumble is switched off while false; the options menu and the game config set it.
        /// </summary>
        public static bool VibrationEnabled
        {
            get { return vibrationEnabled; }
            set
            {
                vibrationEnabled = value;
                if (!value)
                {
                    AllPads.ForEach(p => p.SetMotors(0f, 0f, 0f));
                }
            }
        }

        /// <summary>
        /// Sets what the device reads now; the GamepadManager calls it while polling.
        /// </summary>
        public void SetState(bool connected, bool[] buttonsDown, Vector2 left, Vector2 right, float leftTriggerValue, float rightTriggerValue)
        {
            Connected = connected;
            for (int i = 0; i < buttons.Length; ++i)
            {
                buttons[i] = connected && buttonsDown != null && i < buttonsDown.Length && buttonsDown[i];
            }
            leftStick = connected ? left : Vector2.zero;
            rightStick = connected ? right : Vector2.zero;
            leftTrigger = connected ? leftTriggerValue : 0f;
            rightTrigger = connected ? rightTriggerValue : 0f;
        }

        public bool IsDown(Buttons button) => buttons[(int)button];

        public bool IsPressed(Buttons button) => buttons[(int)button] && !lastButtons[(int)button];

        public bool IsReleased(Buttons button) => !buttons[(int)button] && lastButtons[(int)button];

        public Vector2 StickValue(Stick stick) => stick == Stick.Left ? leftStick : rightStick;

        public float TriggerValue(Trigger trigger)
        {
            return trigger == Trigger.Left ? leftTrigger : trigger == Trigger.Right ? rightTrigger : Mathf.Max(leftTrigger, rightTrigger);
        }

        void SetMotors(float left, float right, float until)
        {
            LeftMotor = left;
            RightMotor = right;
            vibrationEnd = until;
            GamepadManager.Instance?.SetVibration(this, left, right);
        }

        static List<Gamepad> AllPads => GamepadManager.Instance != null ? GamepadManager.Instance.Pads : new List<Gamepad>();

        /// <summary>
        /// The connected pads the indices name.
        /// </summary>
        public static List<Gamepad> Pads(List<GamepadIndex> indices)
        {
            bool any = indices != null && indices.Contains(GamepadIndex.Any);
            return AllPads.FindAll(p => p.Connected && (any || (indices != null && indices.Contains(p.Index))));
        }

        /// <summary>
        /// The pad of an index. Any, None and KeyboardMouse give a pad that reads nothing and stays
        /// connected; an index no device has gives a disconnected pad.
        /// </summary>
        public static Gamepad Instance(GamepadIndex index)
        {
            Gamepad pad = AllPads.Find(p => p.Index == index);
            if (pad == null && !others.TryGetValue(index, out pad))
            {
                pad = new Gamepad(index);
                pad.Connected = index == GamepadIndex.Any || index == GamepadIndex.None || index == GamepadIndex.KeyboardMouse;
                others[index] = pad;
            }
            return pad;
        }

        /// <summary>
        /// Moves to a new frame: keeps the last button states, lets the manager poll the devices and
        /// stops rumbles that ran out.
        /// </summary>
        public static void UpdateStatus()
        {
            GamepadManager manager = GamepadManager.Instance;
            if (manager == null)
            {
                return;
            }
            manager.Pads.ForEach(p => p.buttons.CopyTo(p.lastButtons, 0));
            manager.Poll();
            float now = Time.realtimeSinceStartup;
            foreach (Gamepad pad in manager.Pads)
            {
                if ((pad.LeftMotor > 0f || pad.RightMotor > 0f) && now >= pad.vibrationEnd)
                {
                    pad.SetMotors(0f, 0f, 0f);
                }
            }
        }

        /// <summary>
        /// Rumbles the listed pads for a time, if vibration is enabled.
        /// </summary>
        public static void VibrateFor(List<GamepadIndex> indices, float leftMotor, float rightMotor, float duration)
        {
            if (vibrationEnabled)
            {
                Pads(indices).ForEach(p => p.SetMotors(leftMotor, rightMotor, Time.realtimeSinceStartup + duration));
            }
        }

        /// <summary>
        /// Switches off the light of the listed pads (pads that have one).
        /// </summary>
        public static void TurnOffLight(List<GamepadIndex> indices)
        {
            Pads(indices).ForEach(p => GamepadManager.Instance.TurnOffLight(p));
        }

        /// <summary>
        /// Whether any connected pad pressed a button this frame: gives the button and the pad.
        /// </summary>
        public static bool AnyButtonPressed(out Buttons button, ref GamepadIndex gamepad)
        {
            foreach (Gamepad pad in AllPads)
            {
                for (int i = 0; pad.Connected && i < (int)Buttons.Count; ++i)
                {
                    if (pad.IsPressed((Buttons)i))
                    {
                        button = (Buttons)i;
                        gamepad = pad.Index;
                        return true;
                    }
                }
            }
            button = Buttons.Count;
            return false;
        }

        /// <summary>
        /// Whether the button is held on any of the listed pads.
        /// </summary>
        public static bool ButtonStatus(List<GamepadIndex> indices, Buttons button)
        {
            return Pads(indices).Exists(p => p.IsDown(button));
        }

        /// <summary>
        /// Whether the button went up this frame on any of the listed pads.
        /// </summary>
        public static bool ButtonReleased(List<GamepadIndex> indices, Buttons button)
        {
            return Pads(indices).Exists(p => p.IsReleased(button));
        }

        /// <summary>
        /// Whether a listed pad pressed the button this frame, and which.
        /// </summary>
        public static bool ButtonPressed(List<GamepadIndex> indices, Buttons button, out GamepadIndex gamepad)
        {
            Gamepad pad = Pads(indices).Find(p => p.IsPressed(button));
            gamepad = pad != null ? pad.Index : GamepadIndex.None;
            return pad != null;
        }

        /// <summary>
        /// The stick axis a direction moves along.
        /// </summary>
        public static Axis DirectionToAxis(StickDirection direction)
        {
            return direction == StickDirection.Left || direction == StickDirection.Right ? Axis.Horizontal : Axis.Vertical;
        }
    }
}
