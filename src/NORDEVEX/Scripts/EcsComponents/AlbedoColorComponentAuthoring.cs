/*
 * Turns a GameObject's authored colour into ECS data at conversion time: the conversion system
 * calls Convert, which copies the float4 Value into a new AlbedoColorComponent and adds it to the
 * converted entity.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class AlbedoColorComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        /// <summary>
        /// Each channel has its own binding path, one per lane.
        /// </summary>
        [RegisterBinding(typeof(AlbedoColorComponent), "Value.y", true)]
        [RegisterBinding(typeof(AlbedoColorComponent), "Value.x", true)]
        [RegisterBinding(typeof(AlbedoColorComponent), "Value.z", true)]
        [RegisterBinding(typeof(AlbedoColorComponent), "Value.w", true)] public float4 Value;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new AlbedoColorComponent();
            itemData.Value = Value;

            dstManager.AddComponentData(entity, itemData);
        }
    }
}
