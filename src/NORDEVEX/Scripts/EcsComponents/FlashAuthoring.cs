/*
 * Gives the converted entity a Flash component holding the authored float Value, copied unchanged
 * when conversion calls Convert.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class FlashAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(Flash), "Value")] public float Value;

        /// <summary>
        /// Nothing is clamped, so any float, including 0 or a negative, passes through.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new Flash();
            itemData.Value = Value;

            dstManager.AddComponentData(entity, itemData);
        }
    }
}
