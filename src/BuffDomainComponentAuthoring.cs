using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class BuffDomainComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(BuffDomainComponent), "buffType")]
		public BuffDomainType buffType;
        [RegisterBinding(typeof(BuffDomainComponent), "radius")]
        public float radius;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var component = default(BuffDomainComponent);
            component.buffType = buffType;
            component.radius = radius;
            __dstManager.AddComponentData(__entity, component);
        }
    }
}
