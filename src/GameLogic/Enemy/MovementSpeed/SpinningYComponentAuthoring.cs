using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class SpinningYComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(SpinningYComponent), "y")]
        public float y;
        [RegisterBinding(typeof(SpinningYComponent), "speed")]
        public float speed;

        public void Convert(Entity __entity, EntityManager __dstManager, global::GameObjectConversionSystem __conversionSystem)
        {
            var __data = new SpinningYComponent();
            __data.y = y;
            __data.speed = speed;
            __dstManager.AddComponentData(__entity, __data);
        }
    }
}
