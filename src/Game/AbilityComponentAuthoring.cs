/*
 * Copies the AbilityComponent value set in the inspector onto the converted entity unchanged when
 * the GameObject is converted.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    // The authoring class that [GenerateAuthoringComponent] on AbilityComponent stands for.
    [DisallowMultipleComponent]
    public class AbilityComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public AbilityComponent Value;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            dstManager.AddComponentData(entity, Value);
        }
    }
}
