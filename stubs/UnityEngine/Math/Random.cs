// Stand-in for Unity's Random (part of the plain Unity stand-in in stubs/UnityEngine).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            private uint s0;
            private uint s1;
            private uint s2;
            private uint s3;

            internal State(uint a, uint b, uint c, uint d) { s0 = a; s1 = b; s2 = c; s3 = d; }

            // xorshift128 step.
            internal uint Next()
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1; s1 = s2; s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        /// <summary>
        /// The generator starts from a fixed seed, so each run repeats the same sequence until
        /// InitState is called. Unity instead seeds from an arbitrary value, such as the clock.
        /// </summary>
        private static State s_State = Seeded(0x5EED);

        private static State Seeded(int seed)
        {
            uint a = (uint)seed;
            uint b = a * 1812433253u + 1u;
            uint c = b * 1812433253u + 1u;
            uint d = c * 1812433253u + 1u;
            return new State(a, b, c, d);
        }

        public static void InitState(int seed) { s_State = Seeded(seed); }

        public static State state
        {
            get => s_State;
            set => s_State = value;
        }

        private static uint NextUInt() => s_State.Next();

        // Uniform in [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return t * maxInclusive + (1f - t) * minInclusive;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
        }
    }
}
