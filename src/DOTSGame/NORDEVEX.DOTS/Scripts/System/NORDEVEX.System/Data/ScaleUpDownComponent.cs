/*
 * ECS component for scaling an entity between a start scale and a target scale over time, with
 * optional fade-in and fade-out durations, looping, a cached world-space scale and a pattern. The
 * pattern enum below lists the two kinds, and its serializable attribute lets it appear in
 * serialized data.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct ScaleUpDownComponent : IComponentData
    {
        public bool          canScale;
        public ScalePattern  scalePattern;
        public bool          loop;
        public float         currentTime;
        public float         duration;
        public bool          scaleUp;
        public float         durationScaleUp; // fade in duration
        public bool          scaleDown;
        public float         durationScaleDown; // fade out duration
        public float3        startScaleValue;
        public float3        targetScaleValue;
        public float3        scaleValueTemp; //cache scale value unit world space
        public float3        additionParameter;
        public bool          boolParameter;
    }

    [Serializable]
    public enum ScalePattern
    {
        /// <summary>
        /// This is the first member, so it is 0 and is the pattern of any unset component.
        /// </summary>
        Distortion
      , Pulse

    }
}
