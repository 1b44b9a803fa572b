/*
 * Counts down a lifetime on every entity with LifeTimeComponent in a parallel job and decides what
 * happens when it runs out: spawn a prop prefab, hand the entity to main-thread work, or destroy
 * it. Prop prefabs are converted once at creation into an ID-to-entity map that the job only
 * reads. The job appends to three native lists and a queue that are grown to the entity count each
 * frame. HandleJobComplete then drains them on the main thread, calling the breakable prop
 * manager, spawning bomb explosions and stopping particle emission. Structural changes made inside
 * the job go through the end-of-simulation command buffer.
 */
using DG.Tweening;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.ParticleSystemJobs;
using VContainer;

namespace NORDEVEX {
    public class LifetimeSystem : SystemBase {
        public struct AfterLifetimeCommand {
            public AfterLifetimeCommandType commandType;
            public EnemyID enemyID;
            public float3 position;
        }

        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        TaskMasterSystem _taskMasterSystem;
        BlobAssetStore _blobAssetStore;

        /// <summary>
        /// Keys are prop IDs cast to int and values are converted prefab entities; a manifest entry
        /// whose prefab is missing gets no key, so the job checks ContainsKey before indexing.
        /// </summary>
        NativeParallelHashMap<int, Entity> entityMap;

        /// <summary>
        /// Expired entities with useDifferentClean, which HandleBreakProp reads and clears.
        /// </summary>
        NativeList<Entity> entityBuffer;

        IBreakablePropManager _breakablePropManager;

        /// <summary>
        /// Expired bomb items with their birth prop ID, waiting for HandleBombItemExplo to spawn
        /// the explosion with the EntityManager.
        /// </summary>
        NativeList<ItemInfo> itemEntityBuffer;
        /// <summary>
        /// Entities that reached the near-expiry ItemBombPulsating point, handed to the prop
        /// manager after the job.
        /// </summary>
        NativeList<Entity> itemBombPulsatingBuffer;

        /// <summary>
        /// Particle cleanup requests, drained in HandleJobComplete.
        /// </summary>
        NativeQueue<LifetimeTrigger> _triggerQueue;

        IGameStateProvider _gameStateProvider;

        protected override void OnCreate() {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _breakablePropManager = CoreLifetimeScope.SharedContainer.Resolve<IBreakablePropManager>();

            // Capacity starts at zero and is only raised in OnUpdate, because the job's parallel
            // writers use AddNoResize and cannot grow the lists.
            entityBuffer = new NativeList<Entity>(0, Allocator.Persistent);
            itemEntityBuffer = new NativeList<ItemInfo>(0, Allocator.Persistent);
            itemBombPulsatingBuffer = new NativeList<Entity>(0, Allocator.Persistent);

            _triggerQueue = new NativeQueue<LifetimeTrigger>(Allocator.Persistent);

            // Entity Conversion ----------
            EntityPropManifest prefabManifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");

            _blobAssetStore = new BlobAssetStore();
            var conversionSettings
                = GameObjectConversionSettings.FromWorld( World.DefaultGameObjectInjectionWorld, _blobAssetStore);

            entityMap = new NativeParallelHashMap<int, Entity>(0, Allocator.Persistent);

            foreach (var item in prefabManifest.lifetimeBirthProps) {
                var go = prefabManifest.GetPrefab(item);
                if (go) {
                    entityMap.Add((int)item, GameObjectConversionUtility.ConvertGameObjectHierarchy(go, conversionSettings));
                }
            }

            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        }

        protected override void OnDestroy() {
            _blobAssetStore.Dispose();
            entityMap.Dispose();
            entityBuffer.Dispose();
            itemEntityBuffer.Dispose();
            itemBombPulsatingBuffer.Dispose();
            _triggerQueue.Dispose();
        }

