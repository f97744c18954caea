// Stand-in for UnityEngine's Random: seedable xorshift128 generator seeded like the engine's (not guaranteed
// bit-identical to it), int Range with exclusive max, float Range and value inclusive of both ends.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object s_Lock = new object();
        private static uint s_X, s_Y, s_Z, s_W;

        static Random()
        {
            // The engine seeds from the clock at start-up.
            InitState(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks);
        }

        public static void InitState(int seed)
        {
            lock (s_Lock)
            {
                s_X = (uint)seed;
                s_Y = s_X * 1812433253u + 1u;
                s_Z = s_Y * 1812433253u + 1u;
                s_W = s_Z * 1812433253u + 1u;
            }
        }

        private static uint NextUInt()
        {
            lock (s_Lock)
            {
                uint t = s_X ^ (s_X << 11);
                s_X = s_Y;
                s_Y = s_Z;
                s_Z = s_W;
                s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
                return s_W;
            }
        }

        // [0, 1], both ends included.
        private static float NextFloat() => (NextUInt() & 0x007FFFFFu) * (1.0f / 8388607.0f);

        // [-1, 1], both ends included.
        private static float NextSignedFloat() => NextFloat() * 2f - 1f;

        public static float value => NextFloat();

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat();
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // max is exclusive; equal bounds give min; if min > max the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
            if (minInclusive > maxExclusive)
                return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = NextSignedFloat();
                float a = NextFloat() * 2f * Mathf.PI;
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                return dir * (float)Math.Pow(NextFloat(), 1.0 / 3.0);
            }
        }
    }
}
