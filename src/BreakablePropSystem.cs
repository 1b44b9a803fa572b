/*
 * Turns breakable props whose hp has run out into spawned pickups and break effects. Each frame a
 * Burst job runs over every prop: it counts down the flash and invulnerability timers and records
 * newly broken entities, plus their spawn data, into two persistent lists. Once the job completes,
 * a callback on the main thread reads those lists. It strips the physics collider from each broken
 * prop, asks the prop manager for the break effect, and instantiates pickup entities from prefabs
 * converted once at creation. The lists are cleared after each callback, so each frame's results
 * are handled once.
 */
using Unity.Entities;
using Unity.Physics;
using Unity.Collections;
using Unity.Burst;
using Unity.Transforms;
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;
using System.Collections.Generic;

namespace NORDEVEX
{
    public partial class BreakablePropSystem : SystemBase
    {
        protected override void OnCreate()
        {
            // Registering the job handle with this system later makes its command buffer playback
            // wait for the break job.
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            // Services come from the shared container at creation, so that container must already
            // be built when this world creates the system.
            _gameStateProvider = VContainer.IObjectResolverExtensions.Resolve<IGameStateProvider>(CoreLifetimeScope.SharedContainer);
            _breakableEntityProvider = VContainer.IObjectResolverExtensions.Resolve<IBreakableEntityProvider>(CoreLifetimeScope.SharedContainer);
            _breakablePropManager = VContainer.IObjectResolverExtensions.Resolve<IBreakablePropManager>(CoreLifetimeScope.SharedContainer);
            // Both lists start at 32 and are grown in OnUpdate before the job runs. The job
            // appends with AddNoResize, which cannot grow a list.
            _internalPropBuffer = new NativeList<SpawnPropInfo>(32, Allocator.Persistent);
            _brokenPropBuffer = new NativeList<Entity>(32, Allocator.Persistent);
            _blobAssetStore = new BlobAssetStore();
            // The manifest is loaded from Resources, so it must exist at that path or the loop
            // below has nothing to iterate.
            entityPropManifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            // Capacity equals the number of manifest entries. Each entry fills one key, so a type
            // listed twice keeps only the last prefab and scale.
            pickupPrefabs = new NativeParallelHashMap<int, Entity>(entityPropManifest.breakableEntityProps.Count, Allocator.Persistent);
            pickupPrefabScales = new NativeParallelHashMap<int, float3>(entityPropManifest.breakableEntityProps.Count, Allocator.Persistent);
            var settings = GameObjectConversionSettings.FromWorld(World, _blobAssetStore);
            foreach (var prop in entityPropManifest.breakableEntityProps)
            {
                // Converts the prefab hierarchy into an entity prefab once, keyed by the integer
                // value of its type. SpawnBreakableEntity looks up and instantiates that prefab,
                // so every type it can receive needs an entry here.
                pickupPrefabs[(int)prop.breakableEntityType] = GameObjectConversionUtility.ConvertGameObjectHierarchy(prop.prefab, settings);
                // Keeps the prefab's local scale for building LocalToWorld, and for the
                // NonUniformScale given to rings.
                pickupPrefabScales[(int)prop.breakableEntityType] = prop.prefab.transform.localScale;
            }
        }

