// Stand-in for the game engine (headless): Time (simulated at exactly 60 frames per second).
namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameSeconds = 1.0 / 60.0;
        static double scaled, unscaled;
        static float timeScaleValue = 1f;
        static float delta, unscaledDelta;

        internal static double TimeD { get { return scaled; } }
        internal static double FixedTimeD { get; set; }
        internal static bool InFixedStep { get; set; }

        public static float time { get { return InFixedStep ? (float)FixedTimeD : (float)scaled; } }
        public static float deltaTime { get { return InFixedStep ? fixedDeltaTime : delta; } }
        public static float unscaledTime { get { return (float)unscaled; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        /// <summary>
        /// This stub advances it only with simulated frames, unlike Unity, where it reads the real
        /// clock whether or not frames run.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)unscaled; } }
        public static float fixedTime { get { return (float)FixedTimeD; } }
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get { return timeScaleValue; }
            set { timeScaleValue = value < 0f ? 0f : value; }
        }

        internal static void ResetInternal()
        {
            scaled = 0; unscaled = 0; FixedTimeD = 0;
            delta = 0f; unscaledDelta = 0f;
            timeScaleValue = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            InFixedStep = false;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            // Every frame lasts exactly 1/60 s here, while Unity measures the real time between
            // frames.
            unscaledDelta = (float)FrameSeconds;
            unscaled += FrameSeconds;
            double d = FrameSeconds * timeScaleValue;
            delta = (float)d;
            scaled += d;
        }
    }
}
