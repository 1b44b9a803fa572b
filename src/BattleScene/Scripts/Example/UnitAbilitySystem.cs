/*
 * Loads enemy, ability and ability-collection manifests when the system is created. It converts
 * their prefabs into entities and packs lookup data into persistent native hash maps and blob
 * assets keyed by integer IDs. Each frame, once services are resolved, the game is running and the
 * stage reports ready, it schedules ProcessEnemyAbilityJob in parallel over the ability query. The
 * job receives those maps plus hero position, forward, layout rect, delta time and a frame-count
 * seed. Structural changes go to an end-of-simulation command buffer, and main-thread-only
 * requests go to a native queue that HandleJobComplete drains through the EntityManager and the
 * resolved services. The internal static helpers take the maps, buffer writer and queue writer as
 * arguments, so they touch no system state.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Service fields stay null until Resolve runs, and the _resolved flag keeps OnUpdate from
    /// dereferencing them before then; all native containers and blobs are created in OnCreate and
    /// released in OnDestroy.
    /// </summary>
    public class UnitAbilitySystem : SystemBase, IDynamicResolveSystem
    {
        //-- dependencies
        private IHeroPositionProvider _positionProvider;
        private IHeroSystemStat _statProvider;
        private IGameStateProvider _gameStateProvider;
        private ISpawnerManager _spawnerManager;
        private ICharacterActor _characterActor;
        private IImpactSpawner _impactSpawner;
        /// <summary>
        /// Although named for an elevator, this holds the IStageController whose IsReady gates
        /// every update.
        /// </summary>
        private IStageController _elevatorController;
        private ILevelLayoutProvider _levelLayoutProvider;
        private ISoundPlayer _soundPlayer;
        //-- end dependencies

        private BlobAssetStore _blobAssetStore;
        /// <summary>
        /// Keyed by (int)AbilitySpawnID; every ability manifest entry gets an entry here, with
        /// Entity.Null for any prefab or indicator that is not set.
        /// </summary>
        private NativeParallelHashMap<int, SpawnAbilityItemInfo> _spawnHashMap;

        //AbilitiyCollection for enemy
        private NativeParallelHashMap<int, AbilityCollectionInfo> _abilityCollectionHashMap;


        //Ability Job
        private EntityQuery _abilityJobQuery;
        /// <summary>
        /// Holds a copy of the prefab's EnemyProjectileComponent, used as a template per spawn;
        /// only Projectile entries and Melee entries with positive projectileDamage are added.
        /// </summary>
        private NativeParallelHashMap<int, EnemyProjectileComponent> _projectileHashMap;

        //Enemy AbilityInfo
        private NativeParallelHashMap<int, EnemyAbilityInfo> _enemyAbilityInfoHashMap;

        //Command Queue
        private NativeQueue<AbilityCommand> _commandQueue;

        //Cmd Buffer
        private EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;

        //Task Master
        private TaskMasterSystem _taskMasterSystem;

        //Combo Attack Projectile Info
        private NativeParallelHashMap<int, BlobAssetReference<ComboAttackInfo>> _comboAttackProjectileHashMap;
        
        //Ability Array
        private NativeParallelHashMap<int, BlobAssetReference<AbilityDynamicCollectionInfo>> _abilityArrayHashMap;

        //Data Loaded
        private bool _resolved;

        /// <summary>
        /// Only clears the flag, so OnUpdate returns early; the service references already held are
        /// kept until the next Resolve overwrites them.
        /// </summary>
        public void UnResolve() => _resolved = false;

        /// <summary>
        /// Pulls each dependency from the shared container and sets the flag last, so OnUpdate
        /// cannot see a partly filled set of services.
        /// </summary>
        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _spawnerManager = CoreLifetimeScope.SharedContainer.Resolve<ISpawnerManager>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _impactSpawner = CoreLifetimeScope.SharedContainer.Resolve<IImpactSpawner>();
            _elevatorController = CoreLifetimeScope.SharedContainer.Resolve<IStageController>();
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            // Shared by the conversion settings for every prefab converted below and disposed in
            // OnDestroy.
            _blobAssetStore = new BlobAssetStore();
            var enemyManifest =
                UnityEngine.Resources.Load<EnemyManifest>("Manifests/EnemyDataManifest");
            var abilityManifest =
                UnityEngine.Resources.Load<AbilityEntityManifest>("Manifests/AbilityEntityManifest");
            // Conversion and component reads go through the default injection world's
            // EntityManager, so converted prefabs live in that world.
            var dstManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            var settings =
                GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);

            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            // Each map's capacity is the count of its manifest list, enough for one entry per
            // manifest item.
            _spawnHashMap = new NativeParallelHashMap<int, SpawnAbilityItemInfo>(abilityManifest.list.Count,
                Allocator.Persistent);
            _projectileHashMap = new NativeParallelHashMap<int, EnemyProjectileComponent>(abilityManifest.list.Count,
                Allocator.Persistent);
            // Filled by the job through a parallel writer and emptied on the main thread in
            // HandleJobComplete.
            _commandQueue = new NativeQueue<AbilityCommand>(Allocator.Persistent);
            _enemyAbilityInfoHashMap = new NativeParallelHashMap<int, EnemyAbilityInfo>(enemyManifest.list.Count,
                Allocator.Persistent);
            _comboAttackProjectileHashMap =
                new NativeParallelHashMap<int, BlobAssetReference<ComboAttackInfo>>(abilityManifest.list.Count,
                    Allocator.Persistent);

            var abilityCollManifest =
                UnityEngine.Resources.Load<AbilityCollectionManifest>("Manifests/AbilityCollectionManifest");
            _abilityCollectionHashMap =
                new NativeParallelHashMap<int, AbilityCollectionInfo>(abilityCollManifest.list.Count,
                    Allocator.Persistent);
            _abilityArrayHashMap = new NativeParallelHashMap<int, BlobAssetReference<AbilityDynamicCollectionInfo>>(
                abilityCollManifest.list.Count,
                Allocator.Persistent);

            // Stores only the keep-distance settings per enemy; the indexer overwrites, so a
            // repeated enemyID keeps the last manifest entry.
            foreach (var item in enemyManifest.list)
            {
                _enemyAbilityInfoHashMap[(int)item.enemyID] = new EnemyAbilityInfo
                {
                    keepDistance = item.keepDistance,
                    keepDistanceBehavior = item.keepDistanceBehavior
                };
            }

            foreach (var item in abilityManifest.list)
            {
                // A prefab that is not assigned yields Entity.Null instead of a converted entity;
                // the same applies to the indicator below.
                var abilityEntity = item.entityPrefab
                    ? GameObjectConversionUtility.ConvertGameObjectHierarchy(item.entityPrefab, settings)
                    : Entity.Null;
                var indicatorEntity = item.indicatorPrefab
                    ? GameObjectConversionUtility.ConvertGameObjectHierarchy(item.indicatorPrefab, settings)
                    : Entity.Null;

                // The projectile template is read straight from the converted prefab, so these
                // modes need a prefab carrying EnemyProjectileComponent.
                if (item.spawnInfo.spawnMode == AbilitySpawnMode.Projectile)
                {
                    var projectileInfo = dstManager.GetComponentData<EnemyProjectileComponent>(abilityEntity);
                    _projectileHashMap[(int)item.spawnID] = projectileInfo;
                }
                else if (item.spawnInfo.spawnMode == AbilitySpawnMode.Melee &&
                         item.spawnInfo.projectileDamage > 0.0f)
                {
                    // Melee abilities that also deal projectile damage get the same template so a
                    // projectile can be spawned for them.
                    var projectileInfo = dstManager.GetComponentData<EnemyProjectileComponent>(abilityEntity);
                    _projectileHashMap[(int)item.spawnID] = projectileInfo;
                }
                else if (item.spawnInfo.spawnMode == AbilitySpawnMode.ComboAttack &&
                         item.comboAttackProjectileInfo.Count > 0)
                {
                    // Build Blob Asset
                    var builder = new BlobBuilder(Allocator.Temp);
                    // The blob root stores the step count next to the array so jobs can loop over
                    // the steps without the managed list.
                    ref var root = ref builder.ConstructRoot<ComboAttackInfo>();
                    root.count = item.comboAttackProjectileInfo.Count;
                    // The blob array gets one slot per combo step, in manifest order;
                    // ActionAbilityHandler depends on this order to find the next hit's frame.
                    var array = builder.Allocate(ref root.comboAttackProjectileInfo, item.comboAttackProjectileInfo.Count);
                    var comboAttackProjectileInfo = item.comboAttackProjectileInfo;
                    for (var i = 0; i < comboAttackProjectileInfo.Count; i++)
                    {
                        // Each combo step converts its own prefab; its frame, entity and
                        // projectile template are stored together for that step.
                        var prefabEntity = comboAttackProjectileInfo[i].entityPrefab
                            ? GameObjectConversionUtility.ConvertGameObjectHierarchy(comboAttackProjectileInfo[i].entityPrefab, settings)
                            : Entity.Null;
                        var attackInfo = new AttackInfo
                        {
                            frame = comboAttackProjectileInfo[i].targetFrame,
                            entity = prefabEntity,
                            enemyProjectileComponent = dstManager.GetComponentData<EnemyProjectileComponent>(
                                prefabEntity)
                        };
                        array[i] = attackInfo;
                    }

                    // The blob is copied into persistent memory owned by this system, and
                    // OnDestroy disposes it separately because it is never added to the blob asset
                    // store.
                    var comboInfo = builder.CreateBlobAssetReference<ComboAttackInfo>(Allocator.Persistent);
                    // Uses Add rather than the indexer, so each spawnID may appear at most once
                    // among combo entries.
                    _comboAttackProjectileHashMap.Add((int)item.spawnID, comboInfo);

                    // Disposing the temporary builder is fine here because the blob reference
                    // built from it does not depend on the builder.
                    builder.Dispose();
                }

                // Ability Info for Spawner HashMap
                _spawnHashMap[(int)item.spawnID] = new SpawnAbilityItemInfo
                {
                    entity = abilityEntity,
                    indicatorEntity = indicatorEntity,
                    spawnInfo = item.spawnInfo,
                };
                // End of Adding Ability Info
                
                // EntityQuery for if exists and local query to run
                var desc = new EntityQueryDesc
                {
                    All = new[]
                    {
                        ComponentType.ReadWrite<AbilityComponent>(),
                        ComponentType.ReadWrite<AnimatorComponent>(),
                        ComponentType.ReadWrite<FrameControlComponent>(),
                        ComponentType.ReadWrite<DisplayFrame>(),
                        ComponentType.ReadWrite<UnitMoveComponent>(),
                        ComponentType.ReadWrite<Unity.Transforms.Translation>(),
                        ComponentType.ReadWrite<Unity.Transforms.Rotation>()
                    }
                };

                // Each pass builds the same description, so the query held after the loop matches
                // entities carrying all seven listed components, and that is the set OnUpdate
                // schedules the job over.
                _abilityJobQuery = GetEntityQuery(desc);
            }

            //------------------------//
            //end of ability ready

            ///////////////////////
            //ability collection hash map (ability info and dynamic collection info for spawn)

            foreach (var collectionItem in abilityCollManifest.list)
            {
                // A dynamic blob is built only when the collection is flagged dynamic and actually
                // lists items; otherwise SwitchAbilityComponent falls back to the collection's
                // fixed ability.
                if (collectionItem.abilityInfo.hasDynamicCollection)
                {
                    if (collectionItem.dynamicAbilityInfo.Count > 0)
                    {
                        // Build Blob Asset
                        var builder = new BlobBuilder(Allocator.Temp);
                        ref var root = ref builder.ConstructRoot<AbilityDynamicCollectionInfo>();
                        // As with combo info, the count is stored beside the array so jobs can
                        // iterate it.
                        root.count = collectionItem.dynamicAbilityInfo.Count;
                        var array = builder.Allocate(ref root.dynamicAbilityInfo, collectionItem.dynamicAbilityInfo.Count);
                        var dynamicAbilityInfo = collectionItem.dynamicAbilityInfo;
                        for (var i = 0; i < dynamicAbilityInfo.Count; i++)
                        {
                            // Only the roll chance and the candidate ability are kept per item, in
                            // manifest order, which is the order SwitchAbilityComponent rolls
                            // them.
                            var dynamicAbilityCollectionInfo = new AbilityDynamicItemInfo
                            {
                                activeChance = dynamicAbilityInfo[i].activeChance,
                                ability = dynamicAbilityInfo[i].ability
                            };
                            array[i] = dynamicAbilityCollectionInfo;
                        }

                        var comboInfo = builder.CreateBlobAssetReference<AbilityDynamicCollectionInfo>(Allocator.Persistent);
                        // Add again, so collection IDs with dynamic items must be unique.
                        _abilityArrayHashMap.Add((int)collectionItem.collectionID, comboInfo);

                        builder.Dispose();
                    }
                }

                // Every collection is stored, dynamic or not; this abilityInfo supplies the
                // hasDynamicCollection flag and the fallback ability read in
                // SwitchAbilityComponent.
                _abilityCollectionHashMap[(int)collectionItem.collectionID] = collectionItem.abilityInfo;
            }
        }

        /// <summary>
        /// Releases everything OnCreate allocated; each blob held in a map is disposed before the
        /// map that holds its reference.
        /// </summary>
        protected override void OnDestroy()
        {
            _blobAssetStore.Dispose();
            _spawnHashMap.Dispose();
            _projectileHashMap.Dispose();
            _commandQueue.Dispose();
            _enemyAbilityInfoHashMap.Dispose();
            // Enumerating the native map yields key/value pairs; each value is a blob created by a
            // BlobBuilder, so it must be freed individually.
            foreach (var comboInfo in _comboAttackProjectileHashMap)
            {
                comboInfo.Value.Dispose();
            }
            _comboAttackProjectileHashMap.Dispose();
            _abilityCollectionHashMap.Dispose();
            foreach (var abilityArray in _abilityArrayHashMap)
            {
                abilityArray.Value.Dispose();
            }
            _abilityArrayHashMap.Dispose();
        }

        /// <summary>
        /// Runs only after Resolve, while the game has not ended and the stage controller is ready;
        /// on any early return no job is scheduled and no completion callback is registered that
        /// frame.
        /// </summary>
        protected override void OnUpdate()
        {
            if (!_resolved) return;
            if (_gameStateProvider.IsGameEnded) return;
            if (!_elevatorController.IsReady) return;

            //--------------------//
            // ABILITY JOB
            //--------------------//
            var commandQueueWriter = _commandQueue.AsParallelWriter();
            // A fresh command buffer is created each frame; the end-of-simulation system plays it
            // back after the job's handle is completed.
            var endSimWriter = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();

            // All component handles except the entity handle are requested writable, because the
            // job and the helpers it receives mutate abilities, movement, charge, transform and
            // frame data in place.
            var abilityJob = new ProcessEnemyAbilityJob
            {
                entityTypeHandle = GetEntityTypeHandle(),
                animatorTypeHandle = GetComponentTypeHandle<AnimatorComponent>(false),
                abilityTypeHandle = GetComponentTypeHandle<AbilityComponent>(false),
                frameControlTypeHandle = GetComponentTypeHandle<FrameControlComponent>(false),
                displayFrameTypeHandle = GetComponentTypeHandle<DisplayFrame>(false),
                unitMoveTypeHandle = GetComponentTypeHandle<UnitMoveComponent>(false),
                unitStatTypeHandle = GetComponentTypeHandle<UnitStatComponent>(),
                translationTypeHandle = GetComponentTypeHandle<Unity.Transforms.Translation>(false),
                rotationTypeHandle = GetComponentTypeHandle<Unity.Transforms.Rotation>(false),
                chargeTypeHandle = GetComponentTypeHandle<ChargeComponent>(false),
                animationDataTypeHandle = GetComponentTypeHandle<AnimationDataComponent>(false),
                seekTargetTypeHandle = GetComponentTypeHandle<SeekTarget>(false),
                eliteMoveTypeHandle = GetComponentTypeHandle<EliteMovementComponent>(false),
            
                commandQueue = commandQueueWriter,
                ecb = endSimWriter,
            
                itemHashMap = _spawnHashMap,
                projectileHashMap = _projectileHashMap,
                enemyAbilityInfoHashMap = _enemyAbilityInfoHashMap,
                comboAttackInfoHashMap = _comboAttackProjectileHashMap,
                abilityCollectionHashMap = _abilityCollectionHashMap,
                abilityArrayHashMap = _abilityArrayHashMap,
                
                cooldownJitter = 0.2f,
            
                isHeroDead = _statProvider.IsHeroDead,
                heroPos = _positionProvider.TargetPosition3,
                heroForward = _positionProvider.GetTargetForward(),
                levelLayoutRect = _levelLayoutProvider.GetLevelLayoutRect(),
            
                deltaTime = Time.DeltaTime,
            
                jobSeed = UnityEngine.Time.frameCount,
            };

            // Chains after the system's existing dependency so the job runs only after earlier
            // writers to these components finish.
            Dependency = abilityJob.ScheduleParallel(_abilityJobQuery, Dependency);

            // End of Ability Job

            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
            // The end-of-simulation system waits on the handle before playing back the buffer; the
            // task master receives the same handle together with HandleJobComplete, which drains
            // the queue this job writes into.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        /// <summary>
        /// True only for a PerformAction ability whose action is HoundCharge; any other type or
        /// action returns false.
        /// </summary>
        internal static bool RequireLockRotation(ref AbilityComponent ability)
        {
            return ability.abilityType == UnitAbilityType.PerformAction &&
                   ability.actionID == AbilityActionID.HoundCharge;
        }

        //Command Handler
        private void HandleJobComplete()
        {
            // Drains the whole queue in one call; commands are applied in dequeue order, and each
            // entity-targeted command first checks that the entity still exists because it may
            // have been destroyed since the job queued it.
            while (_commandQueue.TryDequeue(out var command))
            {
                switch (command.commandType)
                {
                    // The whole command is handed to the spawner manager unchanged.
                    case AbilityCommand.AbilityCommandID.NestSpawn:
                    {
                        _spawnerManager.ExecuteSummonCommand(command);
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.SelfRevive:
                    {
                        if (EntityManager.Exists(command.entity))
                        {
                            // Revive restores health to maxHealth; unlike the other entity
                            // commands it does not first check that the component is present.
                            var us = EntityManager.GetComponentData<UnitStatComponent>(command.entity);
                            us.health = us.maxHealth;
                            EntityManager.SetComponentData(command.entity, us);
                        }
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.ShrinkFrame:
                    {
                        if (EntityManager.Exists(command.entity))
                        {
                            // Inside the switch, continue moves on to the next queued command, so
                            // a target without the tween component is skipped.
                            if (!EntityManager.HasComponent<DisplayFrameTweenComponent>(command.entity)) continue;
                            // Starting a new tween with time zero restarts it from full scale to
                            // half over 0.2 seconds; ResetFrame below plays the reverse from 0.5
                            // back to 1.0.
                            EntityManager.SetComponentData(command.entity, new DisplayFrameTweenComponent
                            {
                                from = 1.0f, to = 0.5f, duration = 0.2f, time = 0.0f
                            });
                        }
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.ResetFrame:
                    {
                        if (EntityManager.Exists(command.entity))
                        {
                            if (!EntityManager.HasComponent<DisplayFrameTweenComponent>(command.entity)) continue;
                            EntityManager.SetComponentData(command.entity, new DisplayFrameTweenComponent
                            {
                                from = 0.5f, to = 1.0f, duration = 0.2f, time = 0.0f
                            });
                        }
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.SetRotationDamping:
                    {
                        if (EntityManager.Exists(command.entity))
                        {
                            if (!EntityManager.HasComponent<SeekTarget>(command.entity)) continue;
                            var sk = EntityManager.GetComponentData<SeekTarget>(command.entity);
                            // Only value.x is read; jump and ground-slam handlers send their whole
                            // abilityParameter, so its x becomes the rotation speed.
                            sk.rotationSpeed = command.value.x;
                            EntityManager.SetComponentData(command.entity, sk);
                        }
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.ResetRotationDamping:
                        {
                            if (EntityManager.Exists(command.entity))
                            {
                                if (!EntityManager.HasComponent<SeekTarget>(command.entity)) continue;
                                var sk = EntityManager.GetComponentData<SeekTarget>(command.entity);
                                // Reset writes a fixed 0.5 instead of a stored default, unlike
                                // linear speed, which is restored from defaultSpeed.
                                sk.rotationSpeed = 0.5f;
                                EntityManager.SetComponentData(command.entity, sk);
                            }
                        }
                        break;
                    case AbilityCommand.AbilityCommandID.SetLinearSpeed:
                    {
                        if (EntityManager.Exists(command.entity))
                        {
                            if(!EntityManager.HasComponent<SeekTarget>(command.entity)) continue;
                            var sk = EntityManager.GetComponentData<SeekTarget>(command.entity);
                            // Handlers pack the speed into value.x, already multiplied by the
                            // unit's levelSpeedMod.
                            sk.speed = command.value.x;
                            EntityManager.SetComponentData(command.entity, sk);
                        }
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.ResetLinearSpeed:
                    {
                        if (EntityManager.Exists(command.entity))
                        {
                            if(!EntityManager.HasComponent<SeekTarget>(command.entity)) continue;
                            var sk = EntityManager.GetComponentData<SeekTarget>(command.entity);
                            // Restores the entity's own defaultSpeed, undoing any SetLinearSpeed
                            // from a charge or jump.
                            sk.speed = sk.defaultSpeed;
                            EntityManager.SetComponentData(command.entity, sk);
                        }
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.SetHasLoot:
                    {
                        if (EntityManager.Exists(command.entity))
                        {
                            if(!EntityManager.HasComponent<UnitStatComponent>(command.entity)) continue;
                            var us = EntityManager.GetComponentData<UnitStatComponent>(command.entity);
                            // Any positive amount marks the unit as carrying loot; zero or
                            // negative clears the flag.
                            us.hasLoot = command.amount > 0;
                            EntityManager.SetComponentData(command.entity, us);
                        }
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.SetHeroInputState:
                    {
                        // Passes the command's position and value.x, value.y to the hero actor,
                        // then roots the hero with a 0.2 second RootWithRange debuff.
                        _characterActor.ClampHeroMovementSpace(command.position, command.value.x, command.value.y);
                        _characterActor.DebuffManager.AddDebuff(DebuffID.RootWithRange, 0.2f);
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.SetEnemyHitDistance:
                    {
                        if (EntityManager.Exists(command.entity))
                        {
                            if(!EntityManager.HasComponent<UnitMoveComponent>(command.entity)) continue;
                            var uc = EntityManager.GetComponentData<UnitMoveComponent>(command.entity);
                            // Reads value.w: JumpAttack sends abilityParameter, so its w becomes
                            // the hit distance, while SuicideAttack sends zero, which sets it to
                            // 0.
                            uc.hitDistance = command.value.w;
                            EntityManager.SetComponentData(command.entity, uc);
                        }
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.ResetEnemyHitDistance:
                    {
                        if (EntityManager.Exists(command.entity))
                        {
                            if (!EntityManager.HasComponent<UnitMoveComponent>(command.entity)) continue;
                            var uc = EntityManager.GetComponentData<UnitMoveComponent>(command.entity);
                            // entityID carries the enemy ID here; ActionAbilityHandler fills it
                            // from unitMove.enemyID so the spawner can return that enemy's base
                            // hit distance.
                            uc.hitDistance = _spawnerManager.GetEnemyHitDistance((EnemyID)command.entityID);
                            EntityManager.SetComponentData(command.entity, uc);
                        }
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.SpawnMuzzleEffect:
                    {
                        // For this command entityID is reused as a MuzzleID; SpawnChargeTypeTrail
                        // sets it from the spawn info's muzzleID.
                        _impactSpawner.SpawnMuzzle((MuzzleID)command.entityID, command.position, command.rotation);
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.FacingHero:
                    {
                        if (EntityManager.Exists(command.entity))
                        {
                            // Turns the unit toward the hero's current position, using the
                            // direction with toPinnedY applied; LookRotationSafe returns identity
                            // when the direction is zero-length or parallel to up.
                            var position = EntityManager.GetComponentData<Translation>(command.entity).Value;
                            EntityManager.SetComponentData(command.entity, new Rotation
                                {Value = quaternion.LookRotationSafe((_positionProvider.TargetPosition3 - position).toPinnedY(), math.up())});
                        }
                    }
                        break;
                    case AbilityCommand.AbilityCommandID.PlaySoundFx:
                    {
                        // soundfxID is cast directly to GameSoundID.
                        _soundPlayer.PlaySFXSound((GameSoundID)command.soundfxID);
                    }
                        break;
                }
            }
        }

        //Public Behaviours
        public SpawnAbilityItemInfo GetAbilitySpawnInfo(AbilitySpawnID spawnID)
        {
            // An unknown spawnID returns a default struct, whose entities are Entity.Null, instead
            // of throwing.
            if (!_spawnHashMap.ContainsKey((int)spawnID))
            {
                return default;
            }
            
            return _spawnHashMap[(int)spawnID];
        }

        /// <summary>
        /// Track 0 forces the displayed frame to 0; any other track reads the previous slot, e.g.
        /// track 2 reads tracks[1].
        /// </summary>
        internal static void SyncDisplayFrame(ref FrameControlComponent frameControl, ref DisplayFrame df, int track)
        {
            if (track == 0)
            {
                df.Value = 0.0f;
                return;
            }

            df.Value = frameControl.tracks[track - 1];
        }

        /// <summary>
        /// Picks one indicator shape for the ability, testing spawn modes Bullet and Instant first
        /// and then action and animation checks; the first matching branch wins, and if none match
        /// nothing is spawned.
        /// </summary>
        internal static void SpawnIndicators(int entityInQueryIndex, Entity en,
            NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap, ref AbilityComponent ability,
            ref FrameControlComponent frameControl, EntityCommandBuffer.ParallelWriter ecb,
            float3 heroPos, float3 trans, quaternion rot, NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap)
        {
            // The indexer requires an entry for ability.spawnID in the spawn map.
            var spawnInfo = itemHashMap[(int)ability.spawnID];

            if (spawnInfo.spawnInfo.spawnMode == AbilitySpawnMode.Bullet)
            {
                var rnd = VectorKit.GetRandom(en, heroPos);
                var range = spawnInfo.spawnInfo.jitterRadius;
                // Bullet indicators sit around the hero, jittered in x and z within plus or minus
                // jitterRadius at a fixed height of 0.55; e.g. radius 1.5 puts x anywhere in
                // hero.x ± 1.5.
                var position = heroPos + new float3(rnd.NextFloat(-range, range), 0.55f,
                    rnd.NextFloat(-range, range));

                // The chosen point is stored on the ability so the same position is still
                // available after this call.
                ability.indicatedSpawnPos = position;

                var et = ecb.Instantiate(entityInQueryIndex, spawnInfo.indicatorEntity);
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Translation {Value = position});
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Rotation {Value = new quaternion(0, 0, 0, 1)});
                ecb.SetComponent(entityInQueryIndex, et, new LocalToWorld()
                {Value = new float4x4(new quaternion(0, 0, 0, 1), position)});

                // Defaults to 2 seconds; when the target frame is on track 1 and at least two
                // tracks exist, the wait is frames left after track 0, divided by (track 1 speed ×
                // fps), e.g. (90 − 60) / (1 × 30) = 1 second.
                var trackDuration = 2.0f;
                if (ability.targetTrackId == 1 && frameControl.trackCount > 1)
                    trackDuration = (ability.targetFrame - frameControl.tracks[0]) /
                                  (frameControl.trackSpeeds[1] * frameControl.fps);

                ecb.SetComponent(entityInQueryIndex, et, new AttackIndicatorComponent
                {
                    useTrackingEntity = true,
                    trackingEntity = en,
                    fadeInDuration = 0.15f,
                    fadeOutDuration = 0.05f,
                    useTargetFrame = false,
                    targetTrackDuration = trackDuration,
                    indicatorType = AttackIndicatorComponent.IndicatorType.Circle
                });
            }
            else if (spawnInfo.spawnInfo.spawnMode == AbilitySpawnMode.Instant)
            {
                var rnd = VectorKit.GetRandom(en, heroPos);
                var range = spawnInfo.spawnInfo.jitterRadius;
                // Instant indicators are jittered around the unit's own position rather than the
                // hero's, at spawnOffset.y height.
                var position = trans + new float3(rnd.NextFloat(-range, range),
                    spawnInfo.spawnInfo.spawnOffset.y, rnd.NextFloat(-range, range));

                ability.indicatedSpawnPos = position;

                var et = ecb.Instantiate(entityInQueryIndex, spawnInfo.indicatorEntity);
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Translation {Value = position});
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Rotation {Value = new quaternion(0, 0, 0, 1)});
                ecb.SetComponent(entityInQueryIndex, et, new LocalToWorld()
                {Value = new float4x4(new quaternion(0, 0, 0, 1), position)});
            }
            else if (ability.actionID == AbilityActionID.AimingFollowPlayer &&
                     spawnInfo.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.FollowingPlayer)
            {
                // The aiming line starts at the unit, flattened to height 0.1, and is oriented
                // with the unit's rotation.
                var position = trans;
                position.y = 0.1f;

                var et = ecb.Instantiate(entityInQueryIndex, spawnInfo.indicatorEntity);
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Translation {Value = position});
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Rotation {Value = rot});
                ecb.SetComponent(entityInQueryIndex, et, new LocalToWorld()
                {Value = new float4x4(math.mul(rot, quaternion.identity), position)});

                var trackDuration = 0.0f;
                // Base duration is the ability's duration plus the projectile delay.
                trackDuration += ability.abilityDuration + spawnInfo.spawnInfo.projectileDelay; 
                
                if (ability.targetTrackId == 1 && frameControl.trackCount > 1)
                {
                    var extraTime = 1.0f;
                    if(ability.abilityDuration > 0.0f)
                    {
                        extraTime = ability.abilityDuration + ability.additionalAbilityDuration;
                    }

                    // Frames past track 0 minus 30 are scaled by track 1 speed, then 30 ×
                    // extraTime frames are added and all divided by fps; e.g. (120 − 60 − 30) / 2
                    // + 30 × 1 = 45 frames, / 30 fps = 1.5 s, before the projectile delay.
                    trackDuration = ((ability.targetFrame - frameControl.tracks[0] - 30.0f) / frameControl.trackSpeeds[1] + 30.0f * extraTime) /
                        frameControl.fps;
                    trackDuration += spawnInfo.spawnInfo.projectileDelay;
                }

                // The line's length is the distance from the unit to the hero.
                var distHeight = math.distance(position, heroPos);
                ecb.SetComponent(entityInQueryIndex, et, new AttackIndicatorComponent
                {
                    radius = distHeight,
                    useTrackingEntity = true,
                    trackingEntity = en,
                    fadeInDuration = 0.1f,
                    fadeOutDuration = 0.3f,
                    useTargetFrame = false,
                    targetTrackDuration = trackDuration,
                    targetLockDuration = ability.additionalAbilityDuration,
                    indicatorType = AttackIndicatorComponent.IndicatorType.Line
                });
            }
            else if (ability.actionID == AbilityActionID.HoundCharge ||
                     ability.actionID == AbilityActionID.SuicideCharge)
            {
                // The charge path starts at the previously stored indicatedSpawnPos, flattened to
                // 0.1, and the stored point is cleared to zero once used.
                var position = ability.indicatedSpawnPos;
                position.y = 0.1f;
                ability.indicatedSpawnPos = float3.zero;

                var et = ecb.Instantiate(entityInQueryIndex, spawnInfo.indicatorEntity);
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Translation {Value = position});
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Rotation {Value = rot});
                ecb.SetComponent(entityInQueryIndex, et, new LocalToWorld()
                {Value = new float4x4(math.mul(rot, quaternion.identity), position)});

                // The path's length is half the hero distance and its width is abilityParameter.w;
                // e.g. a hero 10 units away gives length 5.
                var distHeight = math.distance(heroPos, trans) / 2f;

                var trackDuration = ability.additionalAbilityDuration;
                // The path locks for a fixed 0.3 seconds and tracks for additionalAbilityDuration.
                var anticipationDuration = 0.3f;

                ecb.SetComponent(entityInQueryIndex, et, new AttackIndicatorComponent
                {
                    size = new float2(distHeight, ability.abilityParameter.w),
                    useTrackingEntity = true,
                    trackingEntity = en,
                    fadeInDuration = 0.1f,
                    fadeOutDuration = 0.3f,
                    useTargetFrame = false,
                    targetTrackDuration = trackDuration,
                    targetLockDuration = anticipationDuration,
                    indicatorType = AttackIndicatorComponent.IndicatorType.Path
                });
            }
            else if (ability.actionID == AbilityActionID.TeleportNearPlayer)
            {
                // Teleport only places the indicator at the given position with identity rotation;
                // no AttackIndicatorComponent values are set here.
                var et = ecb.Instantiate(entityInQueryIndex, spawnInfo.indicatorEntity);
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Translation {Value = trans});
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Rotation {Value = new quaternion(0, 0, 0, 1)});
                ecb.SetComponent(entityInQueryIndex, et, new LocalToWorld()
                {Value = new float4x4(new quaternion(0, 0, 0, 1), trans)});
            }
            else if ((ability.targetAnimStateID == AnimStateID.GroundSlam ||
                      ability.targetAnimStateID == AnimStateID.GroundSlam2Handed ||
                      ability.actionID == AbilityActionID.GroundSlamJump) &&
                     !ability.indicatedSpawnPos.Equals(float3.zero))
            {
                // Ground slam flashes at the passed position and only when a non-zero
                // indicatedSpawnPos exists, since zero is treated here as no stored position.
                var position = trans;

                var et = ecb.Instantiate(entityInQueryIndex, spawnInfo.indicatorEntity);
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Translation {Value = position});
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Rotation {Value = rot});
                ecb.SetComponent(entityInQueryIndex, et, new LocalToWorld()
                    {Value = new float4x4(math.mul(rot, quaternion.identity), position)});

                var trackDuration = ability.additionalAbilityDuration;

                ecb.SetComponent(entityInQueryIndex, et, new AttackIndicatorComponent
                {
                    useTrackingEntity = false,
                    trackingEntity = en,
                    targetTrackDuration = trackDuration,
                    indicatorType = AttackIndicatorComponent.IndicatorType.Flash
                });
            }
            else if (spawnInfo.spawnInfo.spawnMode == AbilitySpawnMode.Projectile)
            {
                // Projectile mode requires a template in the projectile map; its radius sizes the
                // circle placed on the hero.
                var projectileInfo = projectileHashMap[(int)ability.spawnID];

                var position = heroPos;
                position.y = 0.1f;

                var et = ecb.Instantiate(entityInQueryIndex, spawnInfo.indicatorEntity);
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Translation {Value = position});
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Rotation {Value = new quaternion(0, 0, 0, 1)});
                ecb.SetComponent(entityInQueryIndex, et, new LocalToWorld()
                {Value = new float4x4(new quaternion(0, 0, 0, 1), position)});

                // Distance from the hero's ground point to the unit is used for the projectile's
                // travel time below.
                var dist = math.distance(position, trans);
                var trackDuration = 0.0f;

                trackDuration += ability.abilityDuration + spawnInfo.spawnInfo.projectileDelay;
                
                if (ability.targetTrackId == 1 && frameControl.trackCount > 1)
                {
                    var extraTime = 1.0f;
                    if(ability.abilityDuration > 0.0f)
                    {
                        extraTime = ability.abilityDuration + ability.additionalAbilityDuration;
                    }

                    trackDuration = ((ability.targetFrame - frameControl.tracks[0] - 30.0f) / frameControl.trackSpeeds[1] + 30.0f * extraTime) /
                                  frameControl.fps;
                    trackDuration += spawnInfo.spawnInfo.projectileDelay;
                }

                // Travel time is added only for non-zero speed, which avoids dividing by zero;
                // e.g. distance 12 at speed 6 adds 2 seconds.
                if (projectileInfo.speed != 0.0f)
                    trackDuration += dist / projectileInfo.speed;

                ecb.SetComponent(entityInQueryIndex, et, new AttackIndicatorComponent
                {
                    radius = projectileInfo.radius,
                    useTrackingEntity = false,
                    fadeInDuration = 0.1f,
                    fadeOutDuration = 0.3f,
                    useTargetFrame = false,
                    targetTrackDuration = trackDuration,
                    indicatorType = AttackIndicatorComponent.IndicatorType.Circle
                });
            }
        }

        /// <summary>
        /// Returns true when the angle between the unit's rotation and a rotation looking straight
        /// at the hero is at most angleCondition degrees; an angle equal to the limit passes.
        /// </summary>
        internal static bool CheckCanAttackSpring(float3 heroPos, float3 trans, quaternion rot, float angleCondition)
        {
            if (AngleBetweenQuaternions(quaternion.LookRotation(math.normalize(heroPos - trans), math.up()), rot) > angleCondition)
            {
                return false;
            }

            return true;
        }
        
        // Simple method to check of attack in range before activate / roll for ability activation
        internal static bool CheckInRangeCanPerformAttack(float3 heroPos, float3 trans, quaternion rot,
            float angleCondition, float distanceCondition)
        {
            // Both the facing angle in degrees and the straight-line distance must be within their
            // limits; equality counts as in range.
            var angle = AngleBetweenQuaternions(quaternion.LookRotation(math.normalize(heroPos - trans), math.up()), rot);
            var dist = math.distance(heroPos, trans);

            if (angle <= angleCondition && dist <= distanceCondition)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as CheckCanAttackSpring: true when the angle to the hero is at most
        /// angleCondition degrees.
        /// </summary>
        internal static bool IsHeroForward(float3 heroPos, float3 trans, quaternion rots, float angleCondition)
        {
            if (AngleBetweenQuaternions(quaternion.LookRotation(math.normalize(heroPos - trans), math.up()), rots) > angleCondition)
            {
                return false;
            }

            return true;
        }

        // http://answers.unity.com/answers/513029/view.html
        internal static float AngleBetweenQuaternions(quaternion a, quaternion b)
        {
            // The absolute dot product treats q and −q as the same rotation, and the min keeps
            // rounding error from pushing the value past 1, where acos would fail.
            float num = math.min(
                math.abs(a.value.x * b.value.x + a.value.y * b.value.y + a.value.z * b.value.z + a.value.w * b.value.w),
                1f);
            // Values this close to 1 are treated as identical rotations, returning 0 instead of a
            // tiny noisy angle.
            if (num > 0.999999f)
            {
                return 0.0f;
            }

            // acos of the dot gives half the rotation angle in radians; doubling and multiplying
            // by 57.29578 gives degrees, e.g. dot 0.7071 gives 45 × 2 = 90 degrees.
            return math.acos(num) * 2f * 57.29578f;
        }


        //Charge Methods from old Monster AI
        internal static void SpawnChargeTypeTrail(Entity en, int entityInQueryIndex,
            NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap, ref AbilityComponent ability,
            EntityCommandBuffer.ParallelWriter ecb, float3 heroPos,
            float3 trans, quaternion rot, float3 chargeDirection, NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap, NativeQueue<AbilityCommand>.ParallelWriter commandQueue, int spawnID)
        {

            // The charge direction is used both for the projectile's travel and for the muzzle's
            // facing.
            var direction = chargeDirection;

            // Both maps are indexed by the spawnID argument, so the ID must have a projectile
            // template, that is Projectile mode or Melee with projectile damage.
            var spawnInfo = itemHashMap[spawnID];
            var projectileInfo = projectileHashMap[spawnID];

            var et = ecb.Instantiate(entityInQueryIndex, spawnInfo.entity);
            // The spawn offset is taken in the unit's local frame, then pushed along its forward
            // axis; e.g. at the origin with identity rotation, offset (0,1,0.5) and forward
            // distance 2 give (0,1,2.5).
            var position = math.transform(new float4x4(new float3x3(rot), trans), spawnInfo.spawnInfo.spawnOffset) +
                 math.mul(rot, math.forward()) * spawnInfo.spawnInfo.scaleForwardDistance;

                
            ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Translation {Value = position});
            
            // Rotation is set only when inheritDirection is on; LocalToWorld is still written with
            // the unit's rotation either way.
            if (spawnInfo.spawnInfo.inheritDirection)
                ecb.SetComponent(entityInQueryIndex, et, new Unity.Transforms.Rotation {Value = rot});
                
            ecb.SetComponent(entityInQueryIndex, et, new LocalToWorld()
                {Value = new float4x4(new float3x3(rot), position)});

            // The template is a copy taken from the map, so these fields set the delay, direction
            // and owner for this projectile only and the map entry is unchanged.
            projectileInfo.delay = spawnInfo.spawnInfo.projectileDelay;
            projectileInfo.direction = direction;
            projectileInfo.hostEntity = en;
            projectileInfo.isSyncWithHost = true;

            ecb.SetComponent(entityInQueryIndex, et, projectileInfo);

            // The muzzle effect needs the main thread, so it is queued with the muzzle ID in
            // entityID and a rotation looking along the charge direction.
            if (spawnInfo.spawnInfo.hasMuzzle)
            {
                commandQueue.Enqueue(new AbilityCommand
                {
                    commandType = AbilityCommand.AbilityCommandID.SpawnMuzzleEffect,
                    entityID = (int)spawnInfo.spawnInfo.muzzleID,
                    position = position,
                    rotation = quaternion.LookRotation(direction, math.up())
                });
            }
        }

        /// <summary>
        /// Starts a jump charge; abilityParameter x is the speed, y the reach, and w the extra
        /// distance and hit distance. The near-range, far-range and randomized settings are applied
        /// in that order, so a later one overrides an earlier one.
        /// </summary>
        internal static void JumpAttackAbilityActionHandler(
            int ebIdx, 
            Entity en,
            ref AbilityComponent ability, 
            ref UnitMoveComponent unitMove,
            ref ChargeComponent chargeComponent,
            ref NativeQueue<AbilityCommand>.ParallelWriter commandQueue,
            float3 heroPos, 
            float3 trans, 
            quaternion rots)
        {
            var disc = math.distance(heroPos, trans);

            ability.isOperating = true;
            ability.isActivating = false;
            // charging and chargeSystem stay set until the charge logic clears them;
            // ActionAbilityHandler waits on them before finishing the ability.
            unitMove.charging = true;
            unitMove.chargeSystem = true;
            unitMove.lockRotation = true;

            
            chargeComponent.chargePattern = UnitChargePattern.JumpAttack;
            chargeComponent.chargeBehaviour = UnitChargeBehaviour.StartCharge;
            chargeComponent.delay = ability.abilityDuration;
            // chargeTarget holds the starting position, not the hero.
            chargeComponent.chargeTarget = trans;
            
            // Within reach the jump aims at the hero and overshoots by w, with the second distance
            // capped at 4.2 from 8.4 onward; e.g. distance 6 and w 1 give 7 and 7 / 2.1 ≈ 3.33,
            // and rotation is unlocked with damping from abilityParameter.x.
            if (disc <= ability.abilityParameter.y)
            {
                chargeComponent.chargeDirection = math.normalize(heroPos - trans);
                chargeComponent.chargeDistance.x = disc + ability.abilityParameter.w;
                chargeComponent.chargeDistance.y =
                    disc >= 8.4 ? 4.2f : chargeComponent.chargeDistance.x / 2.1f;
                unitMove.lockRotation = false;
                commandQueue.Enqueue(new AbilityCommand
                {
                    commandType = AbilityCommand.AbilityCommandID.SetRotationDamping,
                    entity = en,
                    value = ability.abilityParameter
                });
            }
            else
            {
                // Out of reach the unit jumps straight ahead the full reach y; e.g. y 6 gives 6
                // and 3, while y 10 gives 10 and 4.2.
                chargeComponent.chargeDirection = math.mul(rots, math.forward());
                chargeComponent.chargeDistance.x = ability.abilityParameter.y;
                chargeComponent.chargeDistance.y = ability.abilityParameter.y >= 8.4f ? 4.2f : ability.abilityParameter.y / 2f;
            }

            // When boolParameter is set and parameters are non-zero, distances are drawn from
            // [x,y] and [z,w] of parameters, scaled by levelSpeedMod, and the unit aims at the
            // hero.
            if (chargeComponent.boolParameter && !chargeComponent.parameters.Equals(float4.zero))
            {
                var rng = VectorKit.GetRandom(en, trans);
 
                chargeComponent.chargeDirection = math.normalize(heroPos - trans);
                chargeComponent.chargeDistance.x = rng.NextFloat(chargeComponent.parameters.x,
                    chargeComponent.parameters.y) * unitMove.levelSpeedMod;
                chargeComponent.chargeDistance.y = rng.NextFloat(chargeComponent.parameters.z,
                    chargeComponent.parameters.w) * unitMove.levelSpeedMod;
                // The delay is drawn between abilityDuration and additionalAbilityDuration unless
                // the latter is zero, then divided by levelSpeedMod; e.g. 0.5 at 1.25 becomes 0.4.
                chargeComponent.delay = ability.additionalAbilityDuration == 0
                    ? ability.abilityDuration
                    : rng.NextFloat(ability.abilityDuration , ability.additionalAbilityDuration);
                chargeComponent.delay *= 1 / unitMove.levelSpeedMod;
                
                unitMove.lockRotation = false;
                commandQueue.Enqueue(new AbilityCommand
                {
                    commandType = AbilityCommand.AbilityCommandID.SetRotationDamping,
                    entity = en,
                    value = new float4(ability.abilityParameter.x * unitMove.levelSpeedMod, float3.zero)
                });
            }
           
            // Speed is always sent as abilityParameter.x × levelSpeedMod and is reset by
            // ResetLinearSpeed when the ability finishes.
            commandQueue.Enqueue(new AbilityCommand
            {
                commandType = AbilityCommand.AbilityCommandID.SetLinearSpeed,
                entity = en,
                value = new float4(ability.abilityParameter.x * unitMove.levelSpeedMod, 0,0,0),
            });

            // Hit distance is changed only for a positive w; HandleJobComplete reads the value's w
            // component.
            if (ability.abilityParameter.w > 0.0f)
            {
                commandQueue.Enqueue(new AbilityCommand
                {
                    commandType = AbilityCommand.AbilityCommandID.SetEnemyHitDistance,
                    entity = en,
                    value = ability.abilityParameter
                });
            }
        }
        
        /// <summary>
        /// Starts a one-way forward charge of length abilityParameter.y; the unit is made
        /// stationary and kept alive, and the ability is marked to be removed on activation and to
        /// fire on death.
        /// </summary>
        internal static void SuicideAttackAbilityActionHandler(int ebIdx, Entity en, ref AbilityComponent ability,
            ref UnitMoveComponent unitMove, ref ChargeComponent chargeComponent, 
            ref NativeQueue<AbilityCommand>.ParallelWriter commandQueue, 
            float3 heroPos, float3 trans, quaternion rots)
        {
            ability.isOperating = true;
            ability.isActivating = false;
            ability.removalOnActivation = true;
            ability.autoActivateOnDeath = true;
            
            unitMove.charging = true;
            unitMove.chargeSystem = true;
            unitMove.lockRotation = true;
            unitMove.isStationary = true;
            unitMove.keepAlive = true;
            
            chargeComponent.chargePattern = UnitChargePattern.SuicideForwardCharge;
            chargeComponent.chargeBehaviour = UnitChargeBehaviour.StartCharge;
            chargeComponent.chargeTarget = trans;
            chargeComponent.chargeDirection = math.mul(rots, math.forward());
            chargeComponent.chargeDistance.x = ability.abilityParameter.y;
            // The two durations are passed to the charge through parameters x and y.
            chargeComponent.parameters.x = ability.abilityDuration;
            chargeComponent.parameters.y = ability.additionalAbilityDuration;

            commandQueue.Enqueue(new AbilityCommand
            {
                commandType = AbilityCommand.AbilityCommandID.SetLinearSpeed,
                entity = en,
                value = new float4(ability.abilityParameter.x * unitMove.levelSpeedMod, 0, 0, 0),
            });
            
            // Sends a zero vector, so the unit's hit distance becomes 0 for the charge.
            commandQueue.Enqueue(new AbilityCommand
            {
                commandType = AbilityCommand.AbilityCommandID.SetEnemyHitDistance,
                entity = en,
                value = float4.zero
            });
        }

        /// <summary>
        /// Advances an ability with three paths: a combo step, a wind-up that waits for the target
        /// frame, and a finish that depends on the action. Only the finish restarts the cooldown
        /// and queues resets of speed, rotation damping and hit distance.
        /// </summary>
        internal static void ActionAbilityHandler(int ebIdx, Entity en, EntityCommandBuffer.ParallelWriter ecb,
            ref AbilityComponent ability, ref UnitMoveComponent unitMove, ref UnitStatComponent unitStat,
            ref FrameControlComponent frameControl, ref NativeQueue<AbilityCommand>.ParallelWriter commandQueue,
            float deltaTime, ref DisplayFrame df, ref AnimationDataComponent animationData, ref AnimatorComponent animator,
            float3 heroPos, float3 heroForward, float4 levelLayoutRect, float3 trans, quaternion rots,
            NativeParallelHashMap<int, BlobAssetReference<ComboAttackInfo>> comboAttackInfoHashMap,
            NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap,
            NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap)
        {
            // combo between two hits: aim at the next hit's frame and hand back to the activation
            if (ability.isComboAttacking)
            {
                // Finds the step whose frame equals the current target and moves the target to the
                // next step; e.g. frames 20, 40, 60 with target 40 give 60, and at 60 nothing
                // matches, so the target stays. The count − 1 bound keeps i + 1 inside the array.
                if (!ability.isActivating && comboAttackInfoHashMap.ContainsKey((int)ability.spawnID))
                {
                    ref var comboAttackInfo = ref comboAttackInfoHashMap[(int)ability.spawnID].Value;
                    for (var i = 0; i < comboAttackInfo.count - 1; i++)
                    {
                        if (comboAttackInfo.comboAttackProjectileInfo[i].frame != ability.targetFrame) continue;
                        ability.targetFrame = comboAttackInfo.comboAttackProjectileInfo[i + 1].frame;
                        break;
                    }
                }

                // Whether or not a next frame was found, control goes back to activation.
                ability.isActivating = true;
                ability.isOperating = false;
                return;
            }

            // wind-up: the activation takes over once the animation reaches the ability's frame
            if (ability.isActivating || (ability.removalOnActivation && ability.abilityType == UnitAbilityType.SpawnEntity))
            {
                // Waits until the animator is not mid-trigger and the displayed frame has reached
                // the target frame.
                if (animator.isTriggering || df.Value < ability.targetFrame) return;
                ability.isOperating = false;
                ability.isActivating = true;
                // the spawn fires these and turns them back to PerformAction for the next cycle
                if (ability.actionID == AbilityActionID.ChargingProjectileOnDelay || ability.actionID == AbilityActionID.AimingFollowPlayer ||
                    ability.actionID == AbilityActionID.TeleportNearPlayer)
                    ability.abilityType = UnitAbilityType.SpawnEntity;
                return;
            }

            switch (ability.actionID)
            {
                case AbilityActionID.Respawn:
                    // Respawn waits for track 0, makes the unit vulnerable and mobile again, and
                    // asks the main thread to restore full health.
                    if (frameControl.currentTrackId != 0) return;
                    unitMove.invulnerable = false;
                    unitMove.isStationary = false;
                    commandQueue.Enqueue(new AbilityCommand { commandType = AbilityCommand.AbilityCommandID.SelfRevive, entity = en });
                    break;
                case AbilityActionID.HoundCharge:
                case AbilityActionID.ErraticMovement:
                    // These actions reuse timer as a run time: it counts down by deltaTime and, at
                    // zero or below, the special movement flags are cleared.
                    ability.timer -= deltaTime;
                    if (ability.timer > 0) return;
                    unitMove.charging = false;
                    unitMove.chargingNoise = false;
                    unitMove.vectorFieldClamping = false;
                    unitMove.isErraticMovement = false;
                    break;
                case AbilityActionID.JumpAttack:
                case AbilityActionID.GroundSlamJump:
                case AbilityActionID.SuicideCharge:
                case AbilityActionID.Spring:
                    // Charge-driven actions wait until the charge logic clears both flags; a
                    // suicide charge then marks the unit to die.
                    if (unitMove.charging || unitMove.chargeSystem) return;
                    unitMove.vectorFieldClamping = false;
                    if (ability.actionID == AbilityActionID.SuicideCharge)
                    {
                        unitMove.die = true;
                        ability.isActivating = true;
                    }
                    break;
                default:
                    // Other actions finish once the animator leaves both target states and is not
                    // triggering.
                    if (animator.isTriggering || animator.currentState == ability.targetAnimStateID ||
                        animator.currentState == ability.additionalTargetAnimStateID) return;
                    break;
            }

            ability.isOperating = false;
            // The same timer now starts counting the cooldown.
            ability.timer = ability.cooldownTime;
            unitMove.lockRotation = false;
            unitMove.isKnockbackResist = false;
            commandQueue.Enqueue(new AbilityCommand { commandType = AbilityCommand.AbilityCommandID.ResetLinearSpeed, entity = en });
            commandQueue.Enqueue(new AbilityCommand { commandType = AbilityCommand.AbilityCommandID.ResetRotationDamping, entity = en });
            // entityID carries the enemy ID so the main thread can restore that enemy's base hit
            // distance.
            commandQueue.Enqueue(new AbilityCommand
            {
                commandType = AbilityCommand.AbilityCommandID.ResetEnemyHitDistance, entity = en, entityID = (int)unitMove.enemyID
            });
        }

        /// <summary>
        /// Starts a ground-slam jump toward the hero when within abilityParameter.y, otherwise
        /// straight ahead clamped to the level bounds, then queues speed and optionally spawns an
        /// indicator.
        /// </summary>
        internal static void GroundSlamAbilityActionHandler(
            int ebIdx, 
            Entity en,
            ref AbilityComponent ability, 
            ref UnitMoveComponent unitMove, 
            ref ChargeComponent chargeComponent, 
            ref FrameControlComponent frameControl,
            ref NativeQueue<AbilityCommand>.ParallelWriter commandQueue,
            NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap,
            NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap,
            EntityCommandBuffer.ParallelWriter ecb,
            float4 levelLayoutRect,
            float3 heroPos, float3 heroForward,
            float3 trans, quaternion rots)
        {
            var disc = math.distance(heroPos, trans);
            // This random source also takes the job index, unlike the other helpers here.
            var rnd = VectorKit.GetRandom(en, ebIdx, heroPos);


            var enemyTrans = new float4x4(new float3x3(rots), trans);

            ability.isOperating = true;
            ability.isActivating = false;
            unitMove.charging = true;
            unitMove.chargeSystem = true;
            unitMove.lockRotation = true;

            chargeComponent.chargePattern = UnitChargePattern.GroundSlampJump;
            chargeComponent.chargeBehaviour = UnitChargeBehaviour.StartCharge;
            // The delay scales additionalAbilityDuration by a random factor between 1 + w and 1 −
            // w; e.g. w 0.2 and 1 second give 0.8 to 1.2 seconds.
            chargeComponent.delay = ability.additionalAbilityDuration *
                                    rnd.NextFloat(1 + ability.abilityParameter.w, 1 - ability.abilityParameter.w);
            chargeComponent.chargeSourcePosition = trans;
            chargeComponent.additionalParameters.z = 1.0f;

            if (disc < ability.abilityParameter.y)
            {
                // In range the slam lands on the hero and unlocks rotation, using
                // abilityParameter.x as the damping value.
                chargeComponent.chargeDistance.x = disc;
                chargeComponent.chargeTarget = heroPos;
                unitMove.lockRotation = false;
                commandQueue.Enqueue(new AbilityCommand
                {
                    commandType = AbilityCommand.AbilityCommandID.SetRotationDamping,
                    entity = en,
                    value = ability.abilityParameter
                });
            }
            else
            {
                // The layout rect is read as xy = minimum corner and zw = size; e.g. (−10, −10,
                // 20, 20) gives bounds from (−10, −10) to (10, 10).
                var gridBound = new LevelLayoutBound
                {
                    min = levelLayoutRect.xy,
                    max = levelLayoutRect.xy + levelLayoutRect.zw,
                };

                // Out of range the landing point is y units ahead in the unit's local frame and is
                // pulled back inside the level bounds when outside them.
                var position = math.transform(enemyTrans, new float3(0, 0, ability.abilityParameter.y));
                if (!gridBound.Contains(position)) position = gridBound.Clamp(position);
                
                chargeComponent.chargeDistance.x = math.distance(position, trans);
                chargeComponent.chargeTarget = position;
            }

            // Speed comes from additionalParameters.x scaled by levelSpeedMod; in the randomized
            // case it is also scaled by the same 1 ± w factor and never drops below 1.
            var speed = chargeComponent.additionalParameters.x * unitMove.levelSpeedMod;
            if (chargeComponent.boolParameter && !chargeComponent.additionalParameters.Equals(float4.zero))
            {
                var speedScale = rnd.NextFloat(1 + ability.abilityParameter.w, 1 - ability.abilityParameter.w);
                speed = math.max(chargeComponent.additionalParameters.x * speedScale *
                                 unitMove.levelSpeedMod, 1.0f);
            }

            commandQueue.Enqueue(new AbilityCommand
            {
                commandType = AbilityCommand.AbilityCommandID.SetLinearSpeed,
                entity = en,
                value = new float4(speed, float3.zero),
            });



            // Check Spawn Indicator
            //--Spawn indicator--//
            // if collection without indicator, skip spawning
            if (ability.spawnID == AbilitySpawnID.Default)
                return;

            // The Default spawnID is rejected before this lookup, and an entry whose spawn info
            // has no indicator ends the method here.
            if (!(itemHashMap[(int) ability.spawnID].spawnInfo.hasIndicator))
                return;

            // indicatedSpawnPos is treated as an offset in the unit's local frame and converted to
            // world space for the indicator.
            var indicatorPosition = math.transform(enemyTrans, ability.indicatedSpawnPos);

            SpawnIndicators(ebIdx, en, itemHashMap, ref ability, ref frameControl, ecb, heroPos, indicatorPosition, rots, projectileHashMap);
        }

        /// <summary>
        /// Replaces the whole AbilityComponent with the collection's fixed ability or a randomly
        /// picked dynamic one, keeping the running timer, activation count and indicated position.
        /// </summary>
        internal static void SwitchAbilityComponent(Entity en, int randomSeed, ref AbilityComponent ability,
            ref UnitStatComponent us, ref AnimatorComponent animator, ref UnitMoveComponent uc, ref SeekTarget sk,
            NativeParallelHashMap<int, AbilityCollectionInfo> abilityCollectionHashMap,
            NativeParallelHashMap<int, BlobAssetReference<AbilityDynamicCollectionInfo>> abilityDynamicCollectionHashMap,
            float3 trans, quaternion rot)
        {
            if (!us.isAbilitySwitch) return;
            if (ability.isActivating || ability.isOperating) return; //activating or operating abilities cannot allow switching
            if (ability.isComboAttacking) return; //on going combo attack
            if (ability.hasEliteMovement) return; //has a buffed movement, during the movement, disable switching
            //including the movement behavior of the current ability
            if (uc.chargeSystem || uc.charging || uc.eliteMoveSystem || uc.isElite || uc.isStationary || uc.isErraticMovement || uc.isBoss || uc.lockRotation) return; 
            // If any guard above returns, isAbilitySwitch stays set, so the switch is tried again
            // on a later call.
            if (animator.currentState == ability.targetAnimStateID || animator.currentState == ability.additionalTargetAnimStateID) return; //same animation state

            var id = (int)us.abilityCollectionID; 
            // The flag is cleared only after every guard passes, so each request switches at most
            // once.
            us.isAbilitySwitch = false;
            // The collection's fixed ability is the fallback when no dynamic item wins its roll.
            var activeAbility = abilityCollectionHashMap[id].unitAbilityInfo;

            if (abilityCollectionHashMap[id].hasDynamicCollection)
            {
                if (abilityDynamicCollectionHashMap.ContainsKey(id))
                {
                    ref var abilityDynamicCollectionInfo = ref abilityDynamicCollectionHashMap[id].Value;

                    var rnd = VectorKit.GetRandom(en, randomSeed, trans);
                    
                    // Items are rolled in order, each with its own chance, and the first success
                    // wins; e.g. chances 0.3 and 0.5 give 30%, 35% and 35% for the fallback.
                    for (var i = 0; i < abilityDynamicCollectionInfo.count; i++)
                    {
                        var dynamicAbilityItem = abilityDynamicCollectionInfo.dynamicAbilityInfo[i];

                        if (rnd.NextFloat(0, 1) < dynamicAbilityItem.activeChance)
                        {
                            activeAbility = dynamicAbilityItem.ability;
                            break;
                        }
                    }
                }
            }

            // Carrying these over means a switch does not restart the cooldown, reset the
            // activation count or lose a stored indicator position.
            activeAbility.timer = ability.timer;
            activeAbility.activationCount = ability.activationCount;
            activeAbility.indicatedSpawnPos = ability.indicatedSpawnPos;
            ability = activeAbility;
        }
    }


}
