// Stand-in for UnityEngine.Random: one seeded generator (seed 0) so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unity seeds itself differently at each start, but nothing here reseeds this generator,
        /// so each process draws the same sequence.
        /// </summary>
        private static System.Random s_Rng = new System.Random(0);

        // In [0, 1], both ends included, as Unity's.
        public static float value { get { return (float)(s_Rng.NextInt64(0, (1L << 24) + 1) / (double)(1 << 24)); } }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)s_Rng.NextInt64(minInclusive, maxExclusive);
            if (minInclusive > maxExclusive) return (int)s_Rng.NextInt64(maxExclusive + 1L, minInclusive + 1L);
            return minInclusive;
        }
    }
}
