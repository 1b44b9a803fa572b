/*
 * Defines data for numbers shown in the world: an identifier enum, an inspector-editable settings
 * struct of colors and timings, and the per-entity ECS component that holds a number's start
 * point, direction, durations and animation stream choices.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The underlying type is int, with Damage as 0 and Health as 1.
    /// </summary>
    public enum WorldNumberID : int
    {
        Damage,
        Health
    }

    [Serializable]
    public struct WorldNumberSetting
    {
        /// <summary>
        /// This is an HDR color picker that includes alpha, so channel values above 1 are allowed.
        /// </summary>
        [ColorUsage(true, true)]
        public Color    colorNormal;
        [ColorUsage(true, true)]
        public Color    colorCrits;
        public float    duration;
        public float    scale;
        public float    movementDuration;
        public float    appearDuration;
        public float    disappearDuration;
        public float    movementY;
        public float    movementXZ;
    }

    [GenerateAuthoringComponent]
    public struct WorldNumberComponent : IComponentData
    {
        public float3               startPoint;
        public WorldNumberID        type;

        public float                movementDuration;
        public float                scale;
        public float2               direction;

        public float                movementY;
        public float                movementXZ;

        public float                appearDuration;
        public float                disappearDuration;

        /// <summary>
        /// These four fields each hold their own StreamAnimationType, so the appear, disappear and
        /// each movement axis can use different curves.
        /// </summary>
        public StreamAnimationType  appearStream;
        public StreamAnimationType  disappearStream;
        public StreamAnimationType  movementStreamY;
        public StreamAnimationType  movementStreamXZ;
    }
}
