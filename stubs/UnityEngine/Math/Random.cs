// Stand-in for UnityEngine's Random: a deterministic xorshift128 generator with Unity's seeding and ranges.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal int s0, s1, s2, s3;
        }

        static uint s_X, s_Y, s_Z, s_W;

        /// <summary>
        /// This stub seeds with a fixed value, so every run yields the same sequence unless
        /// InitState or state is set first. Unity instead seeds its generator from an arbitrary
        /// value at startup.
        /// </summary>
        static Random() { InitState(0x5EED); }

        public static void InitState(int seed)
        {
            s_X = (uint)seed;
            s_Y = s_X * 1812433253u + 1u;
            s_Z = s_Y * 1812433253u + 1u;
            s_W = s_Z * 1812433253u + 1u;
        }

        public static State state
        {
            get => new State { s0 = (int)s_X, s1 = (int)s_Y, s2 = (int)s_Z, s3 = (int)s_W };
            set { s_X = (uint)value.s0; s_Y = (uint)value.s1; s_Z = (uint)value.s2; s_W = (uint)value.s3; }
        }

        static uint Next()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y; s_Y = s_Z; s_Z = s_W;
            s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
            return s_W;
        }

        // In [0, 1], both ends included.
        public static float value => (Next() & 0x007FFFFFu) * (1f / 8388607f);

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return (1f - t) * minInclusive + t * maxInclusive;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = value * 2f * Mathf.PI, r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
            }
        }
    }
}
