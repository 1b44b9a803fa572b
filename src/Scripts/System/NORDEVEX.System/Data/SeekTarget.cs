/*
 * ECS component for seeking: speeds, rotation speed, keep distance and its behaviour, wandering
 * settings and timer, other-target seeking with a location and timeout, direction offset, current
 * direction and distance to the hero.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct SeekTarget : IComponentData
    {
        public float speed;
        public float defaultSpeed;
        public float rotationSpeed;
        public float keepDistance;
        public WanderingBehavior wanderingBehavior;
        /// <summary>
        /// These are byte fields, so the wandering distances and radius are whole numbers from 0 to
        /// 255.
        /// </summary>
        public byte wanderingActivationDistance;
        public byte wanderingBreakDistance;
        public byte wanderingRadius;
        public KeepDistanceBehavior keepDistanceBehavior;

        public float wanderingTimer;
        public bool seekOtherTarget;
        public float directionOffsetAngle;
        public float directionOffsetDampingDistance;

        public float3 seekLocation;
        public float seekOtherTargetTimeout;
        public float3 currentDirection;
        public float distToHero;
    }
}
