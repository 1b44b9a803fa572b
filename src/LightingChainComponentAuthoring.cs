/*
 * Adds a LightingChainComponent with no fields set to the converted entity, because the authoring
 * class has nothing to copy. Only the component's presence is carried over.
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
    public class LightingChainComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new LightingChainComponent
            {
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
