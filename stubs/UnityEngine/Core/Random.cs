// Stand-in for Unity's UnityEngine.Random (seedable random numbers).
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// System.Random gives other sequences than Unity's generator for the same seed, and
        /// NextDouble never returns 1, which Unity's Random.value can.
        /// </summary>
        private static System.Random _rng = new System.Random();

        /// <summary>Reseeds the generator (the host calls it on boot).</summary>
        public static void InitState(int seed) { _rng = new System.Random(seed); }

        public static float value => (float)_rng.NextDouble();
        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (float)_rng.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive == minInclusive) return minInclusive;
            if (maxExclusive < minInclusive) return _rng.Next(maxExclusive + 1, minInclusive + 1);
            return _rng.Next(minInclusive, maxExclusive);
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
    }
}
