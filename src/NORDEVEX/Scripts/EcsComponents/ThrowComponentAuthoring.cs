/*
 * Adds a ThrowComponent to the converted entity; its single float Value is copied unchanged from
 * the Inspector.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ThrowComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {

        [RegisterBinding(typeof(ThrowComponent), "Value")]
        public float Value;

        /// <summary>
        /// A field left at its default arrives on the entity as 0.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new ThrowComponent();

            itemData.Value = Value;

            dstManager.AddComponentData(entity, itemData);
        }
    }
}
