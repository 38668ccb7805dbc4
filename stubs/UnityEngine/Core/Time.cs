// Stand-in for UnityEngine.Time: simulated time advanced by the host's fixed frame step, never the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_Unscaled;
        internal static int s_Frame;
        internal static float s_Step = 1f / 60f;
        private static float s_Scale = 1f;

        public static float deltaTime { get { return s_Step * s_Scale; } }
        public static float unscaledDeltaTime { get { return s_Step; } }
        public static float time { get { return (float)s_Time; } }
        /// <summary>
        /// This value stays fixed within a frame, unlike Unity's, which reads a real clock and
        /// changes on each call.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
        public static int frameCount { get { return s_Frame; } }

        internal static void Advance()
        {
            s_Time += s_Step * s_Scale;
            s_Unscaled += s_Step;
        }

        internal static void Reset()
        {
            s_Time = s_Unscaled = 0;
            s_Frame = 0;
            s_Scale = 1f;
        }
    }
}
