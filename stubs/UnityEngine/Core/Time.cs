// Stand-in for UnityEngine.Time: simulated time advanced by the host's fixed frame step, never the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_Unscaled;
        internal static double s_LevelLoad;
        internal static int s_Frame;
        internal static float s_Step = 1f / 60f;
        private static float s_Scale = 1f;

        public static float deltaTime { get { return s_Step * s_Scale; } }
        public static float unscaledDeltaTime { get { return s_Step; } }
        public static float smoothDeltaTime { get { return s_Step * s_Scale; } }
        public static float time { get { return (float)s_Time; } }
        public static float unscaledTime { get { return (float)s_Unscaled; } }
        public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
        public static double timeAsDouble { get { return s_Time; } }
        public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelLoad); } }
        public static float fixedTime { get { return (float)s_Time; } }
        public static float fixedUnscaledTime { get { return (float)s_Unscaled; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get { return s_Frame; } }
        public static int captureFramerate { get; set; }

        public static float timeScale
        {
            get { return s_Scale; }
            set { s_Scale = value < 0f ? 0f : value; }
        }

        internal static void Advance()
        {
            s_Time += s_Step * s_Scale;
            s_Unscaled += s_Step;
        }

        internal static void Reset()
        {
            s_Time = s_Unscaled = s_LevelLoad = 0;
            s_Frame = 0;
            s_Scale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
