// Stands in for Unity's UnityEngine.Time: a fixed 0.02 s step per frame (see HOST-API.md).
namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 0.02f;
        internal static double s_Time, s_UnscaledTime, s_RealTime, s_FixedTime, s_LevelLoadTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = Step;

        public static float time => (float)(s_InFixedStep ? s_FixedTime : s_Time);
        public static double timeAsDouble => s_InFixedStep ? s_FixedTime : s_Time;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static double unscaledTimeAsDouble => s_UnscaledTime;
        public static float realtimeSinceStartup => (float)s_RealTime;
        public static double realtimeSinceStartupAsDouble => s_RealTime;
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoadTime);
        public static double timeSinceLevelLoadAsDouble => s_Time - s_LevelLoadTime;
        public static float fixedTime => (float)s_FixedTime;
        public static double fixedTimeAsDouble => s_FixedTime;
        /// <summary>
        /// fixedUnscaledTime returns the scaled fixed clock in this stub, whereas Unity keeps a
        /// separate clock that ignores timeScale.
        /// </summary>
        public static float fixedUnscaledTime => (float)s_FixedTime;
        public static int frameCount => s_FrameCount;
        public static int renderedFrameCount => s_FrameCount;

        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : Step * s_TimeScale;
        /// <summary>
        /// Always the fixed 0.02 s step in this stub, whereas Unity reports the measured real time
        /// of the last frame.
        /// </summary>
        public static float unscaledDeltaTime => Step;
        public static float smoothDeltaTime => Step * s_TimeScale;
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = value > 0f ? value : s_FixedDeltaTime; }
        public static float fixedUnscaledDeltaTime => s_FixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;
        public static float captureDeltaTime { get; set; }
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep => s_InFixedStep;
        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void ResetClock()
        {
            s_Time = s_UnscaledTime = s_RealTime = s_FixedTime = s_LevelLoadTime = 0;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            s_FixedDeltaTime = Step;
            s_InFixedStep = false;
        }
    }
}
