// Stand-in for Unity.Mathematics: float3x2, float3x3, float4x4 (column-major, stubs/, see README).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3x2
    {
        public float3 c0, c1;

        public float3x2(float3 c0, float3 c1) { this.c0 = c0; this.c1 = c1; }
    }

    [Serializable]
    public struct float3x3
    {
        public float3 c0, c1, c2;

        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }

        public float3x3(quaternion q)
        {
            float4 v = q.value;
            float x = v.x, y = v.y, z = v.z, w = v.w;
            c0 = new float3(1 - 2 * (y * y + z * z), 2 * (x * y + w * z), 2 * (x * z - w * y));
            c1 = new float3(2 * (x * y - w * z), 1 - 2 * (x * x + z * z), 2 * (y * z + w * x));
            c2 = new float3(2 * (x * z + w * y), 2 * (y * z - w * x), 1 - 2 * (x * x + y * y));
        }
    }

    [Serializable]
    public struct float4x4
    {
        public float4 c0, c1, c2, c3;

        public static readonly float4x4 identity = new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));

        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }

        public float4x4(float3x3 rotation, float3 translation)
        {
            c0 = new float4(rotation.c0, 0);
            c1 = new float4(rotation.c1, 0);
            c2 = new float4(rotation.c2, 0);
            c3 = new float4(translation, 1);
        }

        public float4x4(quaternion rotation, float3 translation) : this(new float3x3(rotation), translation) { }

        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
        {
            var r = new float3x3(rotation);
            return new float4x4(new float4(r.c0 * scale.x, 0), new float4(r.c1 * scale.y, 0), new float4(r.c2 * scale.z, 0), new float4(translation, 1));
        }

        public static float4x4 Scale(float s) => new float4x4(new float4(s, 0, 0, 0), new float4(0, s, 0, 0), new float4(0, 0, s, 0), new float4(0, 0, 0, 1));

        /// <summary>
        /// Each column is printed as a float4 here, while Unity.Mathematics lists the sixteen
        /// numbers row by row.
        /// </summary>
        public override string ToString() => $"float4x4({c0}, {c1}, {c2}, {c3})";
    }
}
