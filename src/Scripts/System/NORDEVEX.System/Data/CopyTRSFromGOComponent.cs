/*
 * ECS component of four flags choosing which of scale, local-to-world, transform and rotation to
 * copy from a GameObject.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct CopyTRSFromGOComponent : IComponentData
    {
        public bool copyScale;
        public bool copyLocalToWorld;
        public bool copyTransform;
        public bool copyRotation;
    }
}
