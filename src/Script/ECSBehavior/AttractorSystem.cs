/*
 * Moves pickup entities toward the hero each frame and turns the ones that arrive into rewards.
 * OnCreate builds persistent lookups of scalar and 3D animation curves from a resource manifest.
 * Resolve must run before OnUpdate does any work, because it fills the service fields that
 * OnUpdate and HandleJobCompletion use. Each update chains two parallel jobs: MarkAttractedJob
 * freezes physics on eligible pickups, and AttractToHeroJob plays appear, idle and homing
 * animations. On arrival, AttractToHeroJob appends an AttractedData to a shared list and queues
 * the entity's destruction. HandleJobCompletion is then handed to TaskMasterSystem with the jobs'
 * handle, and it sums that list into experience, health, gold and other effects.
 */
using System.Runtime.CompilerServices;
using Unity.Entities;
using Unity.Physics;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Burst;
using UnityEngine;
using NORDEVEX.Shared;
using VContainer;
using Assert = UnityEngine.Assertions.Assert;

namespace NORDEVEX
{
    public partial class AttractorSystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// Plays back the structural changes recorded by both jobs. The jobs' handle is registered
        /// with it so playback waits for them.
        /// </summary>
        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        /// <summary>
        /// Receives each update's combined job handle together with HandleJobCompletion.
        /// </summary>
        TaskMasterSystem _taskMasterSystem;

        /// <summary>
        /// Filled in parallel by AttractToHeroJob with one entry per pickup that reached the hero.
        /// Entries are added with AddNoResize, so capacity must cover every entity in the attract
        /// query before the job runs.
        /// </summary>
        NativeList<AttractedData> _attractorCollector;
        BlobAssetStore blobAssetStore;
        /// <summary>
        /// Maps a StreamAnimationType, cast to int, to a scalar curve blob used by the appear
        /// (scale) and idle (vertical bob) animations. The blobs are owned here and disposed in
        /// OnDestroy.
        /// </summary>
        NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> _streamHashMap ;

        NativeList<BlobAssetReference<NativeAnimationStream3Desc>> _stream3List;
        /// <summary>
        /// 3D curve blobs keyed by int StreamAnimationType. Homing always reads the
        /// BouncingAttractor entry, so the manifest must provide one.
        /// </summary>
        [ReadOnly]
        NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> _stream3HashMap ;

        // 의존성 서비스들
        IHeroPositionProvider?          _positionProvider;
        /// <summary>
        /// These services are null until Resolve runs, which is why OnUpdate returns early while
        /// _resolved is false.
        /// </summary>
        IHeroSystemStat?                _statProvider;
        IGameStateProvider?             _gameStateProvider;
        ICharacterStatProvider?         _charStatProvider;
        ISoundPlayer?               _soundPlayer;
        ICharacterActor?           _characterActor;
        IDamageNumberProvider?         _damageNumberProvider;
        GameConfig?                     _gameConfig;

        /// <summary>
        /// Gate for OnUpdate: set by Resolve and cleared by UnResolve.
        /// </summary>
        bool _resolved = false;

        /// <summary>
        /// Updates skip all work until Resolve runs again. Service references already fetched stay
        /// in their fields.
        /// </summary>
        public void UnResolve() { _resolved = false; }

        public void Resolve()
        {
            _positionProvider      = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _statProvider          = CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
            _gameStateProvider     = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _soundPlayer       = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _characterActor      = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _charStatProvider      = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _damageNumberProvider          = CoreLifetimeScope.SharedContainer.Resolve<IDamageNumberProvider>();
            _gameConfig            = _gameStateProvider.GameConfig;
            _resolved = true;
        }

