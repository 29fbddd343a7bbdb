// Engine stand-in: the application: quitting (a flag the driver checks), paths and plain settings.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>The running application.</summary>
    public static class Application
    {
        /// <summary>Asks the driver to stop after this frame (it then sends OnApplicationQuit).</summary>
        public static void Quit() { EngineLoop.QuitRequested = true; }

        public static bool isPlaying => true;

        /// <summary>The stand-in's window always has the focus.</summary>
        public static bool isFocused => true;

        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The StreamingAssets folder beside the program.</summary>
        public static string streamingAssetsPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");

        /// <summary>Plain: the stand-in opens no browser.</summary>
        public static void OpenURL(string url) { }
    }
}
