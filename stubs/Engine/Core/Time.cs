// Stand-in for Unity's UnityEngine.Time: every frame is 1/60 s of game time (deterministic; real time plays no part).
namespace UnityEngine
{
    public partial class Time
    {
        internal const double FrameSeconds = 1.0 / 60.0;
        internal static double s_time, s_unscaledTime, s_fixedTime, s_levelLoadTime;
        internal static int s_frameCount;
        internal static bool s_inFixed;
        static float s_timeScale = 1f;

        public static float time => (float)(s_inFixed ? s_fixedTime : s_time);

        public static double timeAsDouble => s_inFixed ? s_fixedTime : s_time;

        public static float deltaTime => s_inFixed ? fixedDeltaTime : (float)(FrameSeconds * s_timeScale);

        public static float unscaledTime => (float)s_unscaledTime;

        public static double unscaledTimeAsDouble => s_unscaledTime;

        public static float unscaledDeltaTime => (float)FrameSeconds;

        public static float realtimeSinceStartup => (float)s_unscaledTime;

        public static double realtimeSinceStartupAsDouble => s_unscaledTime;

        /// <summary>
        /// Unity averages this over recent frames; this stub returns deltaTime unchanged.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;

        public static float timeSinceLevelLoad => (float)(s_time - s_levelLoadTime);

        public static int frameCount => s_frameCount;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedUnscaledDeltaTime => fixedDeltaTime;

        public static float fixedTime => (float)s_fixedTime;

        /// <summary>
        /// Only stored: this stub's deltaTime stays a fixed 1/60 s times timeScale and is never
        /// capped by this value, as Unity's is.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static bool inFixedTimeStep => s_inFixed;

        public static int captureFramerate { get; set; }

        public static float timeScale
        {
            get => s_timeScale;
            set => s_timeScale = value < 0f ? 0f : value;
        }

        internal static void Advance()
        {
            s_time += FrameSeconds * s_timeScale;
            s_unscaledTime += FrameSeconds;
        }

        internal static void Reset()
        {
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_fixedTime = s_time;
            s_levelLoadTime = s_time;
        }
    }
}
