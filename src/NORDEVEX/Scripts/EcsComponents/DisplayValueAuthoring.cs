/*
 * Copies a single authored float into a DisplayValue component on the converted entity when the
 * conversion system calls Convert.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class DisplayValueAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(DisplayValue), "Value")] public float Value;

        /// <summary>
        /// The value is copied as is, so a negative number reaches the entity unchanged.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new DisplayValue();
            itemData.Value = Value;

            dstManager.AddComponentData(entity, itemData);
        }
    }
}
