/*
 * Moves every SeekTarget unit each frame with a chain of Entities.ForEach jobs that share one
 * spatial grid of 4-unit cells. A grid pass clamps units into the level rectangle and files them
 * by cell. A knockback pass passes strong knockback on to weaker neighbours through
 * _forceDepositMap. An avoidance pass picks a steering direction away from the nearest neighbour,
 * and the main pass moves and rotates units and records hero hits into _damageCollector. Two later
 * passes apply the avoidance step and the deposited knockback; the grid is built once per frame,
 * so every neighbour test reads start-of-frame positions.
 */
using Unity.Entities;
using Unity.Transforms;
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public partial class SeekTargetSystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// These providers stay null until Resolve runs, which is why OnUpdate checks _resolved
        /// before touching any of them.
        /// </summary>
        private IHeroPositionProvider _positionProvider;
        private IHeroSystemStat _statProvider;
        private IGameStateProvider _gameStateProvider;
        private ILevelLayoutProvider _levelLayoutProvider;
        /// <summary>
        /// Spatial grid rebuilt from scratch every frame: the key is the XZ cell from
        /// GetUniqueKeyForPosition with CellSize, and one key can hold many units. Being public
        /// static it is reachable without this instance; OnDestroy disposes it.
        /// </summary>
        public static NativeParallelMultiHashMap<int2, CellData> cellHashMap;
        /// <summary>
        /// One entry per hero hit this frame, filled in parallel by the main movement pass and
        /// summed in HandleJobComplete.
        /// </summary>
        private NativeList<CollectedDamage> _damageCollector;
        /// <summary>
        /// Holds at most one pending knockback per receiving entity; when several units hit the
        /// same entity, only the strongest force is kept.
        /// </summary>
        private NativeParallelHashMap<Entity, ForceDeposit> _forceDepositMap;

        /// <summary>
        /// Grid cell edge in world units; neighbour searches only look at a unit's own cell and its
        /// four edge-adjacent cells, never diagonals.
        /// </summary>
        private const int CellSize = 4;

        private Unity.Mathematics.Random rand;
        /// <summary>
        /// Loaded from Resources in OnCreate and read every frame for the tuning modifiers.
        /// </summary>
        private GameConfig gameConfig;

        /// <summary>
        /// Receives the frame's final job handle together with HandleJobComplete at the end of
        /// OnUpdate.
        /// </summary>
        private TaskMasterSystem _taskMasterSystem;

        private bool _resolved = false;

        public void UnResolve()
        {
            // From here on OnUpdate returns at once until Resolve is called again; the provider
            // fields keep their old references.
            this._resolved = false;
        }

        public void Resolve()
        {
            // All four providers come from the shared VContainer container, and the flag is set
            // only after the last lookup, so OnUpdate never runs with a partly resolved set.
            this._positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            this._statProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
            this._gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            this._levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();

            this._resolved = true;
        }

        protected override void OnCreate()
        {
            // The maps start with zero capacity and are grown in OnUpdate to the unit count;
            // Allocator.Persistent keeps them alive until OnDestroy disposes them.
            cellHashMap = new NativeParallelMultiHashMap<int2, CellData>(0, Allocator.Persistent);
            this._damageCollector = new NativeList<CollectedDamage>(512, Allocator.Persistent);
            this._forceDepositMap = new NativeParallelHashMap<Entity, ForceDeposit>(0, Allocator.Persistent);

            this.gameConfig = Resources.Load<GameConfig>("GameConfig");

            // Fetched once so every frame hands its job handle to the same TaskMasterSystem.
            this._taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
        }

        /// <summary>
        /// Maps a position to its grid cell on the XZ plane, ignoring y. math.floor keeps negatives
        /// in their own cells: with cellSize 4, x = 5.2 gives floor(1.3) = 1 and z = -1.5 gives
        /// floor(-0.375) = -1, so the key is (1, -1); plain truncation would have put z in cell 0.
        /// </summary>
        public static int2 GetUniqueKeyForPosition(float3 position, int cellSize)
        {
            return new int2(
                (int) math.floor(position.x / cellSize), (int) math.floor(position.z / cellSize)
            );
        }

        /// <summary>
        /// Disposes the three persistent containers, so no job may still be using them when the
        /// system is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            cellHashMap.Dispose();
            this._damageCollector.Dispose();
            this._forceDepositMap.Dispose();
        }

        protected override void OnUpdate()
        {
            // Providers are null before Resolve, so the whole update waits for it.
            if (!this._resolved)
            {
                return;
            }

            // Smoothed frame time from UnityEngine.Time drives all movement and timers, while the
            // charging noise below uses the world's elapsed time instead.
            var deltatime = UnityEngine.Time.smoothDeltaTime;

            // A zero delta skips the whole frame, so nothing moves, no timers tick and no hits are
            // collected.
            if (this._gameStateProvider.IsGameEnded || deltatime == 0)
            {
                return;
            }

            var isHeroDead = this._statProvider.IsHeroDead;
            // Rotation blend rates per second: 0.5 is used by stationary units with a seek target,
            // 2.5 is the default and also the floor applied to a unit's own rotationSpeed in some
            // branches.
            float speedRotation = 0.5f;
            float speedRotationNorm = 2.5f;

            var bossAvoidanceMod = this.gameConfig.bossAvoidanceModifier;
            var regularAvoidanceMod = this.gameConfig.regularAvoidanceModifier;
            var regularAvoidanceForwardMod = this.gameConfig.regularAvoidanceForwardModifier;
            var regularCollideSpeedModifier = this.gameConfig.regularCollideSpeedModifier;
            var heroPushBackSpeedMod = this.gameConfig.stSystem_heroPushBackSpeedMod;

            // Default cooldown in seconds between two hero hits from the same unit, used when
            // nextHitIntervalMod is 0.
            float nextHitInterval = 0.25f;

            // The target is flattened to y = 0; unit positions keep their own y, so distances to
            // the hero still include any height difference.
            float3 targetPos = this._positionProvider.TargetPosition3;
            targetPos.y = 0f;

            // The rect is read as position in xy and size in zw: (-10, -20, 20, 40) gives min
            // (-10, -20) and max (10, 20).
            float4 levelLayoutInput = _levelLayoutProvider.GetLevelLayoutRect();
            var levelLayoutBound = new LevelLayoutBound
            {
                min = levelLayoutInput.xy,
                max = levelLayoutInput.xy + levelLayoutInput.zw
            };

            // World elapsed time, used as the third noise coordinate so the charging wobble
            // changes over time.
            var time = (float) Time.ElapsedTime;

            // Distances at or below this count as zero, keeping math.normalize away from a zero
            // vector, which would give NaN.
            var normalizeSafetyDist = 0.01f;

            EntityQuery entityQuery = GetEntityQuery(typeof(SeekTarget));

            // Upper bound for the entries added this frame: the grid pass and the hit check only
            // visit entities with SeekTarget, and each adds at most one entry per entity.
            int entityCount = entityQuery.CalculateEntityCount();

            cellHashMap.Clear();

            var avoidanceSmoothSpeed = this.gameConfig.avoidanceSmoothSpeed;

            // A parallel writer cannot grow the map, so capacity must already cover one grid entry
            // per unit before the job is scheduled.
            if (entityCount > cellHashMap.Capacity)
            {
                cellHashMap.Capacity = entityCount;
            }

            if (entityCount > _damageCollector.Capacity)
            {
                _damageCollector.Capacity = entityCount;
            }

            // The lambdas can capture only locals, not members of this system, hence the local
            // copies of the static map and the list writer.
            var cellHashMapParallel = cellHashMap.AsParallelWriter();
            var cellHashMapForJob = cellHashMap;

            // Cleared before scheduling so only this frame's hits reach HandleJobComplete.
            this._damageCollector.Clear();
            var damageCollectorParallel = this._damageCollector.AsParallelWriter();

            // Grid pass: every unit is clamped into the level, added to its cell with the data the
            // neighbour passes need, has its timers ticked and gets its seek direction refreshed.
            Entities
                .ForEach((Entity e, ref SeekTarget seekTarget, ref Translation trans, ref UnitMoveComponent uc, ref UnitStatComponent us) =>
                {
                    if (!levelLayoutBound.Contains(trans.Value))
                    {
                        trans.Value = levelLayoutBound.Clamp(trans.Value);
                    }

                    // Snapshot taken after clamping; later passes never update it, so neighbours
                    // appear where they stood at the start of the frame.
                    cellHashMapParallel.Add(GetUniqueKeyForPosition(trans.Value, CellSize), new CellData
                    {
                        entity = e,
                        position = trans.Value,
                        hitDistance = uc.hitDistance,
                        avoidanceDistance = uc.avoidanceDistance,
                        knockbackForce = uc.knockbackForce,
                        charging = uc.charging,
                        chargeDir = uc.chargeDirection,
                        pushingForce = uc.chargingForce,
                        stationary = uc.isStationary
                    });

                    // The hit cooldown counts down here but is only checked and reset in the hit
                    // section of the main pass.
                    if (uc.hitTimer > 0)
                    {
                        uc.hitTimer -= deltatime;
                    }

                    seekTarget.distToHero = math.length(targetPos - trans.Value);
                    // Within 0.01 of the hero the direction cannot be normalized, so the previous
                    // currentDirection is kept.
                    if (seekTarget.distToHero > normalizeSafetyDist)
                    {
                        // Share of the side offset to apply, growing with distance: with
                        // directionOffsetDampingDistance 5 and distToHero 3, unlerp gives (3 - 1)
                        // / (5 - 1) = 0.5, so half of directionOffsetAngle is used; at 1 or closer
                        // it is 0 and the unit heads straight at the hero, and at 5 or beyond it
                        // is 1.
                        var directionOffsetLerpValue =
                            math.clamp(
                                math.unlerp(1f, seekTarget.directionOffsetDampingDistance, seekTarget.distToHero),
                                0f,
                                1f
                            );

                        // Aims at the hero, then turns that direction about Y by the damped offset
                        // angle.
                        seekTarget.currentDirection = math.rotate(
                            quaternion.RotateY(seekTarget.directionOffsetAngle * directionOffsetLerpValue),
                            math.normalize(targetPos - trans.Value)
                        );
                    }

                    // Counts down only while positive; the main pass keeps decreasing it below
                    // zero while a wander is in progress.
                    if (seekTarget.wanderingTimer > 0)
                    {
                        seekTarget.wanderingTimer -= deltatime;
                    }
                })
                .ScheduleParallel();

            // Cleared and resized on the main thread before the knockback job that fills it is
            // scheduled.
            this._forceDepositMap.Clear();

            if (this._forceDepositMap.Capacity < entityCount)
            {
                this._forceDepositMap.Capacity = entityCount;
            }

            // first pass for knockback, transfer force to other
            var forceRetainRatio = this.gameConfig.um_ForceRetainRatio;
            var forceDepositMap = this._forceDepositMap;
            // Knockback transfer pass: a unit with knockback above 0.1 searches its own cell and
            // the four adjacent ones for weaker units that pass a sphere test placed 0.2 ahead
            // along its knockback direction, and deposits its force and direction on each. It uses
            // Schedule on one thread because it adds to and overwrites entries through the plain
            // map.
            Entities
                .WithReadOnly(cellHashMapForJob)
                .ForEach((Entity e, ref UnitMoveComponent uc, ref Translation trans) =>
                {
                    if (uc.knockbackForce <= 0.1f)
                    {
                        return;
                    }

                    var knockbackPos = trans.Value + uc.knockbackDirection * 0.2f;
                    var unitId = GetUniqueKeyForPosition(trans.Value, CellSize);
                    var cellKeys = new int2x4(
                        new int2(unitId.x + 1, unitId.y),
                        new int2(unitId.x - 1, unitId.y),
                        new int2(unitId.x, unitId.y - 1),
                        new int2(unitId.x, unitId.y + 1)
                    );

                    var push = 0;
                    for (var a = 0; a < 5; a++)
                    {
                        // Index 0 is the unit's own cell; 1 to 4 are the neighbours in cellKeys.
                        var keyToCheck = (a == 0) ? unitId : cellKeys[a - 1];
                        if (!cellHashMapForJob.TryGetFirstValue(keyToCheck, out var cell, out var it))
                        {
                            continue;
                        }

                        do
                        {
                            // Only strictly weaker receivers qualify, so two units with equal
                            // force never push each other, and the unit's own grid entry is
                            // skipped.
                            if (!e.Equals(cell.entity) &&
                                uc.knockbackForce > cell.knockbackForce &&
                                VectorKit.CollideSphere(knockbackPos, uc.hitDistance * 0.9f, cell.position, cell.hitDistance))
                            {
                                // On a repeat hit to the same receiver, only a stronger force
                                // replaces the stored deposit, direction included.
                                if (forceDepositMap.ContainsKey(cell.entity))
                                {
                                    if (forceDepositMap[cell.entity].force < uc.knockbackForce)
                                    {
                                        forceDepositMap[cell.entity] = new ForceDeposit
                                        {
                                            entity = cell.entity, force = uc.knockbackForce, direction = uc.knockbackDirection, isDeposit = true
                                        };
                                    }
                                }
                                else
                                {
                                    forceDepositMap.Add(cell.entity, new ForceDeposit
                                    {
                                        entity = cell.entity, force = uc.knockbackForce, direction = uc.knockbackDirection, isDeposit = true
                                    });
                                }

                                push++;
                            }
                        } while (cellHashMapForJob.TryGetNextValue(out cell, ref it));
                    }

                    // A unit that hit anyone keeps forceRetainRatio of its force, applied once per
                    // frame however many units it hit.
                    if (push > 0)
                    {
                        uc.knockbackForce *= forceRetainRatio;
                    }
                })
                .Schedule();

            // Waits for all scheduled jobs so the deposit map is complete; the Count check before
            // the deposit pass reads it on the main thread.
            this.Dependency.Complete();

            // reset avoidance in first pass
            Entities
                .WithReadOnly(cellHashMapForJob)
                .ForEach((Entity e, ref UnitMoveComponent uc, ref Translation trans) =>
                {
                    // Avoidance pass: charging units return before the reset below, so their
                    // avoidanceDirection, collide and pushed keep earlier values. Every other unit
                    // searches its own and the four adjacent cells for the nearest non-stationary
                    // neighbour within avoidanceDistance.
                    if (uc.charging)
                    {
                        return;
                    }

                    var unitId = GetUniqueKeyForPosition(trans.Value, CellSize);
                    var cellKeys = new int2x4(
                        new int2(unitId.x + 1, unitId.y),
                        new int2(unitId.x - 1, unitId.y),
                        new int2(unitId.x, unitId.y - 1),
                        new int2(unitId.x, unitId.y + 1)
                    );

                    uc.avoidanceDirection = float3.zero;
                    uc.collide = false;
                    uc.pushed = false;

                    // Starts as the search radius and shrinks to each closer hit, so only a
                    // neighbour nearer than all earlier ones can change the result, even when it
                    // sits in a later cell.
                    float minimumDistanceToOthers = uc.avoidanceDistance;
                    for (var a = 0; a < 5; a++)
                    {
                        var keyToCheck = (a == 0) ? unitId : cellKeys[a - 1];

                        if (!cellHashMapForJob.TryGetFirstValue(keyToCheck, out var entityInCell, out var it))
                        {
                            continue;
                        }

                        do
                        {
                            if (!e.Equals(entityInCell.entity) && !entityInCell.stationary)
                            {
                                float distance = math.sqrt(
                                    math.lengthsq(trans.Value - entityInCell.position)
                                );

                                // Units closer than 0.01, such as exact overlaps, are ignored
                                // rather than normalized.
                                if ((minimumDistanceToOthers > distance) && (distance > normalizeSafetyDist))
                                {
                                    minimumDistanceToOthers = distance;

                                    var cDir = trans.Value - entityInCell.position;
                                    if (math.length(cDir) <= normalizeSafetyDist)
                                    {
                                        continue;
                                    }

                                    if (!entityInCell.charging)
                                    {
                                        // Dividing by the distance does not change the normalized
                                        // result: a unit vector pointing away from the neighbour,
                                        // then flattened to y = 0, so it is shorter than 1 when
                                        // the two units differ in height.
                                        uc.avoidanceDirection =
                                            math.normalize(
                                                (cDir) / minimumDistanceToOthers
                                            );
                                        uc.avoidanceDirection.y = 0f;
                                        uc.collide = true;
                                    }
                                    else
                                    {
                                        cDir = entityInCell.position - trans.Value;
                                        // Angle in degrees between the vector from this unit to
                                        // the charger and the charger's chargeDir. Example:
                                        // charger at offset (1, 0, 0) with chargeDir (1, 0, 0)
                                        // gives 0 degrees and a push; chargeDir (-1, 0, 0) gives
                                        // 180 and no change. A zero chargeDir makes the division
                                        // NaN, and the comparison below then fails.
                                        float angle =
                                            math.abs(
                                                math.degrees(
                                                    math.acos(math.dot(cDir, entityInCell.chargeDir) /
                                                              (math.length(cDir) * math.length(entityInCell.chargeDir)))
                                                )
                                            );

                                        if (angle < 90)
                                        {
                                            uc.avoidanceDirection = entityInCell.chargeDir;
                                            uc.avoidanceDirection.y = 0f;
                                            uc.pushingForce = entityInCell.pushingForce;
                                            uc.collide = false;
                                            uc.pushed = true;
                                            // The break leaves only the current cell's loop; the
                                            // remaining cells are still searched, and a nearer
                                            // non-charging unit there can set collide again.
                                            break;
                                        }
                                    }
                                }
                            }
                        } while (cellHashMapForJob.TryGetNextValue(out entityInCell, ref it));
                    }
                })
                .ScheduleParallel();

            // Main movement pass: depending on its flags, a unit charges, flees after the hero's
            // death, wanders, keeps its distance, follows its seek direction or steps around a
            // crowd. It then decays knockback and suck force, rotates, and may push back from and
            // hit the hero. Moves made here are not written back to the grid.
            Entities
                .WithReadOnly(cellHashMapForJob)
                .ForEach((Entity e, ref UnitMoveComponent uc, ref Translation trans, ref Rotation rots, ref SeekTarget target, ref UnitStatComponent stat, ref FrameControlComponent frameControl) =>
                {
                    // This 0 or 1 gate is a factor in most movement steps, so a unit with speedMod
                    // at or below zero stands still in those steps.
                    frameControl.speed = uc.speedMod <= 0 ? 0 : 1;
                    float _speed = target.speed * uc.speedMod;

                    // Charging without chargeSystem moves along chargeDirection; these units also
                    // skip the seek branch below, which requires them not to be charging.
                    if (uc.charging && !uc.chargeSystem)
                    {
                        if (uc.chargingNoise)
                        {
                            // Perlin noise sampled at the unit's XZ position and world time,
                            // scaled by 0.25 and used as a Y rotation in radians, bends the charge
                            // heading.
                            var chargingNoise =
                                noise.cnoise(new float3(trans.Value.x, trans.Value.z, time)) * 0.25f;
                            var chargingQuat = quaternion.RotateY(chargingNoise);
                            trans.Value +=
                                math.transform(new float4x4(chargingQuat, float3.zero), uc.chargeDirection) *
                                _speed * deltatime * frameControl.speed;
                        }
                        else
                        {
                            trans.Value += uc.chargeDirection * _speed * deltatime * frameControl.speed;
                        }

                        if (uc.speedMod > 0f)
                        {
                            rots.Value =
                                quaternion.LookRotation(uc.chargeDirection, math.up());
                        }
                    }

                    var targetTrans = targetPos;

                    // Seek branch, only for units that are neither charging, stationary nor driven
                    // by eliteMoveSystem.
                    if (!uc.charging && !uc.isStationary && !uc.eliteMoveSystem)
                    {
                        // After the hero dies, a unit within 4 of the target picks a point from
                        // VectorKit.SafePositionWithDistance at distance 4, with a timeout so
                        // large it never ends the move, and drops it once within 0.25; units
                        // farther than 4 do not move here.
                        if (isHeroDead)
                        {
                            if (!target.seekOtherTarget)
                            {
                                target.seekOtherTarget = math.distance(trans.Value, targetTrans) < 4f;
                                if (target.seekOtherTarget)
                                {
                                    target.seekLocation =
                                        VectorKit.SafePositionWithDistance(e, trans.Value, targetTrans, 4f);
                                    target.seekOtherTargetTimeout = 99999f;
                                }
                            }

                            if (target.seekOtherTarget)
                            {
                                if (math.distance(target.seekLocation, trans.Value) < 0.25f)
                                {
                                    target.seekOtherTarget = false;
                                    target.seekLocation = float3.zero;
                                }
                                else
                                {
                                    trans.Value += math.normalize(target.seekLocation - trans.Value) *
                                                   (_speed * deltatime) * frameControl.speed;
                                    rots.Value = math.nlerp(
                                        rots.Value,
                                        quaternion.LookRotation(math.normalize(target.seekLocation - trans.Value),
                                            math.up()),
                                        deltatime * speedRotationNorm * frameControl.speed
                                    );
                                }
                            }

                            // This return skips knockback and suck decay, rotation and the hero
                            // hit check for all of these units while the hero is dead.
                            return;
                        }

                        // Units without keep-distance or wandering behaviour drop any seek point,
                        // such as one left from the dead-hero branch.
                        if (target.seekOtherTarget && (target.keepDistanceBehavior == KeepDistanceBehavior.None) && (target.wanderingBehavior == WanderingBehavior.None))
                        {
                            target.seekOtherTarget = false;
                        }

                        if (target.wanderingBehavior != WanderingBehavior.None)
                        {
                            // A wander starts only beyond wanderingActivationDistance and once the
                            // timer has run out; RandomPositionWithinBound picks the point using
                            // wanderingRadius and 10 as its last argument.
                            if (!target.seekOtherTarget && target.distToHero > target.wanderingActivationDistance &&
                                target.wanderingTimer <= 0)
                            {
                                target.seekOtherTarget = true;
                                target.seekLocation = levelLayoutBound.RandomPositionWithinBound(
                                    e,
                                    trans.Value,
                                    target.wanderingRadius,
                                    10
                                );
                                // Timeout is 1.5 times the seek point's distance from the hero
                                // divided by speed: 20 units at speed 5 gives 6 seconds, and a
                                // zero speed gets 1 second instead of a division by zero.
                                target.seekOtherTargetTimeout = (target.speed > 0)
                                    ? math.distance(target.seekLocation, targetTrans) * 1.5f / target.speed
                                    : 1f;
                            }

                            if (target.seekOtherTarget)
                            {
                                // The timer keeps running negative while wandering: below -4 the
                                // wander ends and the timer is set to 6, which the grid pass
                                // counts down before another wander can start.
                                target.wanderingTimer -= deltatime;
                                if (target.wanderingTimer < -4f)
                                {
                                    target.wanderingTimer = 6f;
                                    target.seekOtherTarget = false;
                                    target.seekLocation = float3.zero;
                                }
                            }
                        }

                        // Keep-distance needs keepDistance of at least 1 and no wandering; inside
                        // that radius Circular uses GetRandomPositionWithRadius with (PI/3, PI/8),
                        // any other behaviour uses SafePositionWithDistance.
                        if (!target.seekOtherTarget && target.keepDistance >= 1f && target.wanderingBehavior == WanderingBehavior.None)
                        {
                            target.seekOtherTarget = math.distance(trans.Value, targetTrans) < target.keepDistance;
                            if (target.seekOtherTarget)
                            {
                                target.seekLocation = target.keepDistanceBehavior == KeepDistanceBehavior.Circular
                                    ? VectorKit.GetRandomPositionWithRadius(e, trans.Value, targetTrans, target.keepDistance,
                                        new float2(math.PI / 3, math.PI / 8))
                                    : VectorKit.SafePositionWithDistance(e, trans.Value, targetTrans, target.keepDistance);
                                target.seekOtherTargetTimeout = (target.speed > 0)
                                    ? math.distance(target.seekLocation, targetTrans) * 1.5f / target.speed
                                    : 1f;
                            }
                        }

                        // Units that are not colliding, and bosses even when colliding, follow
                        // currentDirection; colliding regular units take the sidestep branch
                        // below.
                        if (!target.seekOtherTarget)
                        {
                            // this is attampt to keep default movement if crash for boss
                            if (!uc.collide || uc.isBoss)
                            {
                                if (uc.isErraticMovement)
                                {
                                    // Erratic units aim at erraticDirection, used as a point,
                                    // turned by the full directionOffsetAngle without the distance
                                    // damping of the grid pass.
                                    target.currentDirection = math.rotate(
                                        quaternion.RotateY(target.directionOffsetAngle),
                                        math.normalize(uc.erraticDirection - trans.Value));
                                }

                                // No step is taken once the unit is within 0.01 of the target.
                                if (math.length(targetTrans - trans.Value) > normalizeSafetyDist)
                                {
                                    trans.Value += target.currentDirection * (_speed * deltatime) *
                                                   frameControl.speed;
                                }

                                // Knockback takes precedence, so suck force is not applied in a
                                // frame with any knockback left.
                                if (uc.knockbackForce > 0)
                                {
                                    trans.Value += uc.knockbackDirection * uc.knockbackForce * deltatime;
                                }
                                else if (uc.suckForce < 0)
                                {
                                    // Higher knockbackDamping weakens the pull toward -1: with
                                    // suckForce -5 and knockbackDamping 125 the factor is 0.5 and
                                    // the value -3, and subtracting the normalized direction times
                                    // -3 moves the unit 3 units per second toward suckForceOrigin.
                                    // The NaN check skips the step when the unit sits on the
                                    // origin.
                                    float clampedDamping = math.clamp(uc.knockbackDamping / 250f, 0f, 1f);
                                    float dampenedSuckForce = math.lerp(uc.suckForce, -1f, clampedDamping);
                                    float3 dirToOrigin = uc.suckForceOrigin - trans.Value;
                                    float3 normalizedDir = math.normalize(dirToOrigin);

                                    if (!math.any(math.isnan(normalizedDir)))
                                    {
                                        trans.Value -= normalizedDir * dampenedSuckForce * deltatime;
                                    }
                                }
                            }
                            else //crash with regular unit
                            {
                                // Seeded from the entity index and position, so the side tried
                                // first differs between units and frames without any shared random
                                // state.
                                var random = new Unity.Mathematics.Random((uint) (e.Index.GetHashCode() + trans.Value.GetHashCode()));
                                float3 originalDirection = target.currentDirection;
                                // The sidestep tries the direction turned 50 degrees to one side,
                                // then to the other, with the first side chosen at random.
                                float angle = math.radians(50);

                                if (random.NextBool())
                                {
                                    angle *= -1;
                                }

                                // Create a rotation matrix around the Y-axis
                                float4x4 rotationMatrix = new float4x4(
                                    quaternion.RotateY(angle), new float3(0f, 0f, 0f));
                                float4x4 rotationMatrixMinus = new float4x4(
                                    quaternion.RotateY(angle * -1), new float3(0f, 0f, 0f));

                                // Rotate the original direction using the rotation matrix
                                float3 rotatedDirection = math.transform(rotationMatrix, originalDirection);
                                float3 rotatedDirectionR = math.transform(rotationMatrixMinus, originalDirection);

                                // Candidate positions one full step away along each turned
                                // direction.
                                float3 optiLoc =
                                    trans.Value + math.normalize(rotatedDirection) *
                                    (_speed * deltatime * frameControl.speed);
                                float3 optiLocR =
                                    trans.Value + math.normalize(rotatedDirectionR) *
                                    (_speed * deltatime * frameControl.speed);

                                // Shared by both candidates: a unit that blocks the first lowers
                                // this bound, so the second candidate is only blocked by a unit
                                // nearer still.
                                float minimumDistanceToOthers = uc.avoidanceDistance;
                                var dirSelected = false;
                                var moved = false;

                                for (var dir = 0; dir < 2; dir++)
                                {
                                    var targetDir = dir == 0 ? optiLoc : optiLocR;

                                    if (math.isnan(targetDir.x))
                                    {
                                        continue;
                                    }

                                    var unitId =
                                        GetUniqueKeyForPosition(targetDir, CellSize);

                                    dirSelected = false;

                                    // Only the candidate's own cell is searched, and any other
                                    // unit nearer than the bound blocks it, stationary and
                                    // charging units included.
                                    if (cellHashMapForJob.TryGetFirstValue(unitId, out var entityInCell,
                                            out var it))
                                    {
                                        do
                                        {
                                            if (e.Equals(entityInCell.entity)) continue;

                                            float distance = math.sqrt(
                                                math.lengthsq(targetDir - entityInCell.position)
                                            );

                                            if ((minimumDistanceToOthers > distance) &&
                                                (distance > normalizeSafetyDist))
                                            {
                                                minimumDistanceToOthers = distance;
                                                dirSelected = true;
                                                break;
                                            }
                                        } while (cellHashMapForJob.TryGetNextValue(out entityInCell, ref it));
                                    }

                                    // The first unblocked candidate becomes the new position
                                    // directly.
                                    if (!dirSelected)
                                    {
                                        trans.Value = targetDir;
                                        moved = true;
                                        break;
                                    }
                                }

                                // With both sides blocked, the unit creeps straight toward the
                                // target at speed scaled by regularCollideSpeedModifier.
                                if (!moved)
                                {
                                    trans.Value +=
                                        math.normalize(targetTrans - trans.Value) *
                                        (_speed * deltatime * regularCollideSpeedModifier) *
                                        frameControl.speed;
                                }

                                // Knockback still applies in the sidestep branch, but suck force
                                // does not.
                                if (uc.knockbackForce > 0)
                                {
                                    trans.Value += uc.knockbackDirection * uc.knockbackForce * deltatime;
                                }
                            }
                        }
                        else // we are seeking other target
                        {
                            // Erratic units redirect any active seek point to erraticDirection
                            // every frame.
                            if (uc.isErraticMovement)
                            {
                                target.seekLocation = uc.erraticDirection;
                            }
                            var distance = math.distance(target.seekLocation, trans.Value);

                            // The seek ends when the distance to the seek point exceeds
                            // keepDistance, on timeout, when the hero comes within
                            // wanderingBreakDistance, or on arrival within 0.25; all use the
                            // distance measured before this frame's step.
                            target.seekOtherTargetTimeout -= deltatime;
                            if ((target.keepDistance > 1f) && (target.keepDistanceBehavior != KeepDistanceBehavior.None) && (distance > target.keepDistance))
                            {
                                target.seekOtherTarget = false;
                                target.seekLocation = float3.zero;
                            }

                            if (target.seekOtherTargetTimeout <= 0)
                            {
                                target.seekOtherTarget = false;
                                target.seekLocation = float3.zero;
                            }

                            if ((target.wanderingBehavior != WanderingBehavior.None) && target.distToHero < target.wanderingBreakDistance)
                            {
                                target.seekOtherTarget = false;
                                target.seekLocation = float3.zero;
                            }

                            if (target.seekOtherTarget)
                            {
                                if (distance < 0.25f)
                                {
                                    target.seekOtherTarget = false;
                                    target.seekLocation = float3.zero;
                                }
                                else
                                {
                                    // Rotation speed here never drops below 2.5; a faster
                                    // rotationSpeed is used as is.
                                    var _speedRotation = target.rotationSpeed <= speedRotationNorm
                                        ? speedRotationNorm
                                        : target.rotationSpeed;
                                    trans.Value += math.normalize(target.seekLocation - trans.Value) *
                                                   (_speed * deltatime) * frameControl.speed;
                                    rots.Value = math.nlerp(
                                        rots.Value,
                                        quaternion.LookRotation(
                                            math.normalize(target.seekLocation - trans.Value),
                                            math.up()
                                        ),
                                        deltatime * _speedRotation * frameControl.speed
                                    );
                                }
                            }
                        }

                        // Knockback decays linearly by knockbackDamping per second in this seek
                        // branch only: force 10 with damping 20 lasts 0.5 seconds, after which the
                        // direction is cleared.
                        if (uc.knockbackForce > 0)
                        {
                            uc.knockbackForce -= uc.knockbackDamping * deltatime;
                            if (uc.knockbackForce <= 0)
                            {
                                uc.knockbackDirection = float3.zero;
                            }
                        }

                        // Suck force relaxes toward zero at knockbackDamping per second, three
                        // times as fast while collide is set.
                        if (uc.suckForce < 0)
                        {
                            if (!uc.collide)
                            {
                                uc.suckForce += uc.knockbackDamping * deltatime;
                            }
                            else
                            {
                                uc.suckForce += uc.knockbackDamping * deltatime * 3;
                            }
                        }
                    }

                    // Rotation section, skipped for charging, elite-moved, rotation-locked and
                    // halted units.
                    if (!uc.lockRotation && uc.speedMod > 0 && !uc.charging && !uc.eliteMoveSystem)
                    {
                        if (!target.seekOtherTarget)
                        {
                            // Stationary units turn toward the hero at their own rotationSpeed;
                            // moving ones face the hero when erratic, otherwise currentDirection
                            // at 2.5.
                            if (uc.isStationary)
                            {
                                rots.Value = math.nlerp(
                                    rots.Value,
                                    quaternion.LookRotation(math.normalize(targetPos - trans.Value), math.up()),
                                    deltatime * target.rotationSpeed);
                            }
                            else
                            {
                                if (uc.isErraticMovement)
                                {
                                    var _speedRotation = target.rotationSpeed <= speedRotationNorm ? speedRotationNorm : target.rotationSpeed;
                                    rots.Value = math.nlerp(
                                        rots.Value,
                                        quaternion.LookRotation(
                                            math.normalize(targetPos - trans.Value),
                                            math.up()
                                        ),
                                        deltatime * _speedRotation
                                    );
                                }
                                else
                                {
                                    rots.Value = math.nlerp(
                                        rots.Value,
                                        quaternion.LookRotation(
                                            target.currentDirection,
                                            math.up()
                                        ),
                                        deltatime * speedRotationNorm
                                    );
                                }
                            }
                        }
                        else
                        {
                            // A stationary unit with a seek target faces chargeDirection treated
                            // as a point, turning at 0.5.
                            if (uc.isStationary)
                            {
                                rots.Value = math.nlerp(
                                    rots.Value,
                                    quaternion.LookRotation(
                                        math.normalize(uc.chargeDirection - trans.Value),
                                        math.up()
                                    ),
                                    deltatime * speedRotation
                                );
                            }
                        }
                    }
                    else if (uc.lockRotation && !uc.isStationary && uc.speedMod > 0 && !uc.charging)
                    {
                        // Rotation-locked units move along their facing at target.speed, with
                        // neither speedMod nor frameControl scaling.
                        trans.Value +=
                            math.mul(rots.Value, math.forward()) * target.speed * deltatime;
                    }

                    // Measured after every move made earlier in this pass.
                    var distHero = math.distance(trans.Value, targetPos);

                    // Hero contact: within hitDistance, a unit that is neither charging nor
                    // knockback-resistant is pushed straight away from the target at speed times
                    // heroPushBackSpeedMod.
                    if (distHero < uc.hitDistance && uc.speedMod > 0)
                    {
                        if (distHero > normalizeSafetyDist)
                        {
                            if (!uc.charging && !uc.isKnockbackResist)
                            {
                                trans.Value += math.normalize(trans.Value - targetPos) * target.speed *
                                               heroPushBackSpeedMod * deltatime;
                            }
                        }

                        // A hit is recorded only when the cooldown has run out; nextHitIntervalMod
                        // of 0 means the default 0.25 seconds.
                        if (uc.hitTimer <= 0)
                        {
                            uc.hitTimer = (uc.nextHitIntervalMod == 0f)
                                ? nextHitInterval
                                : uc.nextHitIntervalMod;
                            var damage = stat.damage;

                            // Charge-type contacts from non-boss units use damageProjectile
                            // instead of damage.
                            if (uc.charging || uc.chargeSystem || (uc.isErraticMovement && uc.lockRotation))
                            {
                                if (!uc.isBoss)
                                {
                                    damage = stat.damageProjectile;
                                }
                            }

                            // AddNoResize cannot grow the list; it fits because capacity was
                            // raised to the SeekTarget count and each unit adds at most once per
                            // frame.
                            damageCollectorParallel.AddNoResize(
                                new CollectedDamage { damage = damage, ignoreArmor = uc.buffDamage }
                            );
                        }
                    }
                })
                .ScheduleParallel();

            // Avoidance step pass, run after the main pass. lerp(p, p + v, t) equals p + v * t, so
            // each step is the avoidance velocity times deltatime times avoidanceSmoothSpeed *
            // deltatime.
            Entities
                .ForEach((Entity e, ref UnitMoveComponent uc, ref Translation trans, ref FrameControlComponent frameControl) =>
                {
                    if (uc.isStationary)
                    {
                        return;
                    }

                    // A pushed unit follows the charger's direction at the charger's pushingForce,
                    // without frameControl scaling.
                    if (uc.pushed)
                    {
                        trans.Value = math.lerp(trans.Value,
                            trans.Value + uc.avoidanceDirection * uc.pushingForce * deltatime,
                            avoidanceSmoothSpeed * deltatime);
                        return;
                    }

                    // The acos test is below PI/2 exactly when the avoidance direction has a
                    // positive component toward the target; such steps use
                    // regularAvoidanceForwardMod for bosses and regular units alike.
                    if (math.lengthsq(uc.avoidanceDirection) > 0f)
                    {
                        var toTarget = targetPos - trans.Value;
                        if (math.lengthsq(toTarget) > 0f &&
                            math.acos(math.dot(uc.avoidanceDirection, math.normalize(toTarget))) < math.PI / 2)
                        {
                            trans.Value = math.lerp(trans.Value,
                                trans.Value + uc.avoidanceDirection *
                                uc.avoidanceSpeed * regularAvoidanceForwardMod * deltatime *
                                frameControl.speed,
                                avoidanceSmoothSpeed * deltatime);
                            return;
                        }
                    }

                    // Otherwise the boss or regular modifier applies; a zero avoidanceDirection
                    // leaves the position unchanged.
                    var avoidanceMod = uc.isBoss ? bossAvoidanceMod : regularAvoidanceMod;

                    trans.Value = math.lerp(trans.Value,
                        trans.Value + uc.avoidanceDirection * uc.avoidanceSpeed *
                        avoidanceMod * deltatime * frameControl.speed,
                        avoidanceSmoothSpeed * deltatime);
                })
                .ScheduleParallel();

            // Skipped when no knockback was handed over this frame; the count is complete because
            // the knockback job was completed above.
            if (this._forceDepositMap.Count() > 0)
            {
                var forceDepositRO = this._forceDepositMap;
                var forceDepositRatio = this.gameConfig.um_ForceDepositRatio;
                Entities
                    .WithReadOnly(forceDepositRO)
                    .ForEach((Entity e, ref UnitMoveComponent uc, ref Translation trans) =>
                    {
                        if (forceDepositRO.ContainsKey(e))
                        {
                            var refData = forceDepositRO[e];

                            // Only a deposit stronger than the unit's own knockback applies; the
                            // new force is the larger of the current force and the deposit scaled
                            // by um_ForceDepositRatio, and VectorKit.CenterizedVectorSafe combines
                            // the directions.
                            if (refData.isDeposit && refData.force > uc.knockbackForce)
                            {
                                uc.knockbackForce =
                                    math.max(uc.knockbackForce, refData.force * forceDepositRatio);
                                uc.knockbackDirection = VectorKit.CenterizedVectorSafe(
                                    refData.direction,
                                    uc.knockbackDirection,
                                    refData.direction
                                );
                            }
                        }
                    }).ScheduleParallel();
            }

            // HandleJobComplete reads _damageCollector, which the jobs in this.Dependency fill, so
            // it must not run before those jobs have finished.
            this._taskMasterSystem.AddJobHandleForProducer(this.Dependency, this.HandleJobComplete);
        }

        /// <summary>
        /// Sums this frame's hits into one value: armoured hits are scaled by 1 - DamageReduction,
        /// ignoreArmor hits are not, and negatives count as 0. With DamageReduction 0.3 and two
        /// hits of 10, one ignoring armour, the total is 7 + 10 = 17, reported with a hit count of
        /// 2.
        /// </summary>
        private void HandleJobComplete()
        {
            if (this._damageCollector.Length > 0)
            {
                var damageAccum = 0f;
                var damageScaling = 1 - this._statProvider.DamageReduction;
                foreach (var collectedDamage in this._damageCollector)
                {
                    var scaledDamage = collectedDamage.ignoreArmor ? collectedDamage.damage : collectedDamage.damage * damageScaling;
                    damageAccum += math.max(scaledDamage, 0);
                }

                this._gameStateProvider.AddDamage(damageAccum, this._damageCollector.Length);

                // Clearing here means a second call for the same frame reports nothing, and
                // OnUpdate clears again before the next frame's jobs.
                this._damageCollector.Clear();
            }
        }
    }
}
