// Stand-in for Unity's Random: one System.Random behind Unity's calls (int Range excludes max, float Range includes it).
// HostLoop.Reset starts it again from one fixed seed, so a host's runs repeat.
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        private static System.Random s_Random = new System.Random();

        internal static void Reset() { s_Random = new System.Random(0); }

        public static float value
        {
            get { return (float)(s_Random.Next() / (double)(int.MaxValue - 1)); }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive)
            {
                return minInclusive + (int)(s_Random.NextDouble() * ((long)maxExclusive - minInclusive));
            }
            if (maxExclusive < minInclusive)
            {
                return maxExclusive + 1 + (int)(s_Random.NextDouble() * ((long)minInclusive - maxExclusive));
            }
            return minInclusive;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Random.NextDouble() * Math.PI * 2.0, radius = Math.Sqrt(value);
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }
    }
}
