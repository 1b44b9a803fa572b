using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class StatusIndicatorComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {

        [RegisterBinding(typeof(StatusIndicatorComponent), "isCleaning")]
        public bool isCleaning;

        [RegisterBinding(typeof(StatusIndicatorComponent), "timer")]
        public float timer;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var itemData = new StatusIndicatorComponent();

            itemData.isCleaning = isCleaning;
            itemData.timer = timer;

            __dstManager.AddComponentData(__entity, itemData);
        }
    }
}
