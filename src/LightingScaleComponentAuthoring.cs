/*
 * Copies a single authored float, unchanged, into a LightingScaleComponent's Value field on the
 * converted entity during GameObject conversion. The binding attribute ties the two fields by
 * name.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    using Unity.Mathematics;
    using NORDEVEX;
    using Unity.Physics;
    using UnityEngine.Scripting;

    [DisallowMultipleComponent]
    public class LightingScaleComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(LightingScaleComponent), nameof(LightingScaleComponent.Value))]
        public float Value;


        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new LightingScaleComponent
            {
                Value = this.Value
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
