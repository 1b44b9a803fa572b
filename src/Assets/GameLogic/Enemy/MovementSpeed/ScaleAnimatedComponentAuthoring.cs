/*
 * Turns a scale-animation setup on a GameObject into a ScaleAnimatedComponent during entity
 * conversion. Convert builds a new struct, copies all seven Inspector fields into it and adds it
 * to the entity.
 */
using System;  
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ScaleAnimatedComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity {
        [Unity.Entities.RegisterBinding(typeof(ScaleAnimatedComponent), "durationScaleUp")]
        public float durationScaleUp;
        /// <summary>
        /// The timer fields are copied as authored, so a nonzero value here becomes the entity's
        /// starting timer. Convert does not reset it to zero.
        /// </summary>
        [Unity.Entities.RegisterBinding(typeof(ScaleAnimatedComponent), "timerScaleUp")]
        public float timerScaleUp;
        [Unity.Entities.RegisterBinding(typeof(ScaleAnimatedComponent), "targetScale")]
        public float targetScale;
        [Unity.Entities.RegisterBinding(typeof(ScaleAnimatedComponent), "startScaleDown")]
        public bool startScaleDown;
        [Unity.Entities.RegisterBinding(typeof(ScaleAnimatedComponent), "durationScaleDown")]
        public float durationScaleDown;
        [Unity.Entities.RegisterBinding(typeof(ScaleAnimatedComponent), "timerScaleDown")]
        public float timerScaleDown;
        [Unity.Entities.RegisterBinding(typeof(ScaleAnimatedComponent), "beginningScale")]
        public float beginningScale;

        /// <summary>
        /// A component field that is not assigned below keeps its default value. A new field on
        /// ScaleAnimatedComponent therefore needs a matching assignment here.
        /// </summary>
        public void Convert(Unity.Entities.Entity entity, Unity.Entities.EntityManager dstManager, GameObjectConversionSystem conversionSystem) {
            var data = new NORDEVEX.ScaleAnimatedComponent();
            data.durationScaleUp = durationScaleUp;
            data.timerScaleUp = timerScaleUp;
            data.targetScale = targetScale;
            data.startScaleDown = startScaleDown;
            data.durationScaleDown = durationScaleDown;
            data.timerScaleDown = timerScaleDown;
            data.beginningScale = beginningScale;
            dstManager.AddComponentData(entity, data);
        }
    }
}
