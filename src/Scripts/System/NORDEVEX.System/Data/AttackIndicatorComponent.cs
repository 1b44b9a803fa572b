/*
 * ECS component for an attack indicator shaped as a circle, line, path or flash. It holds a radius
 * or size, optional entity tracking, fade durations, a target frame, tracking and lock durations,
 * timers and a clean flag.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct AttackIndicatorComponent : IComponentData
    {
        public enum IndicatorType { Circle, Line, Path, Flash }

        public float  radius;
        public float2 size;
        public bool   useTrackingEntity;
        public Entity trackingEntity;
        public float  fadeInDuration;
        public float  fadeOutDuration;
        public bool   useTargetFrame;

        public float targetFrame;
        public float targetTrackDuration;
        public float targetLockDuration;
        public float timer;
        public float fadeTimer;
        public bool  clean;
        public IndicatorType indicatorType;
    }
}
