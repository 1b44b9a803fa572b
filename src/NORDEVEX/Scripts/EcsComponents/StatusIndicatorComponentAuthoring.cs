/*
 * Adds a StatusIndicatorComponent to the converted entity, filled from two Inspector fields: the
 * isCleaning flag and the timer float.
 */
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

        /// <summary>
        /// Both fields are copied verbatim: a timer authored as 3 starts at 3 on the entity, with
        /// no reset or clamping.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new StatusIndicatorComponent();

            itemData.isCleaning = isCleaning;
            itemData.timer = timer;

            dstManager.AddComponentData(entity, itemData);
        }
    }
}