        protected override void OnCreate()
        {
            // The manifest drives both lookups; each map is sized to its list's count.
            var streamManifest = Resources.Load<AnimationStreamManifest>("Manifests/AnimationStreamManifest");
            blobAssetStore = new BlobAssetStore();
            _streamHashMap = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>>(streamManifest.streamDescriptions.Count, Allocator.Persistent);
            foreach (var stream in streamManifest.streamDescriptions)
            {
                // Each scalar stream is built into a blob and keyed by its enum value; a duplicate
                // animation type replaces the earlier entry.
                _streamHashMap[(int)stream.animationType] = AnimationStreamBuilder.Build(stream);
            }
            _stream3List = new NativeList<BlobAssetReference<NativeAnimationStream3Desc>>(0, Allocator.Persistent);
            _stream3HashMap = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>>(streamManifest.stream3Descriptions.Count, Allocator.Persistent);
            foreach (var stream3 in streamManifest.stream3Descriptions)
            {
                // A temporary builder lays out a root holding the speed, frame count and a blob
                // array of samples copied one by one. The blob is then created in persistent
                // memory and the builder disposed, so only the blob outlives the iteration.
                var builder = new BlobBuilder(Allocator.Temp);
                ref var desc = ref builder.ConstructRoot<NativeAnimationStream3Desc>();
                desc.speed = stream3.speed;
                // frameCount is the number of samples; the playback code treats frameCount-1 as
                // the last frame index.
                desc.frameCount = stream3.stream3.stream.Length;
                var array = builder.Allocate(ref desc.stream3, desc.frameCount);
                for (int i = 0; i < desc.frameCount; ++i)
                {
                    array[i] = stream3.stream3.stream[i];
                }
                _stream3HashMap[(int)stream3.animationType] = builder.CreateBlobAssetReference<NativeAnimationStream3Desc>(Allocator.Persistent);
                builder.Dispose();
            }
        }

        protected override void OnUpdate()
        {
            // Until services are resolved, _positionProvider and _statProvider are null, so
            // nothing is scheduled.
            if (!_resolved)
            {
                return;
            }
            // AttractToHeroJob adds at most one entry per entity, and AddNoResize cannot grow the
            // list. Capacity is therefore raised to the query's entity count first: with 250
            // pickups and capacity 100, capacity becomes 250.
            var count = _attractToHeroQuery.CalculateEntityCount();
            if (_attractorCollector.Capacity < count)
            {
                _attractorCollector.Capacity = count;
            }
            // Drops the previous update's entries, so HandleJobCompletion must have consumed them
            // by now.
            _attractorCollector.Clear();
            // The hero position is sampled once on the main thread and copied into the job by
            // value.
            var targetPos = _positionProvider!.TargetPosition3;
            // Both jobs share one parallel writer, and its commands are played back by the
            // end-simulation system.
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();
            // This job is scheduled first and its handle becomes Dependency. The attract job
            // therefore runs after it and sees the attracted flag and the zeroed velocity; both
            // jobs write AttractorComponent.
            ScheduleMarkAttractedJob(ecb);
            // targetPosMiddle is the hero position raised 0.75 on y and is used only for range
            // tests. The global range is 1.5 with a bonus of 0. Speed grows 5 per second up to 30,
            // and new attraction starts only while the hero is alive.
            ScheduleAttractToHeroJob(targetPos, targetPos + new float3(0, 0.75f, 0), Time.DeltaTime, 1.5f, 0, _attractorCollector.AsParallelWriter(),
                !_statProvider!.IsHeroDead, _streamHashMap, _stream3HashMap, ecb, 5, 30);
            // Makes ECB playback wait for both chained jobs.
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
            // The same handle goes to TaskMasterSystem along with HandleJobCompletion, which reads
            // _attractorCollector on the main thread.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobCompletion);
        }

        protected override void OnDestroy()
        {
            _attractorCollector.Dispose();
            // The blobs in both maps are disposed before the maps that hold them.
            foreach (var stream in _streamHashMap)
            {
                stream.Value.Dispose();
            }
            foreach (var stream3 in _stream3HashMap)
            {
                stream3.Value.Dispose();
            }
            _streamHashMap.Dispose();
            foreach (var stream in _stream3List)
            {
                stream.Dispose();
            }
            _stream3HashMap.Dispose();
            _stream3List.Dispose();
            // The blob asset store is disposed last.
            blobAssetStore.Dispose();
        }

        /// <summary>
        /// Debug helper that logs every sample of the list's first blob. The list must be
        /// non-empty.
        /// </summary>
        static void InspectStream3(ref NativeList<BlobAssetReference<NativeAnimationStream3Desc>> streamList)
        {
            ref var stream = ref streamList[0].Value;
            for (int i = 0; i < stream.frameCount; ++i)
            {
                Debug.Log("Stream3 " + i + " -> " + stream.stream3[i]);
            }
        }

