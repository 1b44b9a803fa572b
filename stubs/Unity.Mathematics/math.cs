// Stand-in for Unity.Mathematics: the static class math and noise (stubs/, see README).
using System;

namespace Unity.Mathematics
{
    public static partial class math
    {
        public enum RotationOrder : byte
        {
            XYZ, XZY, YXZ, YZX, ZXY, ZYX
        }

        public const float PI = 3.14159265358979323846f;
        public const float EPSILON = 1.1920928955e-7f;
        public const float NAN = float.NaN;

        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue, while Unity.Mathematics returns
        /// int.MinValue unchanged.
        /// </summary>
        public static int abs(int x) => Math.Abs(x);
        public static float abs(float x) => Math.Abs(x);
        public static float3 abs(float3 v) => new float3(abs(v.x), abs(v.y), abs(v.z));

        public static int min(int a, int b) => a < b ? a : b;
        /// <summary>
        /// MathF.Min and MathF.Max return NaN if either argument is NaN. Unity.Mathematics returns
        /// the other argument in that case, so here min, max and clamp give NaN where
        /// Unity.Mathematics would not.
        /// </summary>
        public static float min(float a, float b) => MathF.Min(a, b);
        public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
        public static int max(int a, int b) => a > b ? a : b;
        public static uint max(uint a, uint b) => a > b ? a : b;
        public static float max(float a, float b) => MathF.Max(a, b);
        public static double max(double a, double b) => Math.Max(a, b);
        public static float3 max(float3 a, float3 b) => new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));
        public static float clamp(float x, float a, float b) => max(a, min(b, x));

        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float t) => a + t * (b - a);
        public static float4 lerp(float4 a, float4 b, float t) => a + t * (b - a);
        public static float unlerp(float a, float b, float x) => (x - a) / (b - a);
        public static float remap(float a, float b, float c, float d, float x) => lerp(c, d, unlerp(a, b, x));
        public static float fmod(float x, float y) => x % y;

        public static float floor(float x) => MathF.Floor(x);
        public static float ceil(float x) => MathF.Ceiling(x);
        public static float round(float x) => MathF.Round(x);
        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float sin(float x) => MathF.Sin(x);
        public static float cos(float x) => MathF.Cos(x);
        public static float acos(float x) => MathF.Acos(x);
        public static float radians(float x) => x * (PI / 180f);
        public static float degrees(float x) => x * (180f / PI);

        public static bool isnan(float x) => float.IsNaN(x);
        public static bool3 isnan(float3 v) => new bool3(isnan(v.x), isnan(v.y), isnan(v.z));
        public static bool any(bool3 v) => v.x || v.y || v.z;
        public static bool all(bool3 v) => v.x && v.y && v.z;

        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float length(float3 v) => sqrt(dot(v, v));
        public static float lengthsq(float3 v) => dot(v, v);
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float3 normalize(float3 v) => v / sqrt(dot(v, v));
        public static quaternion normalize(quaternion q) => new quaternion(q.value / sqrt(dot(q.value, q.value)));

        public static float2 normalizesafe(float2 v, float2 defaultvalue = default)
        {
            float l = dot(v, v);
            return l > 1.17549435e-38f ? v / sqrt(l) : defaultvalue;
        }

        public static float3 normalizesafe(float3 v, float3 defaultvalue = default)
        {
            float l = dot(v, v);
            return l > 1.17549435e-38f ? v / sqrt(l) : defaultvalue;
        }

        public static float3 up() => new float3(0, 1, 0);
        public static float3 forward() => new float3(0, 0, 1);

        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(
                p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
                p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w,
                p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }

        public static float3 mul(quaternion q, float3 v) => rotate(q, v);

        public static float3 rotate(quaternion q, float3 v)
        {
            float3 u = q.value.xyz;
            float3 t = 2 * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        public static float4 mul(float4x4 m, float4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
        public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
        public static float3 transform(float4x4 m, float3 p) => mul(m, new float4(p, 1)).xyz;

        public static quaternion nlerp(quaternion a, quaternion b, float t)
        {
            float4 bv = dot(a.value, b.value) < 0 ? -b.value : b.value;
            return normalize(new quaternion(lerp(a.value, bv, t)));
        }

        public static quaternion slerp(quaternion a, quaternion b, float t)
        {
            float d = dot(a.value, b.value);
            float4 bv = b.value;
            if (d < 0)
            {
                d = -d;
                bv = -bv;
            }
            if (d > 0.9995f)
            {
                return nlerp(a, new quaternion(bv), t);
            }
            float angle = acos(d), s = sin(angle);
            return new quaternion(a.value * (sin((1 - t) * angle) / s) + bv * (sin(t * angle) / s));
        }
    }

    public static class noise
    {
        // Classic gradient (Perlin) noise, about -1..1.
        public static float cnoise(float3 p)
        {
            int x = (int)MathF.Floor(p.x), y = (int)MathF.Floor(p.y), z = (int)MathF.Floor(p.z);
            float fx = p.x - x, fy = p.y - y, fz = p.z - z;
            float u = Fade(fx), v = Fade(fy), w = Fade(fz);
            float Corner(int i, int j, int k) => Grad(x + i, y + j, z + k, fx - i, fy - j, fz - k);
            float x00 = math.lerp(Corner(0, 0, 0), Corner(1, 0, 0), u), x10 = math.lerp(Corner(0, 1, 0), Corner(1, 1, 0), u);
            float x01 = math.lerp(Corner(0, 0, 1), Corner(1, 0, 1), u), x11 = math.lerp(Corner(0, 1, 1), Corner(1, 1, 1), u);
            return math.lerp(math.lerp(x00, x10, v), math.lerp(x01, x11, v), w);
        }

        static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);

        static float Grad(int x, int y, int z, float fx, float fy, float fz)
        {
            uint h = (uint)x * 0x8DA6B343u ^ (uint)y * 0xD8163841u ^ (uint)z * 0xCB1AB31Fu;
            h = (h ^ (h >> 15)) * 0x2C1B3C6Du;
            h = (h ^ (h >> 12)) & 15;
            float a = h < 8 ? fx : fy, b = h < 4 ? fy : (h == 12 || h == 14 ? fx : fz);
            return ((h & 1) == 0 ? a : -a) + ((h & 2) == 0 ? b : -b);
        }
    }
}
