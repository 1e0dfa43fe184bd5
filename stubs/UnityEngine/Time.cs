// Stand-in for the Unity engine's Time: frame time values driven by EngineHost.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        internal static double levelLoadTime;
        static float scale = 1f;

        public static float time
        {
            get { return (float)now; }
        }

        public static float deltaTime
        {
            get { return EngineHost.DeltaTime * scale; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(now - levelLoadTime); }
        }

        public static int frameCount
        {
            get { return EngineHost.FrameCount; }
        }

        public static float timeScale
        {
            get { return scale; }
            // Any value is kept here, while Unity rejects a negative time scale.
            set { scale = value; }
        }
    }
}
