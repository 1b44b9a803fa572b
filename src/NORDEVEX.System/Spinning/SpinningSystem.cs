/*
 * Rotates ECS entities each frame through two systems. The first does nothing until Resolve
 * fetches a hero position provider from the shared container. After that, each entity either turns
 * about its axis, yaws toward the hero, or swings between two yaw targets around a stored start
 * rotation. The second sets a pure Y rotation from an accumulated angle.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class SpinningSystem : SystemBase, IDynamicResolveSystem
    {
        private IHeroPositionProvider _heroPositionProvider;
        /// <summary>
        /// Guards OnUpdate, which returns early until Resolve has set the provider; UnResolve
        /// restores that idle state.
        /// </summary>
        private bool _resolved = false;

        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
        }

        protected override void OnUpdate()
        {
            if (!_resolved)
                return;

            var dt = Time.DeltaTime;
            // Read once on the main thread so the parallel lambda captures a plain value, not the
            // provider.
            var heroPos = _heroPositionProvider.TargetPosition3;
            Entities.WithAll<SpinningComponent, Rotation, Translation>().ForEach((ref SpinningComponent spin, ref Rotation rots, ref Translation trans) =>
            {
                if (spin.speed != 0f)
                {
                    if (spin.spinPattern == SpinPattern.None)
                    {
                        if (dt != 0f)
                        {
                            var quat = quaternion.AxisAngle(spin.axis, spin.angle);
                            var startRots = rots.Value;
                            // Moves a fraction dt*speed of the way toward the current rotation
                            // turned once more by the axis-angle step, so turn rate scales with
                            // speed and frame time.
                            var endRots = math.nlerp(startRots, math.mul(quat, startRots), dt * spin.speed);
                            rots.Value = endRots;
                        }
                    }
                    else if (spin.spinPattern == SpinPattern.SpinFollowHero)
                    {
                        // Swapping the entity's y for the hero's flattens the direction to the
                        // horizontal plane, so the look rotation only yaws.
                        float3 dif = math.normalize(heroPos - new float3(trans.Value.x, heroPos.y, trans.Value.z));
                        rots.Value = math.nlerp(rots.Value, quaternion.LookRotation(dif, math.up()), spin.speed * dt);
                    }
                    else if (spin.spinPattern == SpinPattern.SpinAroundAngle)
                    {
                        var angle = spin.spinLeft ? spin.angle : 360 - spin.angle;
                        var quatLeft = math.mul(quaternion.Euler(0, angle, 0), spin.startRots);
                        var quatRight = math.mul(quaternion.Euler(0, 180 - angle, 0), spin.startRots);
                        var difAngle = AngleBetweenQuaternions(spin.startRots, rots.Value);
                        var angleToLeft = AngleBetweenQuaternions(quatLeft, rots.Value);
                        var angleToRight = AngleBetweenQuaternions(quatRight, rots.Value);

                        spin.timer += dt;
                        // Direction may change only when the rotation is more than spin.angle from
                        // the start and the timer has passed three seconds. It flips only if the
                        // current target is the nearer one.
                        if (difAngle > spin.angle && spin.timer > 3)
                        {
                            spin.timer = 0;
                            if (spin.spinLeft && angleToLeft < angleToRight)
                            {
                                spin.spinLeft = false;
                                spin.spinRight = true;
                            }
                            else if (spin.spinRight && angleToRight < angleToLeft)
                            {
                                spin.spinRight = false;
                                spin.spinLeft = true;
                            }
                        }
                        rots.Value = math.nlerp(rots.Value, spin.spinLeft ? quatLeft : quatRight, dt * spin.speed);
                    }
                }
            }).ScheduleParallel();
        }

        private static float AngleBetweenQuaternions(quaternion a, quaternion b)
        {
            // The absolute dot treats q and -q as one rotation, and clamping keeps acos in range.
            // Example: identity against a 90° yaw gives a dot of 0.7071, acos 45°, doubled to 90°.
            var num = math.min(math.abs(a.value.x * b.value.x + a.value.y * b.value.y + a.value.z * b.value.z + a.value.w * b.value.w), 1f);
            return (num > 0.999999f) ? 0 : (math.acos(num) * 2 * Mathf.Rad2Deg);
        }
    }

    public class SpinningYSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            var dt = Time.DeltaTime;
            Entities.WithAll<SpinningYComponent, Rotation>().ForEach((ref SpinningYComponent spin, ref Rotation rots) =>
            {
                if (spin.speed != 0f)
                {
                    spin.y += spin.speed * dt;
                    // Replaces the whole rotation from the accumulated angle instead of adding to
                    // it, so any other rotation set on the entity is lost each frame.
                    rots.Value = quaternion.RotateY(spin.y);
                }
            }).ScheduleParallel();
        }
    }
}
