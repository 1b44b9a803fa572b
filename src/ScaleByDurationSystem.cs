/*
 * Animates the non-uniform scale of every entity carrying a ScaleUpDownComponent, in parallel, by
 * stepping each one through timed phases with linear interpolation. OnUpdate sizes a persistent
 * entity list, then schedules a ForEach that writes the new scale. Entities that finish a
 * Distortion growth phase are appended to that list. The list is shared between the job and the
 * main thread: HandleOnComplete is registered with TaskMasterSystem against the job's handle, and
 * it drains the list into the breakable-prop manager. Resolve must have supplied that manager
 * before HandleOnComplete runs.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    public class ScaleByDurationSystem : SystemBase, IDynamicResolveSystem
    {
        private TaskMasterSystem _taskMasterSystem;
        private IBreakablePropManager _breakablePropManager;
        /// <summary>
        /// The parallel job appends entities to this persistent list, and HandleOnComplete reads
        /// and clears it; it is disposed in OnDestroy.
        /// </summary>
        private Unity.Collections.NativeList<Entity> _entityBuffer;
        private bool _resolved;

        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            // The manager is fetched from the shared container rather than at creation, and
            // HandleOnComplete calls AddForce on it, so this must run before any entity is queued.
            _breakablePropManager = CoreLifetimeScope.SharedContainer.Resolve<IBreakablePropManager>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _entityBuffer = new Unity.Collections.NativeList<Entity>(0, Unity.Collections.Allocator.Persistent);
        }

        protected override void OnDestroy()
        {
            _entityBuffer.Dispose();
        }
        
        protected override void OnUpdate()
        {
            float deltaTime = Time.DeltaTime;
            var query = GetEntityQuery(typeof(ScaleUpDownComponent));
            var capacity = query.CalculateEntityCount();
            // AddNoResize cannot grow the list, so capacity is raised to at least the number of
            // entities with ScaleUpDownComponent. The ForEach visits only a subset of those and
            // adds each entity at most once; capacity is never shrunk.
            if (capacity > _entityBuffer.Capacity)
            {
                _entityBuffer.Capacity = capacity;
            }

            var entityBuffer = _entityBuffer.AsParallelWriter();
            Entities.ForEach((Entity entity, 
                ref ScaleUpDownComponent scaleData, ref Translation trans, 
                ref Rotation rots, ref NonUniformScale scale) =>
            {
                // Entities with canScale false keep both their scale and their elapsed time
                // untouched.
                if (!scaleData.canScale) return;

                if (scaleData.scalePattern == ScalePattern.Distortion)
                {
                    scaleData.currentTime += deltaTime;
                    // This is phase progress. For example, duration 2 and deltaTime 0.5 give t of
                    // 0.25, 0.5, 0.75 and 1.0, then 1.25 on the fifth frame, which ends the phase
                    // without writing scale that frame.
                    var t = scaleData.currentTime / scaleData.duration;
                    float x = scaleData.startScaleValue.x;
                    float y = scaleData.startScaleValue.y;
                    float z = scaleData.startScaleValue.z;

                    // Distortion runs three phases in order: scaleUp, then scaleDown, then the
                    // phase flagged by boolParameter, each lasting duration.
                    if (scaleData.scaleUp)
                    {
                        if (t > 1)
                        {
                            scaleData.scaleUp = false;
                            scaleData.scaleDown = true;
                            scaleData.boolParameter = false;
                            // The following tuple assignment evaluates every right-hand value
                            // first, so targetScaleValue and additionParameter swap and the new
                            // start is the scale actually reached.
                            scaleData.currentTime = 0;
                            // 시작값 <-> 타겟값 변경해줌.
                            (scaleData.targetScaleValue, scaleData.additionParameter, scaleData.startScaleValue) = 
                                (scaleData.additionParameter, scaleData.targetScaleValue, scale.Value);
                            
                            // The entity is queued for AddForce once per completed growth phase.
                            entityBuffer.AddNoResize(entity);
                            return;
                        }
                    }
                    else if (scaleData.scaleDown)
                    {
                        if (t > 1)
                        {
                            scaleData.scaleUp = false;
                            scaleData.scaleDown = false;
                            scaleData.boolParameter = true;
                            // The next target comes from scaleValueTemp, the old target moves into
                            // additionParameter, and additionParameter moves into scaleValueTemp,
                            // rotating the three values.
                            scaleData.currentTime = 0;
                            // 시작값 <-> 타겟값 변경해줌.
                            (scaleData.targetScaleValue, scaleData.startScaleValue, scaleData.scaleValueTemp, scaleData.additionParameter) = 
                                (scaleData.scaleValueTemp, scale.Value, scaleData.additionParameter, scaleData.targetScaleValue);
                            return;
                        }
                    }
                    else if (scaleData.boolParameter)
                    {
                        if (t > 1)
                        {
                            // Without loop, scaleUp and canScale both become false, so the entity
                            // stops after this third phase; with loop it restarts at scaleUp.
                            scaleData.scaleUp = scaleData.loop ? true : false;
                            scaleData.scaleDown = false;
                            scaleData.boolParameter = false;
                            scaleData.canScale = scaleData.loop ? true : false;
                            scaleData.currentTime = 0;

                            (scaleData.targetScaleValue, scaleData.startScaleValue, scaleData.scaleValueTemp) =
                                (scaleData.scaleValueTemp, scale.Value, scaleData.targetScaleValue);
                            return;
                        }
                    }

                    // The lerp is not clamped; a t above 1 never reaches it while a phase flag is
                    // set, because that phase returns first.
                    x = math.lerp(scaleData.startScaleValue.x, scaleData.targetScaleValue.x, t);
                    y = math.lerp(scaleData.startScaleValue.y, scaleData.targetScaleValue.y, t);
                    z = math.lerp(scaleData.startScaleValue.z, scaleData.targetScaleValue.z, t);

                    scale.Value = new float3(x, y, z);
                }
                else if (scaleData.scalePattern == ScalePattern.Pulse)
                {
                    scaleData.currentTime += deltaTime;
                    var t = scaleData.currentTime / scaleData.duration;
                    float x = scaleData.startScaleValue.x;
                    float y = scaleData.startScaleValue.y;
                    float z = scaleData.startScaleValue.z;

                    // Pulse alternates only between scaleUp and scaleDown, swapping
                    // targetScaleValue and additionParameter at each end, and never stops by
                    // itself.
                    if (scaleData.scaleUp)
                    {
                        if (t > 1)
                        {
                            scaleData.scaleUp = false;
                            scaleData.scaleDown = true;
                            scaleData.currentTime = 0;
                            // 시작값 <-> 타겟값 변경해줌.
                            (scaleData.targetScaleValue, scaleData.additionParameter, scaleData.startScaleValue) =
                                (scaleData.additionParameter, scaleData.targetScaleValue, scale.Value);
                            return;
                        }
                    }
                    else if (scaleData.scaleDown)
                    {
                        if (t > 1)
                        {
                            scaleData.scaleUp = true;
                            scaleData.scaleDown = false;
                            scaleData.currentTime = 0;
                            // 시작값 <-> 타겟값 변경해줌.
                            (scaleData.targetScaleValue, scaleData.additionParameter, scaleData.startScaleValue) =
                                (scaleData.additionParameter, scaleData.targetScaleValue, scale.Value);
                            // Each completed down phase shortens the cycle by 0.01 seconds,
                            // floored at 0.01; for example, 0.03 becomes 0.02, then 0.01, and then
                            // stays there.
                            scaleData.duration = math.max(scaleData.duration - 0.01f, 0.01f);
                            return;
                        }
                    }

                    x = math.lerp(scaleData.startScaleValue.x, scaleData.targetScaleValue.x, t);
                    y = math.lerp(scaleData.startScaleValue.y, scaleData.targetScaleValue.y, t);
                    z = math.lerp(scaleData.startScaleValue.z, scaleData.targetScaleValue.z, t);

                    scale.Value = new float3(x, y, z);
                }
            }).ScheduleParallel();
            
            // HandleOnComplete reads the list this job writes, so it is handed over together with
            // the job's Dependency handle rather than called here.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleOnComplete);
        }

        private void HandleOnComplete()
        {
            // The list is drained and cleared after each completion, so every queued entry leads
            // to exactly one AddForce call.
            if (_entityBuffer.Length > 0)
            {
                foreach (var entity in _entityBuffer)
                {
                    _breakablePropManager.AddForce(entity);
                }

                _entityBuffer.Clear();
            }
        }
    }
}
