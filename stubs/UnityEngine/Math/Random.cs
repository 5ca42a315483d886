// Stand-in for UnityEngine (Unity engine): Random, seeded System.Random underneath.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static void InitState(int seed)
        {
            // A given seed here yields other numbers than the same seed in Unity, whose generator
            // is not System.Random.
            rng = new System.Random(seed);
        }

        public static float value
        {
            get { return (float)(rng.Next(0, 16777217) / 16777216.0); }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            return max > min ? rng.Next(min, max) : min;
        }
    }
}
