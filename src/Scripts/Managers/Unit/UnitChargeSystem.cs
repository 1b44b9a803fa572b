/*
 * Drives scripted charge moves for enemy units: each frame it finds units whose two charging flags
 * are both set, picks a charge phase from the current display frame, and moves, rotates and
 * re-times their animation to match. At creation it bakes two persistent tables of blob assets
 * from manifests loaded from Resources: sampled charge-line curves keyed by charge line id, and
 * per-enemy animation state tables keyed by enemy id. OnUpdate does nothing until Resolve has
 * supplied the hero position provider. After that it schedules one parallel job that reads both
 * tables and dispatches to inline code or a per-pattern handler. Two frame-window helpers turn
 * three animation states into (start frame, end frame, playback speed) triples, and every handler
 * uses them to choose its start, forward and end phases.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ChargeLineDataDictionary = System.Collections.Generic.Dictionary<NORDEVEX.ChargeLineID, NORDEVEX.ChargeLineData>;

namespace NORDEVEX
{
    /// <summary>
    /// Ordered to update after SeekTargetSystem; the job here reads SeekTarget speed and rotation
    /// speed and overwrites Translation and Rotation for charging units.
    /// </summary>
    [UpdateAfter(typeof(SeekTargetSystem))]
    public class UnitChargeSystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// Source of the hero's position and forward vector; it stays null until Resolve runs,
        /// which is why OnUpdate checks _resolved first.
        /// </summary>
        private IHeroPositionProvider _positionProvider = null;

        /// <summary>
        /// Charge-line curves, one blob of sampled float3 points per line, keyed by the integer
        /// value of its ChargeLineID and read only through ChargeLineSample.
        /// </summary>
        private NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> _stream3HashMap;
        /// <summary>
        /// Per-enemy animation state tables keyed by the integer value of EnemyID. Enemies whose
        /// manifest entry has no animation data get no entry here, so any enemy that reaches the
        /// frame-window lookups must have one.
        /// </summary>
        private NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> _animationHashMap;

        /// <summary>
        /// Gate for OnUpdate; Resolve sets it and UnResolve clears it without releasing the
        /// provider.
        /// </summary>
        private bool _resolved;

        public void UnResolve()
        {
            _resolved = false;
        }

        /// <summary>
        /// The provider is fetched before the flag is raised, so on this path OnUpdate never sees
        /// _resolved true with a null provider.
        /// </summary>
        public void Resolve()
        {
            _positionProvider = VContainer.IObjectResolverExtensions.Resolve<IHeroPositionProvider>(CoreLifetimeScope.SharedContainer);
            _resolved = true;
        }

        /// <summary>
        /// Builds both lookup tables once; their blob memory is allocated Persistent and owned by
        /// this system until OnDestroy.
        /// </summary>
        protected override void OnCreate()
        {
            var chargeLineData = Resources.Load<EnemyChargeLineDataManifest>("Manifests/EnemyChargeLineDataManifest");
            // Capacity is the line count. Each id is added with Add, which rejects a key that is
            // already present, so the manifest must not repeat a charge line id.
            _stream3HashMap = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>>(chargeLineData.linesData.Count, Allocator.Persistent);

            foreach (var data in chargeLineData.linesData)
            {
                var blobBuilder = new BlobBuilder(Allocator.Temp);
                // ConstructRoot returns a ref into the builder's memory; fields must be written
                // through this ref, not through a copy, for the blob to contain them.
                ref var splineDesc = ref blobBuilder.ConstructRoot<NativeAnimationStream3Desc>(); 
                                                                                                   
                int length = data.lineStream3.stream.Length;
                // ChargeLineSample maps display frames onto this array through frameCount, so it
                // must equal the allocated length.
                splineDesc.frameCount = length;
                BlobBuilderArray<float3> path = blobBuilder.Allocate(ref splineDesc.stream3, length);

                float3[] stream = data.lineStream3.stream;
                for (int i = 0; i < length; i++)
                {
                    // Points are copied one by one into blob memory, so the blob does not depend
                    // on the manifest array afterwards.
                    path[i] = stream[i];
                }

                BlobAssetReference<NativeAnimationStream3Desc> blobAssetReference = blobBuilder.CreateBlobAssetReference<NativeAnimationStream3Desc>(Allocator.Persistent);
                _stream3HashMap.Add((int)data.chargeLineID, blobAssetReference);

                // The builder is scratch space only; the created reference owns its own persistent
                // memory, so disposing the builder here leaves the blob valid.
                blobBuilder.Dispose();
            }


            var enemyListData = Resources.Load<EnemyManifest>("Manifests/EnemyDataManifest");
            // Capacity counts every enemy, including those skipped below for lacking animation
            // data.
            _animationHashMap = new NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>>(enemyListData.list.Count, Allocator.Persistent);

            foreach (var data in enemyListData.list)
            {
                var animationData = data.animationData;
                // Enemies with no animation data are skipped, which leaves their id absent from
                // the table.
                if (animationData == null) continue;
                var blobBuilder = new BlobBuilder(Allocator.Temp);
                ref var animationdataDesc = ref blobBuilder.ConstructRoot<AnimationDataDesc>();

                animationdataDesc.initialState = animationData.initialState;
                List<AnimationStateInfo> animationStates = animationData.animationStates;

                BlobBuilderArray<AnimationStateInfo> states = blobBuilder.Allocate(ref animationdataDesc.states, animationStates.Count);

                for (int i = 0; i < animationStates.Count; i++)
                {
                    // Copies each state into blob memory; GetStateIndex later returns an index
                    // into these states when the frame windows are built.
                    states[i] = animationData.animationStates[i];
                }

                BlobAssetReference<AnimationDataDesc> blobAssetReference = blobBuilder.CreateBlobAssetReference<AnimationDataDesc>(Allocator.Persistent);
                // Keyed by enemy id under the same Add uniqueness rule as the charge lines.
                _animationHashMap.Add((int)data.enemyID, blobAssetReference);

                blobBuilder.Dispose();
            }

        }

        /// <summary>
        /// Each blob is released before the map that holds it, because after the map is disposed
        /// the system can no longer enumerate its references.
        /// </summary>
        protected override void OnDestroy()
        {
            foreach (var stream3 in _stream3HashMap)
            {
                stream3.Value.Dispose();
            }
            _stream3HashMap.Dispose();
            foreach (var animationData in _animationHashMap)
            {
                animationData.Value.Dispose();
            }
            _animationHashMap.Dispose();
        }

        /// <summary>
        /// Each frame, reads timing and hero data on the main thread, then schedules one job over
        /// all units that carry the charge components.
        /// </summary>
        protected override void OnUpdate()
        {
            // Skips the whole frame, scheduling nothing, until Resolve has run.
            if (_resolved == false) return;

            // Plain deltaTime drives most of the movement; smoothDeltaTime is passed only to the
            // ground slam handler.
            var deltaTime = UnityEngine.Time.deltaTime;
            var smoothDeltaTime = UnityEngine.Time.smoothDeltaTime;

            // Hero position and forward are sampled once here and captured by value into the job.
            float3 targetPos = _positionProvider.TargetPosition3;
            float3 heroForward = _positionProvider.GetTargetForward();

            // Local copies of the map handles let the lambda capture the native containers rather
            // than the system instance, whose fields it cannot reach.
            var stream3HashMap = _stream3HashMap;
            var animationHashMap = _animationHashMap;

            // Scheduled in parallel over every entity that has all eight components. The maps are
            // marked read-only because many entities look them up at the same time and nothing
            // here writes to them.
            Entities
                .WithReadOnly(stream3HashMap)
                .WithReadOnly(animationHashMap)
                .ForEach((ref ChargeComponent charge, ref UnitMoveComponent uc, ref SeekTarget seekTarget, 
                    ref Translation trans, ref Rotation rots, ref FrameControlComponent frameControl,
                    ref DisplayFrame df, ref AnimatorComponent animator) =>
                {
                    // A unit with neither flag set is left untouched. One with only one flag set
                    // also fails the next check and is left untouched.
                    if (uc.charging == false && uc.chargeSystem == false) return;

                    // Only units with both flags set are processed, and every path below that ends
                    // a charge clears both flags together.
                    if (uc.charging == true && uc.chargeSystem == true)
                    {
                        // The four patterns in this switch are handled inline and return. Any
                        // other pattern falls through to the shared animation check and the
                        // handler calls after it.
                        switch (charge.chargePattern)
                        {
                            case UnitChargePattern.SpringAttack:
                            {
                                // The spring attack is only valid while one of its three states is
                                // playing; leaving those states cancels the charge at once.
                                if (animator.currentState != AnimStateID.WeaponRifle &&
                                    animator.currentState != AnimStateID.WeaponPistol &&
                                    animator.currentState != AnimStateID.WeaponBow)
                                {
                                    uc.charging = false;
                                    uc.chargeSystem = false;
                                    return;
                                }

                                // Columns are (start frame, end frame, playback speed) for the
                                // rifle, pistol and bow states, used here as the start, forward
                                // and backward windows.
                                float3x3 animationData = GetSpringAnimationData(ref animationHashMap, uc.enemyID);

                                float3 startFrameData = animationData.c0;
                                float3 forwardFrameData = animationData.c1;
                                float3 backwardFrameData = animationData.c2;

                                float forwardDis = charge.chargeDistance.x;
                                float backwardDis = charge.chargeDistance.y;

                                float3 forwardPosition = charge.chargeTarget;
                                // The return anchor lies forwardDis along chargeDirection from
                                // chargeTarget. Backward movement continues only while the unit is
                                // within backwardDis of it.
                                float3 backwardPosition = charge.chargeTarget + (charge.chargeDirection * forwardDis);

                                // Windows are inclusive and tested in order, so the first match
                                // wins. Outside all three windows, chargeBehaviour keeps last
                                // frame's value.
                                if (df.Value >= startFrameData.x && df.Value <= startFrameData.y)
                                {
                                    charge.chargeBehaviour = UnitChargeBehaviour.StartCharge;
                                }
                                else if (df.Value >= forwardFrameData.x && df.Value <= forwardFrameData.y)
                                {
                                    charge.chargeBehaviour = UnitChargeBehaviour.ChargeForward;
                                }
                                else if (df.Value >= backwardFrameData.x && df.Value <= backwardFrameData.y)
                                {
                                    charge.chargeBehaviour = UnitChargeBehaviour.BackToPosition;
                                }

                                switch (charge.chargeBehaviour)
                                {
                                    // Wind-up and None leave the unit where it is.
                                    case UnitChargeBehaviour.StartCharge:
                                    case UnitChargeBehaviour.None:
                                        break;

                                    case UnitChargeBehaviour.ChargeForward:
                                    {
                                        // Forward movement continues only while the unit is within
                                        // forwardDis of chargeTarget, so it stops once the unit
                                        // has gone that far.
                                        if (math.distance(forwardPosition, trans.Value) <
                                            forwardDis)
                                        {
                                            // The forward window is sampled with back set, so the
                                            // curve is read from its last point toward its first
                                            // as the frame advances.
                                            float3 curvePos = ChargeLineSample(ref stream3HashMap, charge.chargeLineID,   
                                                ref df, forwardDis, forwardFrameData, true);

                                            // Step along chargeDirection. For example, curve x
                                            // 0.8, forwardDis 4, speed 2, playback speed 1 and
                                            // deltaTime 0.02 give 0.8*1.25*4*2*1*0.02 = 0.16
                                            // units, further scaled by the length of
                                            // chargeDirection.
                                            trans.Value += (curvePos.x * 1.25f) * forwardDis * seekTarget.speed *
                                                           forwardFrameData.z *
                                                           charge.chargeDirection * deltaTime;
                                        }
                                    }
                                        break;

                                    case UnitChargeBehaviour.BackToPosition:
                                    {
                                        if (math.distance(backwardPosition, trans.Value) <
                                            backwardDis)
                                        {
                                            // The backward window samples the curve in forward
                                            // order and still scales by forwardDis.
                                            float3 curvePos = ChargeLineSample(ref stream3HashMap, charge.chargeLineID, 
                                                ref df, forwardDis, backwardFrameData);
                                            // Uses the same step formula as the forward phase but
                                            // subtracts it, pulling the unit back along
                                            // chargeDirection.
                                            trans.Value -= (curvePos.x * 1.25f) * forwardDis * seekTarget.speed *
                                                           backwardFrameData.z * charge.chargeDirection * deltaTime;
                                        }
                                    }
                                        break;
                                }

                                // The spring attack never reaches the shared handlers below.
                                return;
                            }

                            // The pull attack returns here without touching the entity.
                            case UnitChargePattern.PullAttack:
                            {
                                return;
                            }

                            case UnitChargePattern.StationaryAndRotate:
                            {
                                // parameters.x gates the pattern, parameters.z is the window
                                // length in frames and parameters.w is its first frame;
                                // additionalParameters.x is the spawn interval as a fraction of
                                // that window.
                                var timingOffset = charge.parameters.x;
                                var stationaryDuration = charge.parameters.z;
                                var chargingStartFrame = charge.parameters.w;
                                var chargingEndFrame = chargingStartFrame + stationaryDuration;
                                var interval = charge.additionalParameters.x;

                                // The active window is half-open, [start, start + duration).
                                // Before it, with a positive gate, nothing changes and the charge
                                // waits.
                                if (timingOffset > 0f && df.Value >= chargingStartFrame && df.Value < chargingEndFrame)
                                {
                                    // Fraction of the window elapsed. For start 10, duration 20
                                    // and display frame 15 it is 0.25, so the rotation is a
                                    // quarter of the way from currentQuaternion to facing
                                    // chargeDirection.
                                    var rotTime = (df.Value - chargingStartFrame) / stationaryDuration;

                                    rots.Value = math.slerp(charge.currentQuaternion,
                                        quaternion.LookRotation(charge.chargeDirection, math.up()), rotTime);

                                    if (charge.chargeBehaviour == UnitChargeBehaviour.SpawnProjectileBetweenInterval)
                                    {
                                        // Counts animation frames played as track speed times fps
                                        // times deltaTime; for example, 1 * 30 * (1/30) adds 1 per
                                        // frame.
                                        charge.additionalParameters.y += frameControl.trackSpeeds.x * frameControl.fps * deltaTime;

                                        // With duration 20 and interval 0.5, the counter must
                                        // reach 10 to fire. This pattern clears boolParameter only
                                        // when the charge ends, so while the flag stays set the
                                        // counter keeps growing without firing again.
                                        if (charge.additionalParameters.y / stationaryDuration >= interval && charge.boolParameter == false)
                                        {
                                            charge.additionalParameters.y = 0f;
                                            charge.boolParameter = true;
                                        }
                                    }

                                }
                                else if (timingOffset <= 0f || df.Value >= chargingEndFrame)
                                {
                                    // The charge ends when the gate is not positive or the window
                                    // has passed, and clearing the spawn flag readies it for the
                                    // next charge.
                                    uc.charging = false;
                                    uc.chargeSystem = false;
                                    charge.boolParameter = false;
                                }

                                return;
                            }

                            // The final boss pattern also returns here without touching the
                            // entity.
                            case UnitChargePattern.FinalBoss:
                            {
                                return;
                            }
                        }

                       

                        // The remaining patterns share the rifle, pistol and air-special states;
                        // leaving those states cancels the charge before any handler runs.
                        if (animator.currentState != AnimStateID.WeaponRifle  &&  
                            animator.currentState != AnimStateID.WeaponPistol && 
                            animator.currentState != AnimStateID.AirSpecial)
                        {
                            uc.charging = false;
                            uc.chargeSystem = false;
                            return;
                        }

                        // Frame windows for the shared patterns. This needs an animation table
                        // entry for the enemy id, and the same three windows go to whichever
                        // handler matches.
                        float3x3 data = GetChargeAnimationData(ref animationHashMap, uc.enemyID);

                        // The pattern checks are independent ifs; a pattern that matches none of
                        // them gets no movement this frame.
                        if (charge.chargePattern == UnitChargePattern.JumpAttack)
                        {
                            JumpAttackChargeHandler(ref charge, ref animator, ref uc, ref animationHashMap, ref stream3HashMap, ref df, ref frameControl,
                                ref seekTarget, ref trans, ref rots, deltaTime, data);
                        }

                        if (charge.chargePattern == UnitChargePattern.SuicideForwardCharge)
                        {
                            SuicideChargeHandler(ref charge, ref animator, ref uc, ref animationHashMap, ref stream3HashMap, ref df, ref frameControl,
                                ref seekTarget, ref trans, ref rots, deltaTime, targetPos, data);
                        }

                        if (charge.chargePattern == UnitChargePattern.GroundSlampJump)
                        {
                            // The ground slam alone receives smoothDeltaTime as its deltaTime.
                            GroundSlamChargeHandler(ref charge, ref animator, ref uc, ref animationHashMap, ref stream3HashMap, ref df, ref frameControl,
                                ref seekTarget, targetPos, heroForward, ref trans, ref rots, smoothDeltaTime, data);
                        }
                    }
                }).ScheduleParallel();
        }

        /// <summary>
        /// Ground slam jump: a wind-up that can aim at a predicted hero position, an arc from
        /// chargeSourcePosition to chargeTarget timed by charge.timer, then a landing that ends the
        /// charge. The wind-up rewrites chargeDistance.x and additionalParameters.z, and both feed
        /// the height and duration computed at the top of later frames.
        /// </summary>
        private static void GroundSlamChargeHandler(ref ChargeComponent charge, ref AnimatorComponent animator, ref UnitMoveComponent uc,
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap,
            ref DisplayFrame df,
            ref FrameControlComponent frameControl,
            ref SeekTarget seekTarget,
            float3 heroPos,
            float3 heroForward,
            ref Translation trans,
            ref Rotation rots,
            float deltaTime,
            float3x3 animationData)
        {
            float3 jumpUpFrameData = animationData.c0;
            float3 chargeForwardFrameData = animationData.c1;
            float3 slamFrameData = animationData.c2;

            // The arc peak scales with the current jump distance.
            float jumpHeight = charge.chargeDistance.x * 0.35f;

            // For example, distance 10, additionalParameters.z 1 and speed 5 give 2 s. The 0.03
            // floor keeps a zero speed from dividing by zero, giving 333.3 s for the same
            // distance.
            float jumpDuration = (charge.chargeDistance.x * charge.additionalParameters.z) / math.max(seekTarget.speed, 0.03f);
            float heroDistance = math.distance(trans.Value, heroPos);

            // Seeded from the floored jump distance and the hero position, so the same inputs give
            // the same offsets. It is drawn from only when predicting with boolParameter set.
            Unity.Mathematics.Random random = VectorKit.GetRandom(UnitEliteMovementSystem.FloorToInt(charge.chargeDistance.x), heroPos);

            // Same ordered, inclusive window test as the other patterns; outside every window the
            // previous phase continues.
            if (df.Value >= jumpUpFrameData.x && df.Value <= jumpUpFrameData.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.StartCharge;
            }
            else if (df.Value >= chargeForwardFrameData.x && df.Value <= chargeForwardFrameData.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.ChargeForward;
            }
            else if (df.Value >= slamFrameData.x && df.Value <= slamFrameData.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.EndCharge;
            }

            switch (charge.chargeBehaviour)
            {
                case UnitChargeBehaviour.StartCharge:
                    {
                        uc.isKnockbackResist = true;
                        uc.isStationary = true;

                        // Stretches the wind-up frames to last charge.delay seconds.
                        frameControl.trackSpeeds = SyncAnimationTrackSpeeds(jumpUpFrameData.y, jumpUpFrameData.x, charge.delay, 30f);

                        // The timer is refilled on every wind-up frame, so the arc always starts
                        // with a full jumpDuration.
                        charge.timer = jumpDuration;
                        // A hero closer than parameters.x switches the multiplier to parameters.y.
                        // The multiplier scales the prediction below and the jumpDuration of later
                        // frames.
                        charge.additionalParameters.z = heroDistance < charge.parameters.x ? charge.parameters.y : 1f;

                        if (charge.isPredictHero)
                        {
                            // Leads the hero along their forward by multiplier * speed * deltaTime
                            // * max(additionalParameters.y, 1). This repeats on every wind-up
                            // frame, so the target tracks the hero until the forward window
                            // begins.
                            charge.chargeTarget = (heroPos + (heroForward * charge.additionalParameters.z * seekTarget.speed * deltaTime * math.max(charge.additionalParameters.y, 1f))).toPinnedY();

                            if (charge.boolParameter)
                            {
                                // The random offset is built in the unit's current rotation frame
                                // centred on the target, on the x and z axes only, each drawn
                                // between plus and minus (parameters.y + additionalParameters.w) *
                                // speed * deltaTime.
                                float3 jumpTargetForded = math.transform(
                                    new float4x4(new float3x3(rots.Value), charge.chargeTarget),
                                    new float3(seekTarget.speed * deltaTime *
                                                random.NextFloat(charge.parameters.y + charge.additionalParameters.w,
                                                    -charge.parameters.y - charge.additionalParameters.w), 0,
                                        seekTarget.speed * deltaTime *
                                        random.NextFloat(charge.parameters.y + charge.additionalParameters.w,
                                            -charge.parameters.y - charge.additionalParameters.w))); //전방 낙하 보정

                                charge.chargeTarget = jumpTargetForded.toPinnedY();
                            }


                            // The new jump distance replaces chargeDistance.x, which from then on
                            // sets jumpHeight, jumpDuration, the random seed and the forward
                            // cutoff.
                            charge.chargeDistance.x =
                                math.distance(trans.Value, charge.chargeTarget);


                            quaternion targetLook = quaternion.LookRotationSafe((charge.chargeTarget - charge.chargeSourcePosition.toPinnedY()), math.up());

                            // Each frame the unit turns partway toward the source-to-target line,
                            // at twice rotation speed times deltaTime, instead of snapping to it.
                            rots.Value = math.nlerp(rots.Value, targetLook, seekTarget.rotationSpeed * deltaTime * 2f);
                        }

                        break;
                    }

                case UnitChargeBehaviour.ChargeForward:
                    {
                        // Landing: once the unit is chargeDistance.x from the source or the timer
                        // runs out, it is placed on the target and the arc stops updating.
                        if (math.distance(charge.chargeSourcePosition, trans.Value) >= charge.chargeDistance.x || charge.timer < 0)
                        {
                            trans.Value = charge.chargeTarget.toPinnedY();
                        }
                        else
                        {
                            charge.timer -= deltaTime;

                            // Progress through the arc; with jumpDuration 2 and 1.5 s left it is
                            // 0.25. Clamping keeps it within 0..1 if jumpDuration changes between
                            // frames.
                            float necCurveVal = math.clamp(1 - (charge.timer / jumpDuration), 0f, 1f);

                            uc.isStationary = false;
                            // keepAlive stays set until EndCharge clears it.
                            uc.keepAlive = true;

                            float3 jumpUpPosition = ChargeLineSample(ref stream3HashMap, charge.chargeLineID, ref df, charge.chargeDistance.x, chargeForwardFrameData, true);

                            // The horizontal position is interpolated, then y is overwritten with
                            // the curve height times jumpHeight.
                            trans.Value = math.lerp(charge.chargeSourcePosition, charge.chargeTarget, necCurveVal);
                            trans.Value.y = jumpUpPosition.y * jumpHeight;
                            // Re-times the forward clip to span jumpDuration.
                            frameControl.trackSpeeds = SyncAnimationTrackSpeeds(chargeForwardFrameData.y, chargeForwardFrameData.x, jumpDuration, 30f);
                        }

                        break;
                    }

                // Clears the movement flags, knockback and both charge flags, so OnUpdate skips
                // this unit from the next frame on.
                case UnitChargeBehaviour.EndCharge:
                    {
                        charge.timer = 0f;
                        uc.keepAlive = false;
                        uc.isKnockbackResist = false;
                        uc.isStationary = true;
                        uc.knockbackForce = 0f;

                        uc.charging = false;
                        uc.chargeSystem = false;
                        uc.chargeDirection = 0;

                        break;
                    }
            }
        }

        /// <summary>
        /// Suicide forward charge: a wind-up, a straight run along chargeDirection at seek speed,
        /// then an end phase. The run is limited by distance from chargeTarget rather than by a
        /// timer.
        /// </summary>
        private static void SuicideChargeHandler(ref ChargeComponent charge, ref AnimatorComponent animator, ref UnitMoveComponent uc,
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap,
            ref DisplayFrame df, ref FrameControlComponent frameControl,
            ref SeekTarget seekTarget, ref Translation trans, ref Rotation rots,
            float deltaTime, float3 targetPos, float3x3 animationData)
        {
            float3 chargeUpFrameData = animationData.c0;
            float3 chargeForwardFrameData = animationData.c1;
            float3 endFrameData = animationData.c2;

            float3 target = charge.chargeTarget;
            float distance = charge.chargeDistance.x;

            if (df.Value >= chargeUpFrameData.x && df.Value <= chargeUpFrameData.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.StartCharge;
            }
            else if (df.Value >= chargeForwardFrameData.x && df.Value <= chargeForwardFrameData.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.ChargeForward;
            }
            else if (df.Value >= endFrameData.x && df.Value <= endFrameData.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.EndCharge;
            }

            switch (charge.chargeBehaviour)
            {
                case UnitChargeBehaviour.StartCharge:
                    {
                        uc.isKnockbackResist = true;

                        frameControl.trackSpeeds = SyncAnimationTrackSpeeds(chargeUpFrameData.y,
                            chargeUpFrameData.x, charge.parameters.y, 30f); //y 는 duration
                        break;
                    }

                case UnitChargeBehaviour.ChargeForward:
                    {
                        // Once the unit is chargeDistance.x away from chargeTarget, it marks
                        // EndCharge. That takes effect next frame, unless the display frame falls
                        // in a window and overwrites it first.
                        if (math.distance(target, trans.Value) >= distance)
                        {
                            charge.chargeBehaviour = UnitChargeBehaviour.EndCharge;
                        }
                        else
                        {
                            uc.isStationary = false;

                            // Straight-line step; speed 4 and deltaTime 0.02 move the unit 0.08
                            // units along a unit-length chargeDirection.
                            trans.Value += seekTarget.speed * charge.chargeDirection * deltaTime;

                            frameControl.trackSpeeds = SyncAnimationTrackSpeeds(chargeForwardFrameData.y,
                                chargeForwardFrameData.x, charge.parameters.x, 30f); //x 는 duration
                        }

                        break;
                    }

                case UnitChargeBehaviour.EndCharge:
                    {
                        uc.isKnockbackResist = false;

                        uc.charging = false;
                        uc.chargeSystem = false;
                        uc.chargeDirection = 0;
                        uc.knockbackForce = 0;

                        // Resetting to None means the next charge does not end at once if its
                        // display frame falls outside every window.
                        charge.chargeBehaviour = UnitChargeBehaviour.None;
                        break;
                    }
            }
        }

        /// <summary>
        /// Jump attack: like the suicide run but with a height curve, and its end phase triggers a
        /// FastAttack transition.
        /// </summary>
        private static void JumpAttackChargeHandler(ref ChargeComponent charge, ref AnimatorComponent animator, ref UnitMoveComponent uc,
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap,
            ref DisplayFrame df, ref FrameControlComponent frameControl,
            ref SeekTarget seekTarget, ref Translation trans, ref Rotation rots,
            float deltaTime, float3x3 animationData)
        {
            float3 chargeUpFrameData = animationData.c0;
            float3 chargeForwardFrameData = animationData.c1;
            float3 endFrameData = animationData.c2;

            float3 target = charge.chargeTarget;
            float distance = charge.chargeDistance.x;
            // Here chargeDistance.y holds the arc height, while the spring attack uses it as a
            // backward distance.
            float pathHeight = charge.chargeDistance.y;

            if (df.Value >= chargeUpFrameData.x && df.Value <= chargeUpFrameData.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.StartCharge;
            }
            else if (df.Value >= chargeForwardFrameData.x && df.Value <= chargeForwardFrameData.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.ChargeForward;
            }
            else if (df.Value >= endFrameData.x && df.Value <= endFrameData.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.EndCharge;
            }

            switch (charge.chargeBehaviour)
            {
                case UnitChargeBehaviour.StartCharge:
                    {
                        uc.isKnockbackResist = true;
                        uc.isStationary = true;

                        frameControl.trackSpeeds = SyncAnimationTrackSpeeds(chargeUpFrameData.y,
                            chargeUpFrameData.x, charge.delay, 30f);

                        break;
                    }

                case UnitChargeBehaviour.ChargeForward:
                    {
                        if (math.distance(target, trans.Value) >= distance)
                        {
                            // Past the distance, the unit stops and drops to the ground plane
                            // while the forward window plays out.
                            trans.Value.y = 0;
                        }
                        else
                        {
                            uc.isStationary = false;
                            uc.keepAlive = true;

                            float3 curvePos = ChargeLineSample(ref stream3HashMap, charge.chargeLineID, ref df, distance, chargeForwardFrameData, true);
                            trans.Value += seekTarget.speed * charge.chargeDirection * deltaTime;
                            // The horizontal step comes first, then the height is set from the
                            // curve y times pathHeight.
                            trans.Value.y = curvePos.y * pathHeight;

                            // Re-times the forward clip to last distance / speed seconds, the time
                            // the run takes.
                            frameControl.trackSpeeds = SyncAnimationTrackSpeeds(chargeForwardFrameData.y, chargeForwardFrameData.x, distance / seekTarget.speed, 30f);
                        }

                        break;
                    }

                case UnitChargeBehaviour.EndCharge:
                    {
                        uc.keepAlive = false;
                        uc.isKnockbackResist = false;
                        uc.isStationary = true;
                        uc.knockbackForce = 0;

                        uc.charging = false;
                        uc.chargeSystem = false;
                        uc.chargeDirection = 0;

                        // Queues FastAttack as the next state and raises isTriggering with it.
                        animator.nextState = AnimStateID.FastAttack;
                        animator.isTriggering = true;

                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the track speed that makes a frame range last the given duration. Frames 10 to
        /// 40 at 30 fps take 1 s, so a duration of 0.5 gives speed 2. A zero duration gives normal
        /// speed 1, and the z track is always set to 0.
        /// </summary>
        private static float3 SyncAnimationTrackSpeeds(float endFrame, float startFrame, float duration, float fps)
        {
            float res = math.abs(endFrame - startFrame) / fps;
            float target = duration == 0f ? 1f : (res / duration);

            return new float3(target, target, 0);
        }

        /// <summary>
        /// Samples a charge-line curve at the current display frame by mapping the frame window
        /// onto the curve's points and interpolating linearly between neighbours.
        /// </summary>
        private static float3 ChargeLineSample(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap, ChargeLineID chargeLineID,
            ref DisplayFrame displayFrame, float distance, float3 frameData, bool back = false)
        {
            ref var animationDesc = ref stream3HashMap[(int)chargeLineID].Value;

            // For example, window 10..20 with 11 points maps display frame 12 to point 2; with
            // back set it maps to point 8.
            float animationFrame =
                math.remap(frameData.x, frameData.y, 0, animationDesc.frameCount - 1, displayFrame.Value);

            if (back)
            {
                animationFrame =
                    math.remap(frameData.x, frameData.y, animationDesc.frameCount - 1, 0, displayFrame.Value);
            }

            // The floor is clamped at 0 for frames before the window, and the next index is
            // clamped to the last point so the look-ahead stays inside the array.
            int curFrame = math.max(0, (int)math.floor(animationFrame));
            int nextFrame = math.min(animationDesc.frameCount - 1, curFrame + 1);

            // When both indices coincide at the last point, t is 0 and that point is returned as
            // it is.
            float t = curFrame == nextFrame ? 0 : math.unlerp(curFrame, nextFrame, animationFrame);

            float3 curFrameData = animationDesc.stream3[curFrame];
            float3 nextFrameData = animationDesc.stream3[nextFrame];

            return math.lerp(curFrameData, nextFrameData, t);
        }

        /// <summary>
        /// Frame windows for the spring attack: start frame, end frame and playback speed of the
        /// rifle, pistol and bow states, in that column order.
        /// </summary>
        private static float3x3 GetSpringAnimationData(ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            EnemyID enemyID)
        {
            // Requires an entry for the enemy and each of the three states in its table; the index
            // from GetStateIndex is used directly.
            ref var animationDataDesc = ref animationHashMap[(int)enemyID].Value;
            int forwardStateIndex =
                animationDataDesc.GetStateIndex(AnimStateID.WeaponRifle);
            AnimationStateInfo forwardAnimInfo = animationDataDesc.states[forwardStateIndex];

            float3 forwardFrameData = new float3(forwardAnimInfo.frameStart,
                forwardAnimInfo.frameEnd, forwardAnimInfo.playbackSpeed);

            int backStateIndex =
                animationDataDesc.GetStateIndex(AnimStateID.WeaponPistol);
            AnimationStateInfo backAnimInfo = animationDataDesc.states[backStateIndex];

            float3 backwardFrameData = new float3(backAnimInfo.frameStart,
                backAnimInfo.frameEnd, backAnimInfo.playbackSpeed);

            int finishStateIndex =
                animationDataDesc.GetStateIndex(AnimStateID.WeaponBow);
            AnimationStateInfo finishAnimInfo = animationDataDesc.states[finishStateIndex];

            float3 finishFrameData = new float3(finishAnimInfo.frameStart,
                finishAnimInfo.frameEnd, finishAnimInfo.playbackSpeed);

            return new float3x3(forwardFrameData, backwardFrameData, finishFrameData);
        }

        /// <summary>
        /// Same shape for the shared charge patterns, with air special as the third window,
        /// matching the states OnUpdate checks before calling the handlers.
        /// </summary>
        private static float3x3 GetChargeAnimationData(ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            EnemyID enemyID)
        {
            ref var animationDataDesc = ref animationHashMap[(int)enemyID].Value;
            int chargeUpStateIndex =
                animationDataDesc.GetStateIndex(AnimStateID.WeaponRifle);
            AnimationStateInfo chargeUpAnimInfo =
                animationDataDesc.states[chargeUpStateIndex];

            float3 chargeUpFrameData = new float3(chargeUpAnimInfo.frameStart,
                chargeUpAnimInfo.frameEnd, chargeUpAnimInfo.playbackSpeed);

            int chargeStateIndex =
                animationDataDesc.GetStateIndex(AnimStateID.WeaponPistol);
            AnimationStateInfo chargeAnimInfo = animationDataDesc.states[chargeStateIndex];

            float3 chargeFrameData = new float3(chargeAnimInfo.frameStart,
                chargeAnimInfo.frameEnd, chargeAnimInfo.playbackSpeed);

            int finishStateIndex =
                animationDataDesc.GetStateIndex(AnimStateID.AirSpecial);
            AnimationStateInfo finishAnimInfo = animationDataDesc.states[finishStateIndex];

            float3 finishFrameData = new float3(finishAnimInfo.frameStart,
                finishAnimInfo.frameEnd, finishAnimInfo.playbackSpeed);

            return new float3x3(chargeUpFrameData, chargeFrameData, finishFrameData);
        }
    }
}
