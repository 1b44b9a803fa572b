using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class RotateSpeedComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(RotateSpeedComponent), "speed")]
        public float speed;
        [RegisterBinding(typeof(RotateSpeedComponent), "current")]
        public float current;
        [RegisterBinding(typeof(RotateSpeedComponent), "duration")]
        public float duration;
        [RegisterBinding(typeof(RotateSpeedComponent), "rotEnd")]
        public quaternion rotEnd;
        [RegisterBinding(typeof(RotateSpeedComponent), "rotStart")]
        public quaternion rotStart;

        public void Convert(Entity __entity, EntityManager __dstManager, global::GameObjectConversionSystem __conversionSystem)
        {
            var __data = new RotateSpeedComponent();
            __data.speed = speed;
            __data.current = current;
            __data.duration = duration;
            __data.rotEnd = rotEnd;
            __data.rotStart = rotStart;
            __dstManager.AddComponentData(__entity, __data);
        }
    }
}
