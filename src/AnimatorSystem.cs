/*
 * Builds, once at creation, a blob of animation states for each enemy ID in the enemy manifest and
 * keeps them in a persistent map. Each update a parallel job per animated unit resolves its blob,
 * enters its initial state once, then switches state on triggers or when a frame seek completes.
 * EnterState sets up the frame-control tracks and display frame and may set movement flags. Sounds
 * are queued inside the job, and HandleJobComplete, handed to TaskMasterSystem with the job
 * handle, passes them to the sound player.
 */
using NORDEVEX;
using UnityEngine;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Collections;
using Unity.Burst;
using Unity.Physics;
using System.Collections.Generic;
using System;
using VContainer;

namespace NORDEVEX
{
    [UpdateBefore(typeof(FrameControlSystem))]
    public partial class AnimatorSystem : SystemBase
    {
        /// <summary>
        /// Keyed by the enemy ID's integer value; the blobs are owned here and disposed in
        /// OnDestroy.
        /// </summary>
        NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> _animationDataHashMap;

        /// <summary>
        /// Written through a parallel writer by the job and emptied by HandleJobComplete.
        /// </summary>
        private NativeQueue<AbilityCommand> _commandQueue;
        TaskMasterSystem _taskMasterSystem;
        ISoundPlayer _soundPlayer;

        protected override void OnCreate()
        {
            _commandQueue = new NativeQueue<AbilityCommand>(Allocator.Persistent);
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();

            var enemyManifest = Resources.Load<EnemyManifest>("Manifests/EnemyDataManifest");
            _animationDataHashMap = new NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>>(enemyManifest.list.Count, Allocator.Persistent);
            foreach (var enemyData in enemyManifest.list)
            {   
                // Such enemies get no map entry, so their units return early at the blob lookup in
                // OnUpdate.
                if (enemyData.animationData == null)
                {
                    Debug.LogWarning("No Animation Data " + enemyData);
                    continue;
                }

                List<AnimationStateInfo> stateInfoList = enemyData.animationData.animationStates; 
                BlobBuilder blobBuilder = new BlobBuilder(Allocator.Temp);
                // The root and its state array are built in place inside the builder, then the
                // list is copied element by element.
                ref AnimationDataDesc dataDesc = ref blobBuilder.ConstructRoot<AnimationDataDesc>();
                dataDesc.initialState = enemyData.animationData.initialState;
                BlobBuilderArray<AnimationStateInfo> stateArray =
                    blobBuilder.Allocate<AnimationStateInfo>(ref dataDesc.states, stateInfoList.Count);
                
                
                for(int i = 0; i < stateInfoList.Count; i++){
                    stateArray[i] = stateInfoList[i];
                }
                // The persistent blob is a separate copy, so the Temp builder can be disposed
                // right after.
                BlobAssetReference<AnimationDataDesc>  reference = blobBuilder.CreateBlobAssetReference<AnimationDataDesc>(Allocator.Persistent);
                int hashID =(int)enemyData.enemyID;
                _animationDataHashMap.Add(hashID,reference);
                blobBuilder.Dispose();
            }

        }

        /// <summary>
        /// Returns a Null reference for unknown IDs, so callers need to check IsCreated before
        /// reading Value.
        /// </summary>
        public BlobAssetReference<AnimationDataDesc> GetAnimationDataDescription(EnemyID enemyID)
        {
            if (_animationDataHashMap.ContainsKey((int)enemyID))
            {
                return _animationDataHashMap[(int)enemyID];
            }
            return BlobAssetReference<AnimationDataDesc>.Null;
        }

        protected override void OnDestroy()
        {
            // Each blob is disposed first, as the map only holds the references and disposing it
            // does not free them.
            foreach (var kvp in _animationDataHashMap)
            {
                kvp.Value.Dispose();
            }
            _animationDataHashMap.Dispose();
            _commandQueue.Dispose();
        }   

