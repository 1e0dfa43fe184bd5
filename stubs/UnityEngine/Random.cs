// Stand-in for the Unity engine's Random: seeded pseudo random numbers (seed set by EngineHost.Reset).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(1);
        static int currentSeed = 1;

        public static int seed
        {
            get { return currentSeed; }
            set
            {
                currentSeed = value;
                rng = new System.Random(value);
            }
        }

        // Max is exclusive (returns min when max <= min).
        public static int Range(int min, int max)
        {
            return max <= min ? min : rng.Next(min, max);
        }

        // Max is inclusive.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static float value
        {
            get { return (float)(rng.Next(0, 16777217) / 16777216.0); }
        }
    }
}
