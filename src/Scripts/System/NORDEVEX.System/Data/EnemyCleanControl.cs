/*
 * ECS component, without a generated authoring component, holding initialization and delay state,
 * frame counters for translation and rotation, a start rotation, and per-axis translation and
 * rotation modifiers.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct EnemyCleanControlComponent : IComponentData
    {
        public bool   initialized;
        public bool   delayedActive;
        public float  delayTimer;
        public float  frame;
        public float  frameRot;
        public quaternion startRotation;
        public float3 transModifiers;
        public float3 rotModifiers;
    }
}
