/*
 * ECS component for spinning around an axis at a speed, with an angle, timer, left and right
 * flags, a start rotation and a fixed-axis flag; its serializable pattern enum defaults to None.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct SpinningComponent : IComponentData
    {
        public SpinPattern spinPattern;
        public float angle;
        public float speed;
        public float3 axis;
        public float timer;
        public bool spinLeft;
        public bool spinRight;
        //startRots
        public quaternion startRots;
        public bool fixedSpinAxis;
    }
    
    [Serializable]
    public enum SpinPattern
    {
        None
      , SpinFollowHero
      , SpinAroundAngle
    }
}
