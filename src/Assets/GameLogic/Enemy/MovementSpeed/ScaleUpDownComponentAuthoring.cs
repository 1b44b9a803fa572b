using System;
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ScaleUpDownComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity {
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "canScale")]
        public bool canScale;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "scalePattern")]
        public ScalePattern scalePattern;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "loop")]
        public bool loop;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "currentTime")]
        public float currentTime;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "duration")]
        public float duration;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "scaleUp")]
        public bool scaleUp;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "durationScaleUp")]
        public float durationScaleUp;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "scaleDown")]
        public bool scaleDown;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "durationScaleDown")]
        public float durationScaleDown;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "startScaleValue.x", true)]
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "startScaleValue.y", true)]
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "startScaleValue.z", true)]
        public float3 startScaleValue;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "targetScaleValue.x", true)]
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "targetScaleValue.y", true)]
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "targetScaleValue.z", true)]
        public float3 targetScaleValue;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "scaleValueTemp.x", true)]
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "scaleValueTemp.y", true)]
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "scaleValueTemp.z", true)]
        public float3 scaleValueTemp;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "additionParameter.x", true)]
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "additionParameter.y", true)]
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "additionParameter.z", true)]
        public float3 additionParameter;
        [Unity.Entities.RegisterBinding(typeof(ScaleUpDownComponent), "boolParameter")]
        public bool boolParameter;

        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem) {
            var __data = new NORDEVEX.ScaleUpDownComponent();
            __data.canScale = canScale;
            __data.scalePattern = scalePattern;
            __data.loop = loop;
            __data.currentTime = currentTime;
            __data.duration = duration;
            __data.scaleUp = scaleUp;
            __data.durationScaleUp = durationScaleUp;
            __data.scaleDown = scaleDown;
            __data.durationScaleDown = durationScaleDown;
            __data.startScaleValue = startScaleValue;
            __data.targetScaleValue = targetScaleValue;
            __data.scaleValueTemp = scaleValueTemp;
            __data.additionParameter = additionParameter;
            __data.boolParameter = boolParameter;
            __dstManager.AddComponentData(__entity, __data);
        }
    }
}