        /// <summary>
        /// Debug helper that walks one scale stream with t = 1, 2, … and logs the clamped frame
        /// position, its neighbouring frames and the blend weight. With frameCount 4, t = 4 clamps
        /// to 3, so prevDf and nextDf are both 3 and the weight is 0.
        /// </summary>
        static void InspectStream(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap, StreamAnimationType animType)
        {
            ref var stream = ref streamHashMap[(int)animType].Value;
            var t = 0f;
            for (int i = 0; i < stream.frameCount; ++i)
            {
                t += 1;
                var df = math.clamp(t, 0, stream.frameCount - 1);
                int prevDf = math.max(0, (int)math.floor(df));
                int nextDf = math.min(stream.frameCount - 1, prevDf + 1);
                var td = prevDf == nextDf ? 0 : math.unlerp(prevDf, nextDf, df);
                var v1 = stream.scaleStream[prevDf];
                var v2 = stream.scaleStream[nextDf];
                UnityEngine.Debug.Log($"Inspect Stream idx {i} df {df} prevDf {prevDf} nextDf {nextDf} t {td} v1 {v1} v2 {v2}");
            }
        }

        /// <summary>
        /// Advances the homing animation and moves the pickup toward the hero's centre, returning
        /// true once it has arrived. The curve's x sample is a blend weight: 0 means a straight
        /// step at the target, and 1 means a step along the rotated y/z offset. Both vectors are
        /// scaled by the current speed, which also grows here. Running past the last frame only
        /// clears attractAnimation; on the next update the caller re-checks range and restarts
        /// homing from frame 0.
        /// </summary>
        static bool PlayVelocityAnimationStream3(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap, 
            ref AttractorComponent ae, ref Translation trans, ref CompositeScale scale, float delta,
            float3 targetPos)
        {
            ref var stream = ref stream3HashMap[(int)StreamAnimationType.BouncingAttractor].Value;
            // Frames advance by delta × stream speed × animationParams.z. For example, 0.02 × 30 ×
            // 1 gives 0.6 frames.
            var frame = delta * stream.speed * ae.animationParams.z;
            ae.displayFrame += frame;
            if(ae.displayFrame > stream.frameCount-1)
            {
                ae.attractAnimation = false;                
            }
            // Progress is 0 at the first frame and 1 at the last, and it can exceed 1 on the call
            // that overruns.
            var progress = ae.displayFrame / (stream.frameCount-1);
            const float startShrinkAt = 0.5f;
            if (progress >= startShrinkAt)
            {
                // The shrink covers the second half of the animation. At progress 0.75, s is 0.5
                // and the scale is 0.75 × targetScale, reaching half size at progress 1. lerp is
                // not clamped, so progress 1.2 gives 0.4 × targetScale.
                var s = (progress - startShrinkAt) / (1-startShrinkAt);
                scale.Value = float4x4.Scale(math.lerp(ae.targetScale, ae.targetScale/2, s));
            }

            // Adds 5 per second on top of the caller's increase. The caller caps speed at maxSpeed
            // first, but this addition is not capped.
            ae.speed += 5 * delta;
            // Interpolates between neighbouring frames. displayFrame 2.4 gives prevDf 2, nextDf 3
            // and t 0.4. At the last frame both indices are equal and t is 0.
            var df = math.clamp(ae.displayFrame, 0, stream.frameCount - 1);
            int prevDf = math.max(0, (int)math.floor(df));
            int nextDf = math.min(stream.frameCount - 1, prevDf + 1);
            var t = prevDf == nextDf ? 0 : math.unlerp(prevDf, nextDf, df);
            // x stays unscaled because it is used as the blend weight. y is scaled by
            // animationParams.x and z by animationParams.z.
            var sample = math.lerp(stream.stream3[prevDf], stream.stream3[nextDf], t) * new float3(1, ae.animationParams.x, ae.animationParams.z);
            var scaleFactor = sample.x;
            sample.x = 0;
            // The offset is rotated into the pickup's own orientation after x is zeroed, so only y
            // and z give the sideways motion.
            var animDirection = math.rotate(ae.rotation, sample);
            // The height is fixed at 0.75 whatever the hero's y is.
            targetPos.y = 0.75f; //hero's center
            var d = math.distance(trans.Value, targetPos);
            var animStep = math.lerp(math.normalize(targetPos - trans.Value)*(ae.speed * delta), animDirection * ae.speed * delta, scaleFactor);
            // If this step would overshoot, the pickup snaps to the target and counts as arrived.
            if (math.length(animStep) > d)
            {
                trans.Value = targetPos;
                ae.attractAnimation = false;
                return true;
            }
            trans.Value += animStep;
            d = math.distance(trans.Value, targetPos);
            // Ending within 0.3 units also counts as arrival, snapping to the target.
            if (d < 0.3)
            {
                trans.Value = targetPos;
                ae.attractAnimation = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plays a 3D offset curve around ae.origin. The stream is picked once per pickup by a
        /// random index seeded from animationParams and position, and streamId is -1 until it is
        /// chosen. The animation ends, by setting appearAnimationType to None, when the list is
        /// empty, the pickup is already attracted, or the last frame is passed.
        /// </summary>
        static void PlayAnimationStream3(ref NativeList<BlobAssetReference<NativeAnimationStream3Desc>> stream3List, 
            ref AttractorComponent ae, ref Translation trans, float delta)
        {
            if(stream3List.Length == 0)
            {
                ae.appearAnimationType = StreamAnimationType.None;
                return;
            }
            if(ae.attracted)
            {
                ae.appearAnimationType = StreamAnimationType.None;
                return;
            }
            if(ae.streamId == -1)
            {
                var random = VectorKit.GetRandom(ae.animationParams.GetHashCode(), trans.Value);
                ae.streamId = (short) random.NextInt(0, stream3List.Length);
            }
            ref var stream = ref stream3List[ae.streamId].Value;
            var frame = delta * stream.speed * ae.animationParams.z;
            ae.displayFrame += frame;
            if (ae.displayFrame > stream.frameCount - 1)
            {
                ae.appearAnimationType = StreamAnimationType.None;
            }
            var df = math.clamp(ae.displayFrame, 0, stream.frameCount - 1);
            int prevDf = math.max(0, (int)math.floor(df));
            int nextDf = math.min(stream.frameCount - 1, prevDf + 1);
            var t = prevDf == nextDf ? 0 : math.unlerp(prevDf, nextDf, df);
            // Unlike the homing version, z is scaled here by animationParams.y.
            var sample = math.lerp(stream.stream3[prevDf], stream.stream3[nextDf], t) * new float3(1, ae.animationParams.x, ae.animationParams.y);
            trans.Value = ae.origin + math.rotate(ae.rotation, sample);
        }

        /// <summary>
        /// Appear animation: scales the pickup uniformly by the sampled value times targetScale. A
        /// type missing from the map ends it immediately. After the last frame the type becomes
        /// None, and the caller then resets displayFrame.
        /// </summary>
        static void PlayAnimationStream(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap, 
            ref AttractorComponent ae, ref CompositeScale scale, float delta)
        {
            if(!streamHashMap.ContainsKey((int)ae.appearAnimationType))
            {
                ae.appearAnimationType = StreamAnimationType.None;
                return;
            }
            ref var stream = ref streamHashMap[(int)ae.appearAnimationType].Value;
            ae.displayFrame += delta * stream.speed;
            if (ae.displayFrame > stream.frameCount - 1)
            {
                ae.appearAnimationType = StreamAnimationType.None;
            }
            scale.Value = float4x4.Scale(stream.Sample(ae.displayFrame) * ae.targetScale);
        }

        /// <summary>
        /// Idle bob: adds the sampled value to a fixed base height, so the motion does not drift,
        /// and keeps x and z. The frame loops back to 0 after the last frame. A type missing from
        /// the map disables the idle animation.
        /// </summary>
        static void PlayVelocityAnimationStream(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap, 
            ref AttractorComponent ae, ref Translation trans, float currentY, float delta)
        {
            if(!streamHashMap.ContainsKey((int)ae.idleAnimationType))
            {
                ae.idleAnimationType = StreamAnimationType.None;
                return;
            }
            ref var stream = ref streamHashMap[(int)ae.idleAnimationType].Value;
            ae.displayFrame += delta * stream.speed;
            if (ae.displayFrame > stream.frameCount - 1)
            {
                ae.displayFrame = 0;
            }
            trans.Value = new float3(trans.Value.x, currentY + stream.Sample(ae.displayFrame), trans.Value.z);
        }

        /// <summary>
        /// Experience, health and gold are summed and each applied once, so many arrivals in one
        /// update cost one call and one throttled sound. The remaining types are applied per entry.
        /// </summary>
        void HandleJobCompletion()
        {
            //Convert all the Exp to the one Actor consumes.
            if (_attractorCollector.Length>0)
            {
                var expTargetPos = _positionProvider!.TargetPosition3;
                float expAmount = 0;
                float restoreHPAmount = 0;
                int goldAmount = 0;
                int goldAttractCount = 0;
                int healthpointAttractCount = 0;

                foreach (var attractedData  in _attractorCollector)
                {
                    switch (attractedData.type)
                    {
                        case AttractorType.Experience:
                            expAmount += attractedData.value;
                            break;
                        case AttractorType.Healthpoint:
                            // Health pickups carry a fraction of max health: a value of 0.1 with
                            // MaxHealth 200 restores 20.
                            var healthpoint =  attractedData.value * _charStatProvider!.MaxHealth;
                            restoreHPAmount += healthpoint;
                            goldAttractCount++;
                            healthpointAttractCount++;
                            break;
                        case AttractorType.Gold:
                            goldAttractCount ++;
                            // Gold is rounded per entry before summing, so values 3.4 and 1.6 add
                            // 3 + 2 = 5.
                            goldAmount += (int)math.round(attractedData.value);
                            break;
                        case AttractorType.Invulnerable:
                            // The entry's value is passed straight through to the actor.
                            _characterActor!.SetInvulnerability(attractedData.value, true, true);
                            break;
                        case AttractorType.ExpandInventory:
                            _characterActor!.IncreaseInventoryPoints();
                            break;
                        case AttractorType.MetaCurrency1:
                        // Both meta currency types share the same rounded AddMetaCurrency call.
                        case AttractorType.MetaCurrency2:
                            _characterActor!.AddMetaCurrency((int)math.round(attractedData.value), false);
                            break;
                        case AttractorType.PotionIncreaseMeleePower:
                            // The power-up is stored permanently, stats are rebuilt so it takes
                            // effect, and then floating text shows the value.
                            _characterActor!.AddPermanentPowerUp(new Powerup(){  powerupStatID = PowerUpStatID.MeleeAttack,  value = attractedData.value});
                            _characterActor!.RebuildStat();
                            _damageNumberProvider!.SpawnPowerUpText(attractedData.value,  PowerUpStatID.MeleeAttack);
                            break;
                    }
                }
                // Only positive totals are applied, so an update in which only other types arrived
                // plays no experience or gold sound.
                if (expAmount>0)
                {
                    _characterActor!.AddExperience(expAmount);
                    _soundPlayer!.PlayThrottledSFXSound(GameSoundID.ATTRACT_EXP);
                }
                if (restoreHPAmount>0)
                {
                    _characterActor!.RestoreHealthpoint(restoreHPAmount, true, true, HealthRestorationSource.MagnetAttraction, true);
                }
                if (goldAmount>0)
                {
                    _characterActor!.AddGold(goldAmount, false);
                    _soundPlayer!.PlayThrottledSFXSound(GameSoundID.ATTRACT_GOLD);
                }
            }
        }

        protected override void OnCreateForCompiler()
        {
            base.OnCreateForCompiler();
            // The initial capacity is 100; OnUpdate grows it to the query size when needed.
            _attractorCollector = new NativeList<AttractedData>(100, Allocator.Persistent); //may be middle of loop, or next frame's beginning.
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            // The mark query needs only the attractor and the physics components. The attract
            // query also needs Translation and CompositeScale, so a pickup without those is marked
            // but never moved or collected.
            _markAttractedQuery = GetEntityQuery(new EntityQueryDesc{
                All = new ComponentType[]{
                    ComponentType.ReadWrite<AttractorComponent>(),
                    ComponentType.ReadWrite<PhysicsMass>(),
                    ComponentType.ReadWrite<PhysicsVelocity>()}});
            _attractToHeroQuery = GetEntityQuery(new EntityQueryDesc{
                All = new ComponentType[]{
                    ComponentType.ReadWrite<AttractorComponent>(),
                    ComponentType.ReadWrite<Translation>(),
                    ComponentType.ReadWrite<CompositeScale>(),
                    ComponentType.ReadWrite<PhysicsMass>(),
                    ComponentType.ReadWrite<PhysicsVelocity>()}});
            // The handles are created once here and refreshed with Update before every schedule.
            this._attractorTypeHandle = this.GetComponentTypeHandle<AttractorComponent>(false);
            this._physicsMassTypeHandle = this.GetComponentTypeHandle<PhysicsMass>(false);
            this._physicsVelocityTypeHandle = this.GetComponentTypeHandle<PhysicsVelocity>(false);
            this._translationTypeHandle = this.GetComponentTypeHandle<Translation>(false);
            this._compositeScaleTypeHandle = this.GetComponentTypeHandle<CompositeScale>(false);
        }

        static readonly SharedStatic<int> MagnetField = SharedStatic<int>.GetOrCreateUnsafe(0, 2940484078285371859L, -8855960261167295402L);
        class IntFieldKey {}
        /// <summary>
        /// Runs once per chunk of the mark query and sets up pickups for homing.
        /// </summary>
        [NoAlias]
        [BurstCompile(FloatMode = FloatMode.Default, FloatPrecision = FloatPrecision.Standard, CompileSynchronously = false)]
        private struct MarkAttractedJob : IJobEntityBatchWithIndex
        {
            /// <summary>
            /// Records the components added to Invulnerable pickups; they exist only after
            /// end-of-simulation playback.
            /// </summary>
            public EntityCommandBuffer.ParallelWriter ecb;
            [ReadOnly] public EntityTypeHandle entityTypeHandle;
            public ComponentTypeHandle<AttractorComponent> attractorTypeHandle;
            public ComponentTypeHandle<PhysicsMass> physicsMassTypeHandle;
            public ComponentTypeHandle<PhysicsVelocity> physicsVelocityTypeHandle;
            /// <summary>
            /// Runs once per pickup, because attracted is set here. Listed types get zero inverse
            /// mass, zero inverse inertia and zero linear velocity, so physics stops moving them
            /// while the attract job drives their Translation. Invulnerable pickups keep their
            /// physics and instead receive scale, clean-control, frame-animation and display-frame
            /// components. Any other type is left unmarked and checked again every update.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void MarkAttracted(Entity en, int entityInQueryIndex, [NoAlias] ref AttractorComponent ae, [NoAlias] ref PhysicsMass physicMass, [NoAlias] ref PhysicsVelocity vel)
            {
                if (!ae.attracted)
                {
                    if(ae.attractorType == AttractorType.Experience ||  ae.attractorType == AttractorType.Gold || 
                        ae.attractorType == AttractorType.Healthpoint || ae.attractorType == AttractorType.ExpandInventory || 
                        ae.attractorType == AttractorType.MetaCurrency1 || ae.attractorType == AttractorType.MetaCurrency2 ||
                        ae.attractorType == AttractorType.PotionIncreaseMeleePower)
                    {
                        ae.attracted = true;
                        physicMass.InverseMass = 0;
                        physicMass.InverseInertia = float3.zero;
                        vel.Linear = float3.zero;
                    }
                    else if(ae.attractorType == AttractorType.Invulnerable)
                    {
                        ae.attracted = true;
                        ecb.AddComponent<NonUniformScale>(entityInQueryIndex, en, new NonUniformScale
                        {
                            Value = (float3)ae.targetScale
                        });
                        ecb.AddComponent<EnemyCleanControlComponent>(entityInQueryIndex, en, new EnemyCleanControlComponent
                        {
                            delayedActive = true
                        });
                        ecb.AddComponent<FrameControlComponent>(entityInQueryIndex, en, new FrameControlComponent
                        {
                            speed = 1,
                            fps = 30,
                            trackCount = 2,
                            targetTrack = 0,
                            currentTrackId = 0,
                            tracks = new int3(90,91,0),
                            trackPolicies = new int3(-90,0,0),
                            trackSpeeds = new float3(45,45,0)
                        });
                        
                        int _invisibleFootstep = 0;
                        ecb.AddComponent<DisplayFrame>(entityInQueryIndex, en, new DisplayFrame
                        {
                            Value = _invisibleFootstep
                        });
                    }
                }
            }

            /// <summary>
            /// Walks the chunk's entities. The query-wide index (first index plus i) is the ECB
            /// sort key, which keeps parallel command playback in a deterministic order.
            /// </summary>
            public void Execute(ArchetypeChunk chunk, int batchIndex, int indexOfFirstEntityInQuery)
            {
                var entityPtr = InternalCompilerInterface.UnsafeGetChunkEntityArrayIntPtr(chunk, entityTypeHandle);
                var attractorPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<AttractorComponent>(chunk, attractorTypeHandle);
                var physicsMassPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<PhysicsMass>(chunk, physicsMassTypeHandle);
                var physicsVelocityPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<PhysicsVelocity>(chunk, physicsVelocityTypeHandle);
                int count = chunk.Count;
                for (int i = 0; i != count; ++i)
                {
                    int entityInQueryIndex = indexOfFirstEntityInQuery + i;
                    MarkAttracted(InternalCompilerInterface.UnsafeGetCopyOfNativeArrayPtrElement<Entity>(entityPtr, i), entityInQueryIndex, ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<AttractorComponent>(attractorPtr, i), ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<PhysicsMass>(physicsMassPtr, i), ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<PhysicsVelocity>(physicsVelocityPtr, i));
                }
            }
        }
        [NoAlias]
        [BurstCompile(FloatMode = FloatMode.Default, FloatPrecision = FloatPrecision.Standard, CompileSynchronously = false)]
        private partial struct AttractToHeroJob : IJobEntityBatchWithIndex
        {
            /// <summary>
            /// The hero position at scheduling time; homing aims at its x and z, with y forced to
            /// 0.75.
            /// </summary>
            public float3 targetPos;
            /// <summary>
            /// The hero position raised 0.75 on y, used only to decide whether a pickup is in
            /// range.
            /// </summary>
            public float3 targetPosMiddle;
            public float deltatime;
            /// <summary>
            /// The global minimum range, used unless a pickup supplies its own distance.
            /// </summary>
            public float attractDist;
            public float bonusAttractDist;
            
            /// <summary>
            /// AddNoResize fails if capacity is exhausted, which is why OnUpdate sizes the list
            /// first.
            /// </summary>
            public NativeList<AttractedData>.ParallelWriter expCollector;
            /// <summary>
            /// Only blocks the start of homing; pickups already homing keep going.
            /// </summary>
            public bool canAttract;

            [ReadOnly] public NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap;
            [ReadOnly] public NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap;
            public EntityCommandBuffer.ParallelWriter ecb;
            /// <summary>
            /// Per-second speed gain, applied before capping at maxSpeed.
            /// </summary>
            public float currentSpeedIncrease;
            public float maxSpeed;
            
            [ReadOnly] public EntityTypeHandle entityTypeHandle;
            public ComponentTypeHandle<AttractorComponent> attractorTypeHandle;
            public ComponentTypeHandle<Translation> translationTypeHandle;
            public ComponentTypeHandle<CompositeScale> compositeScaleTypeHandle;
            public ComponentTypeHandle<PhysicsMass> physicsMassTypeHandle;
            public ComponentTypeHandle<PhysicsVelocity> physicsVelocityTypeHandle;

            /// <summary>
            /// Per-update state machine. A pending appear animation runs alone and returns.
            /// Otherwise an idle pickup plays its bob until it is in range, and then homing starts.
            /// Once homing, range is not checked again, so the pickup follows the hero even after
            /// it moves away.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void AttractToHero(Entity en, int entityInQueryIndex, [NoAlias] ref AttractorComponent ae, [NoAlias] ref Translation trans, [NoAlias] ref CompositeScale scale, [NoAlias] ref PhysicsMass physicMass, [NoAlias] ref PhysicsVelocity vel)
            {
                if (ae.appearAnimationType != StreamAnimationType.None)
                {
                    PlayAnimationStream(ref streamHashMap, ref ae, ref scale, deltatime);
                    if (ae.appearAnimationType == StreamAnimationType.None)
                    {
                        // Resets the frame counter so the idle animation starts from frame 0 on
                        // later updates.
                        ae.displayFrame = 0;
                    }
                    return;
                }
                if (!ae.attractAnimation)
                {
                    // With useComponentDistance the pickup's own distance is used as is. Otherwise
                    // the range is the larger of its distance and the global one, plus the bonus:
                    // 1.0 and 1.5 with bonus 0 gives 1.5.
                    var dist = ae.useComponentDistance ? ae.attractDistance : math.max(ae.attractDistance, attractDist) + bonusAttractDist;
                    if (!canAttract || math.distance(trans.Value, targetPosMiddle) > dist)
                    {
                        if (ae.idleAnimationType != StreamAnimationType.None)
                        {
                            PlayVelocityAnimationStream(ref streamHashMap, ref ae, ref trans, ae.additionParameters.y, deltatime);
                        }
                        return;
                    }
                    // Entering homing restarts the frame counter and drops any linear velocity
                    // left over from physics.
                    ae.attractAnimation = true;
                    ae.displayFrame = 0;
                    vel.Linear = float3.zero;
                }
                // Speed grows by currentSpeedIncrease × delta up to maxSpeed. For example, 10 + 5
                // × 0.02 gives 10.1.
                ae.speed = math.min(ae.speed + currentSpeedIncrease * deltatime, maxSpeed);
                if (PlayVelocityAnimationStream3(ref stream3HashMap, ref ae, ref trans, ref scale, deltatime, targetPos))
                {
                    // The arrival record carries the type, the bonus value and the subID for
                    // HandleJobCompletion. The entity is destroyed at ECB playback.
                    expCollector.AddNoResize(new AttractedData { type = ae.attractorType, value = ae.bonus, subID = ae.subID });
                    ecb.DestroyEntity(entityInQueryIndex, en);
                }
            }

            /// <summary>
            /// The same chunk walk as the mark job, with Translation and CompositeScale also
            /// fetched.
            /// </summary>
            public void Execute(ArchetypeChunk chunk, int batchIndex, int indexOfFirstEntityInQuery)
            {
                var entityPtr = InternalCompilerInterface.UnsafeGetChunkEntityArrayIntPtr(chunk, entityTypeHandle);
                var attractorPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<AttractorComponent>(chunk, attractorTypeHandle);
                var translationPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<Translation>(chunk, translationTypeHandle);
                var compositeScalePtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<CompositeScale>(chunk, compositeScaleTypeHandle);
                var physicsMassPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<PhysicsMass>(chunk, physicsMassTypeHandle);
                var physicsVelocityPtr = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<PhysicsVelocity>(chunk, physicsVelocityTypeHandle);
                int count = chunk.Count;
                for (int i = 0; i != count; ++i)
                {
                    int entityInQueryIndex = indexOfFirstEntityInQuery + i;
                    AttractToHero(InternalCompilerInterface.UnsafeGetCopyOfNativeArrayPtrElement<Entity>(entityPtr, i), entityInQueryIndex, ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<AttractorComponent>(attractorPtr, i), ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<Translation>(translationPtr, i), ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<CompositeScale>(compositeScalePtr, i), ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<PhysicsMass>(physicsMassPtr, i), ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<PhysicsVelocity>(physicsVelocityPtr, i));
                }
            }
        }
        /// <summary>
        /// These queries and handles are set up once at creation and reused by both schedule
        /// methods.
        /// </summary>
        private EntityQuery _markAttractedQuery;
        private EntityQuery _attractToHeroQuery;
        private ComponentTypeHandle<AttractorComponent> _attractorTypeHandle;
        private ComponentTypeHandle<PhysicsMass> _physicsMassTypeHandle;
        private ComponentTypeHandle<PhysicsVelocity> _physicsVelocityTypeHandle;
        private ComponentTypeHandle<Translation> _translationTypeHandle;
        private ComponentTypeHandle<CompositeScale> _compositeScaleTypeHandle;
        
        /// <summary>
        /// Refreshes only the handles this job uses, fills the job and chains it after the current
        /// Dependency.
        /// </summary>
        void ScheduleMarkAttractedJob(EntityCommandBuffer.ParallelWriter ecb)
        {
            this._attractorTypeHandle.Update(this);
            this._physicsMassTypeHandle.Update(this);
            this._physicsVelocityTypeHandle.Update(this);
            MarkAttractedJob processJob = new MarkAttractedJob();
            processJob.ecb = ecb;
            processJob.entityTypeHandle = this.GetEntityTypeHandle();
            processJob.attractorTypeHandle = _attractorTypeHandle;
            processJob.physicsMassTypeHandle = _physicsMassTypeHandle;
            processJob.physicsVelocityTypeHandle = _physicsVelocityTypeHandle;
            this.Dependency = processJob.ScheduleParallel(_markAttractedQuery, this.Dependency);
        }
        
        void ScheduleAttractToHeroJob(float3 targetPos, float3 targetPosMiddle, float deltatime, float attractDist, float bonusAttractDist, NativeList<AttractedData>.ParallelWriter expCollector, bool canAttract, NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap, NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap, EntityCommandBuffer.ParallelWriter ecb, float currentSpeedIncrease, float maxSpeed)
        {
            // All five handles are refreshed, since a handle that is not updated after structural
            // changes is stale for scheduling.
            this._attractorTypeHandle.Update(this);
            this._translationTypeHandle.Update(this);
            this._compositeScaleTypeHandle.Update(this);
            this._physicsMassTypeHandle.Update(this);
            this._physicsVelocityTypeHandle.Update(this);
            AttractToHeroJob job = new AttractToHeroJob();
			job.targetPos = targetPos;
			job.targetPosMiddle = targetPosMiddle;
			job.deltatime = deltatime;
			job.attractDist = attractDist;
			job.bonusAttractDist = bonusAttractDist;
			job.expCollector = expCollector;
			job.canAttract = canAttract;
			job.streamHashMap = streamHashMap;
			job.stream3HashMap = stream3HashMap;
			job.ecb = ecb;
            job.currentSpeedIncrease = currentSpeedIncrease;
            job.maxSpeed = maxSpeed;
            job.entityTypeHandle = this.GetEntityTypeHandle();
            job.attractorTypeHandle = _attractorTypeHandle;
            job.translationTypeHandle = _translationTypeHandle;
            job.compositeScaleTypeHandle = _compositeScaleTypeHandle;
            job.physicsMassTypeHandle = _physicsMassTypeHandle;
            job.physicsVelocityTypeHandle = _physicsVelocityTypeHandle;
            // Chaining onto Dependency, which already includes the mark job, orders this job after
            // it.
            this.Dependency = job.ScheduleParallel(_attractToHeroQuery, this.Dependency);
        }
    }
}
