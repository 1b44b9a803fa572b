/*
 * Builds a per-entity progress value from the distance each trail entity moves in world space per
 * frame, capped at a maximum. It runs after LocalToParentSystem so LocalToWorld holds this frame's
 * position.
 */
using NORDEVEX.Rendering;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX
{
    [UpdateInGroup(typeof(TransformSystemGroup))]
    [UpdateAfter(typeof(LocalToParentSystem))]
    public class TrailSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            Entities
                .ForEach((
                        ref TrailComponent trail,
                        ref Progress progress,
                        ref LocalToWorld ltw) =>
                    {
                        // The first update only records a start position and zeroes progress, so
                        // nothing is added for it.
                        if (!trail.initialized)
                        {
                            progress.Value = 0;
                            trail.prevPosition = ltw.Position;
                            trail.initialized = true;
                            return;
                        }

                        var speed = math.distance(trail.prevPosition, ltw.Position);
                        // Example: moving 0.5 units with progressOverDistance 2 from progress 0.3
                        // gives 1.3, cut to 1 when progressMaximum is 1.
                        progress.Value = math.min(trail.progressMaximum, progress.Value + speed * trail.progressOverDistance);
                        trail.prevPosition = ltw.Position;
                    }
                )
                .ScheduleParallel();
        }
    }
}
