// Engine stand-in: screen, cursor, quality and system settings of a plain window; what is set is kept.
namespace UnityEngine
{
    /// <summary>A display mode.</summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    /// <summary>The game's window on a 1920x1080 60 Hz monitor; the window starts at the monitor's size.</summary>
    public static class Screen
    {
        private static readonly Resolution Monitor = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width { get; private set; } = Monitor.width;
        public static int height { get; private set; } = Monitor.height;
        public static bool fullScreen { get; set; }

        /// <summary>The monitor's mode.</summary>
        public static Resolution currentResolution
        {
            get { return Monitor; }
        }

        /// <summary>The modes the monitor offers.</summary>
        public static Resolution[] resolutions
        {
            get { return new[] { Monitor }; }
        }

        public static int sleepTimeout { get; set; } = -2;

        /// <summary>Sizes the window and sets full screen.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    /// <summary>How the cursor is held.</summary>
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    /// <summary>The mouse cursor: settings are kept.</summary>
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>The quality levels of a new project, starting at the highest; the level and vsync keep what is set.</summary>
    public static class QualitySettings
    {
        private static readonly string[] Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int level = Names.Length - 1;

        public static string[] names
        {
            get { return (string[])Names.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return level;
        }

        /// <summary>Sets the level, kept within the levels there are.</summary>
        public static void SetQualityLevel(int index)
        {
            level = Mathf.Clamp(index, 0, Names.Length - 1);
        }

        public static float lodBias
        {
            get { return 1f; }
        }

        public static int vSyncCount { get; set; } = 1;
    }

    /// <summary>What the machine supports: the stand-in draws nothing, so no image effects.</summary>
    public static class SystemInfo
    {
        public static bool supportsImageEffects
        {
            get { return false; }
        }
    }
}
