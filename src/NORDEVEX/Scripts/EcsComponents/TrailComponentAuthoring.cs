/*
 * Converts authored trail settings into a TrailComponent on the entity: Convert copies the two
 * progress floats, the initialized flag and the float3 prevPosition verbatim.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class TrailComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        
        [RegisterBinding(typeof(TrailComponent), "progressOverDistance")]
        public float progressOverDistance;

        [RegisterBinding(typeof(TrailComponent), "progressMaximum")]
        public float progressMaximum;

        [RegisterBinding(typeof(TrailComponent), "initialized")]
        public bool initialized;

        /// <summary>
        /// Bound per axis, with one path each for x, y and z.
        /// </summary>
        [RegisterBinding(typeof(TrailComponent), "prevPosition.x", true)]
        [RegisterBinding(typeof(TrailComponent), "prevPosition.y", true)]
        [RegisterBinding(typeof(TrailComponent), "prevPosition.z", true)]
        public float3 prevPosition;


        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new TrailComponent();

            itemData.progressOverDistance = progressOverDistance;
            itemData.progressMaximum = progressMaximum;
            itemData.initialized = initialized;
            // prevPosition is not taken from the GameObject's transform: an untouched field gives
            // (0, 0, 0), and initialized keeps whatever the Inspector set.
            itemData.prevPosition = prevPosition;
            dstManager.AddComponentData(entity, itemData);
        }
    }
}
