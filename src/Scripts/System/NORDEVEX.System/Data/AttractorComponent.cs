/*
 * ECS component for an attractor: its type, appear and idle animation types, sub ID, attraction
 * state and distance, speed, bonus, origin and rotation, stream ID, animation parameters, display
 * frame, attract animation and target scale.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct AttractorComponent : IComponentData
    {
        // active data
        public AttractorType attractorType;

        // attractor appearance
        public StreamAnimationType appearAnimationType;
        public StreamAnimationType idleAnimationType;
        public int                 subID;

        public bool  attracted;
        public float attractDistance;
        public bool  useComponentDistance;

        // movement data
        public float         speed;
        public float         bonus;
        public float3        origin;
        public quaternion    rotation;
        /// <summary>
        /// Declared as a short, so stream IDs are limited to the range -32768 to 32767.
        /// </summary>
        public short         streamId;
        public float3        animationParams;

        public float displayFrame;

        public bool  attractAnimation;
        public float targetScale;

        public float3 additionParameters;
    }
}
