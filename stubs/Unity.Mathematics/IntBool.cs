// Stand-in for Unity.Mathematics: int2, int3, int2x4, bool3 (stubs/, see README).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public int x, y;

        public int2(int x, int y) { this.x = x; this.y = y; }

        public bool Equals(int2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is int2 v && Equals(v);
        public override int GetHashCode() => (int)((uint)x * 0x83B58237u + (uint)y * 0xA9D919BFu + 0x4D3AB1B7u);
        public override string ToString() => $"int2({x}, {y})";
    }

    [Serializable]
    public struct int3 : IEquatable<int3>
    {
        public int x, y, z;

        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        /// <summary>
        /// The indexer here is read-only, while the int3 indexer in Unity.Mathematics also has a
        /// setter.
        /// </summary>
        public int this[int i]
        {
            get => i switch { 0 => x, 1 => y, 2 => z, _ => throw new ArgumentOutOfRangeException(nameof(i)) };
        }

        public bool Equals(int3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is int3 v && Equals(v);
        public override int GetHashCode() => (int)((uint)x * 0x4C7F6DD1u + (uint)y * 0x4822A3E9u + (uint)z * 0xAAC3C25Du + 0xD21D0945u);
        public override string ToString() => $"int3({x}, {y}, {z})";
    }

    [Serializable]
    public struct int2x4
    {
        public int2 c0, c1, c2, c3;

        public int2x4(int2 c0, int2 c1, int2 c2, int2 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }

        public int2 this[int i]
        {
            get => i switch { 0 => c0, 1 => c1, 2 => c2, 3 => c3, _ => throw new ArgumentOutOfRangeException(nameof(i)) };
        }
    }

    public struct bool3
    {
        public bool x, y, z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
    }
}
