/*
 * ECS component holding a target point to follow and a disable flag.
 */
using Unity.Entities;
using Unity.Mathematics;
namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct LightingFollow : IComponentData
    {
        public float3 target;
        public bool disable;
    }
}
