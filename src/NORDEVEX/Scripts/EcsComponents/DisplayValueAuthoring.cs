using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class DisplayValueAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(DisplayValue), "Value")] public float Value;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var itemData = new DisplayValue();
            itemData.Value = Value;

            __dstManager.AddComponentData(__entity, itemData);
        }
    }
}
