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

        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem) {
            var __data = new NORDEVEX.ScaleAnimatedComponent();
            __data.durationScaleUp = durationScaleUp;
            __data.timerScaleUp = timerScaleUp;
            __data.targetScale = targetScale;
            __data.startScaleDown = startScaleDown;
            __data.durationScaleDown = durationScaleDown;
            __data.timerScaleDown = timerScaleDown;
            __data.beginningScale = beginningScale;
            __dstManager.AddComponentData(__entity, __data);
        }
    }
}
