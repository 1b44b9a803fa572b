/*
 * ECS component holding default and target emission values, a running time, and start and end
 * frames.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct EmissionEnemyControlComponent : IComponentData
    {
        public float defaultValue;
        public float targetValue;
        public float currentTime;
        public float startFrame;
        public float endFrame;
    }
}
