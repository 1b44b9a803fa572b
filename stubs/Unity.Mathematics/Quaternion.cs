// Stand-in for Unity.Mathematics: quaternion (stubs/, see README).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public partial struct quaternion : IEquatable<quaternion>
    {
        public float4 value;

        public static readonly quaternion identity = new quaternion(0, 0, 0, 1);

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }

        public quaternion(float3x3 m)
        {
            float3 a = m.c0, b = m.c1, c = m.c2;
            float tr = a.x + b.y + c.z;
            if (tr > 0)
            {
                float s = MathF.Sqrt(tr + 1) * 2;
                value = new float4((b.z - c.y) / s, (c.x - a.z) / s, (a.y - b.x) / s, 0.25f * s);
            }
            else if (a.x > b.y && a.x > c.z)
            {
                float s = MathF.Sqrt(1 + a.x - b.y - c.z) * 2;
                value = new float4(0.25f * s, (b.x + a.y) / s, (c.x + a.z) / s, (b.z - c.y) / s);
            }
            else if (b.y > c.z)
            {
                float s = MathF.Sqrt(1 + b.y - a.x - c.z) * 2;
                value = new float4((b.x + a.y) / s, 0.25f * s, (c.y + b.z) / s, (c.x - a.z) / s);
            }
            else
            {
                float s = MathF.Sqrt(1 + c.z - a.x - b.y) * 2;
                value = new float4((c.x + a.z) / s, (c.y + b.z) / s, 0.25f * s, (a.y - b.x) / s);
            }
            value /= math.sqrt(math.dot(value, value));
        }

        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = MathF.Sin(angle * 0.5f), c = MathF.Cos(angle * 0.5f);
            return new quaternion(new float4(axis * s, c));
        }

        public static quaternion RotateX(float angle) => AxisAngle(new float3(1, 0, 0), angle);
        public static quaternion RotateY(float angle) => AxisAngle(new float3(0, 1, 0), angle);
        public static quaternion RotateZ(float angle) => AxisAngle(new float3(0, 0, 1), angle);

        public static quaternion Euler(float x, float y, float z, math.RotationOrder order = math.RotationOrder.ZXY) => Euler(new float3(x, y, z), order);

        // Angles in radians; the order names the axes in the order they are applied.
        public static quaternion Euler(float3 xyz, math.RotationOrder order = math.RotationOrder.ZXY)
        {
            quaternion x = RotateX(xyz.x), y = RotateY(xyz.y), z = RotateZ(xyz.z);
            return order switch
            {
                math.RotationOrder.XYZ => math.mul(z, math.mul(y, x)),
                math.RotationOrder.XZY => math.mul(y, math.mul(z, x)),
                math.RotationOrder.YXZ => math.mul(z, math.mul(x, y)),
                math.RotationOrder.YZX => math.mul(x, math.mul(z, y)),
                math.RotationOrder.ZYX => math.mul(x, math.mul(y, z)),
                _ => math.mul(y, math.mul(x, z)),
            };
        }

        // forward and up must be unit length and not collinear.
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 t = math.normalize(math.cross(up, forward));
            return new quaternion(new float3x3(t, math.cross(forward, t), forward));
        }

        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            float fl = math.lengthsq(forward), ul = math.lengthsq(up);
            forward /= MathF.Sqrt(fl);
            up /= MathF.Sqrt(ul);
            float3 t = math.cross(up, forward);
            float tl = math.lengthsq(t);
            t /= MathF.Sqrt(tl);
            float mn = MathF.Min(MathF.Min(fl, ul), tl), mx = MathF.Max(MathF.Max(fl, ul), tl);
            bool ok = mn > 1e-35f && mx < 1e35f && float.IsFinite(fl) && float.IsFinite(ul) && float.IsFinite(tl);
            return ok ? new quaternion(new float3x3(t, math.cross(forward, t), forward)) : identity;
        }

        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => $"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)";
    }
}
