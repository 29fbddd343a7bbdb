// Makers' framework: the gamepad device layer and its dummy.
using System;
using System.Collections.Generic;

namespace Lorrevia.Input
{
    /// <summary>
    /// The gamepad device layer: owns the pads and polls them each frame. One manager is current;
    /// the platform start creates it (SDL2, or the dummy one when controllers are disabled).
    /// </summary>
    public abstract class GamepadManager : IDisposable
    {
        readonly List<Gamepad> pads = new List<Gamepad>();

        protected GamepadManager()
        {
            if (Instance != null)
            {
                Instance.Dispose();
            }
            Instance = this;
        }

        public static GamepadManager Instance { get; private set; }

        /// <summary>
        /// The pads this device layer knows, connected or not.
        /// </summary>
        public List<Gamepad> Pads
        {
            get { return pads; }
        }

        /// <summary>
        /// Reads every pad's state from the device (Gamepad.SetState).
        /// </summary>
        public abstract void Poll();

        /// <summary>
        /// Sends the motors' speeds to the device.
        /// </summary>
        public virtual void SetVibration(Gamepad pad, float leftMotor, float rightMotor)
        {
        }

        /// <summary>
        /// Switches off the pad's light, where it has one.
        /// </summary>
        public virtual void TurnOffLight(Gamepad pad)
        {
        }

        /// <summary>
        /// Stops every rumble and releases the device layer.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (Gamepad pad in pads)
            {
                SetVibration(pad, 0f, 0f);
            }
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }

    /// <summary>
    /// The device layer used when controller support is disabled (-disableController): no pads.
    /// </summary>
    public class DummyGamepadManager : GamepadManager
    {
        public static void Init()
        {
            new DummyGamepadManager();
        }

        public override void Poll()
        {
        }
    }
}
