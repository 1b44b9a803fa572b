/*
 * Turns a breakable prop's inspector settings into a BreakablePropComponent on the converted
 * entity. Convert builds the struct from default, copies all twenty authoring fields, which
 * include boolean flags, floats, typed IDs, a float3, an int2 and a float4, and adds the result
 * once. The RegisterBinding attributes give each scalar field one path and each vector field one
 * path per element, and they match component field names as strings.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class BreakablePropComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(BreakablePropComponent), "isChest")]
        public bool isChest;
        [RegisterBinding(typeof(BreakablePropComponent), "isBreakableEntity")]
        public bool isBreakableEntity;
        /// <summary>
        /// Flags such as isBroken and isCleared are copied exactly as set in the inspector, so a
        /// prop can be authored already in that state.
        /// </summary>
        [RegisterBinding(typeof(BreakablePropComponent), "isBroken")]
        public bool isBroken;
        [RegisterBinding(typeof(BreakablePropComponent), "isCleared")]
        public bool isCleared;
        [RegisterBinding(typeof(BreakablePropComponent), "isBreakProp")]
        public bool isBreakProp;
        [RegisterBinding(typeof(BreakablePropComponent), "canDistortion")]
        public bool canDistortion;
        [RegisterBinding(typeof(BreakablePropComponent), "isGround")]
        public bool isGround;
        [RegisterBinding(typeof(BreakablePropComponent), "canSpawnDust")]
        public bool canSpawnDust;
        [RegisterBinding(typeof(BreakablePropComponent), "intervalTimeSpawnDust")]
        public float intervalTimeSpawnDust;
        /// <summary>
        /// timer and invulnerableTimer are not reset here, so their inspector values become the
        /// entity's starting values.
        /// </summary>
        [RegisterBinding(typeof(BreakablePropComponent), "timer")]
        public float timer;
        [RegisterBinding(typeof(BreakablePropComponent), "canAffectEffect")]
        public bool canAffectEffect;
        [RegisterBinding(typeof(BreakablePropComponent), "breakPropID")]
        public EntityPropID breakPropID;
        [RegisterBinding(typeof(BreakablePropComponent), "type")]
        public BreakableEntityType type;
        [RegisterBinding(typeof(BreakablePropComponent), "hp")]
        public float hp;
        [RegisterBinding(typeof(BreakablePropComponent), "flashTime")]
        public float flashTime;
        [RegisterBinding(typeof(BreakablePropComponent), "invulnerableTimer")]
        public float invulnerableTimer;
        [RegisterBinding(typeof(BreakablePropComponent), "force")]
        public float force;
        /// <summary>
        /// forceOrigin takes three element bindings; a value of (0, 5, 0) maps to forceOrigin.x =
        /// 0, forceOrigin.y = 5 and forceOrigin.z = 0.
        /// </summary>
        [RegisterBinding(typeof(BreakablePropComponent), "forceOrigin.x", true)]
        [RegisterBinding(typeof(BreakablePropComponent), "forceOrigin.y", true)]
        [RegisterBinding(typeof(BreakablePropComponent), "forceOrigin.z", true)]
        public float3 forceOrigin;
        /// <summary>
        /// coordinate is an int2, so only x and y are bound; integer elements use the same
        /// per-element path form as the float vectors.
        /// </summary>
        [RegisterBinding(typeof(BreakablePropComponent), "coordinate.x", true)]
        [RegisterBinding(typeof(BreakablePropComponent), "coordinate.y", true)]
        public int2 coordinate;
        /// <summary>
        /// parameters is a float4, so it needs a fourth binding for w.
        /// </summary>
        [RegisterBinding(typeof(BreakablePropComponent), "parameters.x", true)]
        [RegisterBinding(typeof(BreakablePropComponent), "parameters.y", true)]
        [RegisterBinding(typeof(BreakablePropComponent), "parameters.z", true)]
        [RegisterBinding(typeof(BreakablePropComponent), "parameters.w", true)]
        public float4 parameters;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            // Starting from default leaves any struct member not assigned below at its zero value.
            var component = default(BreakablePropComponent);
            component.isChest = isChest;
            component.isBreakableEntity = isBreakableEntity;
            component.isBroken = isBroken;
            component.isCleared = isCleared;
            component.isBreakProp = isBreakProp;
            component.canDistortion = canDistortion;
            component.isGround = isGround;
            component.canSpawnDust = canSpawnDust;
            component.intervalTimeSpawnDust = intervalTimeSpawnDust;
            component.timer = timer;
            component.canAffectEffect = canAffectEffect;
            component.breakPropID = breakPropID;
            component.type = type;
            component.hp = hp;
            component.flashTime = flashTime;
            component.invulnerableTimer = invulnerableTimer;
            component.force = force;
            component.forceOrigin = forceOrigin;
            component.coordinate = coordinate;
            component.parameters = parameters;
            // The component is added once, with every field already set, rather than being added
            // first and then filled in field by field.
            dstManager.AddComponentData(entity, component);
        }
    }
}
