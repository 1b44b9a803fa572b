using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ThrowComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {

        [RegisterBinding(typeof(ThrowComponent), "Value")]
        public float Value;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var itemData = new ThrowComponent();

            itemData.Value = Value;

            __dstManager.AddComponentData(__entity, itemData);
        }
    }
}
