using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EntityAgeAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EntityAge), "Value")] public float Value;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var itemData = new EntityAge();
            itemData.Value = Value;

            __dstManager.AddComponentData(__entity, itemData);
        }
    }
}
