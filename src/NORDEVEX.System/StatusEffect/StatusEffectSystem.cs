/*
 * Runs timed status effects on enemy units and breakable props each frame and turns their side
 * effects into commands for later handling. Four parallel jobs tick durations, apply slows and
 * damage over time, keep indicator entities on their hosts, and retire indicators whose host is
 * gone or flagged. None of the jobs touches managed objects, so each writes StatusEffectCommand
 * values to one shared queue. HandleJobComplete later drains that queue, spawning indicators,
 * flagging them for clearing, stopping their particles, showing damage numbers and adding damage
 * statistics. Spawned indicator entities are linked back into the status buffer, which the next
 * frame's jobs read.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Burst;
using Unity.Collections;
using UnityEngine;
using static Unity.Mathematics.math;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Enemy effects process before executing Seek, so all enemies can avoid vfx entities that are occupying their gridmap cells
    /// </summary>
    [UpdateBefore(typeof(SeekTargetSystem))]
    public class StatusEffectSystem : SystemBase
    {
        /// <summary>
        /// The jobs fill this through a parallel writer in OnUpdate, and HandleJobComplete empties
        /// it. It is persistent, so it lives until OnDestroy disposes it.
        /// </summary>
        private NativeQueue<StatusEffectCommand> _commandQueue;
        private TaskMasterSystem _taskMasterSystem;
        private EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        private CastingSystem _castingSystem;
        /// <summary>
        /// Maps the int value of a StatusEffectID to its prefab set. SpawnIndicator looks effects
        /// up here, and an ID missing from it gets no indicator.
        /// </summary>
        private NativeParallelHashMap<int, ConvertedStatusIndicator> _indicatorMap;
        private IGameStateProvider _gameStateProvider;
        private ICharacterStatProvider _characterStatProvider;
        private ICharacterActor _characterActor;

        /// <summary>
        /// Raised by StopIndicator with the stop command, which carries the indicator, host,
        /// status, instanced item ID and the accumulated value read from the indicator.
        /// </summary>
        public event System.Action<StatusEffectCommand> OnStopIndicator;

        protected override void OnCreate()
        {
            _commandQueue = new NativeQueue<StatusEffectCommand>(Allocator.Persistent);
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _castingSystem = World.GetOrCreateSystem<CastingSystem>();

            // Services are resolved from the VContainer containers once. OnUpdate reads values
            // from them before scheduling, since job lambdas can't call these interfaces.
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();

            var propProvider = CoreLifetimeScope.RootContainer.Resolve<IEntityPropProvider>();
            // The provider is initialized before its converted indicators are read, so the map is
            // built from a prepared list.
            propProvider.Initialize();
            var convertedStatusIndicators = propProvider.GetConvertedStatusIndicators();
            // Capacity equals the list count. The indexer below adds or replaces, so two entries
            // with the same statusID leave only the later one.
            _indicatorMap = new NativeParallelHashMap<int, ConvertedStatusIndicator>(convertedStatusIndicators.Count, Allocator.Persistent);
            foreach (var converted in convertedStatusIndicators)
            {
                _indicatorMap[(int)converted.statusID] = converted;
                var componentTypes = EntityManager.GetComponentTypes(converted.entityPrefab);
            }
        }

        protected override void OnDestroy()
        {
            // Both native containers are persistent and are freed only here.
            _commandQueue.Dispose();
            _indicatorMap.Dispose();
        }

        protected override void OnUpdate()
        {
            // delta is captured once and shared by all four jobs, so durations, damage and fade
            // timers all advance by the same step.
            float delta = Time.DeltaTime;
            // All four jobs enqueue through this one parallel writer, so the order of commands
            // across entities isn't fixed.
            var commandQueue = this._commandQueue.AsParallelWriter();
            // Commands recorded here play back in EndSimulationEntityCommandBufferSystem.
            // entityInQueryIndex is the sort key that keeps playback order stable across threads.
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();
            // Copied into locals because the job can read only plain values, not the provider
            // interface.
            var curseSlowValue = _characterStatProvider.GetCurseStatusSlowValue;
            var poisonCloudSlowValue = _characterStatProvider.GetPoisonCloudData.slowValue;
            // Enemy pass: runs for every entity carrying a status buffer together with movement,
            // stat and Translation data. It handles only elements flagged isEnemy.
            Entities.ForEach((Entity en, int entityInQueryIndex, DynamicBuffer<StatusEffectComponent> statusEffectBuffer,
                ref UnitMoveComponent uc, ref UnitStatComponent us, ref Translation trans) =>
            {
                // cold is cleared every frame before the empty check, so it is true only when a
                // frozen or frozenBomb element sets it again below. An empty buffer at frame start
                // returns here and leaves speedMod as it was. A buffer emptied during this frame
                // still reaches the reset at the end.
                uc.cold = false;
                if (statusEffectBuffer.Length == 0) return;

                // pos is read once and used for every command and indicator move of this host.
                float3 pos = trans.Value;
                
                // handle durations and add commands to indicator/vfx
                for (int i = statusEffectBuffer.Length - 1; i >= 0; i--)
                {
                    // The loop runs backwards so RemoveAt(i) only shifts elements that were
                    // already visited. Example: with three elements, removing index 2 and then
                    // index 0 never skips index 1.
                    var elem = statusEffectBuffer[i];
                    // Elements with a vfxEntity only drag that entity to the host. They have no
                    // duration here and are skipped by the slow pass too; nothing in this system
                    // removes them.
                    if (elem.vfxEntity != Entity.Null)
                    {
                        ecb.SetComponent(entityInQueryIndex, elem.vfxEntity, new Translation { Value = pos });
                        continue;
                    }
                    // Elements not flagged isEnemy belong to the breakable pass and are left
                    // untouched here.
                    if (!elem.isEnemy) continue;
                    // These constants are copied into every command so the main side knows which
                    // indicator pass owns it.
                    const bool isEnemy = true;
                    const bool isBreakable = false;
                    elem.duration -= delta;
                    // A duration that reaches exactly zero survives one more frame, since only a
                    // negative value removes the element.
                    if (elem.duration < 0)
                    {
                        // The indicator is only flagged for clearing here; its own job stops and
                        // destroys it later. An initialized element whose indicatorEntity is still
                        // Null was never linked by SpawnIndicator and has nothing to clear.
                        if (elem.indicatorInitialized && elem.indicatorEntity != Entity.Null)
                            commandQueue.Enqueue(new StatusEffectCommand
                            {
                                commandType = StatusEffectCommand.StatusEffectCommandID.ClearIndicator,
                                statusID = elem.statusID,
                                entity = en,
                                indicatorEntity = elem.indicatorEntity,
                                position = pos,
                                isEnemy = isEnemy,
                                isBreakable = isBreakable
                            });

                        // For applying post effect damage which has duration
                        if ((elem.statusID != StatusEffectID.frozenBomb) && elem.accumulatedValue > 0)
                        {
                            // Accumulated damage is shown as one number when the effect runs out.
                            // Because entity is set to the host, SpawnDamageNumber hides it if the
                            // unit's die flag is set. Example: burn at 10 per second over 0.5 s
                            // accumulates 5, shown as 5.
                            commandQueue.Enqueue(new StatusEffectCommand
                            {
                                commandType = StatusEffectCommand.StatusEffectCommandID.SpawnDamageNumber,
                                entity = en,
                                position = pos,
                                value = elem.accumulatedValue,
                                isEnemy = isEnemy,
                                isBreakable = isBreakable
                            });
                            // The same amount feeds the damage statistic, whatever
                            // SpawnDamageNumber decides about showing it.
                            commandQueue.Enqueue(new StatusEffectCommand
                            {
                                commandType = StatusEffectCommand.StatusEffectCommandID.AddDamageStatistic,
                                value = elem.accumulatedValue,
                            });
                        }
                        // Removing here means the slow pass below no longer sees this element, so
                        // its slow and damage stop on the frame it expires.
                        statusEffectBuffer.RemoveAt(i);
                    }
                    else
                    {
                        // Only effects listed in EffectHasIndicator request an indicator; others
                        // just tick their duration.
                        if (EffectHasIndicator(elem.statusID))
                        {
                            if (!elem.indicatorInitialized)
                            {
                                // indicatorInitialized is set as soon as the request is queued, so
                                // one InitIndicator goes out per element. indicatorEntity stays
                                // Null until SpawnIndicator runs and writes it back.
                                commandQueue.Enqueue(new StatusEffectCommand
                                {
                                    commandType = StatusEffectCommand.StatusEffectCommandID.InitIndicator,
                                    statusID = elem.statusID,
                                    entity = en,
                                    position = pos,
                                    isEnemy = isEnemy,
                                    isBreakable = isBreakable,
                                    indicatorId = elem.indicatorId,
                                    instancedItemID = elem.currentInstancedItemID,
                                });
                                elem.indicatorInitialized = true;
                            }
                            else
                            {
                                // The Null check covers the frames between the request and the
                                // write-back, and IDs with no prefab in the map, which never get
                                // one.
                                if (elem.indicatorEntity != Entity.Null)
                                    ecb.SetComponent(entityInQueryIndex, elem.indicatorEntity, new Translation { Value = pos });
                                // Only a change of currentInstancedItemID sends a command, and
                                // previous is updated first so each change is sent once.
                                if (elem.currentInstancedItemID != elem.previousInstancedItemID)
                                {
                                    elem.previousInstancedItemID = elem.currentInstancedItemID;
                                    commandQueue.Enqueue(new StatusEffectCommand
                                    {
                                        commandType = StatusEffectCommand.StatusEffectCommandID.ChangeInstancedItemID,
                                        indicatorEntity = elem.indicatorEntity,
                                        instancedItemID = elem.currentInstancedItemID
                                    });
                                }                                
                            }
                        }

                        // Bleed ends early, with its indicator, once the host's isMarked flag is
                        // cleared. It needs a linked indicator to be dropped this way; otherwise
                        // it waits for its duration.
                        if (elem.indicatorInitialized && elem.indicatorEntity != Entity.Null && elem.statusID == StatusEffectID.bleed && !uc.isMarked)
                        {
                            commandQueue.Enqueue(new StatusEffectCommand
                            {
                                commandType = StatusEffectCommand.StatusEffectCommandID.ClearIndicator,
                                statusID = elem.statusID,
                                entity = en,
                                indicatorEntity = elem.indicatorEntity,
                                position = pos,
                                isEnemy = isEnemy,
                                isBreakable = isBreakable
                            });
                            statusEffectBuffer.RemoveAt(i);
                            continue;
                        }
                        // elem is a copy, so it must be written back for the duration, flags and
                        // item IDs to persist.
                        statusEffectBuffer[i] = elem;
                    }
                }

                // base slow effect
                bool slow = false;
                // The slow pass runs forwards over what is left. speedMod is combined with min
                // against its current value, which carries over from last frame. It can only fall
                // while any slowing status remains, and it goes back to 1 only on a frame with
                // none. Example: frozen at 0.5 and thunderProvoke at 0.7 give 0.5.
                for (int i = 0; i < statusEffectBuffer.Length; i++)
                {
                    var elem = statusEffectBuffer[i];
                    if (!elem.isEnemy) continue;
                    if (elem.vfxEntity != Entity.Null) continue;
                    
                    const bool unitIsEnemy = true;
                    const bool unitIsBreakable = false;
                    // bufferDirty marks the cases that changed accumulatedValue, so only those are
                    // written back.
                    bool bufferDirty = false;

                    switch (elem.statusID)
                    {
                        case StatusEffectID.frozen:
                            // For frozen, value is the speed factor. It also sets cold, which
                            // curse and poisonCloud check.
                            uc.speedMod = min(elem.value, uc.speedMod);
                            uc.cold = true;
                            slow = true;
                            break;
                        case StatusEffectID.electrified:
                            // Electrified sets speed to 0 outright, and any later min keeps it at
                            // 0 for this frame.
                            uc.speedMod = 0;
                            slow = true;
                            break;  
                        case StatusEffectID.burn:
                            // Burn deals value per second scaled by delta. Value 10 at delta 0.02
                            // takes 0.2 health this frame and adds 0.2 to accumulatedValue.
                            float damage = elem.value * delta;
                            us.health -= damage;
                            elem.accumulatedValue += damage;
                            bufferDirty = true;
                            // On death the unit is flagged and the damage so far is flushed at
                            // once. entity is Null, so SpawnDamageNumber skips the die check and
                            // still shows it. accumulatedValue is zeroed so expiry won't show it
                            // again.
                            if (us.health <= 0)
                            {
                                uc.die = true;
                                if (elem.accumulatedValue > 0)
                                {
                                    commandQueue.Enqueue(new StatusEffectCommand
                                    {
                                        commandType = StatusEffectCommand.StatusEffectCommandID.SpawnDamageNumber,
                                        entity = Entity.Null,
                                        position = trans.Value.toPinnedY(),
                                        value = elem.accumulatedValue,
                                        isEnemy = unitIsEnemy,
                                        isBreakable = unitIsBreakable
                                    });
                                    commandQueue.Enqueue(new StatusEffectCommand
                                    {
                                        commandType = StatusEffectCommand.StatusEffectCommandID.AddDamageStatistic,
                                        value = elem.accumulatedValue,
                                    });
                                    elem.accumulatedValue = 0;
                                }
                            }
                            break;
                        case StatusEffectID.curse:
                            // cold depends on buffer order: it is only true here if a frozen or
                            // frozenBomb element came earlier in this loop this frame.
                            if (!uc.cold)
                            {
                                uc.speedMod = min(curseSlowValue, uc.speedMod);
                                slow = true;
                            }
                            // Curse damage works like burn, value per second times delta, with the
                            // slow from curseSlowValue on top.
                            float value = elem.value * delta;
                            us.health -= value;
                            elem.accumulatedValue += value;
                            bufferDirty = true;
                            if (us.health <= 0)
                            {
                                uc.die = true;
                                if (elem.accumulatedValue > 0)
                                {
                                    commandQueue.Enqueue(new StatusEffectCommand
                                    {
                                        commandType = StatusEffectCommand.StatusEffectCommandID.SpawnDamageNumber,
                                        entity = Entity.Null,
                                        position = trans.Value.toPinnedY(),
                                        value = elem.accumulatedValue,
                                        isEnemy = unitIsEnemy,
                                        isBreakable = unitIsBreakable
                                    });
                                    commandQueue.Enqueue(new StatusEffectCommand
                                    {
                                        commandType = StatusEffectCommand.StatusEffectCommandID.AddDamageStatistic,
                                        value = elem.accumulatedValue,
                                    });
                                    elem.accumulatedValue = 0;
                                }
                            }
                            break;
                        case StatusEffectID.frozenBomb:
                            // Bosses still accumulate frozenBomb but aren't slowed or made cold by
                            // it.
                            if(!uc.isBoss)
                            {
                                uc.speedMod = min(elem.value, uc.speedMod);
                                uc.cold = true;
                                slow = true;
                            }
                            // frozenBomb deals no health damage here. Its amount grows every frame
                            // and is copied to the indicator, and it is excluded from the expiry
                            // damage number above. The indicator's value reaches OnStopIndicator
                            // subscribers through the StopIndicator command.
                            elem.accumulatedValue += elem.value * delta;
                            bufferDirty = true;
                            // One command goes out per frame. While indicatorEntity is Null,
                            // WriteAccumulatedValueToIndicator finds no entity and drops it.
                            commandQueue.Enqueue(new StatusEffectCommand
                            {
                                commandType = StatusEffectCommand.StatusEffectCommandID.WriteAccumulatedValueToIndicator,
                                indicatorEntity = elem.indicatorEntity,
                                accumulatedValue = elem.accumulatedValue
                            });
                            break;
                        case StatusEffectID.thunderProvoke:
                            uc.speedMod = min(elem.value, uc.speedMod);
                            slow = true;
                            break;
                        case StatusEffectID.poisonCloud:
                            // Poison cloud assigns its fixed slow instead of taking min, and only
                            // if that lowers speed and the unit isn't cold. Example: speedMod 0.8
                            // with slowValue 0.6 becomes 0.6. speedMod 0.4 stays 0.4 and doesn't
                            // count as slowed by this element.
                            if (!uc.cold && uc.speedMod > poisonCloudSlowValue)
                            {
                                uc.speedMod = poisonCloudSlowValue;
                                slow = true;
                            }
                            float poisonDamage = elem.value * delta;
                            us.health -= poisonDamage;
                            elem.accumulatedValue += poisonDamage;
                            bufferDirty = true;
                            if (us.health <= 0)
                            {
                                uc.die = true;
                                if (elem.accumulatedValue > 0)
                                {
                                    commandQueue.Enqueue(new StatusEffectCommand
                                    {
                                        commandType = StatusEffectCommand.StatusEffectCommandID.SpawnDamageNumber,
                                        entity = Entity.Null,
                                        position = trans.Value.toPinnedY(),
                                        value = elem.accumulatedValue,
                                        isEnemy = unitIsEnemy,
                                        isBreakable = unitIsBreakable
                                    });
                                    commandQueue.Enqueue(new StatusEffectCommand
                                    {
                                        commandType = StatusEffectCommand.StatusEffectCommandID.AddDamageStatistic,
                                        value = elem.accumulatedValue,
                                    });
                                    elem.accumulatedValue = 0;
                                }
                            }
                            break;
                        case StatusEffectID.dragHouse:
                            uc.speedMod = min(elem.value, uc.speedMod);
                            // dragHouse clears cold, so a curse or poisonCloud later in the buffer
                            // can slow again this frame.
                            uc.cold = false;
                            slow = true;
                            break;
                    }
                    if (bufferDirty)
                        statusEffectBuffer[i] = elem;
                }

                // With no slowing status left, speed goes back to full.
                if (!slow)
                    uc.speedMod = 1.0f;

            }).ScheduleParallel();

            // Read-only lookup used to check whether an indicator's host still has
            // UnitStatComponent.
            var unitGroup = GetComponentDataFromEntity<UnitStatComponent>(false);
            // Enemy indicator pass: each indicator is stopped once, then counts down and is
            // destroyed.
            Entities.ForEach((Entity en, int entityInQueryIndex,
                ref StatusIndicatorComponent indicator, ref StatusIndicatorTargetComponent target) =>
            {
                if (!target.isEnemy) return;
                // An indicator is retired when ClearIndicator flagged it, or when its host lost
                // UnitStatComponent or no longer exists. isCleaning makes the StopIndicator
                // command go out only once.
                if ((target.clearFlag || !unitGroup.HasComponent(target.hostEntity)) && !indicator.isCleaning)
                {
                    const bool isEnemy = true;
                    const bool isBreakable = false;
                    indicator.isCleaning = true;
                    commandQueue.Enqueue(new StatusEffectCommand
                    {
                        commandType = StatusEffectCommand.StatusEffectCommandID.StopIndicator,
                        indicatorEntity = en,
                        isEnemy = isEnemy,
                        isBreakable = isBreakable,
                        accumulatedValue = target.accumulatedValue,
                        instancedItemID = target.instancedItemID,
                        statusID = target.statusEffectID,
                        entity = target.hostEntity,
                    });
                    indicator.timer = 1; // VFX fade out length
                }
                else if (indicator.isCleaning)
                {
                    // Example: timer 1 with delta 0.02 reaches 0 after 50 frames. The destruction
                    // is then recorded in the command buffer and happens at end of simulation.
                    indicator.timer -= delta;
                    if (indicator.timer <= 0)
                        ecb.DestroyEntity(entityInQueryIndex, en);
                }
            }).WithReadOnly(unitGroup).ScheduleParallel();

            // Breakable pass: same duration and indicator handling as the enemy pass, but for
            // elements not flagged isEnemy on entities with BreakablePropComponent.
            Entities.ForEach((Entity en, int entityInQueryIndex, DynamicBuffer<StatusEffectComponent> statusEffectBuffer,
                ref BreakablePropComponent bp, ref Translation trans) =>
            {
                // No speed or cold state is touched here, so an empty buffer simply returns.
                if (statusEffectBuffer.Length == 0) return;
                for (int i = statusEffectBuffer.Length - 1; i >= 0; i--)
                {
                    var elem = statusEffectBuffer[i];
                    if (!elem.isEnemy)
                    {
                        const bool isEnemy = false;
                        const bool isBreakable = true;
                        elem.duration -= delta;
                        // Expired breakable effects only clear their indicator; their accumulated
                        // damage produces no number or statistic.
                        if (elem.duration < 0)
                        {
                            if (elem.indicatorInitialized && elem.indicatorEntity != Entity.Null)
                                commandQueue.Enqueue(new StatusEffectCommand
                                {
                                    commandType = StatusEffectCommand.StatusEffectCommandID.ClearIndicator,
                                    statusID = elem.statusID,
                                    entity = en,
                                    indicatorEntity = elem.indicatorEntity,
                                    position = trans.Value,
                                    isEnemy = isEnemy,
                                    isBreakable = isBreakable
                                });
                            statusEffectBuffer.RemoveAt(i);
                        }
                        else
                        {
                            if (EffectHasIndicator(elem.statusID))
                            {
                                if (!elem.indicatorInitialized)
                                {
                                    // No indicatorId is set, so it keeps its default, and
                                    // SpawnIndicator never picks the additional prefab for props.
                                    commandQueue.Enqueue(new StatusEffectCommand
                                    {
                                        commandType = StatusEffectCommand.StatusEffectCommandID.InitIndicator,
                                        statusID = elem.statusID,
                                        entity = en,
                                        position = trans.Value,
                                        isEnemy = isEnemy,
                                        isBreakable = isBreakable,
                                        instancedItemID = elem.currentInstancedItemID,
                                    });
                                    elem.indicatorInitialized = true;
                                }
                                else
                                {
                                    if (elem.indicatorEntity != Entity.Null)
                                    {
                                        ecb.SetComponent(entityInQueryIndex, elem.indicatorEntity,
                                            new Translation {Value = trans.Value});
                                    }
                                    if (elem.currentInstancedItemID != elem.previousInstancedItemID)
                                    {
                                        elem.previousInstancedItemID = elem.currentInstancedItemID;
                                        commandQueue.Enqueue(new StatusEffectCommand
                                        {
                                            commandType = StatusEffectCommand.StatusEffectCommandID.ChangeInstancedItemID,
                                            indicatorEntity = elem.indicatorEntity,
                                            instancedItemID = elem.currentInstancedItemID
                                        });
                                    }
                                }
                            }
                            // Written back so the duration and indicator state persist.
                            statusEffectBuffer[i] = elem;
                        }
                    }
                }

                // Only burn damages props; the frozen and electrified cases do nothing to them.
                for (int i = 0; i < statusEffectBuffer.Length; i++)
                {
                    var elem = statusEffectBuffer[i];
                    if (!elem.isEnemy)
                    {
                        const bool isEnemy = false;
                        const bool isBreakable = true;
                        bool bufferDirty = false;

                        switch (elem.statusID)
                        {
                            case StatusEffectID.burn:
                                float damage = elem.value * delta;
                                // Burn reduces bp.hp at value per second times delta, as on
                                // enemies.
                                bp.hp -= damage;
                                elem.accumulatedValue += damage;
                                bufferDirty = true;
                                // At zero hp the damage so far is shown once and zeroed. No
                                // statistic or death flag is set here. While hp stays at or below
                                // zero this repeats each frame, with only that frame's damage
                                // accumulated.
                                if (bp.hp <= 0)
                                {
                                    if (elem.accumulatedValue > 0)
                                    {
                                        commandQueue.Enqueue(new StatusEffectCommand
                                        {
                                            commandType = StatusEffectCommand.StatusEffectCommandID.SpawnDamageNumber,
                                            entity = Entity.Null,
                                            position = trans.Value,
                                            value = elem.accumulatedValue,
                                            isEnemy = isEnemy,
                                            isBreakable = isBreakable
                                        });
                                        elem.accumulatedValue = 0;
                                    }
                                }
                                break;
                            case StatusEffectID.frozen:
                                break;
                            case StatusEffectID.electrified:
                                break;
                        }
                        if (bufferDirty)
                            statusEffectBuffer[i] = elem;
                    }
                }

            }).ScheduleParallel();
            // breakable group statuses indictors börjar här
            var breakableGroup = GetComponentDataFromEntity<BreakablePropComponent>(false);
            // Breakable indicator pass mirrors the enemy one, filtered on isBreakle and checking
            // the host for BreakablePropComponent.
            Entities.ForEach((Entity en, int entityInQueryIndex,
                ref StatusIndicatorComponent indicator, ref StatusIndicatorTargetComponent target) =>
            {
                if (!target.isBreakle) return;
                if ((target.clearFlag || !breakableGroup.HasComponent(target.hostEntity)) && !indicator.isCleaning)
                {
                    indicator.isCleaning = true;
                    const bool isEnemy = false;
                    const bool isBreakable = true;
                    commandQueue.Enqueue(new StatusEffectCommand
                    {
                        commandType = StatusEffectCommand.StatusEffectCommandID.StopIndicator,
                        indicatorEntity = en,
                        isEnemy = isEnemy,
                        isBreakable = isBreakable,
                        instancedItemID = target.instancedItemID,
                        accumulatedValue = target.accumulatedValue,
                        statusID = target.statusEffectID,
                        entity = target.hostEntity,
                    });
                    // Same one-second fade as the enemy indicators before destruction.
                    indicator.timer = 1;
                }
                else if (indicator.isCleaning)
                {
                    indicator.timer -= delta;
                    if (indicator.timer <= 0)
                        ecb.DestroyEntity(entityInQueryIndex, en);
                }
            }).WithReadOnly(breakableGroup).ScheduleParallel();

            // Lets the end-simulation buffer system wait for all four jobs before playing back
            // their commands.
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
            // HandleJobComplete is handed over with the same final handle. It reads the queue and
            // calls EntityManager, so it depends on the jobs having finished.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        /// <summary>
        /// magicImmunity is listed here but only gets an indicator if the map has a prefab for it.
        /// Otherwise the element is marked initialized with no indicator.
        /// </summary>
        static bool EffectHasIndicator(StatusEffectID statusID)
        {
            return statusID == StatusEffectID.frozen ||
                   statusID == StatusEffectID.burn ||
                   statusID == StatusEffectID.curse ||
                   statusID == StatusEffectID.bleed ||
                   statusID == StatusEffectID.frozenBomb ||
                   statusID == StatusEffectID.thunderProvoke ||
                   statusID == StatusEffectID.electrified ||
                   statusID == StatusEffectID.dragHouse ||
                   statusID == StatusEffectID.magicImmunity;
        }

        void HandleJobComplete()
        {
            // Dequeues until the queue is empty, so every command from this frame's jobs is
            // handled once and nothing carries over.
            while (_commandQueue.TryDequeue(out var cmd))
            {
                if (cmd.commandType == StatusEffectCommand.StatusEffectCommandID.InitIndicator)
                    SpawnIndicator(cmd);
                else if (cmd.commandType == StatusEffectCommand.StatusEffectCommandID.ClearIndicator)
                    ClearIndicator(cmd);
                else if (cmd.commandType == StatusEffectCommand.StatusEffectCommandID.StopIndicator)
                    StopIndicator(cmd);
                else if (cmd.commandType == StatusEffectCommand.StatusEffectCommandID.SpawnDamageNumber)
                    SpawnDamageNumber(cmd);
                else if (cmd.commandType == StatusEffectCommand.StatusEffectCommandID.WriteAccumulatedValueToIndicator)
                    WriteAccumulatedValueToIndicator(cmd);
                else if (cmd.commandType == StatusEffectCommand.StatusEffectCommandID.ChangeInstancedItemID)
                    ChangeInstancedItemID(cmd);
                else if (cmd.commandType == StatusEffectCommand.StatusEffectCommandID.AddDamageStatistic)
                    AddDamageStatistics(cmd);

            }
        }

        private void SpawnDamageNumber(StatusEffectCommand cmd)
        {
            // isEnemy here stands for the host not yet dying: a host whose die flag is set shows
            // no number. A Null entity, used by the death branches, skips the check and shows the
            // number.
            bool isEnemy = true;
            if (cmd.entity != Entity.Null)
            {
                if (EntityManager.Exists(cmd.entity))
                {
                    if (EntityManager.HasComponent<UnitMoveComponent>(cmd.entity))
                    {
                        isEnemy = !EntityManager.GetComponentData<UnitMoveComponent>(cmd.entity).die;
                    }
                }
            }
            // Rounded to nearest, so 0.4 accumulated shows nothing and 5.6 shows 6.
            int damage = Mathf.RoundToInt(cmd.value);
            if (damage > 0 && isEnemy)
            {
                // The number is raised 1.5 units above the given position.
                _castingSystem.ScheduleDamageNumber(damage, cmd.position + new float3(0, 1.5f, 0), false);
            }
        }

        private void StopIndicator(StatusEffectCommand cmd)
        {
            // Particle emission is stopped on every child with a ParticleSystem, so existing
            // particles play out during the fade timer before the entity is destroyed.
            if (EntityManager.Exists(cmd.indicatorEntity))
            {
                if (EntityManager.HasComponent<Child>(cmd.indicatorEntity))
                {
                    var buffer = EntityManager.GetBuffer<Child>(cmd.indicatorEntity);
                    Entity p;
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        p = buffer[i].Value;
                        if (EntityManager.Exists(p))
                        {
                            if (EntityManager.HasComponent<ParticleSystem>(p))
                            {
                                var ps = EntityManager.GetComponentObject<ParticleSystem>(p);
                                var em = ps.emission;
                                em.enabled = false;
                            }
                        }
                    }
                    // Subscribers are only notified for indicators that have a Child buffer.
                    OnStopIndicator?.Invoke(cmd);
                }
            }
        }

        private void ClearIndicator(StatusEffectCommand cmd)
        {
            // Only sets clearFlag; the indicator pass does the stop and destroy. The owner flags
            // are rewritten from the command so the matching pass picks it up.
            if (EntityManager.Exists(cmd.indicatorEntity))
            {
                var comp = EntityManager.GetComponentData<StatusIndicatorTargetComponent>(cmd.indicatorEntity);
                comp.clearFlag = true;
                comp.isEnemy = cmd.isEnemy;
                comp.isBreakle = cmd.isBreakable;
                EntityManager.SetComponentData(cmd.indicatorEntity, comp);
            }
        }

        private void WriteAccumulatedValueToIndicator(StatusEffectCommand cmd)
        {
            // Skipped while the element's indicator isn't linked, since a Null entity doesn't
            // exist.
            if (EntityManager.Exists(cmd.indicatorEntity))
            {
                var comp = EntityManager.GetComponentData<StatusIndicatorTargetComponent>(cmd.indicatorEntity);
                comp.accumulatedValue = cmd.accumulatedValue;
                EntityManager.SetComponentData(cmd.indicatorEntity, comp);
            }
        }

        private void ChangeInstancedItemID(StatusEffectCommand cmd)
        {
            // Updates the ID the indicator later reports in its StopIndicator command.
            if (EntityManager.Exists(cmd.indicatorEntity))
            {
                var comp = EntityManager.GetComponentData<StatusIndicatorTargetComponent>(cmd.indicatorEntity);
                comp.instancedItemID = cmd.instancedItemID;
                EntityManager.SetComponentData(cmd.indicatorEntity, comp);
            }
        }

        private void SpawnIndicator(StatusEffectCommand cmd)
        {
            // IDs missing from the map spawn nothing, leaving the element initialized with a Null
            // indicator.
            if (_indicatorMap.ContainsKey((int) cmd.statusID))
            {
                var em = EntityManager;
                // The host may have been destroyed between queueing and now.
                if (!em.Exists(cmd.entity))
                    return;
                bool gameStateIsHighQuality = _gameStateProvider.IsVfxHighQuality();
                var converted = _indicatorMap[(int)cmd.statusID];
                var prefab = converted.entityPrefab;
                // Low quality picks the low-quality prefab, and an indicatorId above 1 overrides
                // either choice.
                if (!gameStateIsHighQuality)
                    prefab = converted.entityPrefabLowQuality;
                if (cmd.indicatorId > 1) // spawn additional vfx from buff, left this here for future use in order to add audio
                    prefab = converted.additionalEntityPrefab;
                var spawnedIndicator = em.Instantiate(prefab);
                // Both Translation and LocalToWorld are set so the instance starts at the host
                // rather than at the prefab's position.
                em.SetComponentData(spawnedIndicator, new Translation {Value = cmd.position.toPinnedY()});
                em.SetComponentData(spawnedIndicator, new LocalToWorld
                {
                    Value = float4x4.TRS(cmd.position.toPinnedY(), Quaternion.identity, new Vector3(1, 1, 1)),
                });
                // Records the host and the owner flags that the indicator passes filter on;
                // accumulatedValue starts at 0.
                em.SetComponentData(spawnedIndicator, new StatusIndicatorTargetComponent
                {
                    hostEntity = cmd.entity,
                    isEnemy = cmd.isEnemy,
                    isBreakle = cmd.isBreakable,
                    accumulatedValue = 0,
                    instancedItemID = cmd.instancedItemID,
                    statusEffectID = cmd.statusID
                });
                // Links the indicator to the first element with this statusID; a second element
                // with the same status gets none.
                var buffer = em.GetBuffer<StatusEffectComponent>(cmd.entity);
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i].statusID == cmd.statusID)
                    {
                        var e = buffer[i];
                        e.indicatorEntity = spawnedIndicator;
                        buffer[i] = e;
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// Sends the accumulated damage to the character actor's statistics.
        /// </summary>
        void AddDamageStatistics(StatusEffectCommand cmd)
        {
            _characterActor.UpdateDamageStatistics(cmd.value);
        }
    }
}
