/*
 * ECS component holding one flag that records whether the arrow has emitted.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct ArrowProjectileComponent : IComponentData
    {
        public bool hasEmitted;
    }
}
