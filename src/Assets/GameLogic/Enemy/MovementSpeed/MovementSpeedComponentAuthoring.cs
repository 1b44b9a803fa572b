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

        public void Convert(Entity __entity, EntityManager __dstManager, global::GameObjectConversionSystem __conversionSystem)
        {
            var __data = new MovementSpeedComponent();
            __data.speed = speed;
            __data.direction = direction;
            __data.end = end;
            __data.autoDestroy = autoDestroy;
            __dstManager.AddComponentData(__entity, __data);
        }
    }
}
