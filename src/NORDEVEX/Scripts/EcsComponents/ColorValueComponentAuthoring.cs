using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ColorValueComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(ColorValueComponent), "Value.x", true)]
        [RegisterBinding(typeof(ColorValueComponent), "Value.y", true)]
        [RegisterBinding(typeof(ColorValueComponent), "Value.z", true)]
        [RegisterBinding(typeof(ColorValueComponent), "Value.w", true)] public float4 Value;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var itemData = new ColorValueComponent();
            itemData.Value = Value;

            __dstManager.AddComponentData(__entity, itemData);
        }
    }
}
