/*
 * Moves every entity that has an EnemyProjectileComponent each frame in a parallel job. A
 * projectile travels in a straight line, along a cubic Bezier arc, or on a homing path that turns
 * toward the hero, and the job then tests whether the hero is inside its circle, square, triangle
 * or cone hit area. The job never calls the injected services. It writes hits into two persistent
 * native lists, queues prop spawns and host syncs into a native queue, and records destructions in
 * the end-of-simulation command buffer. When TaskMasterSystem sees the job finish, it calls
 * HandleJobComplete on the main thread, which drains the queue, applies debuffs and adds the
 * damage to the game state.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.Collections;
using Unity.Transforms;
using Unity.Mathematics;
using VContainer;
using Unity.Physics.Systems;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Does nothing until Resolve has run, and stops again after UnResolve, because OnUpdate reads
    /// the resolved providers directly.
    /// </summary>
    public class EnemyProjectileSystem : SystemBase, IDynamicResolveSystem
    {
        IHeroPositionProvider _positionProvider;
        IGameStateProvider _gameStateProvider;
        IHeroSystemStat _statProvider;
        ICharacterActor _characterActor;
        ILevelLayoutProvider _levelLayoutProvider;

        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        TaskMasterSystem _taskMasterSystem;
        BlobAssetStore _blobAssetStore;

        NativeQueue<AbilityCommand> _commandQueue;

        /// <summary>
        /// Horizontal distance from the hero beyond which a oneShot projectile is destroyed, unless
        /// it has notCleanByDist set. A triangle projectile may raise this to 50 for the current
        /// frame.
        /// </summary>
        const float cleanDistance = 24f;
        /// <summary>
        /// Seconds used twice: as the minimum gap between two exclusive-damage applications, and as
        /// the duration passed with every debuff.
        /// </summary>
        const float hitTimer = 0.25f;

        /// <summary>
        /// ElapsedTime at which exclusive damage was last applied. It starts at creation time, so
        /// the first exclusive damage waits at least hitTimer.
        /// </summary>
        double timeTriggerAddDamage;

        /// <summary>
        /// One damage hit for the frame. Equals compares only id, so two hits from the same id with
        /// different damage count as equal. HandleJobComplete sends oneShot 0 records to the capped
        /// list and any other value to the exclusive list, and the job here always writes 0.
        /// </summary>
        struct EntityDamageInfo : System.IEquatable<EntityDamageInfo>
        {
            public int id;
            public int oneShot;
            public float damage;

            public EntityDamageInfo(int id, float damage, int oneShot)
            {
                this.id = id;
                this.damage = damage;
                this.oneShot = oneShot;
            }

            public bool Equals(EntityDamageInfo other)
            {
                return this.id == other.id;
            }
        }

        NativeList<EntityDamageInfo> _damageCollector;

        /// <summary>
        /// Sorts in descending order of damage because it returns 1 when a is smaller. For example,
        /// 5, 12, 8 becomes 12, 8, 5, and equal or NaN damages compare as 0.
        /// </summary>
        struct EntityDamageInfoComparer : System.Collections.Generic.IComparer<EntityDamageInfo>
        {
            public int Compare(EntityDamageInfo a, EntityDamageInfo b)
            {
                if (a.damage < b.damage)
                    return 1;

                if (a.damage > b.damage)
                    return -1;

                return 0;
            }
        }


        /// <summary>
        /// Filled in parallel by the job with AddNoResize and read on the main thread after the job
        /// completes. It holds at most one entry per projectile per frame.
        /// </summary>
        NativeList<DebuffInfo> _debuffCollector;

        struct DebuffInfo
        {
            public DebuffID debuffID;
            public float value;
            /// <summary>
            /// Where the projectile stood when it hit, which Block_Movement uses as the centre of
            /// the denied area.
            /// </summary>
            public float3 position;
        }

        /// <summary>
        /// Maps an EntityPropID, cast to int, to its converted prefab entity, or to Entity.Null
        /// when the manifest entry had no prefab. It is built once in OnCreate and only read inside
        /// the job.
        /// </summary>
        [ReadOnly]
        NativeParallelHashMap<int, Entity> _entityBreakPropHashMap;

        bool _resolved;

        /// <summary>
        /// Leaves the providers assigned, but makes OnUpdate return early until Resolve is called
        /// again.
        /// </summary>
        public void UnResolve()
        {
            _resolved = false;
        }

        /// <summary>
        /// Pulls all five services from the shared container and only then enables updates. The
        /// order of the assignments does not matter, because _resolved is set last.
        /// </summary>
        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();

            _resolved = true;
        }

        /// <summary>
        /// The native lists start with a capacity of 2 and are grown in OnUpdate to match the
        /// projectile count.
        /// </summary>
        protected override void OnCreate()
        {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _damageCollector = new NativeList<EntityDamageInfo>(2, Allocator.Persistent);
            _debuffCollector = new NativeList<DebuffInfo>(2, Allocator.Persistent);

            _commandQueue = new NativeQueue<AbilityCommand>(Allocator.Persistent);

            timeTriggerAddDamage = Time.ElapsedTime;

            var breakProp = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            // Capacity equals the manifest count. A propID listed twice overwrites its earlier
            // entry through the indexer.
            _entityBreakPropHashMap = new NativeParallelHashMap<int, Entity>(breakProp.breakProps.Count, Allocator.Persistent);
            _blobAssetStore = new BlobAssetStore();
            // The blob asset store backs this conversion and stays alive until OnDestroy disposes
            // it.
            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);
            foreach (EntityPropInfo propInfo in breakProp.breakProps)
            {
                var entityBreak = propInfo.prefab != null ? GameObjectConversionUtility.ConvertGameObjectHierarchy(propInfo.prefab, settings) : Entity.Null;
                _entityBreakPropHashMap[(int)propInfo.propID] = entityBreak;
            }
        }

        protected override void OnUpdate()
        {
            // Without the providers, none of the target, level or game-state values below can be
            // read.
            if (!_resolved)
                return;

            float deltatime = Time.DeltaTime;
            // The parallel writer uses entityInQueryIndex as the sort key for each destroy
            // command.
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();
            float3 targetPos = _positionProvider.TargetPosition3;
            float3 targetForwardPos = _positionProvider.GetTargetForward();

            bool isHeroDead = _statProvider.IsHeroDead;

            EntityQuery projectileQuery = GetEntityQuery(typeof(EnemyProjectileComponent));
            // Each projectile adds at most one damage record and one debuff record per frame, so
            // sizing both lists to this count keeps AddNoResize inside capacity.
            int projectileAmount = projectileQuery.CalculateEntityCount();

            var levelLayout = _levelLayoutProvider.GetLevelLayoutRect();
            // Treats the rect as origin xy plus size zw. For example, (-10, -20, 20, 40) gives min
            // (-10, -20) and max (10, 20).
            var levelLayoutBound = new LevelLayoutBound() { min = levelLayout.xy, max = levelLayout.xy + levelLayout.zw };

            if (projectileAmount > _damageCollector.Capacity)
                _damageCollector.Capacity = projectileAmount;

            if (projectileAmount > _debuffCollector.Capacity)
                _debuffCollector.Capacity = projectileAmount;

            // The lists are reused across frames, so last frame's hits must be cleared before the
            // job writes new ones.
            _damageCollector.Clear();
            _debuffCollector.Clear();

            var damageCollectorParallel = _damageCollector.AsParallelWriter();
            var debuffParallel = _debuffCollector.AsParallelWriter();
            // Copied into locals because the Entities.ForEach lambda cannot read the system's
            // fields.
            var entityBreakProp = _entityBreakPropHashMap;
            bool isEndOfLevel = _gameStateProvider.IsEndOfLevelState;
            var commandQueue = _commandQueue.AsParallelWriter();

            Entities.WithName("MoveEnemyProjectiles").ForEach((Entity en, int entityInQueryIndex, ref EnemyProjectileComponent enemyProjectile, ref Translation trans, ref Rotation rot)
            =>
            {
                // Clamping happens before any of the destroy, discard or delay checks, so delayed
                // and discarded projectiles are still pulled back inside the level.
                if (enemyProjectile.clampProjectileInBound)
                {
                    if (!levelLayoutBound.Contains(trans.Value))
                    {
                        trans.Value = levelLayoutBound.Clamp(trans.Value);
                    }
                }

                if (isEndOfLevel)
                {
                    ecb.DestroyEntity(entityInQueryIndex, en);
                    return;
                }

                if (enemyProjectile.destroy)
                {
                    ecb.DestroyEntity(entityInQueryIndex, en);
                    return;
                }

                // A discarded projectile stays alive but is frozen: it does no movement, no hit
                // test and no distance cleanup.
                if ((enemyProjectile.discard))
                    return;

                // While delay is positive, the projectile neither moves nor hits. For example, a
                // delay of 0.5 at 60 fps lasts about 30 frames.
                if (enemyProjectile.delay > 0f)
                {
                    enemyProjectile.delay -= deltatime;
                    return;
                }

                // The homing delay counts down while the projectile already moves, and homing
                // starts once it reaches 0 or below.
                if (enemyProjectile.delayHoming > 0f)
                {
                    enemyProjectile.delayHoming -= deltatime;
                }

                // radiusParameter holds the start radius (x), end radius (y), duration in seconds
                // (z) and progress from 0 to 1 (w). With x=1, y=3, z=2 and dt=0.5, w goes from 0
                // to 0.25 and the radius becomes 1.5. If x equals y, neither stop condition is
                // ever true.
                if (enemyProjectile.RadiusOverTime)
                {
                    var radiusProgress = enemyProjectile.radiusParameter.w + deltatime / enemyProjectile.radiusParameter.z;
                    enemyProjectile.radiusParameter.w = radiusProgress < 1f ? radiusProgress : 1f;
                    enemyProjectile.radius = math.lerp(enemyProjectile.radiusParameter.x, enemyProjectile.radiusParameter.y, enemyProjectile.radiusParameter.w);

                    if ((enemyProjectile.radiusParameter.y > enemyProjectile.radiusParameter.x && enemyProjectile.radius >= enemyProjectile.radiusParameter.y)
                    || (enemyProjectile.radiusParameter.y < enemyProjectile.radiusParameter.x && enemyProjectile.radius <= enemyProjectile.radiusParameter.y))
                        enemyProjectile.RadiusOverTime = false;
                }

                // The host's position is applied on the main thread, so this projectile skips
                // movement and all hit tests this frame.
                if (enemyProjectile.isSyncWithHost)
                {
                    commandQueue.Enqueue(new AbilityCommand()
                    {
                        commandType = AbilityCommand.AbilityCommandID.SyncProjectilePositionWithHost,
                        entity = en,
                        additionalEntity = enemyProjectile.hostEntity,
                        duration = deltatime
                    });
                    return;
                }

                if (enemyProjectile.bezier)
                {                  
                    // On the first frame, builds control points a third and two thirds of the way
                    // along, lifted by BeizierLerp. It also sets checkHeight, so hitting the
                    // ground later destroys the projectile.
                    if (enemyProjectile.t == 0f)
                    {
                        enemyProjectile.p2 = BeizierLerp(0.33f, enemyProjectile.startPosition, enemyProjectile.targetPosition);
                        enemyProjectile.p3 = BeizierLerp(0.66f, enemyProjectile.startPosition, enemyProjectile.targetPosition);
                        enemyProjectile.checkHeight = true;
                    }

                    // Uses t before the increment. t grows by dt divided by the flight time
                    // (distance / speed): a 12-unit arc at speed 6 takes 2 seconds, so t += dt /
                    // 2.
                    trans.Value = CalculateCubicBezierPoint(enemyProjectile.t, enemyProjectile.startPosition, enemyProjectile.p2, enemyProjectile.p3, enemyProjectile.targetPosition);
                    var divider = math.distance(enemyProjectile.startPosition, enemyProjectile.targetPosition) / enemyProjectile.speed;
                    enemyProjectile.t += deltatime / divider;
                }
                else
                {
                    trans.Value += enemyProjectile.direction * enemyProjectile.speed * deltatime;
                }

                // The projectile's height is zeroed but the target's is not, so this is the
                // distance at ground level for a ground-level target.
                var distance = math.distance(new float3(trans.Value.x, 0f, trans.Value.z), targetPos);

                if (enemyProjectile.homing && enemyProjectile.delayHoming <= 0f)
                {
                    // A positive homingParameter.x replaces the speed for as long as homing runs.
                    if (enemyProjectile.homingParameter.x > 0f)
                    {
                        enemyProjectile.speed = enemyProjectile.homingParameter.x;
                    }


                    // One-time setup when homing begins: it records the start point at pinned
                    // height, resets the distance travelled and faces the current direction.
                    if (!enemyProjectile.homingInitialized)
                    {
                        enemyProjectile.homingInitialized = true;
                        enemyProjectile.homingSourcePosition = trans.Value.toPinnedY();
                        enemyProjectile.homingDistance = 0f;
                        rot.Value = quaternion.LookRotation(enemyProjectile.direction, math.up());
                    }

                    float3 target = targetPos;
                    // Aims at a point ahead of the hero, scaled by the projectile's speed, only
                    // when the IsOutOfSight extension returns true for this projectile.
                    if (enemyProjectile.isPredictHeroMove)
                    {
                        float3 predictedPos = targetPos + targetForwardPos * enemyProjectile.speed;
                        if (targetPos.IsOutOfSight(targetForwardPos, trans.Value))
                        {
                            target = predictedPos;
                        }
                    }

                    // Homing stops once the projectile is within 1 unit of the hero, or once it
                    // has travelled further than the distance from its homing start to the hero
                    // plus homingStrength.x. For example, starting 10 away with x=3, it stops
                    // after 13 units.
                    var checkDistance = math.distance(enemyProjectile.homingSourcePosition, targetPos);
                    if (distance < 1f)
                    {
                        enemyProjectile.homing = false;
                    }

                    // A NaN step would poison homingDistance for good, so it counts as no
                    // movement.
                    var stepDistance = math.length(enemyProjectile.direction * enemyProjectile.speed * deltatime);
                    if (math.isnan(stepDistance))
                        stepDistance = 0f;

                    enemyProjectile.homingDistance += stepDistance;


                    if (enemyProjectile.homingDistance > checkDistance + enemyProjectile.homingStrength.x)
                    {
                        enemyProjectile.homing = false;
                    }

                    if (enemyProjectile.homing)
                    {
                        // Each frame turns by dt times max(homingStrength.y, 2.2) of the way
                        // toward the target. With y=1 and dt=0.016, that is about 3.5%. The
                        // direction is then rebuilt from the rotation, so next frame's movement
                        // follows the turn.
                        var targetRot = quaternion.LookRotationSafe(target.toPinnedY() - trans.Value.toPinnedY(), math.up());
                        var normalizedStrength = enemyProjectile.homingStrength.y > 2.2f ? enemyProjectile.homingStrength.y : 2.2f;
                        rot.Value = math.nlerp(rot.Value, targetRot, deltatime * normalizedStrength);
                        enemyProjectile.direction = math.rotate(rot.Value, math.forward());
                    }
                }

                // Arcing projectiles use the full 3D distance, so one high in the air does not
                // count as near the hero.
                if (enemyProjectile.checkHeight)
                {
                    distance = math.distance(trans.Value, targetPos);
                }

                var projectileCleanDist = cleanDistance;
                bool isInHitRange = distance < enemyProjectile.radius;
                // Square test, aligned with the world axes, with half-width radius. With radius 2,
                // an offset of (1.5, 2.5) misses because z is at least the radius.
                if (enemyProjectile.damageShape == DamageShape.Rectangle)
                {
                    var x = math.abs(trans.Value.x - targetPos.x);
                    var z = math.abs(trans.Value.z - targetPos.z);
                    isInHitRange = false;

                    if (x < enemyProjectile.radius && z < enemyProjectile.radius)
                    {
                        isInHitRange = true;
                    }
                }
                else if (enemyProjectile.damageShape == DamageShape.Triangle)
                {
                    // Builds a frame at the launch point, turned by the current rotation. It
                    // places two points radius/2 to either side at the hero's distance ahead, and
                    // hits when the hero is within the gap between them, which equals the radius,
                    // of both points.
                    float4x4 transform = new float4x4(new float3x3(rot.Value), enemyProjectile.startPosition);
                    float3 offsetPoint = math.transform(transform, new float3(enemyProjectile.radius / 2f, 0, distance));
                    float3 offsetPoint2 = math.transform(transform, new float3(-enemyProjectile.radius / 2f, 0, distance));

                    var dis1 = math.distance(offsetPoint, targetPos);
                    var dis2 = math.distance(offsetPoint2, targetPos);
                    var baseDis = math.distance(offsetPoint, offsetPoint2);

                    if (dis1 <= baseDis && dis2 <= baseDis)
                    {
                        isInHitRange = true;
                    }

                    // Should check when out of bounds, but don't need to if it's INSIDE the triangle. Using bad optimization here that could cause issue with larger triangle
                    if (distance > projectileCleanDist)
                    {
                        projectileCleanDist = 50;
                    }
                }

                // The cone starts from the circle test and drops hits more than 90 degrees off the
                // flight direction, so a hero directly behind (angle π) is missed. A NaN forward,
                // which happens when the hero is at the projectile's horizontal position, keeps
                // the hit.
                if (isInHitRange && enemyProjectile.damageShape == DamageShape.Cone && !isHeroDead)
                {
                    var forward = math.normalize((targetPos - trans.Value).toPinnedY());
                    if (!math.any(math.isnan(forward)))
                    {
                        var angle = math.acos(math.dot(enemyProjectile.direction, forward));
                        if (angle > math.PI / 2f)
                        {
                            isInHitRange = false;
                        }
                    }
                }


                if (isInHitRange && enemyProjectile.debuffID != DebuffID.None && !isHeroDead)
                {
                    // Only Block_Movement carries a value, the radius, which becomes the size of
                    // the denied movement area.
                    debuffParallel.AddNoResize(new DebuffInfo
                    {
                        debuffID = enemyProjectile.debuffID,
                        position = trans.Value,
                        value = (enemyProjectile.debuffID == DebuffID.Block_Movement) ? enemyProjectile.radius : 0f
                    });
                }

                if (isInHitRange && enemyProjectile.damage > 0 && !isHeroDead)
                {
                    // Only oneShot projectiles record damage. Zeroing it stops later frames from
                    // recording the same hit again. Projectiles that are not oneShot record
                    // nothing here, but can still be destroyed on hit.
                    if (enemyProjectile.oneShot)
                    {
                        damageCollectorParallel.AddNoResize(new EntityDamageInfo
                        (
                            enemyProjectile.id,
                            enemyProjectile.damage,
                            0
                        ));

                        enemyProjectile.damage = 0f;
                    }

                    if (enemyProjectile.destroyOnHit)
                    {
                        if (enemyProjectile.birthPropID != EntityPropID.None)
                        {
                            // The command carries no value, so a spawned prop that is also a
                            // projectile gets damage and radius 0 in SpawnPropOnProjectileHit.
                            commandQueue.Enqueue(new AbilityCommand()
                            {
                                commandType = AbilityCommand.AbilityCommandID.SpawnProp,
                                entity = entityBreakProp[(int)enemyProjectile.birthPropID],
                                position = trans.Value,
                                rotation = rot.Value
                            });
                        }

                        ecb.DestroyEntity(entityInQueryIndex, en);
                        return;
                    }
                }

                if (enemyProjectile.checkHeight && !enemyProjectile.controlRotate)
                {
                    // Arcing projectiles face their travel direction unless controlRotate leaves
                    // rotation to other code.
                    rot.Value = Quaternion.LookRotation(enemyProjectile.direction);
                }

                // Reaching height 0 or below ends the arc. The optional ground prop is placed at
                // the target point at a fixed height of 0.12 and gets the projectile's
                // birthPropDamage and radius.
                if (enemyProjectile.checkHeight && trans.Value.y <= 0f)
                {
                    if (enemyProjectile.birthPropIDWhenHitGround != EntityPropID.None)
                    {
                        enemyProjectile.targetPosition.y = 0.12f;
                        commandQueue.Enqueue(new AbilityCommand()
                        {
                            commandType = AbilityCommand.AbilityCommandID.SpawnProp,
                            entity = entityBreakProp[(int)enemyProjectile.birthPropIDWhenHitGround],
                            position = enemyProjectile.targetPosition,
                            rotation = rot.Value,
                            value = new float4(enemyProjectile.birthPropDamage, enemyProjectile.radius, 0f, 0f)
                        });
                    }

                    ecb.DestroyEntity(entityInQueryIndex, en);
                    return;
                }

                // Distance cleanup applies only to oneShot projectiles and uses this frame's
                // limit, which the triangle case may have raised.
                if (distance > projectileCleanDist && enemyProjectile.oneShot && !enemyProjectile.notCleanByDist)
                {
                    ecb.DestroyEntity(entityInQueryIndex, en);
                }
            })
            .ScheduleParallel();

            // Lets the command buffer system wait for this job before it plays back the destroy
            // commands.
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);

            // HandleJobComplete runs on the main thread once this job is done, which is the first
            // point where the collectors and the queue are safe to read.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        /// <summary>
        /// Every persistent container made in OnCreate must be disposed here, or it leaks.
        /// </summary>
        protected override void OnDestroy()
        {
            _damageCollector.Dispose();
            _debuffCollector.Dispose();
            _entityBreakPropHashMap.Dispose();
            _blobAssetStore.Dispose();
            _commandQueue.Dispose();
        }

        /// <summary>
        /// Runs before the general debuff pass so each blocked area reaches the character actor
        /// with its position and radius.
        /// </summary>
        void ProcessBlockMovementDebuff()
        {
            foreach (DebuffInfo debuff in _debuffCollector)
            {
                if (debuff.debuffID == DebuffID.Block_Movement)
                {
                    _characterActor.DenyHeroMovementSpace(debuff.position, debuff.value);
                }
            }
        }

        /// <summary>
        /// Steps run in order: queued commands first, then debuffs, then damage. The damage part
        /// returns early when no hit was recorded.
        /// </summary>
        void HandleJobComplete()
        {
            AbilityCommand entityCmd;
            while (_commandQueue.TryDequeue(out entityCmd))
            {
                if (entityCmd.commandType == AbilityCommand.AbilityCommandID.SpawnProp)
                {
                    SpawnPropOnProjectileHit(entityCmd, this.EntityManager);
                }
                else if (entityCmd.commandType == AbilityCommand.AbilityCommandID.SyncProjectilePositionWithHost)
                {
                    SyncProjectilePositionWithEnemyHost(entityCmd, this.EntityManager);
                }
            }

            if (_debuffCollector.Length > 0)
            {
                ProcessBlockMovementDebuff();

                foreach (DebuffInfo debuff in _debuffCollector)
                {
                    // Only debuff ids below 100 go to the DebuffManager, each with duration
                    // hitTimer.
                    if ((int)(debuff.debuffID) < 100)
                    {
                        _characterActor.DebuffManager.AddDebuff(debuff.debuffID, hitTimer);
                    }
                }
            }

            if (_damageCollector.Length == 0)
                return;

            // With a damage reduction of 0.3, hits deal 70%. The max calls below stop a reduction
            // above 1 from producing negative damage.
            float damageMultiplier = 1f - _statProvider.DamageReduction;

            bool isHeroDead = _statProvider.IsHeroDead;

            // These lists are TempJob allocations and are disposed at the end of this method on
            // every path after this point.
            var dmgList = new NativeList<EntityDamageInfo>(_damageCollector.Length, Allocator.TempJob);
            var exclusiveList = new NativeList<EntityDamageInfo>(_damageCollector.Length, Allocator.TempJob);

            if (_damageCollector.Length > 0)
            {
                foreach (var dmgInfo in _damageCollector)
                {
                    if (dmgInfo.oneShot == 0)
                    {
                        dmgList.Add(dmgInfo);
                    }
                    else
                    {
                        exclusiveList.Add(dmgInfo);
                    }
                }

                var triggerTimerDelta = Time.ElapsedTime - timeTriggerAddDamage;
                var sumDamage = 0f;

                // Exclusive damage is applied at most once per hitTimer, summed over all exclusive
                // records gathered in that call.
                if (triggerTimerDelta > hitTimer)
                {
                    foreach (EntityDamageInfo dmg in exclusiveList)
                    {
                        sumDamage += math.max(dmg.damage * damageMultiplier, 0f);
                    }

                    _gameStateProvider.AddDamage(sumDamage, exclusiveList.Length);
                    timeTriggerAddDamage = Time.ElapsedTime;
                }

                // Only the two largest capped hits count. For hits of 10, 4, 8, 6 and 2, sorting
                // gives 10, 8, 6, 4, 2, so 10 and 8 remain, and with reduction 0.3 the hero takes
                // 12.6.
                int maxDamageCoutingAmount = 2;
                float totalDamage = 0f;
                if (dmgList.Length > maxDamageCoutingAmount)
                {
                    dmgList.Sort(new EntityDamageInfoComparer());
                    for (int i = dmgList.Length - 1; i >= maxDamageCoutingAmount; i--)
                    {
                        dmgList.RemoveAt(i);
                    }
                }

                if (dmgList.Length > 0)
                {
                    foreach (EntityDamageInfo dmg in dmgList)
                    {
                        totalDamage += math.max(dmg.damage * damageMultiplier, 0f);
                    }

                    if (totalDamage != 0f && !isHeroDead)
                        _gameStateProvider.AddDamage(totalDamage, dmgList.Length);
                }
            }

            dmgList.Dispose();
            exclusiveList.Dispose();
        }

        /// <summary>
        /// Acts only when the host exists and has SeekTarget and UnitMoveComponent. It also reads
        /// the host's AbilityComponent, so the host must have that component as well.
        /// </summary>
        void SyncProjectilePositionWithEnemyHost(AbilityCommand entityCmd, EntityManager entityManager)
        {
            if (entityManager.HasComponent<SeekTarget>(entityCmd.additionalEntity)
                        && entityManager.HasComponent<UnitMoveComponent>(entityCmd.additionalEntity)
                        && entityManager.Exists(entityCmd.additionalEntity))
            {
                Translation trans = entityManager.GetComponentData<Translation>(entityCmd.additionalEntity);
                var unitMove = entityManager.GetComponentData<UnitMoveComponent>(entityCmd.additionalEntity);
                var ability = entityManager.GetComponentData<AbilityComponent>(entityCmd.additionalEntity);

                var movingProj = entityManager.GetComponentData<EnemyProjectileComponent>(entityCmd.entity);
                
                if (unitMove.die)
                {
                    // A dead host ends the projectile through its lifetime. charging is cleared
                    // only on this local copy and is never written back to the host.
                    var lifeTime = entityManager.GetComponentData<LifeTimeComponent>(entityCmd.entity);
                    lifeTime.lifetime = 0f;
                    entityManager.SetComponentData(entityCmd.entity, lifeTime);
                    unitMove.charging = false; // Charging projectile will not die if we don't do this
                }

                // While the host charges or plays Skill2, the projectile copies the host's
                // translation only.
                if (unitMove.charging || ability.targetAnimStateID == AnimStateID.Skill2)
                {
                    entityManager.SetComponentData(entityCmd.entity, trans);
                }
                else if (unitMove.eliteMoveSystem && entityManager.HasComponent<EliteMovementComponent>(entityCmd.additionalEntity)
                            && entityManager.Exists(entityCmd.additionalEntity))
                {
                    var eliteMoveComponent = entityManager.GetComponentData<EliteMovementComponent>(entityCmd.additionalEntity);

                    var transRot = entityManager.GetComponentData<Rotation>(entityCmd.additionalEntity);

                    // Elite movers also pass on their rotation and move direction. The
                    // projectile's component is written back because direction changed.
                    movingProj.direction = eliteMoveComponent.moveDirection;

                    entityManager.SetComponentData(entityCmd.entity, transRot);
                    entityManager.SetComponentData(entityCmd.entity, trans);
                    entityManager.SetComponentData(entityCmd.entity, movingProj);
                    return;
                }
                else
                {
                    // In any other host state, syncing ends for good, and the projectile then
                    // moves by its own direction and speed.
                    movingProj.isSyncWithHost = false;
                    entityManager.SetComponentData(entityCmd.entity, movingProj);
                }               
            }
        }

        /// <summary>
        /// Instantiates the prefab and sets Translation, Rotation and LocalToWorld, so the matrix
        /// matches the new placement at once. If the clone is itself an enemy projectile, value.x
        /// becomes its damage and value.y becomes both its radius and its starting radius.
        /// </summary>
        void SpawnPropOnProjectileHit(AbilityCommand propCmd, EntityManager entityManager)
        {
            Entity cloneProp = entityManager.Instantiate(propCmd.entity);
            entityManager.SetComponentData(cloneProp, new Translation { Value = propCmd.position });
            entityManager.SetComponentData(cloneProp, new Rotation { Value = propCmd.rotation });
            entityManager.SetComponentData(cloneProp, new LocalToWorld() { Value = new float4x4(new float3x3(propCmd.rotation), propCmd.position) });

            if (entityManager.HasComponent<EnemyProjectileComponent>(cloneProp) && entityManager.Exists(propCmd.entity))
            {
                var enemyProjectile = entityManager.GetComponentData<EnemyProjectileComponent>(cloneProp);
                enemyProjectile.damage = propCmd.value.x;
                enemyProjectile.radius = propCmd.value.y;
                enemyProjectile.radiusParameter.x = propCmd.value.y;
                entityManager.SetComponentData(cloneProp, enemyProjectile);
            }
        }

        /// <summary>
        /// The standard cubic Bezier formula with weights u³, 3u²t, 3ut² and t³. t=0 gives p0, t=1
        /// gives p3, and t=0.5 gives (p0 + 3p1 + 3p2 + p3) / 8.
        /// </summary>
        public static float3 CalculateCubicBezierPoint(float t, float3 p0, float3 p1, float3 p2, float3 p3)
        {
            float u = 1 - t;
            float tSquared = t * t;
            float uSquared = u * u;
            float uCubed = uSquared * u;
            float tCubed = tSquared * t;

            float3 p = uCubed * p0; //first term
            p += 3 * uSquared * t * p1; //second term
            p += 3 * u * tSquared * p2; //third term
            p += tCubed * p3; //fourth term

            return p;
        }

        /// <summary>
        /// Interpolates only x and z and sets a fixed height: 1.4 when the full 3D distance is
        /// under 6, otherwise a quarter of it, so a 12-unit throw gets control points at height 3.
        /// </summary>
        public static float3 BeizierLerp(float t, float3 p0, float3 p1)
        {
            var x = Mathf.Lerp(p0.x, p1.x, t);
            var z = Mathf.Lerp(p0.z, p1.z, t);

            var y = math.distance(p0, p1) < 6f ? 1.4f : math.distance(p0, p1) / 4f;
            var p = new float3();

            p.x = x;
            p.z = z;
            p.y = y;
            return p;
        }
    }
}
