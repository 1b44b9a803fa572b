/*
 * Drives enemy death playback. Each update advances a per-entity death animation frame. When the
 * animation ends, the entity is either destroyed or, for kept-alive dead prefabs, waits out a
 * timer and then sinks as a per-enemy height curve is sampled into its Y position. The curves are
 * baked once in OnCreate into blob assets keyed by enemy ID and are freed in OnDestroy. Updates do
 * nothing until Resolve supplies the game state provider, and at end of level every matching
 * entity is destroyed at once.
 */
using System;
using NORDEVEX_SHARED;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Assertions;
using VContainer;

namespace NORDEVEX
{
    public class EnemyDeathCleanSystem : SystemBase, IDynamicResolveSystem
    {
        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        /// <summary>
        /// Maps enemy ID to its baked sink curve; several IDs may point at the same blob, which is
        /// owned by _streamSinkCache.
        /// </summary>
        NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> _streamSinkDownMap;
        /// <summary>
        /// Keyed by the scale stream asset's instance ID, so enemies sharing one asset share one
        /// blob.
        /// </summary>
        NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> _streamSinkCache;
        IGameStateProvider _gameStateProvider;
        bool _resolved;
        
        public void UnResolve()
        {
            _resolved = false;
        }

        /// <summary>
        /// Must be called before OnUpdate does any work, since _gameStateProvider is only read
        /// after _resolved is set.
        /// </summary>
        public void Resolve()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();

            var configData = UnityEngine.Resources.Load<EnemyManifest>("Manifests/EnemyDataManifest");

            _streamSinkDownMap =
                new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>>(configData.list.Count,
                    Allocator.Persistent);
            _streamSinkCache = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>>(
                configData.list.Count, Allocator.Persistent);

            foreach (var enemyData in configData.list)
            {
                // Enemies without a sink stream get no map entry; at runtime such dead prefabs
                // drop keepAlive as soon as sinking would start.
                if (enemyData.streamSinkDownToGround.scaleStream == null) continue;
                int instanceId = enemyData.streamSinkDownToGround.scaleStream.GetInstanceID();

                if (_streamSinkCache.ContainsKey(instanceId))
                {
                    _streamSinkDownMap[(int)enemyData.enemyID] = _streamSinkCache[instanceId];
                }
                else
                {
                    var config = enemyData.streamSinkDownToGround;
                    
                    using var blobBuilder = new BlobBuilder(Allocator.Temp, 65536);
                    
                    ref var root = ref blobBuilder.ConstructRoot<NativeAnimationStreamDesc>();
                    root.speed = config.playBackSpeed;
                    var frameCount = config.scaleStream.stream.Length;
                    root.frameCount = frameCount;

                    var arrayBuilder = blobBuilder.Allocate(ref root.scaleStream, frameCount);
                    var srcStream = config.scaleStream.stream;
                    for (int i = 0; i < frameCount; i++) arrayBuilder[i] = srcStream[i];

                    var blobRefs = blobBuilder.CreateBlobAssetReference<NativeAnimationStreamDesc>(Allocator.Persistent);

                    _streamSinkCache[instanceId] = blobRefs;
                    _streamSinkDownMap[(int)enemyData.enemyID] = blobRefs;
                }
            }
        }

        protected override void OnDestroy()
        {
            // Disposing through the cache frees each shared blob exactly once, whereas iterating
            // the ID map would reach shared blobs repeatedly.
            foreach (var kv in _streamSinkCache)
            {
                kv.Value.Dispose();
            }

            _streamSinkDownMap.Dispose();
            _streamSinkCache.Dispose();
        }

        protected override void OnUpdate()
        {
            if (!_resolved)
            {
                return;
            }
            
            bool clearNow = _gameStateProvider.IsEndOfLevelState;
            float dt = Time.DeltaTime;

            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();

            // Copied to a local because the ForEach lambda can capture locals but not system
            // fields.
            var streamSinkDownMap = _streamSinkDownMap;

            Entities
                .WithName("PlayDeathAnimations")
                .WithBurst()
                .WithReadOnly(streamSinkDownMap)
                .ForEach((Entity en, int entityInQueryIndex,
                    ref EnemyDeathComponent ed, ref DisplayFrame df, ref Translation trans) =>
                {
                    if (clearNow)
                    {
                        ecb.DestroyEntity(entityInQueryIndex, en);
                        return;
                    }

                    // With playbackSpeed 20 and dt 0.05, the frame grows by 1 per update. With
                    // frameCount 10, frame 10 sets sinkActive but is not yet past the end, and
                    // frame 11 destroys the entity unless keepAlive is set.
                    ed.currentFrame += dt * ed.playbackSpeed;
                    df.Value = ed.currentFrame;

                    if (ed.currentFrame >= ed.frameCount)
                    {
                        ed.sinkActive = true;
                    }

                    if (ed.currentFrame > ed.frameCount && !ed.keepAlive)
                    {
                        ecb.DestroyEntity(entityInQueryIndex, en);
                        return;
                    }

                    // Kept-alive entities hold their last frame on display instead of running past
                    // the animation end.
                    if (ed.keepAlive && df.Value > ed.frameCount)
                    {
                        df.Value = ed.frameCount;
                    }

                    if (ed.sinkActive && ed.isDeadPrefab)
                    {
                        // Sinking waits until sinkTimer has counted down to zero, and the entity
                        // stays in place meanwhile.
                        if (ed.sinkTimer > 0f)
                        {
                            ed.sinkTimer -= dt;
                            return;
                        }

                        if (streamSinkDownMap.ContainsKey((int)ed.enemyID))
                        {
                            ref var config = ref streamSinkDownMap[(int)ed.enemyID].Value;
                            ed.sinkFrame += dt * config.speed;
                            trans.Value.y = config.Sample(ed.sinkFrame);

                            // Clearing keepAlive lets the next update destroy the entity, because
                            // currentFrame is already beyond frameCount by then.
                            if (ed.sinkFrame >= config.frameCount - 1)
                            {
                                ed.keepAlive = false;
                            }
                        }
                        else
                        {
                            ed.keepAlive = false;
                        }
                    }
                }).ScheduleParallel();

            // Makes command buffer playback wait for this job, so the queued destroys run only
            // after it finishes.
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
        }
    }
}
