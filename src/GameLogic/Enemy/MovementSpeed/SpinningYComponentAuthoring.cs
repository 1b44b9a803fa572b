/*
 * Copies two authored floats, y and speed, into a SpinningYComponent on the converted entity.
 * Neither value is changed or checked on the way.
 */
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

        public void Convert(Entity entity, EntityManager dstManager, global::GameObjectConversionSystem conversionSystem)
        {
            var data = new SpinningYComponent();
            data.y = y;
            data.speed = speed;
            dstManager.AddComponentData(entity, data);
        }
    }
}
