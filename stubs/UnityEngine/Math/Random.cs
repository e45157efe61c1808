// Stand-in for UnityEngine.Random: the members the game calls, computed for real.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        // In [0, 1].
        public static float value => (float)(rng.Next(0, 0x1000001) / (double)0x1000000);

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Max excluded; min when they are equal; in (max, min] when max < min, as in Unity.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return (int)(minInclusive + rng.NextInt64((long)maxExclusive - minInclusive));
            return (int)(minInclusive - rng.NextInt64((long)minInclusive - maxExclusive));
        }
    }
}