        protected override void OnUpdate() {
            var dt = Time.DeltaTime;
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();


            var entityPropMapLambda = entityMap;
            var isEndOfLevel = _gameStateProvider.IsEndOfLevelState;

            // Each entity adds at most one element to each list per frame, so a capacity equal to
            // the entity count keeps AddNoResize in bounds. Capacity only grows and never shrinks.
            var countBuffer = GetEntityQuery(typeof(LifeTimeComponent)).CalculateEntityCount();
            if (countBuffer > entityBuffer.Capacity) {
                entityBuffer.Capacity = countBuffer;
            }
            if (countBuffer > itemEntityBuffer.Capacity) {
                itemEntityBuffer.Capacity = countBuffer;
            }
            if (countBuffer > itemBombPulsatingBuffer.Capacity) {
                itemBombPulsatingBuffer.Capacity = countBuffer;
            }

            var entityBufferLambda = entityBuffer.AsParallelWriter();
            var itemEntityBufferLambda = itemEntityBuffer.AsParallelWriter();
            var itemBombPulsatingBufferLambda = itemBombPulsatingBuffer.AsParallelWriter();

            var lambdaTriggerQueueWriter = _triggerQueue.AsParallelWriter();


            Entities
                .WithName("CountDownLifetimes")
                .ForEach(
                    (Entity en, int entityInQueryIndex, ref LifeTimeComponent lt, ref Translation trans, ref Rotation rot)
                        => {

                        // Entities flagged keepAlive stop ticking. The useDifferentClean branch
                        // sets this flag so the same entity is not pushed into entityBuffer again
                        // on later frames.
                        if(lt.keepAlive) return;

                        // At end of level, forceClean entities are destroyed at once, before any
                        // countdown or birth prop.
                        if (isEndOfLevel && lt.forceClean)
                        {
                            ecb.DestroyEntity(entityInQueryIndex,en);
                            return;
                        }

                        lt.lifetime -= dt;

                        // Lifetime 临期时执行的命令
                        if (lt.commandNearLifeTimeExpire != AfterLifetimeCommandType.None )
                        {
                            // Fires once the remaining time is at or below totalLifetime minus
                            // startTime. With totalLifetime 5 and startTime 2 it fires when
                            // lifetime reaches 3, two seconds in. Resetting the command to None
                            // afterwards makes it fire only once.
                            if (lt.lifetime <= lt.totalLifetime - lt.startTime) {
                                if (lt.commandNearLifeTimeExpire == AfterLifetimeCommandType.ItemBombPulsating) {
                                    itemBombPulsatingBufferLambda.AddNoResize(en );
                                }

                                lt.commandNearLifeTimeExpire = AfterLifetimeCommandType.None;
                            }
                        }

                        if (lt.lifetime <=0)
                        {
                            if (lt.birthAtDead && entityPropMapLambda.ContainsKey((int)lt.birthPropID))
                            {
                                // Bomb items skip both spawning and cleanup here. The early return
                                // leaves the entity alive, with lifetime at or below zero, until
                                // HandleBombItemExplo instantiates the explosion and destroys it.
                                if (lt.commandType == AfterLifetimeCommandType.ItemBombExplo)
                                {
                                    itemEntityBufferLambda.AddNoResize(new ItemInfo(){ entity = en, id = lt.birthPropID });
                                    return;
                                }
                                else
                                {
                                    var prefab = entityPropMapLambda[(int)lt.birthPropID];

                                    // The spawn is recorded in the command buffer and appears at
                                    // its playback. entityInQueryIndex is the sort key that keeps
                                    // parallel recording in order.
                                    var birthPropEntity = ecb.Instantiate(entityInQueryIndex, prefab);

                                    ecb.SetComponent(entityInQueryIndex, birthPropEntity
                                            , new Translation { Value = trans.Value });

                                    ecb.SetComponent(entityInQueryIndex, birthPropEntity
                                            , new Rotation { Value = rot.Value });

                                    // A scale of zero means the prefab's own scale is kept:
                                    // NonUniformScale is not written and the matrix below uses 1.
                                    // Any other value is applied uniformly on all axes.
                                    if (lt.scale != 0f)
                                    {
                                        ecb.SetComponent(entityInQueryIndex, birthPropEntity
                                                , new NonUniformScale { Value = lt.scale });
                                    }

                                    if (lt.changeColor)
                                    {
                                        ecb.SetComponent(entityInQueryIndex, birthPropEntity
                                                , new AlbedoColorComponent { Value = lt.color});

                                    }

                                    // LocalToWorld is written directly from the same translation,
                                    // rotation and scale, so the matrix matches the other values
                                    // from the moment the entity is played back.
                                    ecb.SetComponent(entityInQueryIndex, birthPropEntity
                                            , new LocalToWorld {
                                                Value = float4x4.TRS(trans.Value, rot.Value,
                                                        lt.scale != 0 ? lt.scale : 1.0f)
                                            });
                                }
                            }

                            if (lt.useDifferentClean)
                            {
                                lt.keepAlive = true;
                                entityBufferLambda.AddNoResize(en);
                                return;
                            }
                            else
                            {
                                // With CleanParticleSystem, a trigger is queued and the lifetime
                                // is reset to 1 second. Clearing cleanType means the next expiry,
                                // one second later, takes the destroy branch. With any other
                                // non-None type, lifetime stays at or below zero, so the entity is
                                // destroyed on the next frame.
                                if (lt.cleanType != CleanType.None)
                                {
                                    if (lt.cleanType == CleanType.CleanParticleSystem)
                                    {
                                        lambdaTriggerQueueWriter.Enqueue(new LifetimeTrigger {
                                            entity = en,
                                            cleanType = lt.cleanType
                                        });

                                        lt.totalLifetime = 1.0f;
                                        lt.lifetime = 1.0f;
                                    }
                                    lt.cleanType = CleanType.None;
                                }
                                else
                                {
                                    ecb.DestroyEntity(entityInQueryIndex,en);
                                }
                            }
                        }
                    }
            ).WithReadOnly(entityPropMapLambda).ScheduleParallel();

            // The task master receives the job handle together with HandleJobComplete. The command
            // buffer system receives the handle so its playback waits for this job.
            _taskMasterSystem.AddJobHandleForProducer(Dependency,  HandleJobComplete);
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
        }

