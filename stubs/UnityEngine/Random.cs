// Stand-in for UnityEngine.Random (Unity engine): Range over a System.Random, seeded anew by Engine.Reset so a run is repeatable.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0);

        internal static void Reset() { rng = new System.Random(0); }

        // int: max exclusive (min when max <= min); float: both ends inclusive.
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }
}
