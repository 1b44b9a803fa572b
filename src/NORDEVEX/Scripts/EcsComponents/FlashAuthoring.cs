using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class FlashAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(Flash), "Value")] public float Value;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var itemData = new Flash();
            itemData.Value = Value;

            __dstManager.AddComponentData(__entity, itemData);
        }
    }
}
