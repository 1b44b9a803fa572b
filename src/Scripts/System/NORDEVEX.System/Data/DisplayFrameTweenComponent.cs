/*
 * ECS component tweening a value from one number to another over a duration, with elapsed time and
 * a display-frame flag.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct DisplayFrameTweenComponent : IComponentData
    {
        public float from;
        public float to;
        public float duration;
        public float time;
        public bool  isDisplayFrame;
    }
}
