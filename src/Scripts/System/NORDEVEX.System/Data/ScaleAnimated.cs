/*
 * ECS component for scaling up to a target scale over a timed duration, plus a scale-down phase
 * started by a flag, with its own duration, timer and beginning scale.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct ScaleAnimatedComponent : IComponentData
    {
        public float durationScaleUp;
        public float timerScaleUp;
        public float targetScale;

        //declining
        public bool startScaleDown;
        public float durationScaleDown;
        public float timerScaleDown;
        public float beginningScale;
    }
}
