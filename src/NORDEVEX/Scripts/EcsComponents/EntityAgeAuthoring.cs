/*
 * Gives the converted entity an EntityAge component whose Value is the float set in the Inspector,
 * copied unchanged during conversion.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EntityAgeAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EntityAge), "Value")] public float Value;

        /// <summary>
        /// A field left untouched arrives on the entity as 0.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new EntityAge();
            itemData.Value = Value;

            dstManager.AddComponentData(entity, itemData);
        }
    }
}
