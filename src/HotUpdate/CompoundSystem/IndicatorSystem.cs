/*
 * Animates an indicator entity through three phases sharing one countdown, indi.time. Appear
 * scales it up and turns it away from offsetRotation as eased progress rises to 1. Waiting holds
 * for delayTime. Disappear plays the easing in reverse, then clears keepAlive on the lifetime
 * component. Each phase change reloads time, and progress divides by transitionTime, so that value
 * must not be zero.
 */
using NORDEVEX.Compute;
using NORDEVEX.Data;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    public class IndicatorSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            float dt = Time.DeltaTime;
            Entities.WithName("IndicatorSystem").ForEach((ref IndicatorComponent indi, ref Rotation rot, ref NonUniformScale sca, ref LifeTimeComponent lt) =>
            {
                // The countdown is decremented before the switch, so every state tests the same
                // updated value against zero.
                indi.time -= dt;

                switch (indi.state)
                {
                    case IndicatorStates.Appear:
                        // Appear progress is 1 minus remaining over total; e.g. transitionTime 0.5
                        // with 0.2 left gives 0.6 before easing.
                        var factor = InterpolationKit.Ease(indi.appearEase, 1 - indi.time / indi.transitionTime);
                        var size = indi.size * factor;
                        sca.Value = new float3(size, size, size);
                        var rotate = indi.rotation * factor; // 顺，正时针，往外转
                        rot.Value = Quaternion.Euler(0, rotate, 0) * indi.offsetRotation;
                        if (indi.time <= 0)
                        {
                            indi.state = IndicatorStates.Waiting;
                            indi.time = indi.delayTime;
                        }
                        break;
                    case IndicatorStates.Waiting:
                        if (indi.time <= 0)
                        {
                            indi.state = IndicatorStates.Disappear;
                            indi.time = indi.transitionTime;
                        }
                        break;
                    case IndicatorStates.Disappear:
                        // Disappear progress is remaining over total, so size and extra rotation
                        // shrink back toward zero and offsetRotation as time drains.
                        var factor2 = InterpolationKit.Ease(indi.disappearEase, indi.time / indi.transitionTime);
                        var size2 = indi.size * factor2;
                        sca.Value = new float3(size2, size2, size2);
                        var rotate2 = indi.rotation * factor2; // 顺，正时针，往外转
                        rot.Value = Quaternion.Euler(0, rotate2, 0) * indi.offsetRotation;
                        if (indi.time <= 0)
                        {
                            lt.keepAlive = false;
                        }
                        break;
                }
            }).ScheduleParallel();
        }
    }
}
