/*
 * Drives spike traps through a cycle of rising, holding and sinking, with height curves baked into
 * blob assets, and reports traps that reach the floor. OnCreate bakes the manifest's trap streams
 * into blobs keyed by animation type. Each OnUpdate schedules a parallel job that advances every
 * trap and writes surfaced traps into a native queue and list. TaskMasterSystem later completes
 * that job and calls HandleJobComplete on the main thread, which raises OnInteractiveTrap and
 * spawns spike casts.
 */
using System;
using DG.Tweening;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Extensions;
using Unity.Physics.Systems;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using float3 = Unity.Mathematics.float3;
using quaternion = Unity.Mathematics.quaternion;
using RaycastHit = Unity.Physics.RaycastHit;
using Resources = UnityEngine.Resources;
using Random = Unity.Mathematics.Random;


// ReSharper disable once CheckNamespace
namespace NORDEVEX
{
    public class TrapSystem : SystemBase, IDynamicResolveSystem
    {
        public void UnResolve()
        {
            _resolved = false;
        }


        /// <summary>
        /// OnUpdate reads the game state provider and HandleJobComplete the trap manager, so this
        /// must run before the system updates.
        /// </summary>
        public void Resolve()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
            _trapManager = CoreLifetimeScope.SharedContainer.Resolve<ITrapManager>();
            _resolved = true;
        }

        private TaskMasterSystem _taskMasterSystem;
        /// <summary>
        /// Maps the integer value of a StreamAnimationType to its baked curve; the job reads it in
        /// parallel and OnDestroy frees the blobs it holds.
        /// </summary>
        private NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> _streamHashMap;

        private IGameStateProvider _gameStateProvider;
        private IHeroPositionProvider _positionProvider;
        private IHeroSystemStat _statProvider;
        private ITrapManager _trapManager;
        private bool _resolved = false;

        private NativeQueue<InteractiveEvent> activeTrapQueue;
        /// <summary>
        /// Written from the job with AddNoResize, so its capacity is raised to the trap count
        /// before each run.
        /// </summary>
        private NativeList<TrapInfo> itemEntityBuffer;
        public event Action<InteractiveEvent> OnInteractiveTrap;

        protected override void OnCreate()
        {
            activeTrapQueue = new NativeQueue<InteractiveEvent>(Allocator.Persistent);
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            var streamManifest = UnityEngine.Resources.Load<AnimationStreamManifest>("Manifests/AnimationStreamManifest");
            itemEntityBuffer = new NativeList<TrapInfo>(0, Allocator.Persistent);
            _streamHashMap = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>>(
                streamManifest.streamDescriptions.Count, Allocator.Persistent);

            // Each stream becomes its own blob: speed, frame count and a copy of the scale values
            // go into a persistent reference, and the temporary builder is freed.
            foreach (var stream in streamManifest.v3trapStreamDescriptions)
            {
                var blobBuilder = new BlobBuilder(Allocator.Temp);
                ref var nativeAnimDesc = ref blobBuilder.ConstructRoot<NativeAnimationStreamDesc>();

                nativeAnimDesc.speed = stream.speed;
                var streamLength = stream.scaleStream.stream.Length;
                nativeAnimDesc.frameCount = streamLength;
                var arrayOfScale = blobBuilder.Allocate(ref nativeAnimDesc.scaleStream, streamLength);

                var array = stream.scaleStream.stream;
                for (var i = 0; i < streamLength; i++)
                    arrayOfScale[i] = array[i];

                var blobReference =
                    blobBuilder.CreateBlobAssetReference<NativeAnimationStreamDesc>(Allocator.Persistent);
                _streamHashMap[(int)stream.animationType] = blobReference;
                blobBuilder.Dispose();
            }
        }

        protected override void OnDestroy()
        {
            // Each blob is disposed on its own before the map, which only holds the references.
            foreach (var keyValuePair in _streamHashMap)
            {
                keyValuePair.Value.Dispose();
            }

            _streamHashMap.Dispose();
            activeTrapQueue.Dispose();
            itemEntityBuffer.Dispose();
        }


        public struct InteractiveEvent
        {
            public TrapID trapID;
            public float3 position;
            public Entity entity;
            public float3 direction;

            public InteractiveEvent(TrapID trapID, float3 position, Entity entity, float3 direction)
            {
                this.trapID = trapID;
                this.position = position;
                this.entity = entity;
                this.direction = direction;
            }
        }

