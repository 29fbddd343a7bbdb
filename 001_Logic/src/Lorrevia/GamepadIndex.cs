// Makers' framework: the input device a player uses.
using System;

namespace Lorrevia
{
    /// <summary>
    /// An input device: a numbered gamepad, the keyboard and mouse, any device, or none.
    /// The default value is None.
    /// </summary>
    public struct GamepadIndex : IEquatable<GamepadIndex>
    {
        private const int NoneValue = 0;
        private const int AnyValue = -1;
        private const int KeyboardMouseValue = -2;

        /// <summary>
        /// Gamepad n is kept as n + 1, so the zero default is None.
        /// </summary>
        private readonly int value;

        /// <summary>
        /// The gamepad numbered <paramref name="gamepad"/>, counted from 0.
        /// </summary>
        public GamepadIndex(int gamepad)
        {
            if (gamepad < 0)
            {
                throw new ArgumentOutOfRangeException("gamepad");
            }

            value = gamepad + 1;
        }

        private GamepadIndex(int value, bool raw)
        {
            this.value = value;
        }

        public static GamepadIndex None
        {
            get { return new GamepadIndex(NoneValue, true); }
        }

        public static GamepadIndex Any
        {
            get { return new GamepadIndex(AnyValue, true); }
        }

        public static GamepadIndex KeyboardMouse
        {
            get { return new GamepadIndex(KeyboardMouseValue, true); }
        }

        /// <summary>
        /// Number of the gamepad counted from 0, or -1 for None, Any and KeyboardMouse.
        /// </summary>
        public int Index
        {
            get { return value > 0 ? value - 1 : -1; }
        }

        public bool Equals(GamepadIndex other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is GamepadIndex && Equals((GamepadIndex)obj);
        }

        public override int GetHashCode()
        {
            return value;
        }

        public override string ToString()
        {
            switch (value)
            {
                case NoneValue:
                    return "None";
                case AnyValue:
                    return "Any";
                case KeyboardMouseValue:
                    return "KeyboardMouse";
                default:
                    return "Gamepad" + (value - 1);
            }
        }

        public static bool operator ==(GamepadIndex a, GamepadIndex b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(GamepadIndex a, GamepadIndex b)
        {
            return a.value != b.value;
        }
    }
}
