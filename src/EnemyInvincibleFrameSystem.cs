/*
 * Marks enemies untargetable during a frame window of one animation state. While the animator is
 * in triggerState and the display frame lies between startFrame and endFrame inclusive, both
 * untargetable and isIframe are set. They are cleared outside the window, or once the state
 * changes away after the flag was set.
 */
using Unity.Entities;
using Unity.Burst;

namespace NORDEVEX
{
    public class EnemyInvincibleFrameSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            Entities
                .WithName("ToggleInvincibleFrames")
                .WithBurst()
                .ForEach((Entity en, int entityInQueryIndex,
                    ref EnemyInvincibleFrameComponent iFrameControl,
                    ref DisplayFrame displayFrame,
                    ref AnimatorComponent animator,
                    ref UnitMoveComponent unitMove) =>
                {
                    // A None trigger, or a window whose start is not below its end, disables the
                    // component and leaves both flags untouched.
                    if (iFrameControl.triggerState == AnimStateID.None || iFrameControl.startFrame >= iFrameControl.endFrame) return;

                    if (animator.currentState == iFrameControl.triggerState)
                    {
                        // With start 5 and end 12, frame 12 is untargetable and frame 12.5 is not.
                        if (displayFrame.Value >= iFrameControl.startFrame && displayFrame.Value <= iFrameControl.endFrame)
                        {
                            unitMove.untargetable = true;
                            iFrameControl.isIframe = true;
                        }
                        else
                        {
                            unitMove.untargetable = false;
                            iFrameControl.isIframe = false;
                        }
                    }
                    else if (animator.currentState != iFrameControl.triggerState && iFrameControl.isIframe)
                    {
                        unitMove.untargetable = false;
                        iFrameControl.isIframe = false;
                    }
                }).ScheduleParallel();
        }
    }
}
