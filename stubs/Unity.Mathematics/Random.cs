// Stand-in for Unity.Mathematics: Random, a xorshift32 generator (stubs/, see README).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct Random
    {
        public uint state;

        // The seed must not be zero (a zero state only ever yields zero).
        public Random(uint seed)
        {
            // A zero seed is not checked here, while Unity.Mathematics throws for it when its
            // safety checks are on.
            state = seed;
            NextState();
        }

        uint NextState()
        {
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        public bool NextBool() => (NextState() & 1) == 1;
        public int NextInt(int min, int max) => min + (int)((NextState() * (ulong)(uint)(max - min)) >> 32);
        public float NextFloat() => BitConverter.Int32BitsToSingle(0x3f800000 | (int)(NextState() >> 9)) - 1f;
        public float NextFloat(float max) => NextFloat() * max;
        public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;
        public float3 NextFloat3() => new float3(NextFloat(), NextFloat(), NextFloat());

        public double NextDouble()
        {
            ulong bits = ((ulong)NextState() << 20) ^ NextState();
            return BitConverter.Int64BitsToDouble((long)(0x3ff0000000000000UL | (bits & 0xFFFFFFFFFFFFFUL))) - 1.0;
        }

        public double NextDouble(double min, double max) => NextDouble() * (max - min) + min;
    }
}
