// Engine stand-in: time from the frame clock the driver advances (1/60 s a frame).
namespace UnityEngine
{
    /// <summary>The engine's clock. Every frame lasts the driver's frame time; nothing reads the wall clock.</summary>
    public static class Time
    {
        private static float m_TimeScale = 1f;

        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - LevelLoadTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>The time the latest fixed step started at.</summary>
        public static float fixedTime => FixedTime;

        /// <summary>The frame's scaled time; in FixedUpdate, fixedDeltaTime.</summary>
        public static float deltaTime => InFixedUpdate ? fixedDeltaTime : unscaledDeltaTime * m_TimeScale;

        public static float timeScale
        {
            get { return m_TimeScale; }
            set { m_TimeScale = value < 0f ? 0f : value; }
        }

        internal static float LevelLoadTime { get; set; }
        internal static float FixedTime { get; set; }
        internal static bool InFixedUpdate { get; set; }

        internal static void Reset()
        {
            frameCount = 0;
            time = unscaledTime = unscaledDeltaTime = LevelLoadTime = FixedTime = 0f;
            m_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            InFixedUpdate = false;
        }
    }
}
