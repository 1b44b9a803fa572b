// Stand-in for Unity.Mathematics.RigidTransform, kept with physics (its only user; see README).
namespace Unity.Mathematics
{
    public struct RigidTransform
    {
        public quaternion rot;
        public float3 pos;

        public RigidTransform(quaternion rotation, float3 translation)
        {
            rot = rotation;
            pos = translation;
        }

        public static readonly RigidTransform identity = new RigidTransform(quaternion.identity, float3.zero);
    }
}
