// Stand-in for Unity.Mathematics: conversions to and from UnityEngine's Vector3 and Quaternion (stubs/, see README).
using UnityEngine;

namespace Unity.Mathematics
{
    public partial struct float3
    {
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
    }

    public partial struct quaternion
    {
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
    }
}
