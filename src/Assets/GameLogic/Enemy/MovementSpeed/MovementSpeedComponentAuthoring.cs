/*
 * Copies Inspector values for speed, direction, end point and an auto-destroy flag into a
 * MovementSpeedComponent when the GameObject is converted to an entity. Binding attributes tie
 * each authoring field to the component field it fills.
 */
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class MovementSpeedComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(MovementSpeedComponent), "speed")]
        public float speed;
        /// <summary>
        /// A float3 is bound one axis at a time, so direction gets three binding entries,
        /// direction.x, .y and .z, rather than one.
        /// </summary>
        [RegisterBinding(typeof(MovementSpeedComponent), "direction.x", true)]
        [RegisterBinding(typeof(MovementSpeedComponent), "direction.y", true)]
        [RegisterBinding(typeof(MovementSpeedComponent), "direction.z", true)]
        public float3 direction;
        [RegisterBinding(typeof(MovementSpeedComponent), "end.x", true)]
        [RegisterBinding(typeof(MovementSpeedComponent), "end.y", true)]
        [RegisterBinding(typeof(MovementSpeedComponent), "end.z", true)]
        public float3 end;
        [RegisterBinding(typeof(MovementSpeedComponent), "autoDestroy")]
        public bool autoDestroy;

        public void Convert(Entity entity, EntityManager dstManager, global::GameObjectConversionSystem conversionSystem)
        {
            var data = new MovementSpeedComponent();
            data.speed = speed;
            data.direction = direction;
            data.end = end;
            data.autoDestroy = autoDestroy;
            // The component is added once here, and DisallowMultipleComponent keeps a second copy
            // of this authoring script off the same GameObject.
            dstManager.AddComponentData(entity, data);
        }
    }
}
