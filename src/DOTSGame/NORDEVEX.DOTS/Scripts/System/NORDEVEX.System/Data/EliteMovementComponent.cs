/*
 * ECS component holding an elite unit's movement setup and live state: movement type, behaviour
 * and queued ability, cooldown, distance and duration settings, spawn and animation IDs for trail,
 * ability and extra effects, generic parameters, and flags and timers.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct EliteMovementComponent : IComponentData
    {
        public UnitAbilityMovementType   movementType;
        public UnitAbilityMoveBehaviour  abilityBehaviour;
        /// <summary>
        /// This has the same enum type as lastAbilityQueue, so the queued ability and the last one
        /// can be compared directly.
        /// </summary>
        public UnitActivationAbilityType activateAbilityQueue;

        public float cooldown;
        public float movementRadiusCondition;
        public float3 moveDirection;
        public float3 moveTargetPosition;
        public float3 moveSourcePosition;
        public float moveDistance;
        public float moveDuration;
        public float abilityCastingDuration;
        public bool  isAbilityAfterMovement;

        public AbilitySpawnID trailSpawnEntityID;
        public AbilitySpawnID abilitySpawnEntityID;
        public AbilitySpawnID additionalSpawnEntityID;
        public AnimStateID    sourceAnimState;
        public AnimStateID    targetAnimState;
        public AnimStateID    additionalAnimState;

        /// <summary>
        /// Generic float4; this struct gives its four slots no fixed meaning.
        /// </summary>
        public float4 parameter;
        public float2 jitter;
        public float frameParameter;

        public bool   isMoving;
        public bool   isHitboxWhenDash;
        public float  timer;
        public float  clampTimer;

        public bool   isTrailActivating;
        public bool   isAbilityActivating;
        public float  clampTravelDistance;
        public UnitActivationAbilityType lastAbilityQueue;
    }
}
