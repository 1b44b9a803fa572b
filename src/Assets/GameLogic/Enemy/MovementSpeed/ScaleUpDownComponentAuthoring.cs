/*
 * Converts a scale up/down setup into a ScaleUpDownComponent. The Inspector fields are flags,
 * durations, a pattern choice and four float3 vectors, and each is copied into a new struct that
 * is then added to the entity. Every field carries a binding attribute naming its counterpart in
 * the component, and float3 fields are bound per axis. Values such as currentTime and
 * scaleValueTemp are authored too, so whatever the Inspector holds becomes the entity's initial
 * state.
 */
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
        /// <summary>
        /// The enum value is stored as chosen in the Inspector. Convert does not check it against
        /// the loop, scaleUp or scaleDown flags.
        /// </summary>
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
        /// <summary>
        /// startScaleValue and each float3 below name their x, y and z fields in separate bindings.
        /// Renaming one of these component fields means updating all three strings.
        /// </summary>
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

        /// <summary>
        /// The order of the assignments below does not matter, because each one writes a different
        /// field of the local struct. The struct reaches the entity only at AddComponentData.
        /// </summary>
        public void Convert(Unity.Entities.Entity entity, Unity.Entities.EntityManager dstManager, GameObjectConversionSystem conversionSystem) {
            var data = new NORDEVEX.ScaleUpDownComponent();
            data.canScale = canScale;
            data.scalePattern = scalePattern;
            data.loop = loop;
            data.currentTime = currentTime;
            data.duration = duration;
            data.scaleUp = scaleUp;
            data.durationScaleUp = durationScaleUp;
            data.scaleDown = scaleDown;
            data.durationScaleDown = durationScaleDown;
            data.startScaleValue = startScaleValue;
            data.targetScaleValue = targetScaleValue;
            data.scaleValueTemp = scaleValueTemp;
            data.additionParameter = additionParameter;
            data.boolParameter = boolParameter;
            // The struct is passed by value, so the entity gets the filled-in copy, and later
            // changes to data would not reach it.
            dstManager.AddComponentData(entity, data);
        }
    }
}
