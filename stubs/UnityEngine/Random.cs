// Stand-in for the game engine (headless): seedable Random.
namespace UnityEngine
{
    public static class Random
    {
        private const int DefaultSeed = 12345;
        /// <summary>
        /// Seeded with a fixed value here, so every run gives the same sequence, unlike Unity,
        /// which seeds from a different value each run.
        /// </summary>
        private static System.Random rng = new System.Random(DefaultSeed);

        internal static void ResetInternal() { rng = new System.Random(DefaultSeed); }

        // Inclusive of both ends: a float in [0, 1].
        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive) return (int)(minInclusive + (long)(rng.NextDouble() * ((long)maxExclusive - minInclusive)));
            if (maxExclusive < minInclusive) return (int)(minInclusive - (long)(rng.NextDouble() * ((long)minInclusive - maxExclusive)));
            return minInclusive;
        }
    }
}
