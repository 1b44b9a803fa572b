/*
 * Drives attack warning indicators: a parallel job advances each indicator's timer, queues a
 * follow command for indicators tied to a host entity, and destroys an indicator once its fade-out
 * time has passed. Queued commands are drained on the main thread in HandleJobComplete, which is
 * handed to TaskMasterSystem with the job handle; there the indicator is moved onto its host or
 * onto the circle midway between host and hero, and the host's rotation and knockback are locked
 * while the warning runs. Nothing runs until Resolve has supplied the hero position provider.
 */
using NORDEVEX.Shared;
using DataAbstraction;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    public partial class AttackIndicatorSystem : SystemBase, IDynamicResolveSystem
    {
        NativeArray<int> _clearArray;
        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        TaskMasterSystem _taskMasterSystem;
        NativeQueue<AbilityCommand> _commandQueue;
        IHeroPositionProvider _positionProvider;
        /// <summary>
        /// Set by Resolve and cleared by UnResolve; OnUpdate skips all work while it is false.
        /// </summary>
        private bool _resolved;

        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _commandQueue = new NativeQueue<AbilityCommand>(Allocator.Persistent);
        }

        protected override void OnUpdate()
        {
            if (!_resolved) return;

            var deltaTime = Time.DeltaTime;
            // Read once on the main thread so the job gets the hero position as a plain value.
            var heroPos = _positionProvider.TargetPosition3;
            // The parallel writer lets every job thread enqueue; reading waits for
            // HandleJobComplete.
            var commandQueue = _commandQueue.AsParallelWriter();
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();

            Entities.ForEach((Entity en, int entityInQueryIndex, ref AttackIndicatorComponent indicator) =>
            {
                indicator.timer += deltaTime;

                // line and path indicators track the hero from their host, the others follow their host
                if (indicator.useTrackingEntity && indicator.indicatorType != AttackIndicatorComponent.IndicatorType.Circle &&
                    HasComponent<Translation>(indicator.trackingEntity))
                {
                    // Flash indicators take the plain follow path; any other non-Circle type takes
                    // the tracking path.
                    var track = indicator.indicatorType != AttackIndicatorComponent.IndicatorType.Flash;
                    commandQueue.Enqueue(new AbilityCommand
                    {
                        commandType = track ? AbilityCommand.AbilityCommandID.indicatorCommand : AbilityCommand.AbilityCommandID.indicatorCommandEnemy,
                        entity = en,
                        additionalEntity = indicator.trackingEntity,
                        value = new float4(indicator.timer, indicator.targetLockDuration, indicator.targetTrackDuration,
                            math.distance(GetComponent<Translation>(indicator.trackingEntity).Value, heroPos) / 2f)
                    });
                }

                // Fading starts only once the timer reaches targetTrackDuration; commands are
                // still queued while fading.
                if (indicator.timer < indicator.targetTrackDuration) return;

                indicator.fadeTimer += deltaTime;
                // For example, with fadeOutDuration 0.5 and 0.2 per update, fadeTimer reaches 0.6
                // on the third fading update and the indicator is destroyed.
                indicator.clean = indicator.fadeTimer >= indicator.fadeOutDuration;
                if (indicator.clean) ecb.DestroyEntity(entityInQueryIndex, en);
            }).ScheduleParallel();

            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
            // HandleJobComplete is passed along with the job handle, since the queue may only be
            // read after the job is done.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        protected override void OnDestroy()
        {
            // The queue uses Allocator.Persistent, so it is released here.
            _commandQueue.Dispose();
        }

        void HandleJobComplete()
        {
            // Both entities are checked for existence again because either may have been destroyed
            // since the command was queued.
            while (_commandQueue.TryDequeue(out var cmd))
            {
                if (cmd.commandType == AbilityCommand.AbilityCommandID.indicatorCommand)
                {
                    if (EntityManager.Exists(cmd.entity))
                    {
                        if (EntityManager.Exists(cmd.additionalEntity))
                        {
                            SyncIndicatorAndTrackPlayerWithEnemyHost(cmd, EntityManager);
                        }
                    }
                }

                if (cmd.commandType == AbilityCommand.AbilityCommandID.indicatorCommandEnemy)
                {
                    if (EntityManager.Exists(cmd.entity))
                    {
                        if (EntityManager.Exists(cmd.additionalEntity))
                        {
                            SyncIndicatorWithEntityHost(cmd, EntityManager);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the host's rotation to the indicator and places it on the host, or at
        /// ability.indicatedSpawnPos in the host's local space when that offset is non-zero and the
        /// host is in SkillAction. Hosts without SeekTarget or UnitMoveComponent, and dead hosts,
        /// are left alone.
        /// </summary>
        private void SyncIndicatorWithEntityHost(AbilityCommand indiCmd, EntityManager entityManager)
        {
            if (entityManager.HasComponent<SeekTarget>(indiCmd.additionalEntity) &&
                entityManager.HasComponent<UnitMoveComponent>(indiCmd.additionalEntity))
            {
                var hostTransform = entityManager.GetComponentData<Translation>(indiCmd.additionalEntity);
                var hostRotation = entityManager.GetComponentData<Rotation>(indiCmd.additionalEntity);
                var move = entityManager.GetComponentData<UnitMoveComponent>(indiCmd.additionalEntity);
                var ability = entityManager.GetComponentData<AbilityComponent>(indiCmd.additionalEntity);
                if (move.die)
                {
                    return;
                }

                float3 trans = hostTransform.Value;
                if (!ability.indicatedSpawnPos.Equals(float3.zero) && ability.targetAnimStateID == AnimStateID.SkillAction)
                {
                    // Builds the host's rotation and translation as a matrix so the offset turns
                    // with the host.
                    trans = math.transform(new float4x4(new float3x3(hostRotation.Value), hostTransform.Value), ability.indicatedSpawnPos);
                }
                entityManager.SetComponentData(indiCmd.entity, hostRotation);
                entityManager.SetComponentData(indiCmd.entity, new Translation{Value = trans});
            }
        }

        /// <summary>
        /// Works in three phases of the queued timer against lock and track durations, for example
        /// lock 0.5 and track 2: timer 1 is below 1.5, so the indicator follows the host; timer 1.7
        /// locks the host; timer 2.1 unlocks it.
        /// </summary>
        void SyncIndicatorAndTrackPlayerWithEnemyHost(AbilityCommand indiCmd, EntityManager entityManager)
        {
            if (entityManager.HasComponent<SeekTarget>(indiCmd.additionalEntity) &&
                entityManager.HasComponent<UnitMoveComponent>(indiCmd.additionalEntity) &&
                entityManager.Exists(indiCmd.additionalEntity))
            {
                var hostTransform = entityManager.GetComponentData<Translation>(indiCmd.additionalEntity);
                var hostRotation = entityManager.GetComponentData<Rotation>(indiCmd.additionalEntity);
                var indiDashInformation = entityManager.GetComponentData<AttackIndicatorComponent>(indiCmd.entity);
                // Uses the hero position at call time, while value.w holds the distance from when
                // the job ran.
                var dist = math.distance(hostTransform.Value, _positionProvider.TargetPosition3);
                var centerOfCircle = math.transform(
                    new float4x4(new float3x3(hostRotation.Value), hostTransform.Value), new float3(0, 0, dist / 2));
                // Pins the indicator to a fixed height above the ground, whatever the host's
                // height.
                centerOfCircle.y = 0.15f;

                var move = entityManager.GetComponentData<UnitMoveComponent>(indiCmd.additionalEntity);
                if (move.die)
                {
                    // Jumping the timer to targetTrackDuration makes the job start the fade on the
                    // next update.
                    indiDashInformation.timer = indiDashInformation.targetTrackDuration;
                    entityManager.SetComponentData(indiCmd.entity, indiDashInformation);
                    return;
                }

                /*
                 * timer < duration - hostWarningDuration
                 */
                if (indiCmd.value.x < indiCmd.value.z - indiCmd.value.y)
                {
                    // Places the indicator halfway from the host toward the hero along the host's
                    // facing, with the queued half distance as radius.
                    entityManager.SetComponentData(indiCmd.entity, new Translation{Value = centerOfCircle});
                    entityManager.SetComponentData(indiCmd.entity, hostRotation);
                    indiDashInformation.radius = indiCmd.value.w;
                    entityManager.SetComponentData(indiCmd.entity, indiDashInformation);
                    return;
                }

                /*
                 * duration - hostWarningDuration <= timer <= duration
                 */
                if (indiCmd.value.x >= indiCmd.value.z - indiCmd.value.y && indiCmd.value.x <= indiCmd.value.z)
                {
                    // While the warning lasts, the host cannot turn or be knocked back, so it
                    // stays on the shown line.
                    move.lockRotation = true;
                    move.isKnockbackResist = true;
                    entityManager.SetComponentData(indiCmd.additionalEntity, move);
                    return;
                }

                // Past the track duration the host's locks are released; this happens on each
                // command queued while the indicator fades.
                if (indiCmd.value.x > indiCmd.value.z)
                {
                    move.lockRotation = false;
                    move.isKnockbackResist = false;
                    entityManager.SetComponentData(indiCmd.additionalEntity, move);
                }
            }
        }
    }
}
