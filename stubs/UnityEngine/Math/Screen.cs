// Stand-in for UnityEngine.Screen: a fixed screen (portrait 1080 x 1920).
namespace UnityEngine
{
    public static class Screen
    {
        private static int s_Width = 1080;
        private static int s_Height = 1920;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
    }
}
