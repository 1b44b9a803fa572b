/*
 * Converts a tween's from, to, duration and time values and the isDisplayFrame flag into a
 * DisplayFrameTweenComponent, which Convert adds to the entity; each field has one binding.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Rendering;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class DisplayFrameTweenComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(DisplayFrameTweenComponent), "from")]
        public float from;
        [RegisterBinding(typeof(DisplayFrameTweenComponent), "to")]
        public float to;
        /// <summary>
        /// duration is copied without checks, so a zero duration reaches the entity unchanged.
        /// </summary>
        [RegisterBinding(typeof(DisplayFrameTweenComponent), "duration")]
        public float duration;
        [RegisterBinding(typeof(DisplayFrameTweenComponent), "time")]
        public float time;
        [RegisterBinding(typeof(DisplayFrameTweenComponent), "isDisplayFrame")]
        public bool isDisplayFrame;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            // Struct members not assigned below keep the zero value from default.
            var component = default(DisplayFrameTweenComponent);
            component.from = from;
            component.to = to;
            component.duration = duration;
            component.time = time;
            component.isDisplayFrame = isDisplayFrame;
            dstManager.AddComponentData(entity, component);
        }
    }
}
