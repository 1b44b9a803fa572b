/*
 * Turns a GameObject's authored float4 into ECS data at conversion time: Convert copies Value
 * unchanged into a new ColorValueComponent and adds it to the converted entity.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ColorValueComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        /// <summary>
        /// Each channel, x through w, gets its own binding path, so all four lanes of Value are
        /// covered.
        /// </summary>
        [RegisterBinding(typeof(ColorValueComponent), "Value.x", true)]
        [RegisterBinding(typeof(ColorValueComponent), "Value.y", true)]
        [RegisterBinding(typeof(ColorValueComponent), "Value.z", true)]
        [RegisterBinding(typeof(ColorValueComponent), "Value.w", true)] public float4 Value;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new ColorValueComponent();
            itemData.Value = Value;

            dstManager.AddComponentData(entity, itemData);
        }
    }
}
