/*
 * Converts a GameObject's emission settings into an EmissionEnemyControlComponent. Convert copies
 * defaultValue, targetValue, currentTime, startFrame and endFrame into a zeroed struct and adds
 * it, with one RegisterBinding path per field.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EmissionEnemyControlComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EmissionEnemyControlComponent), "defaultValue")]
        public float defaultValue;
        [RegisterBinding(typeof(EmissionEnemyControlComponent), "targetValue")]
        public float targetValue;
        /// <summary>
        /// currentTime is copied as authored, so its inspector value is the entity's starting time.
        /// </summary>
        [RegisterBinding(typeof(EmissionEnemyControlComponent), "currentTime")]
        public float currentTime;
        /// <summary>
        /// startFrame and endFrame are copied independently, and nothing here checks that
        /// startFrame is below endFrame.
        /// </summary>
        [RegisterBinding(typeof(EmissionEnemyControlComponent), "startFrame")]
        public float startFrame;
        [RegisterBinding(typeof(EmissionEnemyControlComponent), "endFrame")]
        public float endFrame;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = default(EmissionEnemyControlComponent);
            component.defaultValue = defaultValue;
            component.targetValue = targetValue;
            component.currentTime = currentTime;
            component.startFrame = startFrame;
            component.endFrame = endFrame;
            dstManager.AddComponentData(entity, component);
        }
    }
}
