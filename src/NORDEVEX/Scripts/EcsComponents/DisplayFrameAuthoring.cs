/*
 * Copies a single authored float into a DisplayFrame component on the entity produced from this
 * GameObject during conversion.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class DisplayFrameAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(DisplayFrame), "Value")] public float Value;

        /// <summary>
        /// No range check or rounding is applied, so 2.5 stays 2.5 on the entity.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new DisplayFrame();
            itemData.Value = Value;

            dstManager.AddComponentData(entity, itemData);
        }
    }
}
