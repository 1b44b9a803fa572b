/*
 * Converts an elite unit's movement and ability settings into an EliteMovementComponent on the
 * converted entity. Convert zero-initializes the struct, copies all twenty-nine authoring fields
 * by name and adds the result in one AddComponentData call. RegisterBinding gives scalar, bool and
 * typed-ID fields one path each and gives float2, float3 and float4 fields one path per element,
 * so the strings must track the component's field names. Fields such as timer, clampTimer,
 * isMoving and the activating flags are copied like the rest, so whatever the inspector holds
 * becomes their starting value.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EliteMovementComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EliteMovementComponent), "movementType")]
        public UnitAbilityMovementType movementType;
        [RegisterBinding(typeof(EliteMovementComponent), "abilityBehaviour")]
        public UnitAbilityMoveBehaviour abilityBehaviour;
        /// <summary>
        /// activateAbilityQueue and lastAbilityQueue share the type UnitActivationAbilityType but
        /// are authored separately, and Convert copies each to its own component field.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "activateAbilityQueue")]
        public UnitActivationAbilityType activateAbilityQueue;
        /// <summary>
        /// cooldown, movementRadiusCondition and the distance and duration floats below are copied
        /// without range checks, so zero or negative values reach the entity unchanged.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "cooldown")]
        public float cooldown;
        [RegisterBinding(typeof(EliteMovementComponent), "movementRadiusCondition")]
        public float movementRadiusCondition;
        /// <summary>
        /// moveDirection is bound in z, y, x order, but each path names its element, so a direction
        /// of (0, 0, 1) maps to moveDirection.z = 1 whatever the order.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "moveDirection.z", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveDirection.y", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveDirection.x", true)]
        public float3 moveDirection;
        /// <summary>
        /// moveTargetPosition and moveSourcePosition each take three element bindings, listed in
        /// different orders with the same result.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "moveTargetPosition.x", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveTargetPosition.z", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveTargetPosition.y", true)]
        public float3 moveTargetPosition;
        [RegisterBinding(typeof(EliteMovementComponent), "moveSourcePosition.x", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveSourcePosition.y", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveSourcePosition.z", true)]
        public float3 moveSourcePosition;
        [RegisterBinding(typeof(EliteMovementComponent), "moveDistance")]
        public float moveDistance;
        [RegisterBinding(typeof(EliteMovementComponent), "moveDuration")]
        public float moveDuration;
        [RegisterBinding(typeof(EliteMovementComponent), "abilityCastingDuration")]
        public float abilityCastingDuration;
        [RegisterBinding(typeof(EliteMovementComponent), "isAbilityAfterMovement")]
        public bool isAbilityAfterMovement;
        /// <summary>
        /// The three AbilitySpawnID fields are independent, and nothing here requires them to
        /// differ.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "trailSpawnEntityID")]
        public AbilitySpawnID trailSpawnEntityID;
        [RegisterBinding(typeof(EliteMovementComponent), "abilitySpawnEntityID")]
        public AbilitySpawnID abilitySpawnEntityID;
        [RegisterBinding(typeof(EliteMovementComponent), "additionalSpawnEntityID")]
        public AbilitySpawnID additionalSpawnEntityID;
        /// <summary>
        /// sourceAnimState, targetAnimState and additionalAnimState are copied as three separate
        /// AnimStateID values.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "sourceAnimState")]
        public AnimStateID sourceAnimState;
        [RegisterBinding(typeof(EliteMovementComponent), "targetAnimState")]
        public AnimStateID targetAnimState;
        [RegisterBinding(typeof(EliteMovementComponent), "additionalAnimState")]
        public AnimStateID additionalAnimState;
        /// <summary>
        /// parameter is a float4 bound through all four elements, listed y, x, w, z.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "parameter.y", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "parameter.x", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "parameter.w", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "parameter.z", true)]
        public float4 parameter;
        /// <summary>
        /// jitter is a float2, so it has only x and y bindings.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "jitter.x", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "jitter.y", true)]
        public float2 jitter;
        [RegisterBinding(typeof(EliteMovementComponent), "frameParameter")]
        public float frameParameter;
        [RegisterBinding(typeof(EliteMovementComponent), "isMoving")]
        public bool isMoving;
        [RegisterBinding(typeof(EliteMovementComponent), "isHitboxWhenDash")]
        public bool isHitboxWhenDash;
        /// <summary>
        /// timer and clampTimer are copied rather than reset, so the entity's timers start from any
        /// nonzero inspector value.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "timer")]
        public float timer;
        [RegisterBinding(typeof(EliteMovementComponent), "clampTimer")]
        public float clampTimer;
        [RegisterBinding(typeof(EliteMovementComponent), "isTrailActivating")]
        public bool isTrailActivating;
        [RegisterBinding(typeof(EliteMovementComponent), "isAbilityActivating")]
        public bool isAbilityActivating;
        [RegisterBinding(typeof(EliteMovementComponent), "clampTravelDistance")]
        public float clampTravelDistance;
        [RegisterBinding(typeof(EliteMovementComponent), "lastAbilityQueue")]
        public UnitActivationAbilityType lastAbilityQueue;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            // default() zeroes the struct first, so any member not assigned in the lines below
            // stays at zero.
            var component = default(EliteMovementComponent);
            component.movementType = movementType;
            component.abilityBehaviour = abilityBehaviour;
            component.activateAbilityQueue = activateAbilityQueue;
            component.cooldown = cooldown;
            component.movementRadiusCondition = movementRadiusCondition;
            component.moveDirection = moveDirection;
            component.moveTargetPosition = moveTargetPosition;
            component.moveSourcePosition = moveSourcePosition;
            component.moveDistance = moveDistance;
            component.moveDuration = moveDuration;
            component.abilityCastingDuration = abilityCastingDuration;
            component.isAbilityAfterMovement = isAbilityAfterMovement;
            // Each spawn ID is copied to the field of the same name, and because they share one
            // type, swapping two of these lines would still compile while crossing the values.
            component.trailSpawnEntityID = trailSpawnEntityID;
            component.abilitySpawnEntityID = abilitySpawnEntityID;
            component.additionalSpawnEntityID = additionalSpawnEntityID;
            component.sourceAnimState = sourceAnimState;
            component.targetAnimState = targetAnimState;
            component.additionalAnimState = additionalAnimState;
            component.parameter = parameter;
            component.jitter = jitter;
            component.frameParameter = frameParameter;
            component.isMoving = isMoving;
            component.isHitboxWhenDash = isHitboxWhenDash;
            component.timer = timer;
            component.clampTimer = clampTimer;
            component.isTrailActivating = isTrailActivating;
            component.isAbilityActivating = isAbilityActivating;
            component.clampTravelDistance = clampTravelDistance;
            component.lastAbilityQueue = lastAbilityQueue;
            // The struct is added by value, so edits to the MonoBehaviour after conversion do not
            // change this entity.
            dstManager.AddComponentData(entity, component);
        }
    }
}
