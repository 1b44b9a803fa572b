/*
 * ECS component marking an invincibility window between a start frame and an end frame of a
 * trigger animation state, with a live flag.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct EnemyInvincibleFrameComponent : IComponentData
    {
        public bool isIframe;
        public AnimStateID triggerState;
        public float startFrame;
        public float endFrame;
    }
}
