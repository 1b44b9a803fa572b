/*
 * Copies an authored integer item ID into a MinimapComponent on the converted entity during
 * GameObject conversion. RegisterBinding ties the field to the component's itemID, and the value
 * is passed through without any check.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    using Unity.Mathematics;
    using NORDEVEX;
    using Unity.Physics;
    using UnityEngine.Scripting;

    [DisallowMultipleComponent]
    public class MinimapComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(MinimapComponent), nameof(MinimapComponent.itemID))]
        public int itemID;





        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new MinimapComponent
            {
                itemID = this.itemID
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
