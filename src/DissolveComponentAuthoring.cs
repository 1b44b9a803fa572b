/*
 * Copies the single inspector float Value into a DissolveComponent and adds it to the converted
 * entity; the binding path "Value" must match the component's field name.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class DissolveComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(DissolveComponent), "Value")]
        public float Value;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = default(DissolveComponent);
            component.Value = Value;
            dstManager.AddComponentData(entity, component);
        }
    }
}
