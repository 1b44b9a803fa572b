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
        [RegisterBinding(typeof(EmissionEnemyControlComponent), "currentTime")]
        public float currentTime;
        [RegisterBinding(typeof(EmissionEnemyControlComponent), "startFrame")]
        public float startFrame;
        [RegisterBinding(typeof(EmissionEnemyControlComponent), "endFrame")]
        public float endFrame;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var temp = default(EmissionEnemyControlComponent);
            temp.defaultValue = defaultValue;
            temp.targetValue = targetValue;
            temp.currentTime = currentTime;
            temp.startFrame = startFrame;
            temp.endFrame = endFrame;
            __dstManager.AddComponentData(__entity, temp);
        }
    }
}