        protected override void OnUpdate()
        {
            // Each prop adds at most one entry to each list, so capacity equal to the prop count
            // is enough. For example, with 40 props and capacity 32, capacity is raised to 40 and
            // no AddNoResize can overflow.
            var count = _breakPropsQuery.CalculateEntityCount();
            if (_internalPropBuffer.Capacity < count)
            {
                _internalPropBuffer.Capacity = count;
            }
            if (_brokenPropBuffer.Capacity < count)
            {
                _brokenPropBuffer.Capacity = count;
            }
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();
            // The stage-clearing flag is read once here and copied into the job, so it stays fixed
            // for the whole pass.
            ScheduleBreakPropsJob(Time.DeltaTime, _internalPropBuffer.AsParallelWriter(), _brokenPropBuffer.AsParallelWriter(), ecb, _gameStateProvider.IsStageClearing);
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
            // HandleJobComplete is registered to run once this frame's job handle has finished.
            // That is what lets SpawnProps read lists the job wrote to.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        protected override void OnDestroy()
        {
            // Every persistent container and the blob store from OnCreate are released here.
            // Without this they would leak when the world is destroyed.
            _blobAssetStore.Dispose();
            pickupPrefabs.Dispose();
            pickupPrefabScales.Dispose();
            _internalPropBuffer.Dispose();
            _brokenPropBuffer.Dispose();
        }

        protected override void OnCreateForCompiler()
        {
            base.OnCreateForCompiler();
            // Matches only entities that have all five components. A prop missing Flash or
            // LocalToWorld, for example, is never checked for breaking.
            _breakPropsQuery = GetEntityQuery(new EntityQueryDesc
            {
                All = new ComponentType[]
                {
                    ComponentType.ReadWrite<BreakablePropComponent>(),
                    ComponentType.ReadWrite<Flash>(),
                    ComponentType.ReadWrite<Translation>(),
                    ComponentType.ReadWrite<Rotation>(),
                    ComponentType.ReadWrite<LocalToWorld>()
                },
                Any = new ComponentType[0],
                None = new ComponentType[0],
                Options = EntityQueryOptions.Default
            });
            // The handles are requested read-write because the job changes timers, flags and the
            // flash value in place. They must be refreshed with Update before each scheduling.
            _breakablePropTypeHandle = GetComponentTypeHandle<BreakablePropComponent>(false);
            _flashTypeHandle = GetComponentTypeHandle<Flash>(false);
            _translationTypeHandle = GetComponentTypeHandle<Translation>(false);
            _rotationTypeHandle = GetComponentTypeHandle<Rotation>(false);
            _localToWorldTypeHandle = GetComponentTypeHandle<LocalToWorld>(false);
        }

        /// <summary>
        /// SharedStatic keyed by IntFieldKey gives Burst code and managed code one shared int slot.
        /// </summary>
        private static readonly SharedStatic<int> IntField = SharedStatic<int>.GetOrCreate<IntFieldKey>();

        [BurstCompile(FloatPrecision.Standard, FloatMode.Default, CompileSynchronously = false)]
        [NoAlias]
        private partial struct BreakPropsJob : IJobEntityBatchWithIndex
        {
            /// <summary>
            /// Frame delta time, subtracted from both countdown timers.
            /// </summary>
            public float delta;
            public NativeList<SpawnPropInfo>.ParallelWriter propBuffer;
            public NativeList<Unity.Entities.Entity>.ParallelWriter brokenPropBuffer;
            public EntityCommandBuffer.ParallelWriter ecb;
            public bool isStageClearing;
            /// <summary>
            /// The entity handle only reads entity ids, which lets the job run in parallel with
            /// other readers.
            /// </summary>
            [ReadOnly]
            public EntityTypeHandle entityTypeHandle;
            public ComponentTypeHandle<BreakablePropComponent> breakablePropTypeHandle;
            public ComponentTypeHandle<Flash> flashTypeHandle;
            public ComponentTypeHandle<Translation> translationTypeHandle;
            public ComponentTypeHandle<Rotation> rotationTypeHandle;
            public ComponentTypeHandle<LocalToWorld> localToWorldTypeHandle;

            /// <summary>
            /// Timers only count down while positive, so they can overshoot below zero. For
            /// example, a flashTime of 0.05 with a delta of 0.1 becomes -0.05, and flash turns to
            /// 0.
            /// </summary>
            private void BreakProp(Entity entity, int entityInQueryIndex, ref BreakablePropComponent breakableProp, ref Flash flash, ref Translation translation, ref Rotation rotation, ref LocalToWorld ltw)
            {
                if (breakableProp.flashTime > 0)
                {
                    breakableProp.flashTime -= delta;
                }
                // Flash is rewritten every frame, so it switches off by itself once the timer runs
                // out.
                flash.Value = breakableProp.flashTime > 0 ? 1 : 0;
                if (breakableProp.invulnerableTimer > 0)
                {
                    breakableProp.invulnerableTimer -= delta;
                }
                // A prop breaks only when hp is at or below zero and none of the three flags is
                // set. Prop-type and ground entities are never broken here.
                if (breakableProp.isBroken || breakableProp.isBreakProp || breakableProp.isGround || breakableProp.hp > 0)
                {
                    return;
                }
                // Setting isBroken makes each prop reported only once. Later frames return at the
                // check above.
                breakableProp.isBroken = true;
                brokenPropBuffer.AddNoResize(entity);
                // During stage clearing the prop is still marked broken and loses its collider,
                // but no spawn info is queued, so no pickup appears.
                if (isStageClearing)
                {
                    return;
                }
                // The spawn data copies position and rotation by value, because the main-thread
                // callback cannot safely use the chunk memory later.
                propBuffer.AddNoResize(new SpawnPropInfo
                {
                    isBreakableEntity = breakableProp.isBreakableEntity,
                    breakableEntityType = breakableProp.type,
                    propID = breakableProp.breakPropID,
                    position = translation.Value,
                    rotation = rotation.Value
                });
            }

            /// <summary>
            /// Runs once per chunk. It gets raw component arrays and hands BreakProp references
            /// into them, so its writes land straight in chunk memory.
            /// </summary>
            public void Execute(ArchetypeChunk chunk, int batchIndex, int indexOfFirstEntityInQuery)
            {
                var entityPtr = InternalCompilerInterface.UnsafeGetChunkEntityArrayIntPtr(chunk, entityTypeHandle);
                var breakablePropPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<BreakablePropComponent>(chunk, breakablePropTypeHandle);
                var flashPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<Flash>(chunk, flashTypeHandle);
                var translationPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<Translation>(chunk, translationTypeHandle);
                var rotationPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<Rotation>(chunk, rotationTypeHandle);
                var localToWorldPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<LocalToWorld>(chunk, localToWorldTypeHandle);
                int count = chunk.Count;
                for (int i = 0; i != count; ++i)
                {
                    // Passed through for a sort key, but BreakProp does not use it.
                    int entityInQueryIndex = indexOfFirstEntityInQuery + i;
                    Unity.Entities.Entity entity = InternalCompilerInterface.UnsafeGetCopyOfNativeArrayPtrElement<Unity.Entities.Entity>(entityPtr, i);
                    ref BreakablePropComponent breakableProp = ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<BreakablePropComponent>(breakablePropPtr, i);
                    ref Flash flash = ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<Flash>(flashPtr, i);
                    ref Translation translation = ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<Translation>(translationPtr, i);
                    ref Rotation rotation = ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<Rotation>(rotationPtr, i);
                    ref LocalToWorld ltw = ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<LocalToWorld>(localToWorldPtr, i);

                    {
                        BreakProp(entity, entityInQueryIndex, ref breakableProp, ref flash, ref translation, ref rotation, ref ltw);
                    }
                }
            }
        }

        Unity.Entities.EntityQuery _breakPropsQuery;
        private ComponentTypeHandle<BreakablePropComponent> _breakablePropTypeHandle;
        private ComponentTypeHandle<Flash> _flashTypeHandle;
        private ComponentTypeHandle<Translation> _translationTypeHandle;
        private ComponentTypeHandle<Rotation> _rotationTypeHandle;
        private ComponentTypeHandle<LocalToWorld> _localToWorldTypeHandle;

        private void ScheduleBreakPropsJob(float delta, NativeList<SpawnPropInfo>.ParallelWriter propBuffer,
            NativeList<Unity.Entities.Entity>.ParallelWriter brokenPropBuffer, EntityCommandBuffer.ParallelWriter ecb, bool isStageClearing)
        {
            // Type handles cached in OnCreateForCompiler go stale as structural changes happen, so
            // they are refreshed right before each scheduling.
            _breakablePropTypeHandle.Update(this);
            _flashTypeHandle.Update(this);
            _translationTypeHandle.Update(this);
            _rotationTypeHandle.Update(this);
            _localToWorldTypeHandle.Update(this);

            var job = new BreakPropsJob
            {
                delta = delta,
                propBuffer = propBuffer,
                brokenPropBuffer = brokenPropBuffer,
                ecb = ecb,
                isStageClearing = isStageClearing,
                entityTypeHandle = GetEntityTypeHandle(),
                breakablePropTypeHandle = _breakablePropTypeHandle,
                flashTypeHandle = _flashTypeHandle,
                translationTypeHandle = _translationTypeHandle,
                rotationTypeHandle = _rotationTypeHandle,
                localToWorldTypeHandle = _localToWorldTypeHandle
            };
            // Chaining on Dependency orders this job after earlier writers of these components.
            // The new handle is what OnUpdate registers.
            Dependency = job.ScheduleParallel(_breakPropsQuery, Dependency);
        }

        private void HandleJobComplete()
        {
            SpawnProps();
        }

        /// <summary>
        /// Main-thread spawner for one queued SpawnPropInfo. It uses EntityManager directly, so
        /// each call makes structural changes immediately.
        /// </summary>
        private void SpawnBreakableEntity(in SpawnPropInfo spawnInfo)
        {
            // The quest counter goes up by 1 per call, even for MULTI_GOLD with a gold count of
            // zero.
            _breakablePropManager.ProcessQuestBreakBarrel(1);
            var breakableEntityType = spawnInfo.breakableEntityType;

            // RANDOM is resolved first, so the attract-distance, prefab and scale lookups below
            // all use the concrete type.
            if (breakableEntityType == BreakableEntityType.RANDOM)
                breakableEntityType = _breakableEntityProvider.GetRandomType();


            var entityMgr = EntityManager;
            float attractDistance = 0;
            
            attractDistance = _breakableEntityProvider.GetAttractDistance(breakableEntityType);
            
            // Default height offset, used only by the final fallback branch. Each special branch
            // sets its own.
            var yPos = .75f;
            
            if (breakableEntityType == BreakableEntityType.GOLD ||
                breakableEntityType == BreakableEntityType.CRYSTAL ||
                breakableEntityType == BreakableEntityType.BERRY)
            {
                // GOLD, CRYSTAL and BERRY pickups sit 0.1 above the prop and get a random yaw
                // between -pi and pi. The yaw comes from a generator built from the new entity and
                // the spawn position.
                var pickup = entityMgr.Instantiate(pickupPrefabs[(int)breakableEntityType]);
                yPos = .1f;
                var random = VectorKit.GetRandom(pickup, spawnInfo.position);
                entityMgr.SetComponentData(pickup, new Rotation
                {
                    Value = quaternion.Euler(0, random.NextFloat(-math.PI, math.PI), 0, math.RotationOrder.ZXY)
                });
                entityMgr.SetComponentData(pickup,
                    new Translation { Value = spawnInfo.position + new float3(0f, yPos, 0f) });
                
                // LocalToWorld uses the position without the height offset, the prop's rotation
                // and the prefab scale. It only fills the matrix until transform systems recompute
                // it from Translation and Rotation.
                entityMgr.SetComponentData(pickup, new LocalToWorld
                {
                    Value = float4x4.TRS(spawnInfo.position, spawnInfo.rotation, pickupPrefabScales[(int)breakableEntityType])
                });
                
                // The attract distance is written only when it is positive and the prefab has an
                // AttractorComponent. Otherwise the prefab's own value is kept.
                if (attractDistance > 0)
                {
                    if (entityMgr.HasComponent<AttractorComponent>(pickup))
                    {
                        var attractorComponent = entityMgr.GetComponentData<AttractorComponent>(pickup);
                        attractorComponent.attractDistance = attractDistance;
                        entityMgr.SetComponentData(pickup, attractorComponent);
                    }
                }

                return;
            }


            if (breakableEntityType == BreakableEntityType.MULTI_GOLD)
            {
                // Spawns one pickup per unit of the manager's gold count, stacked upward. For a
                // count of 3, the offsets are 0, 0.1 and 0.2.
                var numb = _breakablePropManager.GetNumberGold;
                for (var i = 0; i < numb; i++)
                {
                    yPos = .1f * i;
                    var pickup = entityMgr.Instantiate(pickupPrefabs[(int)breakableEntityType]);
                    var random = VectorKit.GetRandom(pickup, spawnInfo.position);
                    entityMgr.SetComponentData(pickup, new Rotation
                    {
                        Value = quaternion.Euler(0, random.NextFloat(-math.PI, math.PI), 0, math.RotationOrder.ZXY)
                    });
                    entityMgr.SetComponentData(pickup,
                        new Translation { Value = spawnInfo.position + new float3(0, yPos, 0) });
                    
                    entityMgr.SetComponentData(pickup, new LocalToWorld
                    {
                        Value = float4x4.TRS(spawnInfo.position, spawnInfo.rotation, pickupPrefabScales[(int)breakableEntityType])
                    });
                    
                    if (attractDistance > 0)
                    {
                        if (entityMgr.HasComponent<AttractorComponent>(pickup))
                        {
                            var attractorComponent = entityMgr.GetComponentData<AttractorComponent>(pickup);
                            attractorComponent.attractDistance = attractDistance;
                            entityMgr.SetComponentData(pickup, attractorComponent);
                        }
                    }
                }

                return;
            }

            // Rings float 1 above the prop. They are the only branch that adds a NonUniformScale,
            // so the prefab scale keeps applying after transforms are recomputed.
            if (breakableEntityType == BreakableEntityType.RING)
            {
                var pickup = entityMgr.Instantiate(pickupPrefabs[(int)breakableEntityType]);
                yPos = 1f;
                var random = VectorKit.GetRandom(pickup, spawnInfo.position);
                entityMgr.SetComponentData(pickup, new Rotation
                {
                    Value = quaternion.Euler(0, random.NextFloat(-math.PI, math.PI), 0, math.RotationOrder.ZXY)
                });
                entityMgr.SetComponentData(pickup,
                    new Translation { Value = spawnInfo.position + new float3(0, yPos, 0) });
                entityMgr.AddComponentData(pickup, new NonUniformScale
                {
                    Value = pickupPrefabScales[(int)breakableEntityType]
                });
                
                entityMgr.SetComponentData(pickup, new LocalToWorld
                {
                    Value = float4x4.TRS(spawnInfo.position, spawnInfo.rotation, pickupPrefabScales[(int)breakableEntityType])
                });
                
                // Rings also get a loot ray from the manager, like the fallback branch. The gold,
                // crystal and berry branches return without one.
                _breakablePropManager.SpawnLootRay(pickup, spawnInfo.position, breakableEntityType);
                return;
            }

            // Fallback for every other type: height offset 0.75, and no random yaw.
            var entity = entityMgr.Instantiate(pickupPrefabs[(int)breakableEntityType]);

            entityMgr.SetComponentData(entity,
                new Translation { Value = spawnInfo.position + new float3(0f, yPos, 0f) });
            
            // The type data is looked up twice. Its rotation is applied only when
            // permanentRotation is set, otherwise the prefab's rotation stays.
            var rot = _breakableEntityProvider.
                GetBreakableEntityTypeData(breakableEntityType).rotation;

            if (_breakableEntityProvider.
                GetBreakableEntityTypeData(breakableEntityType).permanentRotation)
            {
                entityMgr.SetComponentData(entity, new Rotation { Value = rot });
            }

            entityMgr.SetComponentData(entity, new LocalToWorld
            {
                Value = float4x4.TRS(spawnInfo.position, spawnInfo.rotation, pickupPrefabScales[(int)breakableEntityType])
            });
            
            if (entityMgr.HasComponent<SpinningComponent>(entity))
            {
                var spinner = entityMgr.GetComponentData<SpinningComponent>(entity);
                // startRots is read after the optional rotation write above, so the spinner starts
                // from the permanent rotation when there is one, and from the prefab's rotation
                // otherwise.
                spinner.startRots = entityMgr.GetComponentData<Rotation>(entity).Value;

                entityMgr.SetComponentData(entity, spinner);
            }

            if (entityMgr.HasComponent<AttractorComponent>(entity))
            {
                var attractorComponent = entityMgr.GetComponentData<AttractorComponent>(entity);
                if (attractDistance > 0)
                {
                    attractorComponent.attractDistance = attractDistance;
                }

                // Stores the 0.75 height offset on the attractor even when no attract distance was
                // set.
                attractorComponent.additionParameters.y = yPos;

                entityMgr.SetComponentData(entity, attractorComponent);
            }
            _breakablePropManager.SpawnLootRay(entity, spawnInfo.position, breakableEntityType);
        }
        
        /// <summary>
        /// Runs after the break job has completed, so both lists hold this frame's complete
        /// results.
        /// </summary>
        private void SpawnProps()
        {
            var entityMgr = EntityManager;

            // Only PhysicsCollider is removed, so broken props stop colliding but stay in the
            // world for the manager's break effect.
            var types = new ComponentTypes(typeof(PhysicsCollider));

            // Broken props are processed before pickups, so every break effect is requested before
            // any pickup entity is instantiated.
            foreach (var entity in _brokenPropBuffer)
            {
                entityMgr.RemoveComponent(entity, types);
                _breakablePropManager.SpawnBreakProp(entity);
            }

            foreach (var spawnInfo in _internalPropBuffer)
            {
                // Spawn infos not flagged as breakable entities produce no pickup here.
                if (!spawnInfo.isBreakableEntity)
                    continue;

                SpawnBreakableEntity(spawnInfo);
            }

            // Clearing keeps capacity, so the check in OnUpdate only grows the lists when the
            // number of props rises.
            _brokenPropBuffer.Clear();
            _internalPropBuffer.Clear();
        }
        
        Unity.Entities.EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;

        UCCleanSystem _ucCleanSystem;
        
        TaskMasterSystem _taskMasterSystem;
        
        /// <summary>
        /// Holds the blob assets created during prefab conversion. It must outlive the converted
        /// prefabs and is disposed in OnDestroy.
        /// </summary>
        Unity.Entities.BlobAssetStore _blobAssetStore;

        Unity.Entities.Entity brokenEntityPrefab;

        /// <summary>
        /// Entity prefab per breakable type, keyed by the type's integer value and filled once in
        /// OnCreate.
        /// </summary>
        NativeParallelHashMap<int, Unity.Entities.Entity> pickupPrefabs;

        /// <summary>
        /// Prefab local scale per type, with the same keys as pickupPrefabs.
        /// </summary>
        NativeParallelHashMap<int, float3> pickupPrefabScales;

        float3 _itemScale;
        
        EntityPropManifest entityPropManifest;

        /// <summary>
        /// Spawn infos written by the job and read and cleared in SpawnProps.
        /// </summary>
        NativeList<SpawnPropInfo> _internalPropBuffer;
        
        /// <summary>
        /// Entities that broke this frame, written by the job and read and cleared in SpawnProps.
        /// </summary>
        NativeList<Entity> _brokenPropBuffer;
            
        private ISoundPlayer _soundPlayer;
        
        private IGameStateProvider _gameStateProvider;
        
        private IBreakablePlotter _breakablePlotter;
        
        private IBreakableEntityProvider _breakableEntityProvider;

        private IBreakablePropManager _breakablePropManager;

        private bool randomBreakableRotation;

        private Queue<Sequence> _shakeQueue;
        
        /// <summary>
        /// Key type that identifies the SharedStatic slot for IntField.
        /// </summary>
        private class IntFieldKey { }

    }
}
