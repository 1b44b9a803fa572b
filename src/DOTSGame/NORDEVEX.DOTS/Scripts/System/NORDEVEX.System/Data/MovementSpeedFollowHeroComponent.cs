/*
 * ECS component storing a speed, start and end points and a direction for movement.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct MovementSpeedFollowHeroComponent : IComponentData
    {
        public float speed;
        public float3 start;
        public float3 end;
        public float3 direction;
    }
}
