/*
 * Copies the inspector float Value into an EmissionIntensityComponent and adds it to the converted
 * entity, with one RegisterBinding path tying the two Value fields together.
 */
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

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = default(EmissionIntensityComponent);
            component.Value = Value;
            dstManager.AddComponentData(entity, component);
        }
    }
}
