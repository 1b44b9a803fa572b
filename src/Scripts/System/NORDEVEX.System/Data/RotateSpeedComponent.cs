/*
 * ECS component for rotating from a start rotation to an end rotation, with speed, current time
 * and duration.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct RotateSpeedComponent : IComponentData
    {
        public float speed;
        public float current;
        public float duration;
        public quaternion rotEnd;
        public quaternion rotStart;
    }
}
