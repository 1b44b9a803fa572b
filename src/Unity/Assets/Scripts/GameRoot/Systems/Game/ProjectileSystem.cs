/*
 * Moves projectile entities every frame in a parallel job and defers whatever the job cannot do
 * itself to main-thread handlers through a queue of trigger records. OnUpdate copies frame values
 * (delta time, elapsed time, the hero target position and the clean distance) into locals. It then
 * schedules Entities.ForEach over entities with ProjectileComponent, Translation and Rotation,
 * moving each along a line, a cubic Bézier curve, or a tweened out-and-back path. The job writes
 * destroys to the end-simulation command buffer and enqueues ProjectileTrigger records into a
 * persistent NativeQueue. HandleJobComplete is handed to TaskMasterSystem with the job handle; it
 * drains that queue and dispatches each record to impact spawning, bounce redirection, particle
 * clean-up variants, the clean-distance event or homing steering. Nothing runs until Resolve has
 * fetched the shared services, and UnResolve pauses updates again.
 */
using System;
using System.Runtime.CompilerServices;
using NORDEVEX.Patterns;
using DG.Tweening;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public partial class ProjectileSystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// Record the job enqueues for work it cannot do inside the parallel lambda, such as
        /// managed calls, tweens and structural changes. Which fields are filled depends on
        /// triggerType: Impact sets impactType, direction and position; Bounces, InvokeEvent and
        /// Homing set entity, direction and position; ParticleSystemClean sets only entity;
        /// ParticleSystemKeepTrail sets entity and particleKeepTrail. Fields left unset keep their
        /// default values.
        /// </summary>
        public struct ProjectileTrigger
        {
            public ProjectileTriggerType triggerType;
			public ProjectileParticleKeepTrail particleKeepTrail;
            public Entity entity;
            public ImpactType impactType;
            public float3 position;
            public float3 direction;
        }

        /// <summary>
        /// Selects the branch taken in HandleJobComplete. The job enqueues Impact, Bounces,
        /// ParticleSystemClean, ParticleSystemKeepTrail, InvokeEvent and Homing. A single record
        /// matches at most one of the handler's if blocks.
        /// </summary>
        public enum ProjectileTriggerType
        {
            Impact,
            Bounces,
            ParticleSystemClean,
            InvokeEvent,
            ParticleSystemKeepTrail,
            Homing,
	        FadeThrow
        }
        
        /// <summary>
        /// Payload for OnCleanDistanceEvent. itemInstanceID is read from the entity's
        /// AttackComponent when the event fires, while position and direction are the values the
        /// job captured when it enqueued the trigger.
        /// </summary>
        public struct CleanDistanceEventData
        {
            public int itemInstanceID;
            public float3 entityPosition;
            public float3 projectileDirection;
        }

        /// <summary>
        /// Raised from InvokeEventThenDestroy only when the entity still exists and has an
        /// AttackComponent. The entity is destroyed right after the invoke returns, so subscribers
        /// get the data but should not expect the entity to survive.
        /// </summary>
        public event Action<CleanDistanceEventData> OnCleanDistanceEvent;

        /// <summary>
        /// Receives the job handle together with HandleJobComplete, which is the only consumer of
        /// the trigger queue.
        /// </summary>
        TaskMasterSystem _taskMasterSystem;
        
        /// <summary>
        /// Read once per OnUpdate; its TargetPosition3 is the centre of the default clean radius
        /// for projectiles that do not use their own clean distance.
        /// </summary>
        IHeroPositionProvider _positionProvider;
        IImpactSpawner _impactSpawner;
        IDOTweenECSCleaner _doTweenEcsCleaner;
        
        /// <summary>
        /// Destroy commands recorded in the job are played back by this system later, which is why
        /// OnUpdate registers the job handle with it.
        /// </summary>
        protected EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        
        /// <summary>
        /// Allocated with Allocator.Persistent so it outlives single frames: created in OnCreate
        /// and disposed in OnDestroy. The job writes through a parallel writer and
        /// HandleJobComplete empties it with TryDequeue.
        /// </summary>
        NativeQueue<ProjectileTrigger> _triggerQueue;

        /// <summary>
        /// Radius around the hero target used only when a projectile's changeCleanDistance is
        /// false. For example, with 24, a projectile 25 units from the target is cleaned, while one
        /// 24 units away is not, because the test is a strict greater-than.
        /// </summary>
        protected float cleanDistance = 24;

        /// <summary>
        /// Gate for OnUpdate; while false no job is scheduled, so no projectile moves and no
        /// triggers are produced.
        /// </summary>
        bool _resolved;

        public void UnResolve()
        {
            _resolved = false;
        }

        /// <summary>
        /// Must run before OnUpdate does anything, because the job needs the position provider and
        /// the trigger handlers need the impact spawner and tween cleaner.
        /// </summary>
        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _impactSpawner = CoreLifetimeScope.SharedContainer.Resolve<IImpactSpawner>();
            _doTweenEcsCleaner = CoreLifetimeScope.SharedContainer.Resolve<IDOTweenECSCleaner>();
            _resolved = true;
        }
        /// <summary>
        /// Looks up the two producer systems and allocates the trigger queue once for the system's
        /// lifetime.
        /// </summary>
        protected override void OnCreate()
        {
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _triggerQueue = new NativeQueue<ProjectileTrigger>(Allocator.Persistent);
        }

        protected override void OnDestroy()
        {
            _triggerQueue.Dispose();
        }

        /// <summary>
        /// Skips the whole frame until Resolve has run. Otherwise it schedules one parallel pass
        /// and registers its handle with both the command-buffer system and the task master, so
        /// playback and trigger handling can wait for the writes.
        /// </summary>
        protected override void OnUpdate()
        {
            if (!_resolved)
            {
                return;
            }
            // Values the lambda needs are copied into locals so it captures plain data rather than
            // the managed system instance.
            var deltaTime = Time.DeltaTime;
            var elapsedTime = (float)Time.ElapsedTime;
            float cleanDist = cleanDistance;

            // Parallel-writer command buffer; entityInQueryIndex is passed as the sort key so
            // recorded commands play back in a deterministic order.
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();
            var targetPos = _positionProvider.TargetPosition3;

            var triggerQueue = _triggerQueue.AsParallelWriter();
            
            // Per entity, the steps run in a fixed order: movement (skipped once lockMovement is
            // set), then the clean-distance check, then bounce, then homing. Each early return
            // skips every later step for that entity in this frame only.
            Entities.ForEach((Entity en, int entityInQueryIndex, ref ProjectileComponent projectile,
                ref Translation trans, ref Rotation rot) =>
            {
                // lockMovement is set by the ground-lock branches; after that the entity stops
                // moving but still goes through clean, bounce and homing each frame.
                if (!projectile.lockMovement)
                {
                    if (projectile.projectileOrbitType == ProjectileOrbitType.Linear)
                    {
                        // Direction is expected to be normalized, so speed is in units per second.
                        // For example, direction (0,0,1), speed 10 and dt 0.02 move the projectile
                        // 0.2 units. Speed is increased after the move, so the new value takes
                        // effect next frame.
                        trans.Value += projectile.direction * projectile.speed * deltaTime;
                        projectile.speed += deltaTime * projectile.speedIncreaseOverTime;

                        if (projectile.homing)
                        {
                            // This branch only turns the model to face its direction; the
                            // direction itself is steered by HomingHandling on the main thread.
                            rot.Value = quaternion.LookRotationSafe(projectile.direction, math.up());
                        }
                    }

                    // Here speed is the rate of the curve parameter t per second, not units per
                    // second. Ignoring speed increase, speed 2 reaches t = 1 after 0.5 s.
                    // Positions come from the curve through startPosition, p2, p3 and
                    // targetPosition.
                    if (projectile.projectileOrbitType == ProjectileOrbitType.Curve)
                    {
                        // The position is evaluated at the current t before t advances. t is not
                        // clamped, so values above 1 keep evaluating the same polynomial beyond
                        // targetPosition.
                        trans.Value = CalculateCubicBezierPoint(
                            projectile.t,
                            projectile.startPosition,
                            projectile.p2,
                            projectile.p3,
                            projectile.targetPosition);
                        projectile.t += projectile.speed * deltaTime;
                        projectile.speed += deltaTime * projectile.speedIncreaseOverTime;

                        // The y of the current position is replaced by the target's y, so only
                        // horizontal distance counts. Facing is updated only while more than 1.5
                        // units away horizontally. That also guarantees the vector being
                        // normalized is non-zero.
                        if (math.distance(
                                new float3(trans.Value.x, projectile.targetPosition.y, trans.Value.z),
                                projectile.targetPosition) >
                            1.5f)
                        {
                            var lookRotation = quaternion.LookRotation(
                                math.normalize(projectile.targetPosition - trans.Value),
                                math.up());
                            // The per-projectile offsetRotate is composed after the look rotation,
                            // giving a fixed local tilt relative to the facing.
                            rot.Value = QuaternionMultiple(lookRotation, projectile.offsetRotate);
                        }

                        // When set, this overrides the rotation from the block above. The tangent
                        // is approximated by the chord from the curve point at the
                        // already-advanced t to the point at t + 0.1.
                        if (projectile.orientAlongCurve)
                        {
                            float3 pos = CalculateCubicBezierPoint(
                                projectile.t,
                                projectile.startPosition,
                                projectile.p2,
                                projectile.p3,
                                projectile.targetPosition);
                            float3 pos2 = CalculateCubicBezierPoint(
                                projectile.t + 0.1f,
                                projectile.startPosition,
                                projectile.p2,
                                projectile.p3,
                                projectile.targetPosition);
                            
                            rot.Value = quaternion.LookRotationSafe(pos2 - pos, math.up());
                        }

                        // Ground lock for curved projectiles: reaching y <= 0 ends the flight, and
                        // the return below skips all later steps this frame.
                        if (projectile.lockAtGroundLevel)
                        {
                            if (trans.Value.y <= 0)
                            {
                                projectile.lockMovement = true;
                                // Without the handle flag, the projectile is snapped to ground
                                // height and destroyed through the command buffer, so the entity
                                // still exists until playback. With the flag, the entity is kept
                                // and cleaned up by the trigger handlers instead.
                                if (!projectile.lockAtGroundLevelHandle)
                                {
                                    trans.Value.y = 0;
                                    ecb.DestroyEntity(entityInQueryIndex, en);
                                }

                                // Relies on the declared order of ImpactType: only members
                                // declared after Only_Vfx produce an impact here. With the handle
                                // flag, the impact is placed at targetPosition rather than at the
                                // clamped position.
                                if (projectile.impactType > ImpactType.Only_Vfx)
                                {
                                    //impact
                                    triggerQueue.Enqueue(new ProjectileTrigger
                                    {
                                        triggerType = ProjectileTriggerType.Impact,
                                        impactType = projectile.impactType,
                                        direction = projectile.direction,
                                        position = projectile.lockAtGroundLevelHandle
                                            ? projectile.targetPosition
                                            : trans.Value
                                    });

                                    // With the handle flag, the projectile is not destroyed above,
                                    // so its clean mode decides the follow-up; a DestroyEntity
                                    // clean mode enqueues nothing here.
                                    if (projectile.lockAtGroundLevelHandle)
                                    {
                                        if (projectile.cleanMode == ProjectileCleanMode.ParticleSystem)
                                        {
                                            //trigger queue clean
                                            triggerQueue.Enqueue(new ProjectileTrigger
                                            {
                                                triggerType = ProjectileTriggerType.ParticleSystemClean,
                                                entity = en
                                            });
                                        }
                                        else if (
                                            projectile.cleanMode == ProjectileCleanMode.ParticleSystemKeepTrail)
                                        {
                                            //trigger queue clean
                                            triggerQueue.Enqueue(new ProjectileTrigger
                                            {
                                                triggerType = ProjectileTriggerType.ParticleSystemKeepTrail,
                                                entity = en,
                                                particleKeepTrail = projectile.particleKeepTrail
                                            });
                                        }
                                        else if (projectile.cleanMode == ProjectileCleanMode.InvokeEvent)
                                        {
                                            // Uses targetPosition as the event position so
                                            // listeners see the curve's end point rather than the
                                            // current position.
                                            triggerQueue.Enqueue(new ProjectileTrigger
                                            {
                                                triggerType = ProjectileTriggerType.InvokeEvent,
                                                entity = en,
                                                direction = projectile.direction,
                                                position = projectile.targetPosition
                                            });
                                        }
                                    }
                                }

                                // Leaves the entity with lockMovement set. From the next frame the
                                // movement block is skipped and only the clean, bounce and homing
                                // steps run.
                                return;
                            }
                        }
                    }

                    // Two-phase path. First the projectile eases from startPosition to
                    // targetPosition over tweenTime. Then it waits p2.x seconds (optionally
                    // vibrating) and starts one more leg of p2.y seconds.
                    if (projectile.projectileOrbitType == ProjectileOrbitType.Circlic)
                    {
                        if (projectile.t <=
                            projectile.tweenTime) //p2.y - tween time p2.x - delay before next tween move
                        {
                            projectile.t += deltaTime;

                            // Progress is t / tweenTime passed through appearEase. On the last
                            // step the ratio can slightly exceed 1: with tweenTime 1, t at 0.98
                            // and dt 0.04, t becomes 1.02.
                            float ease = projectile.appearEase.Ease(projectile.t / projectile.tweenTime);
                            float3 pos = math.lerp(projectile.startPosition, projectile.targetPosition, ease);
                            trans.Value = pos;
                            // The rotation during the outbound leg is stored as the base that the
                            // vibration later oscillates around and restores.
                            projectile.offsetRotate = rot.Value;
                        }
                        else
                        {
                            // Counts down the delay before the next leg; only the else branch
                            // decrements it, so the countdown starts once the first leg ends.
                            projectile.p2.x -= deltaTime;
                            if (projectile.vibrate)
                            {
                                // p3.x accumulates vibration time and p3.y is its duration. The
                                // peak angle is p3.z in degrees, scaled by the eased progress p3.x
                                // / p3.y, and it oscillates with sin(elapsedTime * speed).
                                projectile.p3.x += deltaTime;
                                var max = projectile.p3.z * projectile.appearEase.Ease(projectile.p3.x / projectile.p3.y);
                                var sin = math.sin(elapsedTime * projectile.speed) * max;

                                var q = UnityEngine.Quaternion.Euler(sin, 0, 0);
                                rot.Value = (quaternion) ((Quaternion) projectile.offsetRotate * q);
                                // Once the vibration duration is reached, the flag is cleared and
                                // the exact base rotation is restored, so no residual tilt
                                // remains.
                                if (projectile.p3.x >= projectile.p3.y)
                                {
                                    projectile.vibrate = false;
                                    rot.Value = projectile.offsetRotate;
                                }
                            }

                            // Starts the second leg when the delay runs out. The leg begins from
                            // the current position, and t is reset so the first branch eases
                            // again.
                            if (projectile.p2.x <= 0)
                            {
                                // By default the projectile returns to where it began. With the
                                // handle flag, it instead continues p2.z units past the target
                                // along the outbound direction. For example, start (0,0,0), target
                                // (0,0,4) and p2.z 2 give a new target of (0,0,6).
                                float3 targetPosition = projectile.startPosition;
                                //lockAtGroundLevelHandle
                                float3 dir = math.normalize(projectile.targetPosition - projectile.startPosition);
                                if (projectile.lockAtGroundLevelHandle)
                                {
                                    targetPosition = projectile.targetPosition + (dir * projectile.p2.z);
                                }

                                projectile.targetPosition = targetPosition;
                                projectile.startPosition = trans.Value;
                                projectile.t = 0;
                                // The new leg's duration is p2.y seconds.
                                projectile.tweenTime = projectile.p2.y;
                                // Setting the delay to float.MaxValue means the countdown never
                                // reaches zero again, so only one extra leg is ever started.
                                projectile.p2.x = float.MaxValue;
                            }
                        }
                    }

                    // General ground lock for Linear and Circlic paths. A curved projectile that
                    // reached the ground has already returned above, so for it this only runs
                    // while y > 0 and does nothing.
                    if (projectile.lockAtGroundLevel)
                    {
                        if (trans.Value.y <= 0)
                        {
                            projectile.lockMovement = true;
                            // Seeds the random generator from the position hash so the same
                            // landing point always sinks to the same depth. A hash of 0 is
                            // replaced by 1 because Unity.Mathematics.Random requires a non-zero
                            // seed. The result buries the projectile between 0.15 and 0.5 units
                            // below ground.
                            Unity.Mathematics.Random random =
                                new Unity.Mathematics.Random((uint) trans.Value.GetHashCode() == 0
                                    ? 1
                                    : (uint) trans.Value.GetHashCode());
                            trans.Value.y = random.NextFloat(0.15f, 0.5f) * -1;
                        }
                    }


                    // A maxDistance of 0 means no range limit. Otherwise speed is zeroed on every
                    // frame the projectile is at or beyond maxDistance from startPosition.
                    if (projectile.maxDistance != 0)
                    {
                        if (math.distance(projectile.startPosition, trans.Value) >= projectile.maxDistance)
                        {
                            projectile.speed = 0;
                        }
                    }
                }


                // Two clean regimes. With changeCleanDistance, the projectile's own cleanDistance
                // is measured from its startPosition; otherwise the system radius is measured from
                // the hero target. forceCleanDislocating forces a clean in either regime, and
                // destroyManual opts out of both.
                if (projectile.changeCleanDistance)
                {
                    if ((math.distance(projectile.startPosition, trans.Value) > projectile.cleanDistance ||
                         projectile.forceCleanDislocating) && !projectile.destroyManual)
                    {
                        if (projectile.cleanMode == ProjectileCleanMode.ParticleSystem)
                        {
                            //trigger queue clean
                            triggerQueue.Enqueue(new ProjectileTrigger
                            {
                                triggerType = ProjectileTriggerType.ParticleSystemClean,
                                entity = en
                            });
                        }
                        else if (projectile.cleanMode == ProjectileCleanMode.ParticleSystemKeepTrail)
                        {
                            //trigger queue clean
                            triggerQueue.Enqueue(new ProjectileTrigger
                            {
                                triggerType = ProjectileTriggerType.ParticleSystemKeepTrail,
                                entity = en,
                                particleKeepTrail = projectile.particleKeepTrail
                            });
                        }
                        else if (projectile.cleanMode == ProjectileCleanMode.DestroyEntity)
                        {
                            // Only this mode destroys directly. A clean mode matching none of the
                            // four branches enqueues nothing but still returns, so the entity
                            // keeps being checked every frame.
                            ecb.DestroyEntity(entityInQueryIndex, en);
                        }
                        else if (projectile.cleanMode == ProjectileCleanMode.InvokeEvent)
                        {
                            triggerQueue.Enqueue(new ProjectileTrigger
                            {
                                triggerType = ProjectileTriggerType.InvokeEvent,
                                entity = en,
                                direction = projectile.direction,
                                position = trans.Value
                            });
                        }

                        return;
                    }
                }
                else
                {
                    // In the default regime, every clean mode except InvokeEvent destroys the
                    // entity through the command buffer, so the particle clean-up handlers are not
                    // reached from here.
                    if (math.distance(targetPos, trans.Value) > cleanDist || projectile.forceCleanDislocating)
                    {
                        if (!projectile.destroyManual)
                        {
                            if (projectile.cleanMode == ProjectileCleanMode.InvokeEvent)
                            {
                                triggerQueue.Enqueue(new ProjectileTrigger
                                {
                                    triggerType = ProjectileTriggerType.InvokeEvent,
                                    entity = en,
                                    direction = projectile.direction,
                                    position = trans.Value
                                });
                            }
                            else
                            {
                                ecb.DestroyEntity(entityInQueryIndex, en);
                            }

                            return;
                        }
                    }
                }

                // The bouncing flag is consumed here: one bounce is subtracted and the flag is
                // cleared, so each set produces exactly one Bounces trigger. The bounce point
                // takes x and z from p2 and keeps the current height.
                if (projectile.bouncing)
                {
                    projectile.bounces -= 1;
                    projectile.bouncing = false;

                    //    bounces
                    triggerQueue.Enqueue(new ProjectileTrigger
                    {
                        triggerType = ProjectileTriggerType.Bounces,
                        entity = en,
                        direction = projectile.direction,
                        position = new float3(projectile.p2.x, trans.Value.y, projectile.p2.z)
                    });
                }

                if (projectile.homing)
                {
                    //maybe need Delay Homing cause if set direction
                    if (projectile.delayHoming > 0f)
                    {
                        // While the delay runs, the return only skips the homing request; movement
                        // and clean checks above have already run.
                        projectile.delayHoming -= deltaTime;
                        return;
                    }

                    bool updateHomingDirection = false;
                    // Requests steering only when direction changed since it was last recorded.
                    // The first request fires because previousHomingDirection starts at a value
                    // different from direction. After that, HomingHandling's own change to
                    // direction triggers the next request, so steering continues as long as the
                    // slerp keeps changing it.
                    if (math.any(projectile.previousHomingDirection != projectile.direction))
                    {
                        updateHomingDirection = true;
                        projectile.previousHomingDirection = projectile.direction;
                    }

                    // With no target entity there is nothing to steer toward; the recorded
                    // direction is still updated above.
                    if (projectile.targetEntity == Entity.Null || !updateHomingDirection)
                    {
                        return;
                    }

                    //trigger queue Homing
                    triggerQueue.Enqueue(new ProjectileTrigger
                    {
                        triggerType = ProjectileTriggerType.Homing,
                        entity = en,
                        direction = projectile.direction,
                        position = trans.Value
                    });
                }
            }).ScheduleParallel();
            
            // Makes command-buffer playback wait for this job, since the job records destroys.
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
            // The task master receives the same handle and HandleJobComplete as the callback that
            // drains the triggers the job produced.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        /// <summary>
        /// Empties the queue completely each time it runs, handling records in dequeue order. The
        /// same entity can appear in several records, which is why every handler first checks that
        /// the entity still exists.
        /// </summary>
        void HandleJobComplete()
        {
            while (_triggerQueue.TryDequeue(out ProjectileTrigger projectileTrigger))
            {
                //impact
                if (projectileTrigger.triggerType == ProjectileTriggerType.Impact &&
                    projectileTrigger.impactType != ImpactType.None)
                {
                    // An Impact record with ImpactType.None is dropped; other types are sent to
                    // the impact spawner at the captured position.
                    _impactSpawner
                        .SpawnImpacts(new ImpactPoint
                        {
                            impactType = projectileTrigger.impactType,
                            location = projectileTrigger.position
                        });
                }

                if (projectileTrigger.triggerType == ProjectileTriggerType.Bounces)
                {
                    Bounces(projectileTrigger.entity, projectileTrigger.position);
                }

                if (projectileTrigger.triggerType == ProjectileTriggerType.ParticleSystemClean)
                {
                    CleanParticleSystem(projectileTrigger.entity);
                }

                if (projectileTrigger.triggerType == ProjectileTriggerType.ParticleSystemKeepTrail)
                {
                    // Chooses the clean-up style for the projectile's trail; a particleKeepTrail
                    // value not listed here does nothing.
                    switch (projectileTrigger.particleKeepTrail)
                    {
                        case ProjectileParticleKeepTrail.None:
                            CleanParticleSystemTrail(projectileTrigger.entity);
                            break;
                        
                        case ProjectileParticleKeepTrail.CrossbowTornado:
                            CleanParticleSystemTrailCrossbowTornado(projectileTrigger.entity);
                            break;
                        
                        case ProjectileParticleKeepTrail.Throwing:
                            FadeThrowEntity(projectileTrigger.entity);
                            break;
                         
                        case ProjectileParticleKeepTrail.IceCrossbow:
                            CleanParticleSystemTrailIceCrossbow(projectileTrigger.entity);
                            break;
                    }
                }

                if (projectileTrigger.triggerType == ProjectileTriggerType.InvokeEvent)
                {
                    InvokeEventThenDestroy(projectileTrigger);
                }

                if (projectileTrigger.triggerType == ProjectileTriggerType.Homing)
                {
                    HomingHandling(projectileTrigger);
                }

            }
        }
        
        /// <summary>
        /// Steers only toward targets that have UnitMoveComponent; any other target leaves the
        /// direction unchanged. Because this changes direction, the job's change check enqueues
        /// another request next frame.
        /// </summary>
        void HomingHandling(ProjectileTrigger projectileTrigger)
        {
            //homing update for now work only for units
            if (!EntityManager.Exists(projectileTrigger.entity))
            {
                return;
            }

            if (EntityManager.HasComponent<ProjectileComponent>(projectileTrigger.entity))
            {
                ProjectileComponent projComponent = EntityManager.GetComponentData<ProjectileComponent>(projectileTrigger.entity);

                if (EntityManager.Exists(projComponent.targetEntity))
                {
                    if (EntityManager.HasComponent<UnitMoveComponent>(projComponent.targetEntity))
                    {
                        var targetPosition = EntityManager.GetComponentData<LocalToWorld>(projComponent.targetEntity).Position;
                        var startY = projComponent.startPosition.y;
                        // The target height is kept at or above the projectile's launch height, so
                        // steering never aims below where it started. For example, startY 1 and
                        // target y 0.5 give an aim height of 1.
                        targetPosition.y                      = math.clamp(targetPosition.y, startY, 1000);
                        float3 projPostion = projectileTrigger.position;

                        // The slerp fraction is Time.DeltaTime * speedHomingRotate. With dt 0.02
                        // and speedHomingRotate 5, the direction turns 10% of the way toward the
                        // target each request.
                        float3 targetDirection = math.normalizesafe(targetPosition - projPostion);
                        //now we have 'targetDirection' that is normalized direction from point1 to point2 (from projectile to target)
                        //step value define move rotate speed set in prefab.
                        projComponent.direction = UnityEngine.Vector3.Slerp(projComponent.direction, targetDirection, Time.DeltaTime * projComponent.speedHomingRotate);
                        
                        EntityManager.SetComponentData<ProjectileComponent>(projectileTrigger.entity, projComponent);
                    }
                }
            }
        }

        /// <summary>
        /// Fires the event and destroys the entity only if it has an AttackComponent; an entity
        /// without one is left untouched.
        /// </summary>
        void InvokeEventThenDestroy(ProjectileTrigger projectileTrigger)
        {
            if (!EntityManager.Exists(projectileTrigger.entity))
            {
                return;
            }

            if (EntityManager.HasComponent<AttackComponent>(projectileTrigger.entity))
            {
                AttackComponent attackComponent = EntityManager.GetComponentData<AttackComponent>(projectileTrigger.entity);

                OnCleanDistanceEvent?.Invoke(new CleanDistanceEventData()
                {
                    itemInstanceID = attackComponent.itemInstanceID,
                    entityPosition = projectileTrigger.position,
                    projectileDirection = projectileTrigger.direction,
                });
                
                EntityManager.DestroyEntity(projectileTrigger.entity);
            }
        }
        
        /// <summary>
        /// Turns a finished projectile into a fading effect. The attack is marked discarded and
        /// ProjectileComponent is removed, so this system stops moving it and later triggers for
        /// the entity fail the HasComponent check. A one-second LifeTimeComponent is added, and
        /// particles are sped up (×5 on the root, ×10 on children) with emission stopped so the
        /// existing ones finish quickly.
        /// </summary>
        void CleanParticleSystem(Entity triggerEntity)
        {
            var em = EntityManager;
            if (!em.Exists(triggerEntity))
            {
                return;
            }
            if (em.HasComponent<ProjectileComponent>(triggerEntity))
            {
                if (em.HasComponent<AttackComponent>(triggerEntity))
                {
                    var attackComponent = em.GetComponentData<AttackComponent>(triggerEntity);
                    attackComponent.discard = true;
                    attackComponent.discardBreakable = true;
                    em.SetComponentData(triggerEntity, attackComponent);
                }

                // Structural change through EntityManager, which the parallel job could not make;
                // this is why cleaning goes through the queue.
                em.RemoveComponent<ProjectileComponent>(triggerEntity);
                em.AddComponentData(triggerEntity, new LifeTimeComponent {lifetime = 1, totalLifetime = 1});

                if (em.HasComponent<ParticleSystem>(triggerEntity))
                {
                    var ps = em.GetComponentObject<ParticleSystem>(triggerEntity);

                    var main = ps.main;
                    main.simulationSpeed = 5;
                    var emission = ps.emission;
                    emission.enabled = false;
                }

                if (em.HasComponent<Child>(triggerEntity))
                {
                    var buf = em.GetBuffer<Child>(triggerEntity);
                    for (int i = 0; i < buf.Length; i++)
                    {
                        Child inBufferChild = buf[i];
                        var child = inBufferChild.Value;

                        if (em.Exists(child))
                        {
                            if (em.HasComponent<ParticleSystem>(child))
                            {
                                var ps = em.GetComponentObject<ParticleSystem>(child);
                                var main = ps.main;
                                main.simulationSpeed = 10;
                                var emission = ps.emission;
                                emission.enabled = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like CleanParticleSystem, but emitters whose rate over distance is above zero keep
        /// running, so trail emitters continue while the entity lives. Emitters without distance
        /// emission are stopped and their renderer disabled, which hides their particles at once.
        /// </summary>
        void CleanParticleSystemTrail(Entity triggerEntity)
        {
            var em = EntityManager;
            if (!em.Exists(triggerEntity))
            {
                return;
            }
            if (em.HasComponent<ProjectileComponent>(triggerEntity))
            {
                if (em.HasComponent<AttackComponent>(triggerEntity))
                {
                    var attackComponent = em.GetComponentData<AttackComponent>(triggerEntity);
                    attackComponent.discard = true;
                    attackComponent.discardBreakable = true;
                    em.SetComponentData(triggerEntity, attackComponent);
                }

                em.RemoveComponent<ProjectileComponent>(triggerEntity);
                em.AddComponentData(triggerEntity, new LifeTimeComponent {lifetime = 1, totalLifetime = 1});

                
                if (em.HasComponent<ParticleSystem>(triggerEntity))
                {
                    var ps = em.GetComponentObject<ParticleSystem>(triggerEntity);
                    
                    var emission = ps.emission;
                    // Reads the constant value of the MinMaxCurve; any value of 0 or below counts
                    // as not a distance-driven emitter.
                    if (emission.rateOverDistance.constant <= 0f)
                    {
                        emission.enabled = false;
                        var psr = ps.GetComponent<ParticleSystemRenderer>();
                        if (psr)
                        {
                            psr.enabled = false;
                        }
                    }
                }
                
                if (em.HasComponent<Child>(triggerEntity))
                {
                    var buf = em.GetBuffer<Child>(triggerEntity);
                    for (int i = 0; i < buf.Length; i++)
                    {
                        Child inBufferChild = buf[i];
                        var child = inBufferChild.Value;

                        if (em.Exists(child))
                        {
                            if (em.HasComponent<ParticleSystem>(child))
                            {
                                var ps = em.GetComponentObject<ParticleSystem>(child);
                                
                                var emission = ps.emission;
                                if (emission.rateOverDistance.constant <= 0f)
                                {
                                    emission.enabled = false;
                                    var psr = ps.GetComponent<ParticleSystemRenderer>();
                                    if (psr)
                                    {
                                        psr.enabled = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Root handling matches CleanParticleSystemTrail. Every child with a ParticleSystem
        /// instead gets two tweens: a trail-color tween from 0 to 1 over 0.3 s, and a move of 5
        /// units along +z from its current Translation over 0.3 s with OutQuart easing.
        /// </summary>
        void CleanParticleSystemTrailCrossbowTornado(Entity triggerEntity)
        {
            var em = EntityManager;
            if (!em.Exists(triggerEntity))
            {
                return;
            }
            if (em.HasComponent<ProjectileComponent>(triggerEntity))
            {
                if (em.HasComponent<AttackComponent>(triggerEntity))
                {
                    var attackComponent = em.GetComponentData<AttackComponent>(triggerEntity);
                    attackComponent.discard = true;
                    attackComponent.discardBreakable = true;
                    em.SetComponentData(triggerEntity, attackComponent);
                }

                em.RemoveComponent<ProjectileComponent>(triggerEntity);
                em.AddComponentData(triggerEntity, new LifeTimeComponent {lifetime = 1, totalLifetime = 1});
                
                
                if (em.HasComponent<ParticleSystem>(triggerEntity))
                {
                    var ps = em.GetComponentObject<ParticleSystem>(triggerEntity);
                    
                    var emission = ps.emission;
                    if (emission.rateOverDistance.constant <= 0f)
                    {
                        emission.enabled = false;
                        var psr = ps.GetComponent<ParticleSystemRenderer>();
                        if (psr)
                        {
                            psr.enabled = false;
                        }
                    }
                }
                
                if (em.HasComponent<Child>(triggerEntity))
                {
                    var buf = em.GetBuffer<Child>(triggerEntity);
                    for (int i = 0; i < buf.Length; i++)
                    {
                        Child inBufferChild = buf[i];
                        var childEn = inBufferChild.Value;

                        if (em.Exists(childEn))
                        {
                            if (em.HasComponent<ParticleSystem>(childEn))
                            {
                                ParticleSystem psChild = em.GetComponentObject<ParticleSystem>(childEn);
                                
                                var fadeTween = DOTween
                                    .To(() => 0f, 
                                        (oneMinusAlpha) =>
                                        {
                                            psChild.SetTrailColor(oneMinusAlpha);
                                        }
                                        , 1f, 0.3f)
                                    .SetEase(Ease.Linear)
                                    .SetAutoKill(false);
                                
                                // The start position is captured once, so each tween step sets an
                                // absolute offset from it rather than adding to the last step.
                                var startPos = em.GetComponentData<Translation>(childEn).Value;
                                
                                var moveTween = DOTween
                                    .To(() => 0f,
                                        t =>
                                        {
                                            // Runs later inside the tween update. Rotation is
                                            // reset every step to LookRotation(forward, up), which
                                            // is the identity rotation.
                                            var emm = EntityManager;
                                            emm.SetComponentData<Translation>(childEn, 
                                                new Translation{Value = startPos
                                                                        + math.forward()*t});

                                            //after update POS we rotate object
                                            emm.SetComponentData<Rotation>(childEn, 
                                                new Rotation{Value = quaternion.LookRotation(
                                                                         math.forward(),
                                                           math.up())});
                                        },
                                        5f, 0.3f)
                                    .SetEase(Ease.OutQuart)
                                    .SetAutoKill(false);

                                // Both tweens are created with auto-kill disabled and registered
                                // with the tween cleaner.
                                _doTweenEcsCleaner.AddCleanDoTween(fadeTween);
                                _doTweenEcsCleaner.AddCleanDoTween(moveTween);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same root handling as the other trail variants, but children are walked from last to
        /// first. Only the child at buffer index 1 is tweened (fade over 0.5 s, move 1 unit over
        /// 0.3 s); every other child gets the rate-over-distance emitter check.
        /// </summary>
        void CleanParticleSystemTrailIceCrossbow(Entity triggerEntity)
        {
            var em = EntityManager;
            if (!em.Exists(triggerEntity))
            {
                return;
            }
            if (em.HasComponent<ProjectileComponent>(triggerEntity))
            {
                if (em.HasComponent<AttackComponent>(triggerEntity))
                {
                    var attackComponent = em.GetComponentData<AttackComponent>(triggerEntity);
                    attackComponent.discard = true;
                    attackComponent.discardBreakable = true;
                    em.SetComponentData(triggerEntity, attackComponent);
                }

                em.RemoveComponent<ProjectileComponent>(triggerEntity);
                em.AddComponentData(triggerEntity, new LifeTimeComponent {lifetime = 1, totalLifetime = 1});
                
                
                if (em.HasComponent<ParticleSystem>(triggerEntity))
                {
                    var ps = em.GetComponentObject<ParticleSystem>(triggerEntity);
                    
                    var emission = ps.emission;
                    if (emission.rateOverDistance.constant <= 0f)
                    {
                        emission.enabled = false;
                        var psr = ps.GetComponent<ParticleSystemRenderer>();
                        if (psr)
                        {
                            psr.enabled = false;
                        }
                    }
                }
                
                if (em.HasComponent<Child>(triggerEntity))
                {
                    var buf = em.GetBuffer<Child>(triggerEntity);
                    for (int i = buf.Length - 1; i >= 0; i--)
                    {
                        Child inBufferChild = buf[i];
                        var childEn = inBufferChild.Value;

                        if (em.Exists(childEn))
                        {
                            if (em.HasComponent<ParticleSystem>(childEn))
                            {
                                ParticleSystem psChild = em.GetComponentObject<ParticleSystem>(childEn);

                                // The choice depends on the child's position in the Child buffer,
                                // not on any component it carries.
                                if (i == 1)
                                {
                                    var fadeTween = DOTween
                                        .To(() => 0f, 
                                            (oneMinusAlpha) =>
                                            {
                                                psChild.SetTrailColor(oneMinusAlpha);
                                            }                                       
                                            , 1f, 0.5f)
                                        .SetEase(Ease.Linear)
                                        .SetAutoKill(false);

                                    var startPos = em.GetComponentData<Translation>(childEn).Value;
                                
                                    var moveTween = DOTween
                                        .To(() => 0f,
                                            t =>
                                            {
                                                var emm = EntityManager;
                                                emm.SetComponentData<Translation>(childEn, 
                                                    new Translation{Value = startPos + math.forward()*t});

                                                //after update POS we rotate object
                                                emm.SetComponentData<Rotation>(childEn, 
                                                    new Rotation{Value = quaternion.LookRotation(
                                                        math.forward(),
                                                        math.up())});
                                            },
                                            1f, 0.3f)
                                        .SetEase(Ease.OutQuart)
                                        .SetAutoKill(false);

                                    _doTweenEcsCleaner.AddCleanDoTween(fadeTween);
                                    _doTweenEcsCleaner.AddCleanDoTween(moveTween);
                                }
                                else
                                {
                                    var emission = psChild.emission;
                                    if (emission.rateOverDistance.constant <= 0f)
                                    {
                                        emission.enabled = false;
                                        var psr = psChild.GetComponent<ParticleSystemRenderer>();
                                        if (psr)
                                        {
                                            psr.enabled = false;
                                        }
                                    }   
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Redirects a projectile at a bounce point, either toward a random nearby target or back
        /// the way it came. It then moves the entity to the bounce point, reduces damage and
        /// realigns spinning. The ProjectileComponent and AttackComponent reads assume both
        /// components are still present.
        /// </summary>
        void Bounces(Entity triggerEntity, float3 triggerPosition)
        {
            var em = EntityManager;
            if (!em.Exists(triggerEntity))
            {
                return;
            }
            
            // The seed comes from the position, so the same bounce point gives the same pick.
            var resultDirTargets =
                ProximitySystem.GetRandomTargets(triggerPosition.GetUSeed(), triggerPosition, 1, 10);

            var projC = em.GetComponentData<ProjectileComponent>(triggerEntity);

            if (resultDirTargets.Length > 0)
            {
                var target = resultDirTargets.Pick();

                // The direction to the picked target is flattened with toPinnedY before
                // normalizing.
                projC.direction = math.normalize((target.position - triggerPosition).toPinnedY());
            }
            else
            {
                //if not have target direction we just reflect that
                Unity.Mathematics.Random r = VectorKit.GetRandom(triggerEntity, triggerPosition);
                // With no target, the direction is reversed and then yawed by a random angle in
                // radians within ±30°. For example, (0,0,1) becomes (0,0,-1), turned by up to
                // about 0.52 rad either way.
                var angle = r.NextFloat(-math.radians(30), math.radians(30));
                projC.direction = math.normalize(math.rotate(quaternion.Euler(0,angle,0, math.RotationOrder.ZXY), projC.direction*-1));
            }

            if (projC.changeCleanDistance)
            {
                // After a bounce, the per-projectile clean distance is measured from the bounce
                // point and is at least 12 units, so a short original range does not clean it
                // immediately.
                projC.startPosition = triggerPosition;
                projC.cleanDistance = math.max(projC.cleanDistance, 12);
            }

            em.SetComponentData(triggerEntity, projC);
            em.SetComponentData(triggerEntity, new Translation
            {
                Value = triggerPosition
            });
            
            em.SetComponentData(triggerEntity, new Rotation
            {
                Value = quaternion.LookRotationSafe(projC.direction, math.up())
            });
            
            var attackC = em.GetComponentData<AttackComponent>(triggerEntity);
            attackC.forceOrigin = triggerPosition.toPinnedY();
            if (projC.bounceDamageReduction > 0)
            {
                // The reduction compounds on every bounce. With 0.25, damage is multiplied by 0.75
                // per bounce (0.5625 after two), and any reduction of 1 or more clamps the factor
                // to 0.
                var multiplyDamage = math.clamp(1f - projC.bounceDamageReduction,0,1);
                attackC.damage *= multiplyDamage;
            }
            em.SetComponentData(triggerEntity, attackC);
            
            if (em.HasComponent<SpinningComponent>(triggerEntity))
            {
                var spinningC = em.GetComponentData<SpinningComponent>(triggerEntity);
                // Spins either around world up or around the horizontal axis perpendicular to the
                // new direction, giving a forward tumble.
                spinningC.axis = spinningC.fixedSpinAxis? math.up() : math.cross(projC.direction, math.up());
                em.SetComponentData(triggerEntity, spinningC);
            }
        }
        
        /// <summary>
        /// The attack is discarded and the projectile keeps flying at half speed. Setting
        /// destroyManual stops the job from cleaning or re-triggering it by distance. Child
        /// particles fade alpha from 1 to 0 over 0.2 s, and a 0.5 s empty tween destroys the entity
        /// when it completes.
        /// </summary>
        void FadeThrowEntity(Entity triggerEntity)
        {
            //influence to all childs
            var em = EntityManager;
            if (!em.Exists(triggerEntity))
            {
                return;
            }
            
            // Discarding the attack happens even without a ProjectileComponent; every step after
            // that needs one.
            if (em.HasComponent<AttackComponent>(triggerEntity))
            {
                AttackComponent attackComponent = em.GetComponentData<AttackComponent>(triggerEntity);
                attackComponent.discard = true;
                attackComponent.discardBreakable = true;
                em.SetComponentData(triggerEntity, attackComponent);
            }

            if (em.HasComponent<ProjectileComponent>(triggerEntity))
            {
                ProjectileComponent projectileComponent = em.GetComponentData<ProjectileComponent>(triggerEntity);
                projectileComponent.destroyManual = true;
                projectileComponent.speed /= 2f;
                em.SetComponentData(triggerEntity, projectileComponent);
                
                if (em.HasComponent<Child>(triggerEntity))
                {
                    var buf = em.GetBuffer<Child>(triggerEntity);
                    for (int i = 0; i < buf.Length; i++)
                    {
                        Child inBufferChild = buf[i];
                        var child = inBufferChild.Value;

                        if (em.Exists(child))
                        {
                            if (em.HasComponent<ParticleSystem>(child))
                            {
                                var psChild = em.GetComponentObject<ParticleSystem>(child);
                                var fadeTween = DOTween.To(() => 1f, (t) =>
                                    {
                                        psChild.SetAlphaColorOverLifetime(t);
                                    }, 0f, 0.2f)
                                    .SetAutoKill(false);
                                _doTweenEcsCleaner.AddCleanDoTween(fadeTween);
                            }
                        }
                    }
                }

                //clean after anim
                var cleanTween = DOTween.To(
                        () => 1f,
                        (t) => { },
                        0f, 0.5f)
                    .OnComplete(() =>
                    {
                        // The entity may already be gone when the 0.5 s tween completes, so
                        // existence is checked before destroying.
                        if (EntityManager.Exists(triggerEntity))
                        {
                            EntityManager.DestroyEntity(triggerEntity);
                        }
                    })
                    .SetAutoKill(false);
                _doTweenEcsCleaner.AddCleanDoTween(cleanTween);
            }
        }

        /// <summary>
        /// Cubic Bézier in Bernstein form: p0 at t = 0 and p3 at t = 1. At t = 0.5 the weights are
        /// 1/8, 3/8, 3/8, 1/8, giving (p0 + 3p1 + 3p2 + p3) / 8.
        /// </summary>
        public static float3 CalculateCubicBezierPoint(float t, float3 p0, float3 p1, float3 p2, float3 p3) {
            float u = 1 - t;
            float tSquared = t * t;
            float uSquared = u * u;
            float uCubed = uSquared * u;
            float tCubed = tSquared * t;

            float3 p = uCubed * p0;  

            p += 3 * uSquared * t * p1;

            p += 3 * u * tSquared * p2;

            p += tCubed * p3;
    
            return p;
        }

        /// <summary>
        /// Hamilton product lhs × rhs, components in (x, y, z, w) order; applied to a vector, rhs
        /// rotates first and lhs second. For example, the identity (0,0,0,1) times q returns q.
        /// </summary>
        public static quaternion QuaternionMultiple(quaternion lhs, quaternion rhs)
        {
            return new quaternion(
                lhs.value.w * rhs.value.x + lhs.value.x * rhs.value.w + lhs.value.y * rhs.value.z - lhs.value.z * rhs.value.y,
                lhs.value.w * rhs.value.y + lhs.value.y * rhs.value.w + lhs.value.z * rhs.value.x - lhs.value.x * rhs.value.z,
                lhs.value.w * rhs.value.z + lhs.value.z * rhs.value.w + lhs.value.x * rhs.value.y - lhs.value.y * rhs.value.x,
                lhs.value.w * rhs.value.w - lhs.value.x * rhs.value.x - lhs.value.y * rhs.value.y - lhs.value.z * rhs.value.z
            );
        }
    }
}