        /// <summary>
        /// Every handler here reads buffers the job wrote, so this must run only after that job has
        /// completed. Break props go first, then bomb explosions, pulsating bombs and finally
        /// particle triggers.
        /// </summary>
        private void HandleJobComplete () {
            HandleBreakProp();
            HandleBombItemExplo();
            HandleItemBombPulsating();

            while (_triggerQueue.TryDequeue(out var trigger)) {
                if (trigger.cleanType == CleanType.CleanParticleSystem) {
                    CleanParticleSystem(trigger.entity);
                }
            }

        }

        /// <summary>
        /// Only entities that still carry BreakablePropComponent with isBreakProp set go to the
        /// prop manager. The rest are dropped from the list while keepAlive stays set on them.
        /// </summary>
        private void HandleBreakProp () {
            var em = EntityManager;
            if (entityBuffer.Length > 0) {
                foreach (var entity in entityBuffer) {
                    if (em.HasComponent<BreakablePropComponent>(entity)
                    && em.GetComponentData<BreakablePropComponent>(entity).isBreakProp
                    ) {
                        _breakablePropManager.ClearBreakProp(entity);
                    }
                }
                entityBuffer.Clear();
            }
        }

        private void HandleBombItemExplo () {

            var isEndOfLevel = _gameStateProvider.IsEndOfLevelState;

            var em = EntityManager;

            // At end of level, pending bombs are destroyed without spawning an explosion.
            if (isEndOfLevel) {
                if (itemEntityBuffer.Length > 0) {
                    foreach (var item in itemEntityBuffer) {
                        if (em.Exists(item.entity)) {
                            em.DestroyEntity(item.entity);

                        }
                    }

                    itemEntityBuffer.Clear();

                }
                return;
            }
            // Exists skips entities removed after the job ran, such as by command buffer playback.
            if (itemEntityBuffer.Length > 0) {
                foreach (var item in itemEntityBuffer) {
                    if (em.Exists(item.entity)) {


                        // The job only queued IDs that passed ContainsKey, so this indexer finds
                        // its key.
                        var prefab = entityMap[(int)item.id];

                        var pos = em.GetComponentData<Translation>(item.entity).Value;
                        var rot = em.GetComponentData<Rotation>(item.entity).Value;

                        var explosionEntity = em.Instantiate(prefab);

                        em.SetComponentData(explosionEntity
                                , new Translation { Value = pos });

                        em.SetComponentData(explosionEntity
                                , new Rotation { Value = rot });

                        // This matrix holds rotation and translation only, with unit scale, unlike
                        // the job's TRS path, which applies lt.scale.
                        em.SetComponentData(explosionEntity
                                , new LocalToWorld {
                                    Value = new float4x4(rot, pos),
                                    });

                        _breakablePropManager.SetupItemBombExplosion(explosionEntity);

                        _breakablePropManager.SpawnBombExplosionVFX(pos);
                        // The bomb item is destroyed only after its position and rotation have
                        // been copied to the explosion.
                        em.DestroyEntity(item.entity);

                    }
                }
                itemEntityBuffer.Clear();
            }
        }

        /// <summary>
        /// Every entity that reached the pulsating point this frame is passed to the prop manager,
        /// and then the list is cleared.
        /// </summary>
        private void HandleItemBombPulsating () {
            if (itemBombPulsatingBuffer.Length > 0) {
                foreach (var entity in itemBombPulsatingBuffer) {
                    _breakablePropManager.SetupItemBombPulsating(entity);
                }
                itemBombPulsatingBuffer.Clear();
            }
        }

        /// <summary>
        /// Flags the attack as discarded and turns off emission on the entity's own ParticleSystem
        /// and its direct children's. Particles already emitted keep playing at normal speed
        /// through the one-second extension set in the job.
        /// </summary>
        void CleanParticleSystem (Entity triggerEntity) {
            // The entity may already have been destroyed between queuing and this call.
            if (!EntityManager.Exists(triggerEntity)) return;

            if (EntityManager.HasComponent<AttackComponent>(triggerEntity)) {
                var at = EntityManager.GetComponentData<AttackComponent>(triggerEntity);
                at.discard = true;
                at.discardBreakable = true;
                EntityManager.SetComponentData(triggerEntity, at);
            }
            if (EntityManager.HasComponent<ParticleSystem>(triggerEntity)) {
                var ps = EntityManager.GetComponentObject<ParticleSystem>(triggerEntity);
                var main = ps.main;
                main.simulationSpeed = 1f;
                var emission = ps.emission;
                emission.enabled = false;
            }

            // Only direct children from the Child buffer are visited; deeper descendants keep
            // emitting.
            if (EntityManager.HasComponent<Child>(triggerEntity)) {
                var childs = EntityManager.GetBuffer<Child>(triggerEntity);
                for (int i = 0; i < childs.Length; i++) {
                    var child = childs[i].Value;
                    if (!EntityManager.Exists(child)) continue;
                    if (EntityManager.HasComponent<ParticleSystem>(child)) {
                        var ps = EntityManager.GetComponentObject<ParticleSystem>(child);
                        var main = ps.main;
                        main.simulationSpeed = 1f;
                        var emission = ps.emission;
                        emission.enabled = false;
                    }
                }
            }
        }
    }

}
