/*
 * Each frame, a parallel job over enemy units ages them and swaps units that have a stage-clean
 * prefab while the stage is clearing. It also destroys units that died or outlived their lifetime,
 * recording replacement prefabs, currency, meta currency and launch velocity through an
 * end-of-simulation command buffer. Prefab lookups come from three maps filled by the Add...Prefab
 * methods, and gold prefabs come from amount ranges built in OnCreate from the prop manifest. The
 * job writes one death record per dying unit and queues two extra-item requests per dying marked
 * unit into persistent lists. HandleJobComplete later passes the death records to experience,
 * spawn counting and kill counting, and spawns the extra items on the main thread. Nothing runs
 * until Resolve has supplied the shared services.
 */
using System;
using System.Linq;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Set up in two phases: OnCreate gets the prop provider from the root container and builds the
    /// native lookups, while Resolve pulls the session services from the shared container.
    /// </summary>
    public class UCCleanSystem : SystemBase, IDynamicResolveSystem
    {
        private IGameStateProvider _gameStateProvider;

        private IEntityPropProvider _entityPropProvider;

        private ICharacterActor _characterActor;

        private ISpawnerManager _spawnerManager;

        private ICharacterStatProvider _characterStatProvider;

        private IMarkedEnemyManager _markedEnemyManager;

        private GameConfig _gameConfig;

        /// <summary>
        /// Death replacement prefab per enemy ID. It is used when a unit dies without the turn-into
        /// animation, and a hit keeps the unit's normal gold and material drop.
        /// </summary>
        private NativeParallelHashMap<int, EntityInfo> _entityMap;

        /// <summary>
        /// Prefab that replaces a living unit while the stage is clearing; units swapped this way
        /// give no drops and no death record.
        /// </summary>
        private NativeParallelHashMap<int, EntityInfo> _stageCleanEntityMap;

        /// <summary>
        /// Prefab spawned when a dying unit turns into another unit; a hit here turns off the gold
        /// and material drop.
        /// </summary>
        private NativeParallelHashMap<int, EntityInfo> _entityTurnIntoOtherMap;

        private EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;

        private TaskMasterSystem _taskMasterSystem;

        /// <summary>
        /// Index 0 holds the MetaCurrency1 prefab and index 1 the MetaCurrency2 prefab; the job and
        /// SpawnCurrencyDropDirect read them by index.
        /// </summary>
        private NativeList<Entity> _metaEntityPrefabs;

        /// <summary>
        /// Filled in parallel by the job with one entry per dying unit, read by HandleJobComplete,
        /// and cleared at the start of the next update.
        /// </summary>
        private NativeList<EnemyDeathData> _deathCollector;

        /// <summary>
        /// Sorted, non-overlapping gold amount ranges, each paired with the prefab and target scale
        /// to use for a drop of that amount.
        /// </summary>
        private NativeList<EntitySelector> _currencyEntitySelectors;
        
        /// <summary>
        /// Marked-enemy rewards queued by the job and spawned on the main thread in
        /// HandleJobComplete, which also empties it.
        /// </summary>
        private NativeList<ExtraItem> _extraItemBuffer;
        
        /// <summary>
        /// OnUpdate returns at once while this is false, so the job never reads services before
        /// they are resolved.
        /// </summary>
        private bool _resolved = false;

        /// <summary>
        /// Stops updates until Resolve is called again; the references already resolved are kept.
        /// </summary>
        public void UnResolve()
        {
            _resolved = false;
        }

        /// <summary>
        /// Must run before OnUpdate does any work; it also caches the game config, whose drop
        /// counts and force values are read every frame.
        /// </summary>
        public void Resolve()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _spawnerManager = CoreLifetimeScope.SharedContainer.Resolve<ISpawnerManager>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _markedEnemyManager = CoreLifetimeScope.SharedContainer.Resolve<IMarkedEnemyManager>();
            _gameConfig = _gameStateProvider.GameConfig;
            _resolved = true;
        }

        protected override void OnCreate()
        {
            _entityPropProvider = CoreLifetimeScope.RootContainer.Resolve<IEntityPropProvider>();
            _entityPropProvider.Initialize();
            // The command buffer system plays back the job's structural changes at the end of
            // simulation; TaskMasterSystem receives the job handle together with the completion
            // callback.
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            // The maps start with zero capacity and grow as the Add...Prefab methods insert
            // entries.
            _entityMap = new NativeParallelHashMap<int, EntityInfo>(0, Allocator.Persistent);
            _stageCleanEntityMap = new NativeParallelHashMap<int, EntityInfo>(0, Allocator.Persistent);
            _entityTurnIntoOtherMap = new NativeParallelHashMap<int, EntityInfo>(0, Allocator.Persistent);
            _metaEntityPrefabs = new NativeList<Entity>(5, Allocator.Persistent);
            // Order matters: index 0 feeds every MetaCurrency1 drop and index 1 feeds the
            // marked-enemy MetaCurrency2 item.
            _metaEntityPrefabs.Add(_entityPropProvider.GetConvertedEntityProp(EntityPropID.MetaCurrency1));
            _metaEntityPrefabs.Add(_entityPropProvider.GetConvertedEntityProp(EntityPropID.MetaCurrency2));
            // These are only initial capacities; OnUpdate enlarges both lists to fit the current
            // unit count before the job appends with AddNoResize.
            _deathCollector = new NativeList<EnemyDeathData>(256, Allocator.Persistent);
            _extraItemBuffer = new NativeList<ExtraItem>(256, Allocator.Persistent);
            
            var entityPropManifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            _currencyEntitySelectors = new NativeList<EntitySelector>(8, Allocator.Persistent);
            // Sorting by min lets each range end one below the next entry's min. Example: mins 1,
            // 10 and 50 give ranges 1–9, 10–49 and 50–int.MaxValue.
            var currencyProps = entityPropManifest.currenciesProps.OrderBy(x => x.min).ToList();
            // Fewer than two entries only logs an error; the loop still builds whatever ranges
            // exist.
            if (currencyProps.Count < 2)
            {
                Debug.LogError("CurrentMapping not configured");
            }
            for (var i = 0; i < currencyProps.Count; i++)
            {
                // The GameObject prefab is used only for its local x scale, stored as the drop's
                // target scale; the spawned entity comes from the converted prop.
                var goldPrefab = entityPropManifest.GetPrefab(currencyProps[i].propID);
                // A missing prefab logs and leaves OnCreate, so no range is added for this entry
                // or any later one.
                if (goldPrefab == null)
                {
                    Debug.LogError("Prefab not configured for " + currencyProps[i].propID);
                    return;
                }

                EntitySelector entitySelector;
                // The last and largest range is open ended, so any amount at or above its min
                // finds a prefab.
                if (i == currencyProps.Count - 1)
                {
                    entitySelector = new EntitySelector()
                    {
                        min = currencyProps[i].min,
                        max = int.MaxValue,
                        propID = currencyProps[i].propID,
                        entity = _entityPropProvider.GetConvertedEntityProp(currencyProps[i].propID),
                        scale = goldPrefab.transform.localScale.x
                    };
                    _currencyEntitySelectors.Add(entitySelector);
                }
                else
                {
                    entitySelector = new EntitySelector()
                    {
                        min = currencyProps[i].min,
                        max = currencyProps[i + 1].min - 1,
                        propID = currencyProps[i].propID,
                        entity = _entityPropProvider.GetConvertedEntityProp(currencyProps[i].propID),
                        scale = goldPrefab.transform.localScale.x
                    };
                    _currencyEntitySelectors.Add(entitySelector);
                }
            }
        }

        /// <summary>
        /// Frees the persistent native containers that OnCreate allocated and this system owns.
        /// </summary>
        protected override void OnDestroy()
        {
            _entityMap.Dispose();
            _entityTurnIntoOtherMap.Dispose();
            _stageCleanEntityMap.Dispose();
            _currencyEntitySelectors.Dispose();
            _metaEntityPrefabs.Dispose();
            _deathCollector.Dispose();
            _extraItemBuffer.Dispose();
        }

        /// <summary>
        /// Registers or overwrites the death replacement prefab for an enemy ID; hasVariantScale
        /// decides whether a unit's variantScale is copied onto the replacement as NonUniformScale.
        /// </summary>
        public void AddDeathPrefab(EnemyID enemyID, Entity entityPrefab, bool hasVariantScale)
        {
            _entityMap[(int)enemyID] = new EntityInfo()
            {
                entity = entityPrefab,
                hasNonUniformScale = hasVariantScale
            };
        }

        /// <summary>
        /// Registers or overwrites the stage-clear replacement; these replacements never receive
        /// the unit's variant scale.
        /// </summary>
        public void AddStageCleanPrefab(EnemyID enemyID, Entity entityPrefab)
        {
            _stageCleanEntityMap[(int)enemyID] = new EntityInfo()
            {
                entity = entityPrefab,
                hasNonUniformScale = false
            };
        }

        /// <summary>
        /// Registers or overwrites the turn-into prefab; a dying unit found here spawns it and
        /// skips its gold and material drop.
        /// </summary>
        public void AddTurnIntoPrefab(EnemyID enemyID, Entity entityPrefab)
        {
            _entityTurnIntoOtherMap[(int)enemyID] = new EntityInfo()
            {
                entity = entityPrefab,
                hasNonUniformScale = false
            };
        }

        /// <summary>
        /// Per frame: size and clear the collectors, schedule the parallel job, then hand its
        /// handle to the command buffer system and TaskMasterSystem so that playback and
        /// HandleJobComplete follow the job.
        /// </summary>
        protected override void OnUpdate()
        {
            if (!_resolved)
            {
                return;
            }

            var dt = Time.DeltaTime;
            // With zero delta time, units do not age, no lifetime expires and no commands are
            // recorded this frame.
            if (dt == 0)
            {
                return;
            }

            // The parallel writer lets each thread record commands keyed by entityInQueryIndex,
            // which fixes their playback order.
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();
            // Entities.ForEach lambdas cannot capture system fields, so every container and
            // setting the job reads is first copied to a local.
            var entityMap = _entityMap;
            var entityTurnMap = _entityTurnIntoOtherMap;
            var stageCleanEntityMap = _stageCleanEntityMap;
            var currencyEntitySelectors = _currencyEntitySelectors;
            var forceMod = _gameConfig.ucCleanSystem_ForceMod;
            var metaList = _metaEntityPrefabs;
            var scaleMetaCurrencyEliteDrop = _gameConfig.scaleMetaCurrencyEliteDrop;
            var numberMetaCurrencyFinalBossDrop = _gameConfig.numberMetaCurrencyFinalBossDrop;
            var numberMetaCurrencyNormalBossDrop = _gameConfig.numberMetaCurrencyNormalBossDrop;
            var numberGoldOnKillMarkedEnemy = _characterStatProvider.NumberGoldOnKillMarkedEnemy;
            var goldGainOnKillMarkedEnemyAmount = _characterStatProvider.GoldGainOnKillMarkedEnemyAmount;
            var increaseMeleePowerValue = _characterStatProvider.IncreaseMeleePowerValue;
            
            // Every unit the job visits has UnitMoveComponent, so this count bounds the job's
            // appends at one death record and two extra items per unit. Example: 300 units raise
            // the death list to 512 and the extra list to 1024 when they are below that.
            var meleeEntitiesCount = GetEntityQuery(typeof(UnitMoveComponent)).CalculateEntityCount();
            if (_deathCollector.Capacity < meleeEntitiesCount)
            {
                _deathCollector.Capacity = Mathf.NextPowerOfTwo(meleeEntitiesCount);
            }
            if (_extraItemBuffer.Capacity < meleeEntitiesCount * 2)
            {
                _extraItemBuffer.Capacity = Mathf.NextPowerOfTwo(meleeEntitiesCount * 2);
            }
            // Only the death list is cleared here; the extra-item list is emptied in
            // HandleJobComplete after its items spawn.
            _deathCollector.Clear();
            var deathCollectorParallel = _deathCollector.AsParallelWriter();
            var extraItemBuffer = _extraItemBuffer.AsParallelWriter();
            
            // Read once on the main thread, so the job sees the same value for every unit this
            // frame.
            var isStageClearing =  _gameStateProvider.IsStageClearing; 
            Entities
                .WithName("CleanUnits")
                .WithAll<UnitStatComponent, UnitMoveComponent, Translation, Rotation, SeekTarget, AbilityComponent>() //unit
                .WithReadOnly(entityMap)
                .WithReadOnly(entityTurnMap)
                .WithReadOnly(stageCleanEntityMap)
                .WithReadOnly(currencyEntitySelectors)
                .WithReadOnly(metaList)
                .ForEach(
                    (Entity en, int entityInQueryIndex,ref UnitStatComponent usc, ref UnitMoveComponent uc, ref Translation trans, ref Rotation rot, ref SeekTarget seekTarget, ref AbilityComponent ability) =>
                    {
                        // Age grows by the frame delta for every unit, including those about to be
                        // swapped or destroyed, and drives the lifetime check below.
                        uc.age += dt;
                      
                        // Stage clearing swaps each living unit whose enemy ID has a stage-clean
                        // prefab; units already marked dead fall through to the normal death
                        // handling.
                        if (isStageClearing &&
                            stageCleanEntityMap.ContainsKey((int)uc.enemyID) &&
                            !uc.die)
                        {
                            ecb.DestroyEntity(entityInQueryIndex, en);
                            var entityInfo = stageCleanEntityMap[(int)uc.enemyID];
                            // The replacement takes the unit's position and rotation, and
                            // LocalToWorld is written directly so that its matrix matches this
                            // pose instead of the prefab's.
                            var newEnt = ecb.Instantiate(entityInQueryIndex, entityInfo.entity);
                            ecb.SetComponent(entityInQueryIndex, newEnt, new Translation { Value = trans.Value });
                            ecb.SetComponent(entityInQueryIndex, newEnt, new Rotation { Value = rot.Value });
                            // Variant scale is copied only when it is above 0.1 and the prefab was
                            // registered as supporting non-uniform scale.
                            if (usc.variantScale > 0.1f && entityInfo.hasNonUniformScale)
                            {
                                ecb.SetComponent(entityInQueryIndex, newEnt, new NonUniformScale { Value = usc.variantScale });
                            }
                            ecb.SetComponent(entityInQueryIndex, newEnt, new LocalToWorld { Value = new float4x4(new float3x3(rot.Value), trans.Value) });
                           
                            // Returning here skips the death branch, so a swapped unit yields no
                            // drops and no death record.
                            return;
                        }
                        
                        bool keepAliveTurningIntoOtherUnit = false;
                        
                        // Bosses never expire by lifetime. Other units with a lifetime die once
                        // age reaches it; a lifetime of 5 expires on the first frame age is at
                        // least 5.
                        if (!usc.isBoss && uc.hasLifetime && uc.age >= uc.lifetime)
                        {
                            uc.die = true;
                        }

                        // keepAlive stops destruction even when die is set, so the unit stays in
                        // the query and is checked again next frame.
                        if (uc.die && !keepAliveTurningIntoOtherUnit && !uc.keepAlive)
                        {
                            ecb.DestroyEntity(entityInQueryIndex, en);
                            EntityInfo valueEntity = new EntityInfo() { entity = Entity.Null, hasNonUniformScale = false };
                            bool spawnCurrDrop = true;
                            bool challengerDrop = false;
                            // A death prefab wins unless the unit uses the turn-into animation.
                            // Otherwise a registered turn-into prefab is spawned and the normal
                            // gold and material drop is turned off. With neither, no replacement
                            // is spawned.
                            if (!ability.useAnimTurnIntoOtherUnit && entityMap.ContainsKey((int)uc.enemyID))
                            {
                                valueEntity = entityMap[(int)uc.enemyID];
                                challengerDrop = true;
                            }
                            else if(entityTurnMap.ContainsKey((int)uc.enemyID))
                            {
                                valueEntity = entityTurnMap[(int)uc.enemyID];
                                challengerDrop = true;
                                spawnCurrDrop = false;
                            }
                            // challengerDrop only means a replacement prefab was found; it gets
                            // the unit's pose and, when allowed, its variant scale.
                            if (challengerDrop)
                            {
                                var newEnt = ecb.Instantiate(entityInQueryIndex, valueEntity.entity);
                                ecb.SetComponent(entityInQueryIndex, newEnt, new Translation { Value = trans.Value });
                                ecb.SetComponent(entityInQueryIndex, newEnt, new Rotation { Value = rot.Value });
                                if (usc.variantScale > 0.1f && valueEntity.hasNonUniformScale)
                                {
                                    ecb.SetComponent(entityInQueryIndex, newEnt, new NonUniformScale { Value = usc.variantScale });
                                }
                                ecb.SetComponent(entityInQueryIndex, newEnt, new LocalToWorld { Value = new float4x4(new float3x3(rot.Value), trans.Value) });
                            }
                            // One generator built from the entity and its position supplies both
                            // the elite roll and the gold drop rotation.
                            var random = VectorKit.GetRandom(en, trans.Value); 
                            // Elites skip the regular gold and material drop and give one
                            // MetaCurrency1 item with probability scaleMetaCurrencyEliteDrop. With
                            // 0.25, the item spawns when NextFloat, which lies in [0, 1), is at or
                            // below 0.25.
                            if (uc.isElite)
                            {
                                spawnCurrDrop = false;
                                var randomScale = random.NextFloat();
                                var metaItem = new EntitySelector()
                                {
                                    entity = metaList[0],
                                    scale = 0.75f
                                };
                                if (randomScale <= scaleMetaCurrencyEliteDrop)
                                {
                                    SpawnCurrencyDrop(en, entityInQueryIndex, ref ecb, ref uc, ref trans, metaItem,
                                        new AttractorComponent()
                                        {
                                            attractorType = AttractorType.MetaCurrency1,
                                            appearAnimationType = StreamAnimationType.Emerge,
                                            origin = trans.Value,
                                            rotation = quaternion.identity,
                                            streamId = -1,
                                            animationParams = float3.zero,
                                            attractDistance = 1.5f,
                                            speed = 5,
                                            bonus = 1f,
                                            targetScale = metaItem.scale
                                        }, forceMod, 1);
                                }
                            }
                            
                            // Bosses also skip the regular drop and instead spill a random count
                            // of MetaCurrency1 items. The range comes from the config pair for the
                            // final boss or the pair for other bosses.
                            if (uc.isBoss)
                            {
                                spawnCurrDrop = false;
                                var numberMetaEliteDrop = 0;

                                if (uc.enemyID == EnemyID.Boss_10001) // nếu là final boss
                                {
                                    numberMetaEliteDrop = GetRandomNumberMetaCurrencyDrop(en, ref trans, numberMetaCurrencyFinalBossDrop.x, numberMetaCurrencyFinalBossDrop.y);
                                }
                                else
                                {
                                    numberMetaEliteDrop = GetRandomNumberMetaCurrencyDrop(en, ref trans, numberMetaCurrencyNormalBossDrop.x, numberMetaCurrencyNormalBossDrop.y);
                                }
                                
                                if (numberMetaEliteDrop > 0)
                                {
                                    var metaItem = new EntitySelector()
                                    {
                                        entity = metaList[0],
                                        scale = 0.75f
                                    };
                                    var atractorComponent = new AttractorComponent()
                                    {
                                        attractorType = AttractorType.MetaCurrency1,
                                        appearAnimationType = StreamAnimationType.Emerge,
                                        origin = trans.Value,
                                        rotation = quaternion.identity,
                                        streamId = -1,
                                        animationParams = float3.zero,
                                        attractDistance = 1.5f,
                                        speed = 5,
                                        bonus = 1f,
                                        targetScale = metaItem.scale
                                    };

                                    // Each item gets offsetY i + 2, so the items stack at heights
                                    // 0.30, 0.45, 0.60 and so on above the unit, 0.15 apart.
                                    for (int i = 0; i < numberMetaEliteDrop; i++)
                                    {
                                        SpawnCurrencyDrop(en, entityInQueryIndex, ref ecb, ref uc, ref trans, metaItem,
                                            atractorComponent, forceMod,  i + 2);
                                    }
                                }
                            }

                            var rots = quaternion.Euler(random.NextFloat3());
                            // Marked rewards are queued here and spawned later on the main thread
                            // by HandleJobComplete: numberGoldOnKillMarkedEnemy gold items, and
                            // one MetaCurrency2 item carrying the melee power value.
                            if (uc.isMarked)
                            {
                                // The gold prefab is picked by the per-kill gold amount, not by
                                // the unit's own gold.
                                var goldItem = FindMatchingSelector(currencyEntitySelectors, goldGainOnKillMarkedEnemyAmount);
                                extraItemBuffer.AddNoResize( new ExtraItem
                                {
                                    attractorType = AttractorType.Gold,
                                    entitySelector = goldItem,
                                    numberItem = numberGoldOnKillMarkedEnemy,
                                    amount = goldGainOnKillMarkedEnemyAmount,
                                    trans = trans.Value,
                                    rots = rots,
                                    knockBackDirection = uc.knockbackDirection,
                                    forceMod = forceMod
                                });

                                var healthPotionItem = new EntitySelector()
                                {
                                    entity = metaList[1]
                                };
                                extraItemBuffer.AddNoResize(new ExtraItem
                                {
                                    attractorType = AttractorType.PotionIncreaseMeleePower,
                                    entitySelector = healthPotionItem,
                                    numberItem = 1,
                                    amount = increaseMeleePowerValue,
                                    trans = trans.Value,
                                    rots = rots,
                                    knockBackDirection = uc.knockbackDirection,
                                    forceMod = forceMod
                                });
                            }

                            // Regular gold drop: one item whose prefab is chosen by the unit's
                            // gold value, placed 1.5 above the unit and carrying the full amount
                            // as its bonus.
                            if (spawnCurrDrop && usc.gold > 0)
                            {
                                var goldItem = FindMatchingSelector(currencyEntitySelectors, usc.gold);
                                var currDrop = ecb.Instantiate(entityInQueryIndex, goldItem.entity);
                                ecb.SetComponent(entityInQueryIndex, currDrop, new Translation { Value = trans.Value + new float3(0, 1.5f, 0) });
                                ecb.SetComponent(entityInQueryIndex, currDrop, new Rotation { Value = rots });
                                ecb.SetComponent(entityInQueryIndex, currDrop, new AttractorComponent()
                                {
                                    attractorType = AttractorType.Gold,
                                    appearAnimationType = StreamAnimationType.Emerge,
                                    origin = trans.Value,
                                    rotation = quaternion.identity,
                                    streamId = -1,
                                    animationParams = float3.zero,
                                    attractDistance = 1.5f,
                                    speed = 5,
                                    bonus = usc.gold,
                                    targetScale = goldItem.scale
                                });
                                ecb.SetComponent(entityInQueryIndex, currDrop, new LocalToWorld { Value = float4x4.TRS(trans.Value + new float3(0, 1.5f, 0), rots, 1) });
                                // Knockback becomes the drop's launch velocity, and a zero vector
                                // leaves the prefab's velocity unchanged. Example: knockback (1,
                                // 0, 0) with forceMod 3 gives linear velocity (3, 0, 0).
                                var force = uc.knockbackDirection;
                                if (math.length(force) > float.Epsilon)
                                {
                                    ecb.SetComponent(entityInQueryIndex, currDrop, new PhysicsVelocity()
                                    {
                                        Linear = force * forceMod
                                    });
                                }
                            }
                            // Any positive material value yields exactly one MetaCurrency1 item,
                            // whatever the amount.
                            if (spawnCurrDrop && usc.material > 0)
                            {
                                var metaItem = new EntitySelector()
                                {
                                    entity = metaList[0],
                                    scale = 0.75f
                                };
                                SpawnCurrencyDrop(en, entityInQueryIndex, ref ecb, ref uc, ref trans, metaItem,
                                    new AttractorComponent()
                                    {
                                        attractorType = AttractorType.MetaCurrency1,
                                        appearAnimationType = StreamAnimationType.Emerge,
                                        origin = trans.Value,
                                        rotation = quaternion.identity,
                                        streamId = -1,
                                        animationParams = float3.zero,
                                        attractDistance = 1.5f,
                                        speed = 5,
                                        bonus = 1f,
                                        targetScale = metaItem.scale
                                    }, forceMod, 1);
                            }

                            // Each record carries the ID, position, experience and elite flag that
                            // the batch consumers in HandleJobComplete read.
                            deathCollectorParallel.AddNoResize(new EnemyDeathData
                            {
                                enemyID = usc.enemyID,
                                location = trans.Value,
                                exp = usc.experience,
                                isElite = uc.isElite
                            });
                        }
                    }).ScheduleParallel();

            // Command buffer playback has to wait for this job, which records into it.
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
            // HandleJobComplete reads the lists this job fills, so it is tied to the same handle.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        /// <summary>
        /// Main-thread version of the MetaCurrency1 drop. It uses EntityManager directly, so the
        /// item exists at once instead of at command buffer playback, and it sets no velocity.
        /// </summary>
        public void SpawnCurrencyDropDirect(float3 position, float offsetY = 1f)
        {
            var metaItem = new EntitySelector()
            {
                entity = _metaEntityPrefabs[0],
                scale = 0.75f
            };
            var entityManager = EntityManager;
            var atractorComponent = new AttractorComponent()
            {
                attractorType = AttractorType.MetaCurrency1,
                appearAnimationType = StreamAnimationType.Emerge,
                origin = position,
                rotation = quaternion.identity,
                streamId = -1,
                animationParams = float3.zero,
                attractDistance = 1.5f,
                speed = 5,
                bonus = 1f,
                targetScale = metaItem.scale
            };
            var currDrop = entityManager.Instantiate(metaItem.entity);
            // The generator comes from the new entity and the position and gives the drop a random
            // rotation.
            var random = VectorKit.GetRandom(currDrop, position);
            var rots = quaternion.Euler(random.NextFloat3());
            // Translation is raised by 0.15 times offsetY, for example 0.15 for the default of 1.
            entityManager.SetComponentData(currDrop,
                new Translation { Value = position + new float3(0, 0.15f * offsetY, 0) });
            entityManager.SetComponentData(currDrop, new Rotation { Value = rots });

            entityManager.SetComponentData(currDrop, atractorComponent);
            entityManager.SetComponentData(currDrop,
                new LocalToWorld { Value = float4x4.TRS(position + new float3(0, 1.5f, 0), rots, 1) });
        }

        /// <summary>
        /// Records one drop through the command buffer at the unit's position. The drop gets a
        /// random rotation, a height of 0.15 × offsetY, the given attractor settings, and a launch
        /// velocity of knockback × forceMod when knockback is non-zero.
        /// </summary>
        private static void SpawnCurrencyDrop(Entity en, int entityInQueryIndex, ref EntityCommandBuffer.ParallelWriter ecb, 
            ref UnitMoveComponent uc, ref Translation trans, EntitySelector entitySelector, AttractorComponent attractorComponent, float forceMod, float offsetY = 1f)
        {
            var currDrop = ecb.Instantiate(entityInQueryIndex, entitySelector.entity);
            var random = VectorKit.GetRandom(currDrop, trans.Value);
            var rots = quaternion.Euler(random.NextFloat3());
            ecb.SetComponent(entityInQueryIndex, currDrop, new Translation { Value = trans.Value + new float3(0, 0.15f * offsetY, 0) });
            ecb.SetComponent(entityInQueryIndex, currDrop, new Rotation { Value = rots });

            ecb.SetComponent(entityInQueryIndex, currDrop, attractorComponent);
            ecb.SetComponent(entityInQueryIndex, currDrop, new LocalToWorld { Value = float4x4.TRS(trans.Value + new float3(0, 1.5f, 0), rots, 1) });
            var force = uc.knockbackDirection;
            if (math.length(force) > float.Epsilon)
            {
                ecb.SetComponent(entityInQueryIndex, currDrop, new PhysicsVelocity()
                {
                    Linear = force * forceMod
                });
            }
        }
        
        /// <summary>
        /// Spawns numberItem copies of one queued item on the main thread. Gold copies get a fresh
        /// attractor carrying the amount and are scattered from 1.5 above the death point by
        /// NextFloat3, whose components lie in [0, 1). Other copies keep the prefab's attractor,
        /// switch to emerge-and-attract and bouncing animations with the amount as bonus, use the
        /// prefab's target scale and sit exactly at the death point. A prefab without an attractor
        /// keeps the offset position and the selector's scale.
        /// </summary>
        private void SpawnExtraItem(AttractorType attractorType, EntitySelector entitySelector, int numberItem, float amount, float3 trans, quaternion rotVal, float3 knockBackDirection, float forceMod)
        {
            // One generator serves the whole call, so copies from the same request get different
            // offsets.
            var random = VectorKit.GetRandom(entitySelector.entity, trans);
            var entityManager = EntityManager;
            for (var i = 0; i < numberItem; i++)
            {
                var currDrop = entityManager.Instantiate(entitySelector.entity);
                var pos = trans + new float3(0, 1.5f, 0) + random.NextFloat3();
                var scale = entitySelector.scale;
                if (attractorType == AttractorType.Gold)
                {
                    entityManager.SetComponentData(currDrop, new AttractorComponent()
                    {
                        attractorType = attractorType,
                        appearAnimationType = StreamAnimationType.Emerge,
                        origin = trans,
                        rotation = quaternion.identity,
                        streamId = -1,
                        animationParams = float3.zero,
                        attractDistance = 1.5f,
                        speed = 5,
                        bonus = amount,
                        targetScale = entitySelector.scale
                    });
                }
                else
                {
                    if (entityManager.HasComponent<AttractorComponent>(currDrop))
                    {
                        var attractorComponent = entityManager.GetComponentData<AttractorComponent>(currDrop);
                        attractorComponent.attractorType = attractorType;
                        attractorComponent.appearAnimationType = StreamAnimationType.EmergeAndAttract;
                        attractorComponent.idleAnimationType = StreamAnimationType.BouncingAttractor;
                        attractorComponent.streamId = -1;
                        attractorComponent.animationParams = float3.zero;
                        attractorComponent.speed = 5;
                        attractorComponent.bonus = amount;
                        entityManager.SetComponentData(currDrop, attractorComponent);
                        scale = attractorComponent.targetScale;
                        pos = trans;
                    }
                }

                entityManager.SetComponentData(currDrop,
                    new Translation { Value = pos });
                entityManager.SetComponentData(currDrop, new Rotation { Value = rotVal });

                // LocalToWorld is built from the same position, rotation and uniform scale chosen
                // above.
                entityManager.SetComponentData(currDrop,
                    new LocalToWorld { Value = float4x4.TRS(pos, rotVal, new float3(scale)) });
            }
        }

        /// <summary>
        /// Tied to the job's handle. The death batch goes to experience, spawn counting and kill
        /// count only when something died; queued extra items are then spawned and the queue
        /// emptied, so no item spawns twice.
        /// </summary>
        private void HandleJobComplete()
        {
            if (_deathCollector.Length > 0)
            {
                _characterActor.AddExperienceBatch(_deathCollector);
                _spawnerManager.UpdateCounting(_deathCollector);
                _gameStateProvider.IncreaseKillCount(_deathCollector.Length);
            }

            if (_extraItemBuffer.Length > 0)
            {
                foreach (var component in _extraItemBuffer)
                {
                    SpawnExtraItem(component.attractorType, component.entitySelector,  component.numberItem,component.amount, component.trans, component.rots, component.knockBackDirection, component.forceMod);
                }
                _extraItemBuffer.Clear();
            }
        }

        /// <summary>
        /// Linear search over the sorted ranges that returns the first one containing goldVal, so
        /// 25 matches 10–49. An amount below the lowest min, or an empty range list, yields a
        /// selector whose entity is Entity.Null.
        /// </summary>
        private static EntitySelector FindMatchingSelector(NativeList<EntitySelector> currencyEntitySelectors,
            int goldVal)
        {
            for (var j = 0; j < currencyEntitySelectors.Length; j++)
            {
                if (goldVal >= currencyEntitySelectors[j].min
                    && goldVal <= currencyEntitySelectors[j].max)
                {
                    return currencyEntitySelectors[j];
                }
            }

            return new EntitySelector()
            {
                entity = Entity.Null
            };
        }

        /// <summary>
        /// NextInt excludes its upper bound, so max + 1 makes the range inclusive: min 2 and max 4
        /// give 2, 3 or 4.
        /// </summary>
        private static int GetRandomNumberMetaCurrencyDrop(Entity en, ref Translation trans, int min, int max)
        {
            var random = VectorKit.GetRandom(en, trans.Value);
            return random.NextInt(min, max + 1);
        }
    }
}