        /// <summary>
        /// Runs once the trap job is complete, so the queue and list can be read and EntityManager
        /// used. Events are raised first, then each buffered trap spawns a cast at its current
        /// position with y set to 0 and x and z moved by 2, and the list is cleared for the next
        /// run.
        /// </summary>
        private void HandleJobComplete()
        {
            while (activeTrapQueue.TryDequeue(out var triggerEvent))
                OnInteractiveTrap?.Invoke(triggerEvent);

            var entityManager = EntityManager;
            if (itemEntityBuffer.Length > 0)
            {
                foreach (var entityInfo in itemEntityBuffer)
                {
                    var trans = entityManager.GetComponentData<Translation>(entityInfo.entity).Value;
                    var rot = entityManager.GetComponentData<Rotation>(entityInfo.entity).Value;
                    trans.y = 0;
                    trans.x += 2f;
                    trans.z += 2f;

                    _trapManager.SpawnSpikesCasting(entityInfo.id, trans, rot);
                }

                itemEntityBuffer.Clear();
            }
        }

        protected override void OnUpdate()
        {
            var deltatime = Time.DeltaTime;
            var eventActiveTrap = activeTrapQueue.AsParallelWriter();
            var streamHashMap = _streamHashMap;
            var heroDead = _gameStateProvider.IsHeroDead;
            var trapCount = GetEntityQuery(typeof(TrapComponent)).CalculateEntityCount();
            // Each entity is visited once per run and adds at most one entry, and AddNoResize
            // cannot grow the list, so capacity must cover every TrapComponent entity.
            if (itemEntityBuffer.Capacity < trapCount)
            {
                itemEntityBuffer.Capacity = trapCount;
            }
            var itemEnBuffer = itemEntityBuffer.AsParallelWriter();
            // Per trap: while off the floor its timer counts down; at zero the rise curve plays
            // until its last frame sets onFloor; then actionTimer counts down and the sink curve
            // plays; when that ends the timer is reloaded from cooldown and the cycle repeats.
            Dependency = Entities
                .WithReadOnly(streamHashMap)
                .ForEach((Entity en, int entityInQueryIndex, ref TrapComponent tc, ref Translation trans, ref Rotation rot) =>

                {
                    // Only SpikesUp traps are animated; a trap switched to None after a missing
                    // curve drops out here on later frames.
                    if (tc.appearAnimationType != StreamAnimationType.None
                        && tc.appearAnimationType == StreamAnimationType.SpikesUp)
                    {
                        // While the hero is dead every trap keeps its timers and height unchanged.
                        if (heroDead) return;
                        
                        // One-time spawn setup: the trap moves to its spawn height and gets a
                        // start delay in [0.15, randomTimeStart) seeded from its position and
                        // entity hashes; Random rejects a zero seed, so 1 is used instead.
                        if (tc.randActiveWhenSpawn)
                        {
                            var spawnPosition = trans.Value;
                            spawnPosition.y = tc.posYOffsetWhenSpawn;
                            trans.Value = spawnPosition;

                            var seed = (uint)(trans.Value.GetHashCode() + en.GetHashCode());

                            var random = new Random(seed == 0 ? 1 : seed);
                            tc.timer = random.NextFloat(0.15f, tc.randomTimeStart);
                            tc.randActiveWhenSpawn = false;
                        }


                        if (!tc.onFloor)
                            tc.timer -= deltatime;

                        // The cached value gates the rise, while the later check reads the live
                        // field, so on the frame the rise ends the hold countdown already starts.
                        var onFloor = tc.onFloor;
                        if (tc.timer <= 0)
                        {
                            if (!onFloor)
                            {
                                PlayAnimationStream(ref streamHashMap, ref tc, ref trans, deltatime);

                                // y first reaching 0 marks the trap as surfaced; activedOnFloor
                                // limits this to one event and one buffer entry per cycle until
                                // the sink resets it.
                                if (trans.Value.y >= 0 && !tc.activedOnFloor)
                                {
                                    //publish event to play particle vfx
                                    
                                    eventActiveTrap.Enqueue(new InteractiveEvent(tc.trapID, trans.Value, en, float3.zero));
                                    itemEnBuffer.AddNoResize(new TrapInfo{entity = en, id = tc.trapID});
                                    tc.activedOnFloor = true;
                                }
                            }

                            if (tc.onFloor)
                            {
                                tc.actionTimer -= deltatime;
                                if (tc.actionTimer <= 0)
                                {
                                    PlaySpikesDownAnimation(ref streamHashMap, ref tc, ref trans, deltatime);
                                }
                            }
                        }
                    }
                }).ScheduleParallel(Dependency);

            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        /// <summary>
        /// Advances displayFrame by speed frames per second, e.g. speed 30 and delta 0.02 add 0.6
        /// frames. Passing the last frame index starts the hold: onFloor is set, actionTimer is
        /// loaded from durationAct and the sink position is reset. Height is still applied that
        /// frame, clamped to the last frame.
        /// </summary>
        private static void PlayAnimationStream(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap,
            ref TrapComponent tc, ref Translation trans, float delta)
        {
            #region work

            if (!streamHashMap.ContainsKey((int)tc.appearAnimationType))
            {
                tc.appearAnimationType = StreamAnimationType.None;
                return;
            }

            ref var nativeAnimDesc = ref streamHashMap[(int)tc.appearAnimationType].Value;


            tc.displayFrame += delta * nativeAnimDesc.speed;


            if (tc.displayFrame > nativeAnimDesc.frameCount - 1)
            {
                tc.secondFrame = 0;
                tc.actionTimer = tc.durationAct;
                tc.onFloor = true;
            }


            ApplyAppearStreamHeight(ref tc, ref trans, ref nativeAnimDesc);

            #endregion
        }

        /// <summary>
        /// Sink counterpart driven by secondFrame; past its last frame it resets the rise position,
        /// reloads timer from cooldown and clears onFloor and activedOnFloor so the next cycle
        /// starts off the floor.
        /// </summary>
        private static void PlaySpikesDownAnimation(
            ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap,
            ref TrapComponent tc, ref Translation trans, float delta)
        {
            #region work

            // Without a SpikesDown curve the trap is set to None and stays at its current height,
            // skipped from then on.
            if (!streamHashMap.ContainsKey((int)StreamAnimationType.SpikesDown))
            {
                tc.appearAnimationType = StreamAnimationType.None;
                return;
            }

            ref var nativeAnimDesc = ref streamHashMap[(int)StreamAnimationType.SpikesDown].Value;


            tc.secondFrame += delta * nativeAnimDesc.speed;

            if (tc.secondFrame > nativeAnimDesc.frameCount - 1)
            {
                tc.displayFrame = 0;
                tc.timer = tc.cooldown;
                tc.onFloor = false;
                tc.activedOnFloor = false;
            }

            ApplySpikesDownStreamHeight(ref tc, ref trans, ref nativeAnimDesc);

            #endregion
        }

        /// <summary>
        /// Samples the curve at displayFrame, blending neighbouring frames linearly. With 5 frames
        /// and displayFrame 2.4, the indices are 2 and 3, t is 0.4 and y = lerp(s[2], s[3], 0.4);
        /// at 4.7 the frame clamps to 4, both indices are 4, t is 0 and y is s[4].
        /// </summary>
        private static void ApplyAppearStreamHeight(ref TrapComponent tc, ref Translation trans, ref NativeAnimationStreamDesc desc)
        {
            #region work
            
            var frame = math.clamp(tc.displayFrame, 0, desc.frameCount - 1);
            
            var frameFloor = math.max(0, (int)math.floor(frame));
            var frameCeil = math.min(desc.frameCount - 1, frameFloor + 1);


            // Equal indices occur only at the last frame; the guard keeps unlerp from dividing by
            // zero.
            var t = frameFloor == frameCeil ? 0 : math.unlerp(frameFloor, frameCeil, frame);
            
            var scaleFrameFloor = desc.scaleStream[frameFloor];
            var scaleFrameCeil = desc.scaleStream[frameCeil];
            
            var translation = trans.Value;
            translation.y = math.lerp(scaleFrameFloor, scaleFrameCeil, t);
            trans.Value = translation;

            #endregion
        }

        /// <summary>
        /// Same sampling on the sink curve, read at secondFrame.
        /// </summary>
        private static void ApplySpikesDownStreamHeight(ref TrapComponent tc, ref Translation trans, ref NativeAnimationStreamDesc desc)
        {
            #region work

            var frame = math.clamp(tc.secondFrame, 0, desc.frameCount - 1);

            var frameFloor = math.max(0, (int) math.floor(frame));
            var frameCeil = math.min(desc.frameCount-1, frameFloor+1);


            var t = frameFloor == frameCeil ? 0 : math.unlerp(frameFloor, frameCeil, frame);

            var scaleFrameFloor = desc.scaleStream[frameFloor];
            var scaleFrameCeil = desc.scaleStream[frameCeil];
            var translation = trans.Value;
            translation.y = math.lerp(scaleFrameFloor, scaleFrameCeil, t);
            trans.Value = translation;

            #endregion
        }

        /// <summary>
        /// Pairs a surfaced trap's entity with its id so HandleJobComplete can read its transform
        /// and spawn the cast.
        /// </summary>
        [Serializable] 
        public struct TrapInfo
        {
            public Entity entity;
            public TrapID id;
        }
    }
}
