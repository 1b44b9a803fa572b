/*
 * Converts a GameObject's boomerang projectile settings into a BoomerangProjectileComponent.
 * Convert copies the five inspector fields into a zeroed struct and adds it to the converted
 * entity, and RegisterBinding ties each field to the component field of the same name.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class BoomerangProjectileComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        /// <summary>
        /// direction is bound element by element, so x, y and z each have their own path.
        /// </summary>
        [RegisterBinding(typeof(BoomerangProjectileComponent), "direction.x", true)]
        [RegisterBinding(typeof(BoomerangProjectileComponent), "direction.y", true)]
        [RegisterBinding(typeof(BoomerangProjectileComponent), "direction.z", true)]
        public float3 direction;
        [RegisterBinding(typeof(BoomerangProjectileComponent), "speed")]
        public float speed;
        [RegisterBinding(typeof(BoomerangProjectileComponent), "backwardPhrase")]
        public bool backwardPhrase;
        [RegisterBinding(typeof(BoomerangProjectileComponent), "forwardDuration")]
        public float forwardDuration;
        /// <summary>
        /// time is copied like the other fields, so its inspector value becomes the entity's
        /// starting value.
        /// </summary>
        [RegisterBinding(typeof(BoomerangProjectileComponent), "time")]
        public float time;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = default(BoomerangProjectileComponent);
            component.direction = direction;
            component.speed = speed;
            component.backwardPhrase = backwardPhrase;
            component.forwardDuration = forwardDuration;
            component.time = time;
            dstManager.AddComponentData(entity, component);
        }
    }
}
