// Stand-in for the Unity engine's Screen: a fixed-size screen (1280x720 unless a host calls SetResolution).
namespace UnityEngine
{
    public static class Screen
    {
        private static int _width = 1280;
        private static int _height = 720;

        public static int width
        {
            get { return _width; }
        }

        public static int height
        {
            get { return _height; }
        }

        public static float dpi
        {
            get { return 160f; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            _width = width > 0 ? width : 1;
            _height = height > 0 ? height : 1;
        }
    }
}