        protected override void OnUpdate(){

            // Locals are used because the lambda cannot capture the system's fields; the parallel
            // writer lets several threads enqueue at once.
            NativeQueue<AbilityCommand>.ParallelWriter commandQueue = _commandQueue.AsParallelWriter();
            var animationDataHashMap = _animationDataHashMap;

            Entities.WithReadOnly(animationDataHashMap).
                WithAll<AnimatorComponent, AnimationDataComponent,FrameControlComponent, DisplayFrame, UnitMoveComponent>().
                ForEach(
                    (ref AnimatorComponent ac, ref AnimationDataComponent adc, ref FrameControlComponent fcc, ref DisplayFrame df, ref UnitMoveComponent uc) =>{
                        if(ac.discard) return;
                        // When the component has no blob yet, TryGetValue writes the map's one
                        // into adc.animationDataRef, so the lookup happens once per entity; if the
                        // map has none, the entity is skipped this update.
                        if(!adc.animationDataRef.IsCreated && !animationDataHashMap.TryGetValue((int)uc.enemyID, out adc.animationDataRef)) return;


                        // A dying unit that is not kept alive only queues the Dead state's sound,
                        // when that state exists and has one; it does not enter the state, and the
                        // steps below still run.
                        if(uc.die && !uc.keepAlive)
                        {
                            ref AnimationDataDesc animationDataDesc =  ref adc.animationDataRef.Value;
                            int deadStateIndex = animationDataDesc.GetStateIndex(AnimStateID.Dead);
                            
                            if(deadStateIndex != -1)
                            {
                                var stateData = animationDataDesc.states[deadStateIndex];
                                if(stateData.stateTriggerSoundID != GameSoundID.None)
                                {
                                    commandQueue.Enqueue(new AbilityCommand{
                                        commandType = AbilityCommand.AbilityCommandID.PlaySoundfx, 
                                        soundfxID = (int)stateData.stateTriggerSoundID});
                                }
                            }

                        }

                        // On the first processed update the unit enters ac.initialState if
                        // overrideInitialState is set, else the blob's initial state, then
                        // returns, so a trigger or seek waits for the next update; init is set
                        // even when the state is not found.
                        if(!ac.init){
                            
                            ref AnimationDataDesc animationDataDesc =  ref adc.animationDataRef.Value;

                            int initialStateIndex = ac.overrideInitialState? animationDataDesc.GetStateIndex(ac.initialState): 
                                animationDataDesc.GetStateIndex(animationDataDesc.initialState);
                            
                            if(initialStateIndex != -1)
                                EnterState(animationDataDesc.states[initialStateIndex], ref ac, ref fcc, ref df, ref uc, ref commandQueue);

                            ac.init = true;
                            return;
                        }

                        // Triggers come before seeks, and the trigger is cleared even when its
                        // state is missing, so unknown states are dropped rather than retried.
                        if(ac.isTriggering && ac.triggerState != AnimStateID.None){

                            ref AnimationDataDesc adp = ref adc.animationDataRef.Value;
                            int stateIndex = adp.GetStateIndex(ac.triggerState);
                            if(stateIndex != -1){
                                var stateInfo = adp.states[stateIndex];
                                EnterState(stateInfo, ref ac, ref fcc, ref df, ref uc, ref commandQueue);    
                            }
                            
                            ac.isTriggering = false;
                            ac.triggerState = AnimStateID.None;
                            return;
                        }
                        
                        // Seek flags are cleared before EnterState so that a next state with its
                        // own follow-up can set them again, chaining one state into the next.
                        if(ac.seekFrame && fcc.seekDone)
                        {
                            fcc.seekFrame = false;
                            fcc.targetFrame = 0;
                            fcc.seekDone = false;
                            ac.seekFrame = false;
                            var nextState = ac.nextState;
                            ac.nextState = AnimStateID.None;

                            ref AnimationDataDesc animationDataDesc =  ref adc.animationDataRef.Value;
                            int nextStateIndex = animationDataDesc.GetStateIndex(nextState);
                            if (nextStateIndex != -1)
                            {
                                EnterState(animationDataDesc.states[nextStateIndex], ref ac, ref fcc, ref df,ref uc, ref commandQueue);
                            }
                        }
                        

                    }).ScheduleParallel();
                
            // The job's handle and the draining callback go to TaskMasterSystem; the queue cannot
            // be read safely until the job is complete.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }       

        private void HandleJobComplete()
        {
            // Only PlaySoundfx commands act; anything else is dequeued and dropped.
            while(_commandQueue.TryDequeue(out AbilityCommand cmd))
            {
                if(cmd.commandType == AbilityCommand.AbilityCommandID.PlaySoundfx)
                    _soundPlayer.PlaySFXSound((GameSoundID)cmd.soundfxID);
            }
        }
        

        /// <summary>
        /// Static so the job can call it with the entity's components by reference: it clears any
        /// pending seek, shows the state's first frame and, when the state has a next state, asks
        /// frame control to seek to frameEnd and records the state to enter then.
        /// </summary>
        internal static void EnterState(AnimationStateInfo stateInfo, ref AnimatorComponent ac, ref FrameControlComponent fcc, ref DisplayFrame df, ref UnitMoveComponent uc, ref NativeQueue<AbilityCommand>.ParallelWriter commandQueue){
            ac.currentState = stateInfo.stateID;
            ac.seekFrame = false;
            ac.nextState = AnimStateID.None;

            fcc.trackCount = 2;
            fcc.targetTrack = 0;

            df.Value = stateInfo.frameStart;

            if(stateInfo.nextStateID != AnimStateID.None)
            {
                fcc.seekDone = false;
                fcc.seekFrame = true;
                fcc.targetFrame = (short)stateInfo.frameEnd;    
                ac.seekFrame = true;
                ac.nextState = stateInfo.nextStateID;
            }
            //docking pts
            fcc.tracks = new int3(stateInfo.frameEnd,stateInfo.frameEnd + 1, 0);
            // Worked example: frames 10 to 24 at speed 1.5 give tracks (24,25,0), policies
            // (-10,0,0) and speeds (1.5,1.5,0).
            fcc.trackPolicies = new int3(- stateInfo.frameStart, 0,0);
            fcc.trackSpeeds = new float3(stateInfo.playbackSpeed,stateInfo.playbackSpeed,0);

            // The additional behaviour is applied only together with a main enter behaviour.
            if(stateInfo.enterStateBehaviour != AnimStateBehaviourID.None)
            {
                PlayStateBehavior(stateInfo.enterStateBehaviour,stateInfo.additionalEnterStateBehaviour, ref uc);
            }

            if(stateInfo.stateTriggerSoundID != GameSoundID.None)
            {
                commandQueue.Enqueue(new AbilityCommand{
                    commandType = AbilityCommand.AbilityCommandID.PlaySoundfx, 
                    soundfxID = (int)stateInfo.stateTriggerSoundID});
            }
            
            
        }

		/// <summary>
		/// The main behaviour only sets or clears isStationary and the additional one only
		/// lockRotation; other IDs leave the component unchanged.
		/// </summary>
		internal static void PlayStateBehavior(AnimStateBehaviourID behaviourID, AnimStateBehaviourID additionalBehaviourID,ref UnitMoveComponent uc)
        {
            if(behaviourID == AnimStateBehaviourID.SetStationary)
                uc.isStationary = true;
            else if(behaviourID == AnimStateBehaviourID.UnsetStationary)
                uc.isStationary = false;

            if(additionalBehaviourID ==AnimStateBehaviourID.LockRotation )
                uc.lockRotation = true;
            else if(additionalBehaviourID == AnimStateBehaviourID.UnlockRotation )
                uc.lockRotation = false;
        }


    }
}
