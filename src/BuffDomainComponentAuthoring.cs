/*
 * Converts a GameObject into an entity with a BuffDomainComponent that holds the inspector's
 * buffType and radius, each bound by RegisterBinding to the component field of the same name.
 */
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

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = default(BuffDomainComponent);
            component.buffType = buffType;
            component.radius = radius;
            // A radius of zero or below is copied unchanged; nothing here clamps or checks it.
            dstManager.AddComponentData(entity, component);
        }
    }
}
