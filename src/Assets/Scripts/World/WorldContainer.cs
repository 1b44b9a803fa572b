/*
 * Sets up and tears down the default ECS world for a game session, and converts each enemy prefab
 * in the manifest into entity templates. InitWorld first creates the world, adding a physics step
 * singleton and calling DisableSystems, and then LoadEnemyAsset converts each prefab into a base
 * entity plus optional death, turn-into-other-side and stage-clean variants, which it registers
 * with UCCleanSystem. EnableSystems and DisableSystems set a flag and call Resolve or UnResolve on
 * simulation systems that implement IDynamicResolveSystem. QueueCleanEntities defers mass entity
 * destruction to an end-of-simulation callback. Dispose destroys every entity, disposes all worlds
 * and the blob asset store, and destroys the materials cloned for death variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class WorldContainer
    {
        /// <summary>
        /// Filled by LoadEnemyAsset and keyed by enemyID; if the manifest lists an ID twice, the
        /// later entry overwrites the earlier one.
        /// </summary>
        public Dictionary<EnemyID, EnemyData> enemiesDataDict = new Dictionary<EnemyID, EnemyData>();
        /// <summary>
        /// Holds the base converted entity for each enemy ID; a repeated ID replaces the stored
        /// entity, but the earlier entity is not destroyed.
        /// </summary>
        public Dictionary<EnemyID, Entity> enemiesEntityDict = new Dictionary<EnemyID, Entity>();
        /// <summary>
        /// Created in LoadEnemyAsset and disposed in Dispose, but only while the world is marked
        /// initialized.
        /// </summary>
        private BlobAssetStore _blobAssetStore;

        //event
        public Action eventEcsWorldCreated;

        //live cycle references
        private bool _ecsWorldInitialized = false;

        //injected dependencies
        private GameConfig _gameConfig;
        private EnemyManifest enemyManifest;
        private AssetService _assetService;
        /// <summary>
        /// Holds materials cloned for death variants, so that Dispose can destroy them and clear
        /// the list.
        /// </summary>
        private List<UnityEngine.Material> _materials = new List<UnityEngine.Material>();

        public bool IsECSWorldInitialized
        {
            get { return _ecsWorldInitialized; }
        }

        /// <summary>
        /// Reports which of EnableSystems or DisableSystems ran last, and is false before either
        /// runs.
        /// </summary>
        public bool EnableSystem
        {
            get { return _enableSystem; }
        }

        private bool _enableSystem;

        /// <summary>
        /// Only stores dependencies. Nothing touches ECS until InitWorld runs.
        /// </summary>
        public WorldContainer(GameConfig gameConfig, EnemyManifest enemyManifest, AssetService assetService)
        {
            _assetService = assetService;
            _gameConfig = gameConfig;
            this.enemyManifest = enemyManifest;
        }

        /// <summary>
        /// Order matters: LoadEnemyAsset reads DefaultGameObjectInjectionWorld and UCCleanSystem,
        /// and these exist only after CreateECSWorld.
        /// </summary>
        public void InitWorld()
        {
            CreateECSWorld();
            LoadEnemyAsset();

            Debug.Log("WorldContainer Initialized");
        }

        /// <summary>
        /// Needs the default world to exist already. The loop visits only the entries listed
        /// directly in the simulation group, not the children of any nested groups.
        /// </summary>
        public void EnableSystems()
        {
            var simulationGroup = World.DefaultGameObjectInjectionWorld
                .GetExistingSystem<SimulationSystemGroup>();
            _enableSystem = true;

            // Iterate through the systems in the group
            foreach (var system in simulationGroup.Systems)
            {
                if (system is IDynamicResolveSystem systemWithInit)
                {
                    systemWithInit.Resolve();
                }
            }
        }
        
        /// <summary>
        /// Mirrors EnableSystems, calling UnResolve instead of Resolve. CreateECSWorld calls it
        /// before reporting the world as created.
        /// </summary>
        public void DisableSystems()
        {
            var simulationGroup = World.DefaultGameObjectInjectionWorld
                .GetExistingSystem<SimulationSystemGroup>();
            _enableSystem = false;

            // Iterate through the systems in the group
            foreach (var system in simulationGroup.Systems)
            {
                if (system is IDynamicResolveSystem systemWithInit)
                {
                    systemWithInit.UnResolve();
                }
            }
        }

         /// <summary>
         /// Does not destroy anything now. CleanEntities runs whenever EndSimTaskSystem invokes its
         /// update callbacks.
         /// </summary>
         public  void QueueCleanEntities()
         {
            var endSimTaskSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<EndSimTaskSystem>();
            endSimTaskSystem.AddUpdateCallback(CleanEntities);
         }

        /// <summary>
        /// For every simulation system except CastingSystem and the listed types, destroys all
        /// entities matched by any of its queries, then clears the managed entities held by the
        /// resolved IEntityPropProvider. An entity matched by several systems is destroyed by the
        /// first query that finds it, and later queries no longer return it.
        /// </summary>
        private void CleanEntities()
        {
            var ecsWorld = World.DefaultGameObjectInjectionWorld;
            var em = ecsWorld.EntityManager;

            // Entries are compared against each system's runtime type with an exact match, so
            // subclasses of these types are not skipped.
            var systemsToIgnore = new Type[]
                {
                    //Attraction
                    typeof(AttractorSystem),
                    //Projectile
                    typeof(EnemyProjectileComponent),
                    typeof(ProjectileSystem),
                    //Enemies
                    typeof(EnemyCleanControlSystem),
                    typeof(UCCleanSystem),
                    typeof(EnemyDeathCleanSystem),
                }
                .ToList();

            foreach (var system in World.DefaultGameObjectInjectionWorld
                         .GetExistingSystem<SimulationSystemGroup>()
                         .Systems)
            {
                if (system is CastingSystem)
                    continue;

                if (systemsToIgnore.Contains(system.GetType()))
                    continue;

                foreach (var q in system.EntityQueries)
                {
                    var entities = q.ToEntityArray(Unity.Collections.Allocator.Temp);
                    // Skipping empty arrays avoids a destroy call and a log line for queries with
                    // no matches.
                    if (entities.Length > 0)
                    {
                        Debug.Log("Clean system " + system + " of entities " + entities.Length);
                        em.DestroyEntity(entities);
                    }
                }
            }
            CoreLifetimeScope.RootContainer.Resolve<IEntityPropProvider>().ClearManagedEntities();
        }

        private void CreateECSWorld()
        {
            // The false argument requests a non-editor world; this call also sets
            // DefaultGameObjectInjectionWorld, which the rest of the class reads.
            DefaultWorldInitialization.Initialize("GAME_WORLD", false);
            World world = World.DefaultGameObjectInjectionWorld;

            // Each listed type is removed from the simulation group's update list before its
            // system is destroyed, so the group never updates a destroyed system.
            Type[] systemsToRemove = new Type[0];

            {
                var simGroup = world.GetOrCreateSystem<SimulationSystemGroup>();
                foreach (var t in systemsToRemove)
                {
                    var syst = world.GetExistingSystem(t);
                    if (syst != null)
                    {
                        simGroup.RemoveSystemFromUpdateList(syst);
                        world.DestroySystem(syst);
                    }
                }
            }

            {
                // SetSingleton needs exactly one entity carrying PhysicsStep, so that entity is
                // created first. Gravity here works out to (0, -9.81, 0).
                world.EntityManager.CreateEntity(typeof(PhysicsStep));
                var physicsSystem = world.GetExistingSystem(typeof(Unity.Physics.Systems.StepPhysicsWorld));
                if (physicsSystem != null)
                {
                    physicsSystem.SetSingleton(new PhysicsStep()
                    {
                        SimulationType = SimulationType.UnityPhysics,
                        Gravity = -9.81f * math.up(),
                        SolverIterationCount = _gameConfig.physic_SolverIterationCount,
                        SolverStabilizationHeuristicSettings = Unity.Physics.Solver.StabilizationHeuristicSettings
                            .Default,
                        MultiThreaded = 1,
                        SynchronizeCollisionWorld = 0,
                    });
                }
            }

            // Subscribers to eventEcsWorldCreated see systems already unresolved. The event fires
            // before _ecsWorldInitialized is set, so a handler that reads IsECSWorldInitialized
            // still sees false.
            DisableSystems();

            //event
            eventEcsWorldCreated?.Invoke();
            _ecsWorldInitialized = true;
        }

        /// <summary>
        /// Each manifest entry converts its prefab up to four times: once for the base entity, and
        /// once each for the death, turn-into-other-side and stage-clean variants. Each variant is
        /// created only when its animation state exists.
        /// </summary>
        public void LoadEnemyAsset()
        {
            //asset assign
            _blobAssetStore = new BlobAssetStore();

            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld,
                _blobAssetStore);
            var dstEm = World.DefaultGameObjectInjectionWorld.EntityManager;

            // Removing these components from variant entities strips their unit behaviour
            // (seeking, moving, stats, abilities, collision), so they act only as animated props.
            var unitMainComponentType = new Unity.Entities.ComponentTypes(new ComponentType[]
            {
                typeof(SeekTarget),
                typeof(UnitMoveComponent),
                typeof(UnitStatComponent),
                typeof(AbilityComponent),
                typeof(PhysicsCollider),
                typeof(Flash),
                typeof(FrameControlComponent),
                typeof(AnimatorComponent),
                typeof(AnimationDataComponent),
            });
            // Unlike the set above, this one keeps FrameControlComponent and also strips
            // CompositeScale and NonUniformScale. The stage-clean variant then adds
            // NonUniformScale back and sets it explicitly.
            var unitExceptScaleVariantComponentType = new Unity.Entities.ComponentTypes(new ComponentType[]
            {
                typeof(SeekTarget),
                typeof(UnitMoveComponent),
                typeof(UnitStatComponent),
                typeof(AbilityComponent),
                typeof(PhysicsCollider),
                typeof(Flash),
                typeof(AnimatorComponent),
                typeof(AnimationDataComponent),
                typeof(CompositeScale),
                typeof(NonUniformScale),
            });

            var cleanControlComponentFilter = new Unity.Entities.ComponentTypes(new ComponentType[]
            {
                typeof(NonUniformScale),
                typeof(EnemyCleanControlComponent)
            });

            // This set is used when the death variant gets a cloned material; otherwise only
            // EnemyDeathComponent is added.
            var deathComponentFilter = new Unity.Entities.ComponentTypes(new ComponentType[]
            {
                typeof(DisplayValue),
                typeof(DisplayFrameTweenComponent),
                typeof(EnemyDeathComponent),
            });
            var scaledeathComponentFilter = new Unity.Entities.ComponentTypes(new ComponentType[]
            {
                typeof(EnemyDeathComponent),
            });

            var deathSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<UCCleanSystem>();

            foreach (var e in enemyManifest.list)
            {
                var gameObject = _assetService.GetEnemyPrefab(e.enemyID);
                enemiesDataDict[e.enemyID] = e;

                Entity entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(gameObject,
                    settings);

                // The status-effect component is added only when the converted prefab lacks it, so
                // prefabs that already author one keep their own values.
                if (!dstEm.HasComponent<StatusEffectComponent>(entity))
                    dstEm.AddComponent<StatusEffectComponent>(entity);

                enemiesEntityDict[e.enemyID] = entity;

                //death variant

                if (e.animationData != null)
                {
                    // FindIndex returns -1 when no Death state exists, and in that case no death
                    // variant is built.
                    int idx = e.animationData.animationStates.FindIndex(x => x.stateID == AnimStateID.Death);
                    if (idx != -1)
                    {
                        var deathEntity =
                            GameObjectConversionUtility.ConvertGameObjectHierarchy(gameObject, settings);
                        var stateInfo = e.animationData.animationStates[idx];

                        dstEm.RemoveComponent(deathEntity, unitMainComponentType);

                        var hasDisplayValue = false;

                        if (dstEm.HasComponent<RenderMesh>(deathEntity))
                        {
                            var renderMesh = dstEm.GetSharedComponentData<RenderMesh>(deathEntity);
                            if (renderMesh.material != null)
                            {
                                // Enabling the color-effect keyword changes only this copy, not
                                // the source material that other entities reference.
                                var material = UnityEngine.Material.Instantiate(renderMesh.material);
                                material.EnableKeyword("_ENABLECOLOREFFECT");
                                material.SetFloat("_ENABLECOLOREFFECT", 1f);

                                renderMesh.material = material;
                                _materials.Add(material);

                                dstEm.SetSharedComponentData(deathEntity, renderMesh);

                                hasDisplayValue = true;
                            }
                        }

                        // hasDisplayValue is true only when a material was cloned. Without one,
                        // the entity gets EnemyDeathComponent alone and no fade data.
                        dstEm.AddComponents(deathEntity, hasDisplayValue ? deathComponentFilter : scaledeathComponentFilter);

                        if (hasDisplayValue)
                        {
                            // With these values, DisplayValue is driven from 0 to 1 over half a
                            // second.
                            dstEm.SetComponentData<DisplayValue>(deathEntity, new DisplayValue
                            {
                                Value = 0f
                            });

                            dstEm.SetComponentData<DisplayFrameTweenComponent>(deathEntity, new DisplayFrameTweenComponent
                            {
                                from = 0f,
                                to = 1f,
                                duration = 0.5f,
                                time = 0f,
                                isDisplayFrame = false //Enemy never use displayFrame
                            });
                        }

                        // Playback speed is scaled by 60, so a state speed of 0.5 becomes 30. The
                        // entity starts at frameStart and uses frameEnd as frameCount; for
                        // example, start 10 and end 40 gives currentFrame 10 and frameCount 40.
                        dstEm.SetComponentData<EnemyDeathComponent>(deathEntity, new EnemyDeathComponent
                        {
                            enemyID = e.enemyID,
                            isDeadPrefab = true,
                            frameCount = stateInfo.frameEnd,
                            currentFrame = stateInfo.frameStart,
                            playbackSpeed = 60 * stateInfo.playbackSpeed,
                            sinkFrame = 0,
                            sinkTimer = 6f,
                            keepAlive = true
                        });

                        // SetComponentData requires the converted prefab to already carry
                        // DisplayFrame; it throws if the component is missing.
                        dstEm.SetComponentData<DisplayFrame>(deathEntity, new DisplayFrame
                        {
                            Value = stateInfo.frameStart
                        });

                        var needLodScale = false;
                        // A size variant is set up only when it is enabled, the range is not
                        // (0,0), and the entity has no NonUniformScale yet. CompositeScale is
                        // removed before NonUniformScale is added, and needLodScale tells
                        // UCCleanSystem to apply the variant.
                        if (e.enableSizeVariants && !e.sizeVariantRange.Equals(Vector2.zero) &&
                            !dstEm.HasComponent<NonUniformScale>(deathEntity))
                        {
                            //set up random scale. Must use non-uniform scale component for size variant
                            if (dstEm.HasComponent<CompositeScale>(deathEntity))
                                dstEm.RemoveComponent<CompositeScale>(deathEntity);

                            dstEm.AddComponent(deathEntity, typeof(NonUniformScale));

                            needLodScale = true;
                        }

                        deathSystem.AddDeathPrefab(e.enemyID, deathEntity, needLodScale);
                    }
                }

                //turn into otherside. set component data on update state
                if (e.animationData != null)
                {
                    // Unlike the death variant, this one adds EnemyDeathComponent through
                    // AddComponentData, uses isDeadPrefab and keepAlive false, and leaves
                    // sinkTimer at its default of zero.
                    int idx = e.animationData.animationStates.FindIndex(x => x.stateID == AnimStateID.TurnIntoOtherSide);
                    if (idx != -1)
                    {
                        var turnOtherEntity =
                            GameObjectConversionUtility.ConvertGameObjectHierarchy(gameObject, settings);
                        var stateInfo = e.animationData.animationStates[idx];

                        dstEm.RemoveComponent(turnOtherEntity, unitMainComponentType);
                        dstEm.AddComponentData<EnemyDeathComponent>(turnOtherEntity, new EnemyDeathComponent
                        {
                            enemyID = e.enemyID,
                            isDeadPrefab = false,
                            frameCount = stateInfo.frameEnd,
                            currentFrame = stateInfo.frameStart,
                            playbackSpeed = 60 * stateInfo.playbackSpeed,
                            sinkFrame = 0,
                            keepAlive = false
                        });

                        dstEm.SetComponentData<DisplayFrame>(turnOtherEntity, new DisplayFrame
                        {
                            Value = stateInfo.frameStart
                        });

                        deathSystem.AddTurnIntoPrefab(e.enemyID, turnOtherEntity);
                    }
                }

                //stage clean
                if (e.animationData != null)
                {
                    int hitIdx = e.animationData.animationStates.FindIndex(x => x.stateID == AnimStateID.Hit);
                    int victoryIdx = e.animationData.animationStates.FindIndex(x => x.stateID == AnimStateID.Victory);
                    if (hitIdx != -1 || victoryIdx != -1)
                    {
                        // When both states exist, the Hit state is preferred over Victory.
                        var stateIdx = hitIdx != -1 ? hitIdx : victoryIdx;
                        var stateCleanEntity =
                            GameObjectConversionUtility.ConvertGameObjectHierarchy(gameObject, settings);
                        var stateInfo = e.animationData.animationStates[stateIdx];

                        dstEm.RemoveComponent(stateCleanEntity,
                            unitExceptScaleVariantComponentType);
                        dstEm.AddComponents(stateCleanEntity, cleanControlComponentFilter);

                        // The prefab's local scale is restored here, because the strip above
                        // removed the converted scale components.
                        dstEm.SetComponentData<NonUniformScale>(stateCleanEntity, new NonUniformScale
                        {
                            Value = gameObject.transform.localScale
                        });
                        dstEm.SetComponentData<EnemyCleanControlComponent>(stateCleanEntity,
                            new EnemyCleanControlComponent
                            {
                                delayedActive = true,
                            });

                        // The looping frame control is configured from the chosen Hit or Victory
                        // state before the entity is registered as the stage-clean prefab.
                        VectorKit.ConfigureLoopingFrameControlComponents(dstEm, stateInfo, stateCleanEntity);
                        deathSystem.AddStageCleanPrefab(e.enemyID, stateCleanEntity);
                        Debug.Log("Setup StateClean prefab for " + e.enemyID);
                    }
                    else
                    {
                        // This fires only when animation data exists but has neither state;
                        // entries with no animation data get no stage-clean prefab and no log.
                        Debug.LogError("Stage Clean isn't configured for " + e.enemyID);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the world was initialized. The flag is reset, so a second call also
        /// does nothing. Entities and worlds are torn down before the blob store they were
        /// converted with is disposed.
        /// </summary>
        public void Dispose()
        {
            if (_ecsWorldInitialized)
            {
                CleanECSWorld();

                _blobAssetStore.Dispose();

                _ecsWorldInitialized = false;

                foreach (var material in _materials)
                    UnityEngine.Object.Destroy(material);

                _materials.Clear();
            }
        }

        /// <summary>
        /// DestroyEntity on UniversalQuery removes every entity in the default world, and
        /// DisposeAllWorlds then disposes every world, not only the default one.
        /// </summary>
        private void CleanECSWorld()
        {
            if (World.DefaultGameObjectInjectionWorld != null)
            {
                EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
                entityManager.DestroyEntity(entityManager.UniversalQuery);
            }

            World.DisposeAllWorlds();
        }
    }
}
