// Engine stand-in: input devices with nothing pressed, and the GUI event.
namespace UnityEngine
{
    /// <summary>Keyboard keys and mouse buttons, with the engine's numbers.</summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F10 = 291,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse2 = 325
    }

    /// <summary>The input devices: no key or button is pressed, axes rest at zero.</summary>
    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        /// <summary>
        /// These ignore their argument, so any name gives false or 0 here. Unity throws an
        /// ArgumentException for a button or axis name that is not set up in its input settings.
        /// </summary>
        public static bool GetButton(string buttonName)
        {
            return false;
        }

        public static bool GetButtonDown(string buttonName)
        {
            return false;
        }

        public static float GetAxisRaw(string axisName)
        {
            return 0f;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }
    }

    /// <summary>A GUI event; the current one is an empty event (no key).</summary>
    public class Event
    {
        private static Event s_Current = new Event();

        /// <summary>The event being handled.</summary>
        public static Event current
        {
            // This is never null here; Unity gives null outside GUI event handling.
            get { return s_Current; }
            set { s_Current = value ?? new Event(); }
        }

        /// <summary>True for keyboard events.</summary>
        public bool isKey { get; set; }
    }
}
