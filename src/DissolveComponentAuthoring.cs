using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class DissolveComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(DissolveComponent), "Value")]
        public float Value;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var component = default(DissolveComponent);
            component.Value = Value;
            __dstManager.AddComponentData(__entity, component);
        }
    }
}
