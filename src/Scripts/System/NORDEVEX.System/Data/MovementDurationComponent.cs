using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// ECS component for timed movement between start and end points, with current time, total
    /// duration and a time speed.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct MovementDurationComponent : IComponentData
    {
        public float current;
        public float duration;
        public float timeSpeed;
        public float3 start;
        public float3 end;
    }
}
