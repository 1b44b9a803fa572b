// Stand-in for Unity.Mathematics: float2, float3, float4 (stubs/, see README).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public partial struct float2 : IEquatable<float2>
    {
        public float x, y;
        public static readonly float2 zero;

        public float2(float x, float y) { this.x = x; this.y = y; }
        public float2(float v) { x = y = v; }

        public static implicit operator float2(float v) => new float2(v);
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);

        /// <summary>
        /// float.Equals treats two NaNs as equal, so a NaN component matches a NaN here (the same
        /// holds for float3, float4 and quaternion), unlike Unity.Mathematics, which compares each
        /// component with == and so never finds NaN equal.
        /// </summary>
        public bool Equals(float2 o) => x.Equals(o.x) && y.Equals(o.y);
        public override bool Equals(object o) => o is float2 v && Equals(v);
        public override int GetHashCode() => (int)(BitConverter.SingleToUInt32Bits(x) * 0xFA3A3285u + BitConverter.SingleToUInt32Bits(y) * 0xAD55999Du
            + 0xDCDD5341u);
        public override string ToString() => $"float2({x}f, {y}f)";
    }

    [Serializable]
    public partial struct float3 : IEquatable<float3>
    {
        public float x, y, z;
        public static readonly float3 zero;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) { x = y = z = v; }

        public float2 xz => new float2(x, z);

        /// <summary>
        /// The indexer here is read-only, while the float3 indexer in Unity.Mathematics also has a
        /// setter.
        /// </summary>
        public float this[int i]
        {
            get => i switch { 0 => x, 1 => y, 2 => z, _ => throw new ArgumentOutOfRangeException(nameof(i)) };
        }

        public static implicit operator float3(float v) => new float3(v);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static bool3 operator ==(float3 a, float3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(float3 a, float3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public static bool3 operator <(float3 a, float3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator >(float3 a, float3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator <=(float3 a, float3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator >=(float3 a, float3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);

        public bool Equals(float3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
        public override bool Equals(object o) => o is float3 v && Equals(v);
        public override int GetHashCode() => (int)(BitConverter.SingleToUInt32Bits(x) * 0x9B13B92Du + BitConverter.SingleToUInt32Bits(y) * 0x4ABF0813u
            + BitConverter.SingleToUInt32Bits(z) * 0x86068063u + 0xD75513F9u);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    [Serializable]
    public partial struct float4 : IEquatable<float4>
    {
        public float x, y, z, w;
        public static readonly float4 zero;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float v) { x = y = z = w = v; }
        public float4(float3 xyz, float w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
        public float4(float x, float3 yzw) { this.x = x; y = yzw.x; z = yzw.y; w = yzw.z; }

        public float2 xy => new float2(x, y);
        public float2 zw => new float2(z, w);
        public float3 xyz => new float3(x, y, z);

        public static implicit operator float4(float v) => new float4(v);
        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static float4 operator *(float4 a, float4 b) => new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
        public static float4 operator /(float4 a, float4 b) => new float4(a.x / b.x, a.y / b.y, a.z / b.z, a.w / b.w);
        public static float4 operator -(float4 a) => new float4(-a.x, -a.y, -a.z, -a.w);

        public bool Equals(float4 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object o) => o is float4 v && Equals(v);
        public override int GetHashCode() => (int)(BitConverter.SingleToUInt32Bits(x) * 0xE69626FFu + BitConverter.SingleToUInt32Bits(y) * 0xBD010EEBu
            + BitConverter.SingleToUInt32Bits(z) * 0x9CEDE1D1u + BitConverter.SingleToUInt32Bits(w) * 0x43BE0B51u + 0xAF836EE1u);
        public override string ToString() => $"float4({x}f, {y}f, {z}f, {w}f)";
    }
}
