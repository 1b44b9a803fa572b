/*
 * ECS component for spawning a prop at an interval, using a timer, a per-spawn lifetime and a
 * position offset. It also carries an optional scale override, an optional rotation offset, and a
 * gradient flag or a color override.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct AfterImageEmitterComponent : IComponentData
    {
        public float lifetime;
        public float interval;
        public float timer;
        public EntityPropID propID;
        public float3 offset;

        public bool changeScale;
        public float scaleValue;

        public bool useOffsetRotation;
        public quaternion eulerOffsetRotation;

        public bool useGradient;
        public float4 colorOverride;
    }
}
