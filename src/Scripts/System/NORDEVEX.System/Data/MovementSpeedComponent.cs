/*
 * ECS component with a speed, a direction and an end point, plus an auto-destroy flag.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct MovementSpeedComponent : IComponentData
    {
        public float speed;
        public float3 direction;
        public float3 end;

        public bool autoDestroy;
    }
}
