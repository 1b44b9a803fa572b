using Unity.Entities;
using UnityEngine;
using Unity.Rendering;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EmissionIntensityComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EmissionIntensityComponent), "Value")]
        public float Value;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var component = default(EmissionIntensityComponent);
            component.Value = Value;
            __dstManager.AddComponentData(__entity, component);
        }
    }
}
