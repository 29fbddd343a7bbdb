// Engine stand-in: the log, written to standard output.
using System;

namespace UnityEngine
{
    /// <summary>The engine's log. Each entry is one line on standard output; warnings and errors say so.</summary>
    public static class Debug
    {
        private static readonly object gate = new object();

        public static void Log(object message) => Write(null, message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);

        private static void Write(string level, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (gate)
            {
                try
                {
                    Console.Out.WriteLine(level + text);
                    Console.Out.Flush();
                }
                catch (System.IO.IOException)
                {
                    // A closed standard output loses the log, as the engine's would; the game goes on.
                }
            }
        }
    }
}
