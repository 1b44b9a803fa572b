using NORDEVEX.Shared;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX
{
    
    /// <summary>
    /// Batch job scheduled over an entity query; every public field is set by the scheduling code
    /// before the run. The per-frame scalars such as hero position, delta time and seed are the
    /// same for every entity in the run.
    /// </summary>
    public struct ProcessEnemyAbilityJob : IJobEntityBatchWithIndex
    {
        /// <summary>
        /// Read-only because entities are only read here; it supplies the Entity values used as
        /// random seeds, command targets and ECB instantiate sources.
        /// </summary>
        [ReadOnly] public EntityTypeHandle entityTypeHandle;
        /// <summary>
        /// Type handles from here on are writable because the job changes the chunk data through
        /// raw pointers, not through NativeArray element assignment.
        /// </summary>
        public ComponentTypeHandle<AnimatorComponent> animatorTypeHandle;
        public ComponentTypeHandle<AbilityComponent> abilityTypeHandle;
        public ComponentTypeHandle<FrameControlComponent> frameControlTypeHandle;
        public ComponentTypeHandle<DisplayFrame> displayFrameTypeHandle;
        public ComponentTypeHandle<UnitMoveComponent> unitMoveTypeHandle;
        public ComponentTypeHandle<UnitStatComponent> unitStatTypeHandle;
        public ComponentTypeHandle<Translation> translationTypeHandle;
        public ComponentTypeHandle<Rotation> rotationTypeHandle;
        /// <summary>
        /// ChargeComponent is optional: the job tests each chunk with Has before reading it, and an
        /// ability path that needs it does nothing on chunks that lack it.
        /// </summary>
        public ComponentTypeHandle<ChargeComponent> chargeTypeHandle;
        public ComponentTypeHandle<AnimationDataComponent> animationDataTypeHandle;
        public ComponentTypeHandle<SeekTarget> seekTargetTypeHandle;
        /// <summary>
        /// Optional like ChargeComponent. If an elite unit's chunk lacks it, the idle path switches
        /// hasEliteMovement off on that ability.
        /// </summary>
        public ComponentTypeHandle<EliteMovementComponent> eliteMoveTypeHandle;
        /// <summary>
        /// Deferred structural and component writes. Every call here passes the entity's query
        /// index as sort key, except the handlers that receive the chunk-local loop index, so
        /// playback order follows entity order and not thread timing.
        /// </summary>
        public EntityCommandBuffer.ParallelWriter ecb;
        /// <summary>
        /// Thread-safe enqueue side of a queue that a later consumer drains. The job only enqueues
        /// and never reads it, so command order across entities is not fixed.
        /// </summary>
        public NativeQueue<AbilityCommand>.ParallelWriter commandQueue;
        /// <summary>
        /// Keyed by (int)AbilitySpawnID. Most lookups index it directly without ContainsKey, so any
        /// spawn ID an ability reaches on those paths must have an entry. Each lookup yields a
        /// struct copy, so changes to a looked-up itemInfo stay local.
        /// </summary>
        [ReadOnly] public NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap;
        /// <summary>
        /// Also keyed by spawn ID. Each lookup returns a copy of the projectile template, which the
        /// spawn code fills with damage, direction and positions before writing it to the new
        /// entity. The map itself is never modified.
        /// </summary>
        [ReadOnly] public NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap;
        /// <summary>
        /// Keyed by (int)UnitStatComponent.enemyID. It holds the default keepDistance settings that
        /// the stop-and-spawn projectile path restores after firing.
        /// </summary>
        [ReadOnly] public NativeParallelHashMap<int, EnemyAbilityInfo> enemyAbilityInfoHashMap;
        /// <summary>
        /// Keyed by spawn ID and probed with ContainsKey before use. Each blob lists the combo
        /// steps in order, each with a frame, a projectile entity and a projectile template.
        /// </summary>
        [ReadOnly] public NativeParallelHashMap<int, BlobAssetReference<ComboAttackInfo>> comboAttackInfoHashMap;
        /// <summary>
        /// Looked up only inside SwitchAbilityComponent, for units whose abilityCollectionID is
        /// non-zero.
        /// </summary>
        [ReadOnly] public NativeParallelHashMap<int, AbilityCollectionInfo> abilityCollectionHashMap;
        [ReadOnly] public NativeParallelHashMap<int, BlobAssetReference<AbilityDynamicCollectionInfo>>
            abilityArrayHashMap;
        /// <summary>
        /// Hero world position and forward vector for the frame. They feed range and facing tests,
        /// sight tests, projectile aiming and indicator placement.
        /// </summary>
        public float3 heroPos, heroForward;
        /// <summary>
        /// Level bounds packed as xy = minimum corner and zw = size. The suicide-charge indicator
        /// turns this into min = xy and max = xy + zw.
        /// </summary>
        public float4 levelLayoutRect;

        /// <summary>
        /// When true, the idle path starts no new activation. Abilities that are already operating
        /// or activating still run.
        /// </summary>
        public bool isHeroDead;
        /// <summary>
        /// cooldownJitter is a fraction: a Routine cooldown of 4 with jitter 0.25 is drawn from [3,
        /// 5).
        /// </summary>
        public float deltaTime, cooldownJitter;
        /// <summary>
        /// Base seed for the run. Adding the in-chunk index gives each entity of a batch a
        /// different seed, and the random helpers also mix in the entity or a position.
        /// </summary>
        public int jobSeed;

        
        /// <summary>
        /// Processes one batch of a chunk. indexOfFirstEntityInQuery plus the in-chunk position
        /// gives a sort key that is unique across the whole query, which the parallel ECB needs for
        /// deterministic playback.
        /// </summary>
        public unsafe void Execute(ArchetypeChunk batchInChunk, int batchIndex, int indexOfFirstEntityInQuery)
        {
            // These arrays cover exactly the batch's entities, and element i in each array belongs
            // to the same entity.
            NativeArray<Entity> entityArray = batchInChunk.GetNativeArray(entityTypeHandle);
            NativeArray<Translation> translationArray = batchInChunk.GetNativeArray(translationTypeHandle);
            NativeArray<AnimatorComponent> animarorArray = batchInChunk.GetNativeArray(animatorTypeHandle);
            NativeArray<Rotation> rotationArray = batchInChunk.GetNativeArray(rotationTypeHandle);
            NativeArray<AbilityComponent> abilityArray = batchInChunk.GetNativeArray(abilityTypeHandle);
            NativeArray<FrameControlComponent> frameControlArray = batchInChunk.GetNativeArray(frameControlTypeHandle);
            NativeArray<UnitMoveComponent> unitMoveArray = batchInChunk.GetNativeArray(unitMoveTypeHandle);
            NativeArray<UnitStatComponent> enemyStatArray = batchInChunk.GetNativeArray(unitStatTypeHandle);
            NativeArray<DisplayFrame> displayFrameArray = batchInChunk.GetNativeArray(displayFrameTypeHandle);
            NativeArray<AnimationDataComponent> animationDataArray =
                batchInChunk.GetNativeArray(animationDataTypeHandle);
            NativeArray<SeekTarget> seekTargetArray = batchInChunk.GetNativeArray(seekTargetTypeHandle);
            // Raw pointers let the loop take each element as a ref, so writes land directly in
            // chunk memory with no copy-and-write-back step. A later continue therefore keeps
            // every change already made to that entity.
            var abilityCompPtr = NativeArrayUnsafeUtility.GetUnsafePtr(abilityArray);
            var animatorPtr = NativeArrayUnsafeUtility.GetUnsafePtr(animarorArray);
            var frameControlPtr = NativeArrayUnsafeUtility.GetUnsafePtr(frameControlArray);
            var unitMoveCompPtr = NativeArrayUnsafeUtility.GetUnsafePtr(unitMoveArray);
            var enemyStatCompPtr = NativeArrayUnsafeUtility.GetUnsafePtr(enemyStatArray);
            var rotationArrayPtr = NativeArrayUnsafeUtility.GetUnsafePtr(rotationArray);
            var translationArrayPtr = NativeArrayUnsafeUtility.GetUnsafePtr(translationArray);
            var displayFramePtr = NativeArrayUnsafeUtility.GetUnsafePtr(displayFrameArray);
            var animationDataPtr = NativeArrayUnsafeUtility.GetUnsafePtr(animationDataArray);
            var seekTargetPtr = NativeArrayUnsafeUtility.GetUnsafePtr(seekTargetArray);

            // Each continue inside this loop ends processing for the current entity only; the
            // remaining steps of that entity's frame are skipped.
            for (int i = 0; i < batchInChunk.Count; i++)
            {
                // Sort key passed to ECB commands and to handlers that record them; it must stay
                // unique per entity within the query.
                var index = indexOfFirstEntityInQuery + i;
                // Entities at the same in-chunk position in different chunks share this seed, so
                // the random helpers below also take the entity or a position to tell them apart.
                var seed = jobSeed + i;

                // Each ref aliases chunk memory at slot i. Assigning through it updates the
                // component immediately, which later steps in the same iteration rely on.
                ref AbilityComponent abilityComp =
                    ref UnsafeUtility.ArrayElementAsRef<AbilityComponent>(abilityCompPtr, i);
                ref AnimatorComponent animatorcomp =
                    ref UnsafeUtility.ArrayElementAsRef<AnimatorComponent>(animatorPtr, i);
                ref FrameControlComponent frameControlComp =
                    ref UnsafeUtility.ArrayElementAsRef<FrameControlComponent>(frameControlPtr, i);
                ref UnitMoveComponent unitMoveComp =
                    ref UnsafeUtility.ArrayElementAsRef<UnitMoveComponent>(unitMoveCompPtr, i);
                ref UnitStatComponent unitStatComp =
                    ref UnsafeUtility.ArrayElementAsRef<UnitStatComponent>(enemyStatCompPtr, i);
                ref Rotation rotationComp =
                    ref UnsafeUtility.ArrayElementAsRef<Rotation>(rotationArrayPtr, i);
                ref Translation translationComp =
                    ref UnsafeUtility.ArrayElementAsRef<Translation>(translationArrayPtr, i);
                ref DisplayFrame displayFrameComp =
                    ref UnsafeUtility.ArrayElementAsRef<DisplayFrame>(displayFramePtr, i);
                ref AnimationDataComponent animDataComp =
                    ref UnsafeUtility.ArrayElementAsRef<AnimationDataComponent>(animationDataPtr, i);
                ref SeekTarget seekTargetComp =
                    ref UnsafeUtility.ArrayElementAsRef<SeekTarget>(seekTargetPtr, i);
                
                // Copied out once and passed to handlers, commands and random seeding.
                var entity = entityArray[i];

                // A non-zero collection ID means the unit draws its current ability from a
                // collection. The helper gets refs to the ability, stats, animator, movement and
                // seek data, so it can change them before the state logic below reads them.
                if (unitStatComp.abilityCollectionID != 0)
                {
                    UnitAbilitySystem.SwitchAbilityComponent(entity, seed, ref abilityComp, ref unitStatComp, 
                        ref animatorcomp, ref unitMoveComp, ref seekTargetComp, abilityCollectionHashMap,
                        abilityArrayHashMap, translationComp.Value, rotationComp.Value);
                }

                // The chunk-level Has test runs per entity but gives the same answer for the whole
                // batch.
                if (batchInChunk.Has(chargeTypeHandle))
                {
                    NativeArray<ChargeComponent> chargeArray = batchInChunk.GetNativeArray(chargeTypeHandle);
                    var chargeComponentPtr = NativeArrayUnsafeUtility.GetUnsafePtr(chargeArray);
                    ref ChargeComponent chargeComp =
                        ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chargeComponentPtr, i);
                    // Re-arm rule for stationary rotating chargers that fire between intervals:
                    // once boolParameter is raised and the ability has fired at least once, the
                    // ability is forced into activating and the flag is consumed. The spawn code
                    // lowers the flag again when it fires.
                    if (chargeComp.chargePattern == UnitChargePattern.StationaryAndRotate &&
                        chargeComp.chargeBehaviour == UnitChargeBehaviour.SpawnProjectileBetweenInterval &&
                        chargeComp.boolParameter &&
                        abilityComp.activationCount > 0)
                    {
                        abilityComp.isActivating = true;
                        chargeComp.boolParameter = false;
                    }
                }

                // The three states are exclusive and checked in priority order: operating, then
                // activating, then idle. An entity takes exactly one of these branches per frame.
                if (abilityComp.isOperating)
                {
                    // For PhaseIfOutOfSight, the timer is held at zero while the hero can see the
                    // unit. The test uses π/4 radians (0.785398) as the angle passed to
                    // IsOutOfSight. The reset happens before the handler runs, so the handler sees
                    // the zeroed timer.
                    if (abilityComp.actionID == AbilityActionID.PhaseIfOutOfSight
                        && !VectorKit.IsOutOfSight(heroPos, heroForward, translationArray[i].Value, 0.785398f))
                    {
                        abilityComp.timer = 0;
                    }
                    
                    // Delegates the whole ongoing behaviour to ActionAbilityHandler, which
                    // receives refs to the ability, movement, stats, frame, display and animation
                    // data along with the shared maps, ECB and command queue.
                    UnitAbilitySystem.ActionAbilityHandler(index, entity, ecb, ref abilityComp, ref unitMoveComp, ref unitStatComp, ref frameControlComp, ref commandQueue,
                        deltaTime, ref displayFrameComp, ref animDataComp, ref animatorcomp, heroPos, heroForward, levelLayoutRect,
                        translationComp.Value, rotationComp.Value, comboAttackInfoHashMap, itemHashMap, projectileHashMap);
                }
                else if (abilityComp.isActivating)
                {
                    // Set by one of the condition branches below. The acceptance block only runs
                    // when it ends up true; otherwise isActivating stays set and the check repeats
                    // next frame.
                    bool acceptActivation = false;

                    // Death-triggered abilities take precedence over the other conditions. This
                    // branch is reached when the idle path saw die together with keepAlive and set
                    // isActivating.
                    if ((abilityComp.activationCondition ==
                        UnitAbilityActivationCondition.UponDeath || abilityComp.autoActivateOnDeath)
                        && unitMoveComp.die)
                    {
                            // Clearing keepAlive stops the idle path's death check (die &&
                            // keepAlive) from re-arming the ability, so the unit can finish dying
                            // after this pass.
                            unitMoveComp.keepAlive = false;
                            // By default a death ability fires only if it never fired before; a
                            // second death pass with activationCount above zero is rejected.
                            acceptActivation = abilityComp.activationCount == 0;

                            // SpawnEntityUponDeath accepts regardless of the activation count, so
                            // it fires on every death pass that reaches here.
                            if (abilityComp.actionID == AbilityActionID.SpawnEntityUponDeath)
                            {
                                // A non-NONE additionalSpawnID replaces spawnID before the lookups
                                // below. If it equals spawnID afterwards, projectile damage is
                                // scaled by abilityParameter.w.
                                if (abilityComp.additionalSpawnID != AbilitySpawnID.NONE)
                                    abilityComp.spawnID = abilityComp.additionalSpawnID;

                                // Direct lookup, so the spawn ID must be present in itemHashMap.
                                // Indicators are spawned here, before the spawn block runs.
                                if (itemHashMap[(int)abilityComp.spawnID].spawnInfo.hasIndicator)
                                {
                                    UnitAbilitySystem.SpawnIndicators(index, entity,
                                        itemHashMap, ref abilityComp, ref frameControlComp, ecb, heroPos,
                                        translationArray[i].Value, rotationComp.Value, 
                                        projectileHashMap);
                                }

                                acceptActivation = true;
                            }
                            else if (abilityComp.actionID == AbilityActionID.SuicideCharge)
                            {
                                // Switching the type to SpawnEntity sends the accepted suicide
                                // charge through the spawn block instead of the perform-action
                                // branch.
                                abilityComp.abilityType = UnitAbilityType.SpawnEntity;
                                acceptActivation = true;
                            }
                            else
                            {
                                // Other death abilities copy additionalSpawnID into spawnID
                                // without a NONE check, and acceptance still depends on
                                // activationCount being zero.
                                abilityComp.spawnID = abilityComp.additionalSpawnID;
                            }
                    }
                    else if (abilityComp.activationCondition == UnitAbilityActivationCondition.None)
                    {
                        // Frame-driven acceptance: the ability fires once the displayed frame
                        // reaches its target frame. For example, target 12 accepts at display
                        // frame 12 or later.
                        if (displayFrameComp.Value >= abilityComp.targetFrame)
                        {
                            acceptActivation = true;

                            // A seek issued when the ability went activating is cancelled here, so
                            // the frame controller stops forcing the target frame.
                            if (abilityComp.useSeekFrame && frameControlComp.seekFrame)
                            {
                                frameControlComp.seekFrame = false;
                                frameControlComp.targetFrame = 0;
                            }
                        }
                        else if (frameControlComp.trackCount > 1
                                 && frameControlComp.targetTrack == 0
                                 && unitMoveComp.isStationary
                                 && abilityComp.targetFrame > frameControlComp.tracks[0])
                        {
                            acceptActivation = true;
                        }
                        else if (abilityComp.activationType == UnitAbilityActivationType.AnimStateBased
                                 && !animatorcomp.isTriggering
                                 && animatorcomp.currentState != abilityComp.targetAnimStateID)
                        {
                            acceptActivation = true;

                            // Stop-and-spawn spawners are not accepted here. They re-check facing
                            // and, when the hero is ahead, trigger the target animation again;
                            // each continue leaves isActivating set, so the decision repeats next
                            // frame.
                            if (abilityComp.abilityType == UnitAbilityType.SpawnEntity && abilityComp.stopAndSpawn)
                            {
                                // If the hero is not within the forward test given by
                                // unitStatComp.parameters.w, nothing is spawned this frame and the
                                // unit keeps waiting.
                                if (!UnitAbilitySystem.IsHeroForward(heroPos, translationComp.Value,
                                        rotationComp.Value, unitStatComp.parameters.w))
                                {
                                    continue;
                                }

                                if (animatorcomp.isTriggering ||
                                    animatorcomp.currentState == abilityComp.targetAnimStateID)
                                {
                                    continue;
                                }

                                // Re-triggers the spawn animation. The acceptance block is skipped
                                // this frame, and the spawn happens after the animation plays out
                                // and this branch runs again.
                                animatorcomp.triggerState = abilityComp.targetAnimStateID;
                                animatorcomp.isTriggering = true;
                                continue;
                            }
                        }
                    }
                    else if (abilityComp.activationCondition == UnitAbilityActivationCondition.OutOfSight)
                    {
                        acceptActivation = true;
                    }
                    else if (abilityComp.activationType == UnitAbilityActivationType.Routine &&
                             abilityComp.abilityType == UnitAbilityType.SpawnEntity &&
                             abilityComp.actionID == AbilityActionID.SpawnEntityOneTimeByCooldown &&
                             abilityComp.timer < 0)
                    {
                        acceptActivation = true;
                    }

                        // The accepted activation runs from here: bookkeeping first, then removal
                        // handling, then the spawn or perform-action work.
                        if (acceptActivation)
                        {
                            // Clearing isActivating means that, unless a path below sets it again
                            // or sets isOperating, the entity returns to the idle branch next
                            // frame.
                            abilityComp.isActivating = false;
                            // The count feeds the OneTime gate in the idle path, the re-arm rule
                            // for chargers and the death-ability rule above.
                            abilityComp.activationCount++;

                            if (abilityComp.activationType == UnitAbilityActivationType.Routine)
                            {
                                // Routine abilities restart their cooldown with jitter. Example:
                                // cooldownTime 5 with jitter 0.2 gives a timer in [4, 6), seeded
                                // from the entity and the hero position.
                                abilityComp.timer = abilityComp.cooldownTime * VectorKit.GetRandom(
                                                        entityArray[i],
                                                        heroPos)
                                                    .NextFloat(1f - cooldownJitter, 1f + cooldownJitter);
                            }

                            // Units with an ability collection flag a switch, so
                            // SwitchAbilityComponent can select a different ability on a later
                            // frame.
                            if (unitStatComp.abilityCollectionID != 0)
                            {
                                unitStatComp.isAbilitySwitch = true;
                            }

                            // Setup animation's track
                            if (!abilityComp.smoothWrapAnimation)
                            {
                                frameControlComp.targetTrack = 0;
                            }
                            else
                            {
                                frameControlComp.wrapToBeginning = true;
                            }

                            // Removal abilities kill the unit as part of activating. The die and
                            // keepAlive writes come after the type adjustments, so the spawn block
                            // below still runs this frame.
                            if (abilityComp.removalOnActivation)
                            {
                                // A PerformAction removal that has any spawn ID is promoted to
                                // SpawnEntity, so its spawn runs in the block below instead of the
                                // perform-action handlers.
                                if (abilityComp.abilityType == UnitAbilityType.PerformAction &&
                                    (abilityComp.spawnID != AbilitySpawnID.NONE ||
                                     abilityComp.additionalSpawnID != AbilitySpawnID.NONE))
                                {
                                    abilityComp.abilityType = UnitAbilityType.SpawnEntity;
                                }

                                // GetStateIndex returning -1 means the unit's animation data has
                                // no TurnIntoOtherUnit state. The flag is set only when that state
                                // exists.
                                if (abilityComp.actionID == AbilityActionID.SpawnEntityOneTimeByCooldown &&
                                    animDataComp.animationDataRef.Value.GetStateIndex(AnimStateID.TurnIntoOtherUnit) != -1)
                                {
                                    abilityComp.useAnimTurnIntoOtherUnit = true;
                                }

                                // Setting die with keepAlive false makes the unit dead without
                                // routing back into the death ability on the next idle frame.
                                unitMoveComp.keepAlive = false;
                                unitMoveComp.die = true;
                            }


                            // Spawn path. The item info copy decides whether this activation emits
                            // projectiles, an attack indicator, units or a combo step.
                            if (abilityComp.abilityType == UnitAbilityType.SpawnEntity)
                            {
                                // Local struct copy. Changes to it later in this activation, such
                                // as clearing hasIndicator, affect only this activation and not
                                // the map.
                                SpawnAbilityItemInfo itemInfo = itemHashMap[(int)abilityComp.spawnID];

                                // Items whose spawn mode is None spawn nothing, although the
                                // activation still counts.
                                if (itemInfo.spawnInfo.spawnMode != AbilitySpawnMode.None)
                                {
                                    // Firing lowers the charger's interval flag, so the re-arm
                                    // rule at the top of the loop waits until the charge logic
                                    // raises it again.
                                    if (batchInChunk.Has(chargeTypeHandle))
                                    {
                                        NativeArray<ChargeComponent> chargeArray = batchInChunk.GetNativeArray(chargeTypeHandle);
                                        var chargeComponentPtr = NativeArrayUnsafeUtility.GetUnsafePtr(chargeArray);
                                        ref ChargeComponent chargeComp =
                                            ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(
                                                chargeComponentPtr, i);

                                        if (chargeComp.chargePattern == UnitChargePattern.StationaryAndRotate &&
                                            chargeComp.chargeBehaviour ==
                                            UnitChargeBehaviour.SpawnProjectileBetweenInterval)
                                        {
                                            chargeComp.boolParameter = false;
                                        }
                                    }

                                    // The spread count below is seeded from the entity, its seed
                                    // and its position, so the same entity in the same place with
                                    // the same seed rolls the same count.
                                    var random = VectorKit.GetRandom(entity, seed,
                                        translationArray[i].Value);
                                    // NextInt's upper bound is exclusive, so the +1 makes
                                    // amountInArc.y reachable. For example, (2, 4) can give 2, 3
                                    // or 4.
                                    var amountInArc = random.NextInt(itemInfo.spawnInfo.amountInArc.x,
                                        itemInfo.spawnInfo.amountInArc.y + 1);

                                    // Only the Multiple projectile mode fires a spread; every
                                    // other mode fires a single projectile. The combo path reuses
                                    // this value when its item is not Multiple.
                                    amountInArc = itemInfo.spawnInfo.projectileSpawnMode ==
                                                  ProjectileAbilitySpawnMode.Multiple
                                        ? amountInArc
                                        : 1;

                                    // Projectile mode: one ECB-instantiated entity per projectile,
                                    // each configured from a fresh copy of the spawn ID's
                                    // projectile template.
                                    if (itemInfo.spawnInfo.spawnMode == AbilitySpawnMode.Projectile)
                                    {
                                        // k is also the spread slot and the homing delay step, so
                                        // the projectile order decides its angle and its delay.
                                        for (int k = 0; k < amountInArc; k++)
                                        {
                                            // Re-read each iteration, so damage or radius edits
                                            // made for one projectile do not carry into the next.
                                            var projectileData =
                                                projectileHashMap[(int)abilityComp.spawnID];
                                            // Returns a deferred entity that is valid only for
                                            // later commands in this same buffer. All the
                                            // following SetComponent calls target it.
                                            var spawnedEntity = ecb.Instantiate(index, itemInfo.entity);
                                            // Unit-local to world matrix. Example: a unit at
                                            // (10,0,5) facing +Z with spawnOffset (0,1,2) spawns
                                            // at (10,1,7).
                                            float4x4 rotation = new float4x4(new float3x3(rotationComp.Value),
                                                translationComp.Value);

                                            float3 target = math.transform(rotation,
                                                itemInfo.spawnInfo.spawnOffset);

                                            // A non-zero scaleForwardDistance pushes the spawn
                                            // point either toward the hero or along the unit's
                                            // facing, by that many units.
                                            if (itemInfo.spawnInfo.scaleForwardDistance != 0)
                                            {
                                                if (itemInfo.spawnInfo.followUnitForwardDirection == false)
                                                {
                                                    target += math.normalize(heroPos - target) *
                                                              itemInfo.spawnInfo.scaleForwardDistance;
                                                }
                                                else
                                                {
                                                    target += math.mul(rotationComp.Value,
                                                                  math.forward()) *
                                                              itemInfo.spawnInfo.scaleForwardDistance;
                                                }
                                            }

                                            // Queued inside the loop, so a spread of n projectiles
                                            // queues n one-shot sounds.
                                            if (abilityComp.abilitySoundID != GameSoundID.None)
                                            {
                                                commandQueue.Enqueue(new AbilityCommand
                                                {
                                                    commandType = AbilityCommand.AbilityCommandID.OneshotSoundFX,
                                                    soundfxID = (int)abilityComp.abilitySoundID
                                                });
                                            }

                                            // ChargingProjectileOnDelay reverts to PerformAction
                                            // after firing, which sends the next activation
                                            // through the idle path's ChargingProjectileOnDelay
                                            // handling that requires PerformAction.
                                            if (abilityComp.actionID == AbilityActionID.ChargingProjectileOnDelay)
                                            {
                                                abilityComp.abilityType = UnitAbilityType.PerformAction;
                                                unitMoveComp.isKnockbackResist = false;
                                                // Changing the local copy makes the direction step
                                                // below aim at the hero for this and the remaining
                                                // projectiles of this activation.
                                                itemInfo.spawnInfo.followUnitForwardDirection = false;
                                                // Reseeding with k gives each projectile of the
                                                // spread its own jitter.
                                                random = VectorKit.GetRandom(entity, k, translationArray[i].Value);
                                                var jitterRadius = itemInfo.spawnInfo.jitterRadius;

                                                if (itemInfo.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.Melee)
                                                {
                                                    // meleeAttackRange is taken from the template's
                                                    // radius, and the melee step below writes it back
                                                    // into radius.
                                                    itemInfo.spawnInfo.meleeAttackRange = projectileData.radius;
                                                }

                                                // Height-checked projectiles land at the indicated
                                                // position on x and z; the idle path sets that
                                                // position to the hero's position when the charge
                                                // starts. y keeps the offset height, and x/z get
                                                // uniform jitter within ±jitterRadius.
                                                if (projectileData.checkHeight)
                                                {
                                                    target.x = abilityComp.indicatedSpawnPos.x;
                                                    target.z = abilityComp.indicatedSpawnPos.z;
                                                    target += new float3(
                                                        random.NextFloat(-jitterRadius, jitterRadius),
                                                        0f,
                                                        random.NextFloat(-jitterRadius, jitterRadius));
                                                }
                                            }

                                            // Teleport-near-player ends its operation here: the
                                            // flags drop, the cooldown restarts without jitter and
                                            // knockback resistance is released. The three commands
                                            // are queued in the order cycle count, face hero,
                                            // disappear, and they repeat for every projectile in
                                            // the loop.
                                            if (abilityComp.actionID == AbilityActionID.TeleportNearPlayer)
                                            {
                                                abilityComp.abilityType = UnitAbilityType.PerformAction;
                                                abilityComp.isOperating = false;
                                                abilityComp.isActivating = false;
                                                abilityComp.timer = abilityComp.cooldownTime;
                                                unitMoveComp.isKnockbackResist = false;

                                                commandQueue.Enqueue(new AbilityCommand()
                                                {
                                                    commandType = AbilityCommand.AbilityCommandID.CountCycle,
                                                    entity = entity,
                                                    entityID = (int)unitMoveComp.enemyID,
                                                });

                                                commandQueue.Enqueue(new AbilityCommand()
                                                {
                                                    commandType = AbilityCommand.AbilityCommandID.FacingHero,
                                                    entity = entity,
                                                    entityID = (int)unitMoveComp.enemyID,
                                                });

                                                commandQueue.Enqueue(new AbilityCommand()
                                                {
                                                    commandType = AbilityCommand.AbilityCommandID.DisappearBeforePerform,
                                                    entity = entity,
                                                    entityID = (int)unitMoveComp.enemyID,
                                                });
                                            }

                                            // The spawned entity gets world placement at the
                                            // computed target.
                                            ecb.SetComponent(index, spawnedEntity,
                                                new Translation { Value = target });

                                            // Copies the unit's rotation only when
                                            // inheritDirection is set; otherwise the prefab's
                                            // rotation stays unless the spread step sets one.
                                            if (itemInfo.spawnInfo.inheritDirection)
                                                ecb.SetComponent(index, spawnedEntity, rotationComp);

                                            // Aiming-follow-player reverts to PerformAction and
                                            // frees rotation, which returns the unit to the idle
                                            // path's aiming logic for the next cycle.
                                            if (abilityComp.actionID == AbilityActionID.AimingFollowPlayer)
                                            {
                                                abilityComp.abilityType = UnitAbilityType.PerformAction;
                                                unitMoveComp.lockRotation = false;
                                            }

                                            // Writes the matrix with the same rotation and target
                                            // as the components above, so the new entity's world
                                            // matrix agrees with its position from the start.
                                            ecb.SetComponent(index, spawnedEntity,
                                                new LocalToWorld
                                                {
                                                    Value = new float4x4(new float3x3(rotationComp.Value),
                                                        target)
                                                });

                                            if (itemInfo.spawnInfo.spawnMode == AbilitySpawnMode.Projectile)
                                            {
                                                var direction = heroPos - target;

                                                // Base damage comes from the unit's stats. When the
                                                // active spawn ID is the additional one, it is
                                                // multiplied by abilityParameter.w; for example, 10
                                                // × 1.5 gives 15.
                                                projectileData.damage = unitStatComp.damageProjectile;

                                                if (abilityComp.spawnID == abilityComp.additionalSpawnID)
                                                {
                                                    projectileData.damage = unitStatComp.damageProjectile * abilityComp.abilityParameter.w;
                                                }
                                                
                                                // Start and target are recorded on the projectile
                                                // data, with the hero as the default target.
                                                projectileData.delay = itemInfo.spawnInfo.projectileDelay;
                                                projectileData.startPosition = target;
                                                projectileData.targetPosition = heroPos;

                                                // For arcing or height-checked projectiles that are
                                                // not destroyed on hit, the damage moves to
                                                // birthPropDamage and the flight damage becomes
                                                // zero.
                                                if (projectileData.checkHeight || projectileData.bezier)
                                                {
                                                    if (!projectileData.destroyOnHit)
                                                    {
                                                        projectileData.birthPropDamage = projectileData.damage;
                                                        projectileData.damage = 0f;
                                                    }
                                                }

                                                // Bezier projectiles with an indicator spawn it
                                                // once. Clearing the local flag stops later
                                                // projectiles in the spread from spawning another
                                                // indicator or retargeting.
                                                if (projectileData.bezier && itemInfo.spawnInfo.hasIndicator)
                                                {
                                                    UnitAbilitySystem.SpawnIndicators(index, entity,
                                                        itemHashMap, ref abilityComp, ref frameControlComp, ecb, heroPos,
                                                        translationArray[i].Value, rotationComp.Value, 
                                                        projectileHashMap);
                                                    itemInfo.spawnInfo.hasIndicator = false;
                                                }
                                                else if (itemInfo.spawnInfo.hasIndicator)
                                                {
                                                    direction = abilityComp.indicatedSpawnPos - target;
                                                    projectileData.targetPosition = abilityComp.indicatedSpawnPos;
                                                }

                                                // Flattens the aim to the horizontal plane unless
                                                // the projectile checks height.
                                                if (!projectileData.checkHeight)
                                                    direction.y = 0;

                                                // Staggers homing start across the spread. Example:
                                                // y = 0.2, z = 1.0, four projectiles give delays
                                                // 0.4, 0.6, 0.8 and 1.0 for k = 0 to 3.
                                                if (projectileData.homing && projectileData.homingParameter.y > 0 && projectileData.homingParameter.z > 0)
                                                {
                                                    projectileData.delayHoming = math.lerp(projectileData.homingParameter.y, projectileData.homingParameter.z, (k+1) / (float)amountInArc);
                                                }
                                                
                                                direction = math.normalize(direction);

                                                // Follow-forward projectiles ignore the hero and
                                                // fire along the unit's facing. This replaces the
                                                // normalized aim direction.
                                                if (itemInfo.spawnInfo.followUnitForwardDirection)
                                                    direction = math.mul(rotationComp.Value, math.forward());

                                                // The arc is given in degrees and converted to
                                                // radians. Only the Multiple mode rotates each
                                                // projectile to its spread direction.
                                                if (itemInfo.spawnInfo.projectileSpawnMode ==
                                                    ProjectileAbilitySpawnMode.Multiple)
                                                {
                                                    direction = VectorKit.SpreadedDirectionInArc(direction,
                                                        math.radians(itemInfo.spawnInfo.arc), k, amountInArc);
                                                    ecb.SetComponent(index, spawnedEntity,
                                                        new Rotation
                                                        {
                                                            Value = quaternion.LookRotation(direction, math.up())
                                                        });
                                                }
                                                // Melee projectiles take their radius from the
                                                // item's melee range. When RadiusOverTime is set,
                                                // that range is also stored in radiusParameter.x,
                                                // with 0.2 in z.
                                                if (itemInfo.spawnInfo.projectileSpawnMode ==
                                                    ProjectileAbilitySpawnMode.Melee)
                                                {
                                                    projectileData.radius = itemInfo.spawnInfo.meleeAttackRange;

                                                    if (projectileData.RadiusOverTime)
                                                    {
                                                        projectileData.radiusParameter = new float4(
                                                            itemInfo.spawnInfo.meleeAttackRange, 0,
                                                            0.2f,
                                                            0);
                                                    }
                                                }

                                                // The direction is stored after all adjustments, so
                                                // the spread and follow-forward results are what the
                                                // projectile uses.
                                                projectileData.direction = direction;

                                                // Commits the filled template copy to the new
                                                // entity.
                                                ecb.SetComponent(index, spawnedEntity,
                                                    projectileData);

                                                // Gives each projectile a random start phase in [0,
                                                // 360), seeded from the deferred entity and its
                                                // target.
                                                if (itemInfo.spawnInfo.randomizeGameTimeFirstFrame)
                                                {
                                                    ecb.SetComponent(index, spawnedEntity,
                                                        new GameTimeFirstFrame
                                                        {
                                                            Value = VectorKit.GetRandom(spawnedEntity, target)
                                                                .NextFloat(0.0f, 360f)
                                                        });
                                                }

                                                // Queues a muzzle effect at the spawn point, facing
                                                // the final direction, once per projectile.
                                                if (itemInfo.spawnInfo.hasMuzzle)
                                                {
                                                    commandQueue.Enqueue(new AbilityCommand()
                                                    {
                                                        commandType = AbilityCommand.AbilityCommandID.Muzzle,
                                                        entityID = (int)itemInfo.spawnInfo.muzzleID,
                                                        position = target,
                                                        rotation = quaternion.LookRotation(direction,
                                                            math.up())
                                                    });
                                                }
                                            }
                                        }

                                        // Stop-and-spawn units get their keep-distance settings
                                        // restored from the enemy's defaults after firing, undoing
                                        // the zeroing done when the hero was not ahead.
                                        if (abilityComp.stopAndSpawn)
                                        {
                                            if (seekTargetComp.keepDistanceBehavior !=
                                                enemyAbilityInfoHashMap[(int)unitStatComp.enemyID].keepDistanceBehavior)
                                            {
                                                seekTargetComp.keepDistanceBehavior =
                                                    enemyAbilityInfoHashMap[(int)unitStatComp.enemyID]
                                                        .keepDistanceBehavior;
                                            }

                                            if (seekTargetComp.keepDistance !=
                                                enemyAbilityInfoHashMap[(int)unitStatComp.enemyID].keepDistance)
                                            {
                                                seekTargetComp.keepDistance =
                                                    enemyAbilityInfoHashMap[(int)unitStatComp.enemyID].keepDistance;
                                            }
                                        }
                                    }

                                    else if (itemInfo.spawnInfo.spawnMode == AbilitySpawnMode.AttackIndicator)
                                    {
                                        var spawnedEntity = ecb.Instantiate(index, itemInfo.entity);

                                        // Seeded from the entity and its position only, so the yaw
                                        // and jitter are the same whenever the unit fires from the
                                        // same spot.
                                        var indicatorRandom = VectorKit.GetRandom(entity, translationComp.Value);
                                        var angle = indicatorRandom.NextFloat(0f, 2 * math.PI);

                                        var jitterRadius = itemInfo.spawnInfo.jitterRadius;

                                        // An indicator that deals damage gets a projectile
                                        // component copied from the template, with the unit's
                                        // projectile damage.
                                        if (itemInfo.spawnInfo.projectileDamage > 0)
                                        {
                                            var spawnEnemyProjectileComponent = projectileHashMap[(int)abilityComp.spawnID];
                                            spawnEnemyProjectileComponent.damage = unitStatComp.damageProjectile;
                                            ecb.SetComponent(index, spawnedEntity, spawnEnemyProjectileComponent);
                                        }

                                        // The default target is the hero's position with square
                                        // x/z jitter of ±jitterRadius.
                                        var target = heroPos + new float3(
                                                         indicatorRandom.NextFloat(-jitterRadius, jitterRadius),
                                                         0f,
                                                         indicatorRandom.NextFloat(-jitterRadius, jitterRadius));


                                        // A prepared indicator position overrides the jittered
                                        // target and is flattened to y = 0.
                                        if (itemInfo.spawnInfo.hasIndicator)
                                        {
                                            target = abilityComp.indicatedSpawnPos;
                                            target.y = 0f;
                                        }

                                        // A random yaw in [0, 2π) about the Y axis. Translation,
                                        // Rotation and LocalToWorld all get the same values.
                                        var indicatorRotation = quaternion.RotateY(angle);
                                        ecb.SetComponent(index, spawnedEntity, new Translation { Value = target });
                                        ecb.SetComponent(index, spawnedEntity,
                                            new Rotation { Value = indicatorRotation });
                                        ecb.SetComponent(index, spawnedEntity,
                                            new LocalToWorld { Value = new float4x4(indicatorRotation, target) });
                                    }
                                    else if (itemInfo.spawnInfo.spawnMode == AbilitySpawnMode.Unit)
                                    {
                                        // Units spawn at the unit's own position unless
                                        // followUnitForwardDirection is set. In that case the
                                        // spawn offset plus scaleForwardDistance on local z is
                                        // transformed to world space; for example, offset (0,0,1)
                                        // with distance 3 becomes local (0,0,4).
                                        float4x4 rotation = new float4x4(new float3x3(rotationComp.Value),
                                            translationComp.Value);

                                        float3 target = translationComp.Value;

                                        if (itemInfo.spawnInfo.followUnitForwardDirection)
                                        {
                                            target = math.transform(rotation,
                                                itemInfo.spawnInfo.spawnOffset +
                                                new float3(0f, 0f, itemInfo.spawnInfo.scaleForwardDistance));
                                        }

                                        // Calculate spawned unit level

                                        var unitLevel = unitStatComp.parameters.y;

                                        // Spawn Unit via command queue

                                        commandQueue.Enqueue(new AbilityCommand
                                        {
                                            commandType = AbilityCommand.AbilityCommandID.SpawnUnit,
                                            entityID = (int)itemInfo.spawnInfo.unitID,
                                            amount = VectorKit.GetRandom(entity, translationComp.Value).NextInt(
                                                itemInfo.spawnInfo.unitAmount.x,
                                                itemInfo.spawnInfo.unitAmount.y + 1),
                                            position = target,
                                            isRotationLock = itemInfo.spawnInfo.inheritDirection,
                                            hasIndicator = itemInfo.spawnInfo.hasIndicator,
                                            rotation = rotationComp.Value,
                                            duration = itemInfo.spawnInfo.projectileDelay,
                                            value = new float4(abilityComp.abilityParameter.x, unitLevel,
                                                    abilityComp.abilityParameter.y,
                                                    abilityComp.abilityParameter.z)
                                        });

                                        // Only the one-time-by-cooldown unit spawner also places
                                        // indicators for this spawn.
                                        if (abilityComp.actionID ==
                                            AbilityActionID.SpawnEntityOneTimeByCooldown)
                                        {
                                            if (itemInfo.spawnInfo.hasIndicator)
                                            {
                                                UnitAbilitySystem.SpawnIndicators(index, entity,
                                                    itemHashMap, ref abilityComp, ref frameControlComp, ecb, heroPos,
                                                    translationArray[i].Value, rotationComp.Value, 
                                                    projectileHashMap);
                                            }
                                        }
                                    }
                                    else if (itemInfo.spawnInfo.spawnMode == AbilitySpawnMode.ComboAttack
                                             && abilityComp.isComboAttacking)
                                    {
                                        // Keyed by spawn ID. Without a blob for this key, the
                                        // combo step spawns nothing.
                                        var key = (int)abilityComp.spawnID;

                                        if (comboAttackInfoHashMap.ContainsKey(key))
                                        {
                                            var spawnedEntity = Entity.Null;
                                            var comboAttackInfoRef = comboAttackInfoHashMap[key];
                                            ref ComboAttackInfo comboAttackInfo = ref comboAttackInfoRef.Value;

                                            var count = 0;
                                            var amountInArceExtend = 0f;

                                            // Finds the first combo entry whose frame equals the
                                            // ability's current targetFrame. That entry supplies
                                            // the projectile entity and template for this step.
                                            for (int j = 0; j < comboAttackInfo.count; j++)
                                            {
                                                var data = comboAttackInfo.comboAttackProjectileInfo[j];

                                                if (data.frame == abilityComp.targetFrame)
                                                {
                                                    spawnedEntity = data.entity;
                                                    // comboAttacked is cleared for every matched step.
                                                    abilityComp.comboAttacked = false;

                                                    // On the last entry the combo ends and activating is
                                                    // cleared; any earlier entry keeps the ability
                                                    // operating for the next step.
                                                    if (j == comboAttackInfo.count - 1)
                                                    {
                                                        abilityComp.isComboAttacking = false;
                                                        abilityComp.isActivating = false;
                                                    }
                                                    else
                                                    {
                                                        abilityComp.isOperating = true;
                                                    }

                                                    // Each combo step j gets its own seed offset, so
                                                    // steps roll independent spread counts.
                                                    random = VectorKit.GetRandom(entity, seed + j, translationComp.Value);
                                                    var comboAmountInArc = random.NextInt(
                                                        itemInfo.spawnInfo.amountInArc.x,
                                                        itemInfo.spawnInfo.amountInArc.y + 1);


                                                    if (itemInfo.spawnInfo.projectileSpawnMode ==
                                                        ProjectileAbilitySpawnMode.Multiple)
                                                    {
                                                        // Only Multiple items replace the shared
                                                        // amountInArc; other modes keep the single
                                                        // projectile set earlier.
                                                        amountInArc = comboAmountInArc;
                                                    }

                                                    // Later steps widen the arc. Example: amountInArc
                                                    // (3,5) at step j = 2 adds 5 × 2 × 2 = 20 degrees to
                                                    // the item's arc.
                                                    amountInArceExtend =
                                                        math.max(itemInfo.spawnInfo.amountInArc.x,
                                                            itemInfo.spawnInfo.amountInArc.y) * j * 2;

                                                    // Records the matched step index for the template
                                                    // lookup below.
                                                    count = j;

                                                    // A positive abilityParameter.x makes each matched
                                                    // combo step queue a cycle count for this enemy.
                                                    if (abilityComp.abilityParameter.x > 0)
                                                    {
                                                        commandQueue.Enqueue(new AbilityCommand
                                                        {
                                                            commandType = AbilityCommand.AbilityCommandID
                                                                .CountCycle,
                                                            entity = entity,
                                                            entityID =
                                                                (int)unitMoveComp.enemyID,
                                                        });
                                                    }

                                                    break;
                                                }
                                            }


                                            // Entity.Null means no step matched the current target
                                            // frame, so nothing is spawned this frame.
                                            if (spawnedEntity != Entity.Null)
                                            {
                                                for (int k = 0; k < amountInArc; k++)
                                                {
                                                    // Auto end spawn when reach last index
                                                    
                                                    if ((count >= comboAttackInfo.count && 
                                                        k == amountInArc - 1)
                                                        || (displayFrameComp.Value < abilityComp.targetFrame && 
                                                        animatorcomp.currentState != abilityComp.targetAnimStateID))
                                                    {
                                                        // Aborting clears all four combo flags, so the
                                                        // ability drops back to the idle branch. When this
                                                        // happens at k = 0, the step spawns nothing.
                                                        abilityComp.isComboAttacking = false;
                                                        abilityComp.comboAttacked = false;
                                                        abilityComp.isActivating = false;
                                                        abilityComp.isOperating = false;
                                                        break;
                                                    }


                                                    // Instantiates the matched step's projectile entity,
                                                    // not the item's entity.
                                                    var projectileEntity = ecb.Instantiate(index, spawnedEntity);
                                                    float4x4 rotation = new float4x4(new float3x3(rotationComp.Value),
                                                        translationComp.Value);
                                                    float3 target =
                                                        math.transform(rotation, itemInfo.spawnInfo.spawnOffset);

                                                    // Unlike the plain projectile path, combo steps
                                                    // always push the spawn point toward the hero; they
                                                    // have no follow-forward option.
                                                    if (itemInfo.spawnInfo.scaleForwardDistance != 0)
                                                    {
                                                        target += math.normalize(heroPos - target) *
                                                                  itemInfo.spawnInfo.scaleForwardDistance;
                                                    }
                                                    
                                                    ecb.SetComponent(index, projectileEntity,
                                                        new Translation { Value = target });

                                                    if (itemInfo.spawnInfo.inheritDirection)
                                                        ecb.SetComponent(index, projectileEntity, rotationComp);

                                                    ecb.SetComponent(index, projectileEntity,
                                                        new LocalToWorld
                                                        {
                                                            Value = new float4x4(new float3x3(rotationComp.Value),
                                                                target)
                                                        });

                                                    // Copies the template of the matched step out of the
                                                    // blob, so the blob data is left unchanged.
                                                    var projectileData = comboAttackInfo
                                                        .comboAttackProjectileInfo[count]
                                                        .enemyProjectileComponent;

                                                    projectileData.damage = unitStatComp.damageProjectile;

                                                    projectileData.delay = itemInfo.spawnInfo.projectileDelay;

                                                    var direction = heroPos - target;

                                                    if (!projectileData.checkHeight)
                                                        direction.y = 0;

                                                    if (projectileData.homing && projectileData.homingParameter.y > 0 && projectileData.homingParameter.z > 0)
                                                    {
                                                        // Same homing stagger as the plain projectile path,
                                                        // lerped over k + 1 out of amountInArc.
                                                        projectileData.delayHoming = math.lerp(projectileData.homingParameter.y, projectileData.homingParameter.z, (k+1) / (float)amountInArc);
                                                    }
                                            
                                                    direction = math.normalize(direction);

                                                    if (itemInfo.spawnInfo.projectileSpawnMode ==
                                                        ProjectileAbilitySpawnMode.Multiple)
                                                    {
                                                        // The spread uses the item arc plus the step's extra
                                                        // degrees, so later combo steps fan out wider.
                                                        direction = VectorKit.SpreadedDirectionInArc(direction,
                                                            math.radians(itemInfo.spawnInfo.arc +
                                                                         amountInArceExtend),
                                                            k, amountInArc);
                                                        ecb.SetComponent(index, projectileEntity,
                                                            new Rotation
                                                            {
                                                                Value = quaternion.LookRotation(direction,
                                                                    math.up())
                                                            });
                                                    }
                                                    if (itemInfo.spawnInfo.projectileSpawnMode ==
                                                        ProjectileAbilitySpawnMode.Melee)
                                                    {
                                                        projectileData.radius =
                                                            itemInfo.spawnInfo.meleeAttackRange;

                                                        if (projectileData.RadiusOverTime)
                                                        {
                                                            projectileData.radiusParameter = new float4(
                                                                itemInfo.spawnInfo.meleeAttackRange, 0,
                                                                0.2f,
                                                                0);
                                                        }
                                                    }

                                                    projectileData.direction = direction;

                                                    // Projectiles flagged to sync with their host store
                                                    // the firing unit as hostEntity.
                                                    if (projectileData.isSyncWithHost)
                                                    {
                                                        projectileData.hostEntity = entity;
                                                    }

                                                    ecb.SetComponent(index, projectileEntity,
                                                        projectileData);

                                                    if (itemInfo.spawnInfo.randomizeGameTimeFirstFrame)
                                                    {
                                                        ecb.SetComponent(index, projectileEntity,
                                                            new GameTimeFirstFrame
                                                            {
                                                                Value = VectorKit.GetRandom(projectileEntity, target)
                                                                    .NextFloat(0.0f, 360f)
                                                            });
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (abilityComp.abilityType == UnitAbilityType.PerformAction)
                            {
                                // Respawn revives the unit: it clears die, restores keepAlive,
                                // makes it invulnerable, stationary and rotation-locked, then
                                // jumps animation to track 1 and wraps it.
                                if (abilityComp.actionID == AbilityActionID.Respawn)
                                {
                                    unitMoveComp.die = false;
                                    unitMoveComp.keepAlive = true;
                                    unitMoveComp.invulnerable = true;
                                    unitMoveComp.isStationary = true;
                                    unitMoveComp.lockRotation = true;

                                    frameControlComp.currentTrackId = 1;
                                    frameControlComp.targetTrack = 1;
                                    frameControlComp.wrapToBeginning = true;

                                    // Aligns the display frame with the frame controller's new
                                    // track right away, and asks for a board update.
                                    UnitAbilitySystem.SyncDisplayFrame(ref frameControlComp, ref displayFrameComp, 1);

                                    commandQueue.Enqueue(new AbilityCommand
                                    {
                                        commandType = AbilityCommand.AbilityCommandID.UpdateBoard,
                                        entity = entity,
                                    });
                                    
                                    // Operating from the next frame, so ActionAbilityHandler
                                    // drives the rest of the respawn.
                                    abilityComp.isOperating = true;
                                }
                                else if (abilityComp.actionID == AbilityActionID.HoundCharge)
                                {
                                    // When an additional state is configured and the animator is
                                    // not yet in targetAnimStateID, the charge is held:
                                    // isActivating is set again and acceptance repeats next frame.
                                    if (abilityComp.additionalTargetAnimStateID != 0 &&
                                        animatorcomp.currentState != abilityComp.targetAnimStateID)
                                    {
                                        abilityComp.isActivating = true;
                                        continue;
                                    }

                                    // The charge lasts abilityDuration. Its direction is the
                                    // unit's current facing passed through toPinnedY, and that
                                    // direction is fixed until the charge is set up again.
                                    abilityComp.isOperating = true;
                                    abilityComp.timer = abilityComp.abilityDuration;
                                    unitMoveComp.isStationary = false;
                                    unitMoveComp.charging = true;
                                    unitMoveComp.chargingNoise = true;
                                    unitMoveComp.vectorFieldClamping = true;
                                    unitMoveComp.lockRotation = true;
                                    unitMoveComp.chargeDirection =
                                        math.rotate(rotationComp.Value, math.forward()).toPinnedY();
                                    unitMoveComp.nextHitIntervalMod = abilityComp.abilityDuration;

                                    // Spawns a trail along the charge direction using the primary
                                    // spawn ID, when one is set.
                                    if (abilityComp.spawnID != AbilitySpawnID.NONE)
                                    {
                                        UnitAbilitySystem.SpawnChargeTypeTrail(entity, index, itemHashMap,
                                            ref abilityComp, ecb, heroPos, translationComp.Value, rotationComp.Value,
                                            unitMoveComp.chargeDirection, projectileHashMap, commandQueue, (int)abilityComp.spawnID);
                                    }

                                    // Sends the whole abilityParameter vector as the speed update
                                    // payload.
                                    commandQueue.Enqueue(new AbilityCommand
                                    {
                                        commandType = AbilityCommand.AbilityCommandID.UpdateSpeed,
                                        entity = entity,
                                        value = abilityComp.abilityParameter
                                    });
                                }
                                else if (abilityComp.actionID == AbilityActionID.GroundSlamJump &&
                                         batchInChunk.Has(chargeTypeHandle))
                                {
                                    NativeArray<ChargeComponent> chargeArray = batchInChunk.GetNativeArray(chargeTypeHandle);
                                    var chargeComponentPtr = NativeArrayUnsafeUtility.GetUnsafePtr(chargeArray);
                                    ref ChargeComponent chargeComp =
                                        ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chargeComponentPtr, i);
                                    // GroundSlamAbilityActionHandler receives refs to the ability,
                                    // movement, charge and frame state and does all of the jump
                                    // setup.
                                    UnitAbilitySystem.GroundSlamAbilityActionHandler(index, entity, ref abilityComp,
                                        ref unitMoveComp, ref chargeComp, ref frameControlComp, ref commandQueue,
                                        itemHashMap, projectileHashMap, ecb, levelLayoutRect, heroPos, heroForward, 
                                        translationComp.Value, rotationComp.Value);
                                }
                                else if (abilityComp.actionID == AbilityActionID.JumpAttack &&
                                         batchInChunk.Has(chargeTypeHandle))
                                {
                                    NativeArray<ChargeComponent> chargeArray = batchInChunk.GetNativeArray(chargeTypeHandle);
                                    var chargeComponentPtr = NativeArrayUnsafeUtility.GetUnsafePtr(chargeArray);
                                    ref ChargeComponent chargeComp =
                                        ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chargeComponentPtr, i);
                                    UnitAbilitySystem.JumpAttackAbilityActionHandler(i, entity, ref abilityComp,
                                        ref unitMoveComp, ref chargeComp, ref commandQueue, heroPos,
                                        translationComp.Value, rotationComp.Value);
                                }
                                else if (abilityComp.actionID == AbilityActionID.SuicideCharge &&
                                         batchInChunk.Has(chargeTypeHandle))
                                {
                                    // Suicide charge waits for the additional anim state itself
                                    // (not the target state) before proceeding, re-arming
                                    // isActivating until the animator reaches it.
                                    if (abilityComp.additionalTargetAnimStateID != 0 &&
                                        animatorcomp.currentState != abilityComp.additionalTargetAnimStateID)
                                    {
                                        abilityComp.isActivating = true;
                                        continue;
                                    }

                                    NativeArray<ChargeComponent> chargeArray = batchInChunk.GetNativeArray(chargeTypeHandle);
                                    var chargeComponentPtr = NativeArrayUnsafeUtility.GetUnsafePtr(chargeArray);
                                    ref ChargeComponent chargeComp =
                                        ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chargeComponentPtr, i);
                                    // SuicideAttackAbilityActionHandler runs first because the
                                    // trail below reads chargeComp.chargeDirection as the handler
                                    // leaves it.
                                    UnitAbilitySystem.SuicideAttackAbilityActionHandler(i, entity, ref abilityComp,
                                        ref unitMoveComp, ref chargeComp, ref commandQueue, heroPos,
                                        translationComp.Value, rotationComp.Value);

                                    // The trail uses the additional spawn ID, which keeps it
                                    // separate from the death spawn chosen through spawnID.
                                    if (abilityComp.additionalSpawnID != AbilitySpawnID.NONE)
                                    {
                                        UnitAbilitySystem.SpawnChargeTypeTrail(entity, index,
                                            itemHashMap, ref abilityComp, ecb,
                                            heroPos, translationComp.Value, rotationComp.Value,
                                            chargeComp.chargeDirection, projectileHashMap,
                                            commandQueue, (int)abilityComp.additionalSpawnID);
                                    }
                                }
                                else if (abilityComp.actionID == AbilityActionID.Spring &&
                                         batchInChunk.Has(chargeTypeHandle))
                                {
                                    NativeArray<ChargeComponent> chargeArray = batchInChunk.GetNativeArray(chargeTypeHandle);
                                    var chargeComponentPtr = NativeArrayUnsafeUtility.GetUnsafePtr(chargeArray);
                                    ref ChargeComponent chargeComp =
                                        ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chargeComponentPtr, i);
                                    // Spring switches straight to operating and puts movement
                                    // under the charge system. The charge starts at the unit's
                                    // current position and heads along its facing.
                                    abilityComp.isOperating = true;
                                    abilityComp.isActivating = false;
                                    unitMoveComp.isStationary = false;
                                    unitMoveComp.charging = true;
                                    unitMoveComp.chargeSystem = true;
                                    unitMoveComp.vectorFieldClamping = true;
                                    unitMoveComp.lockRotation = true;
                                    chargeComp.chargePattern = UnitChargePattern.SpringAttack;
                                    chargeComp.chargeBehaviour = UnitChargeBehaviour.StartCharge;
                                    chargeComp.chargeTarget = translationComp.Value;
                                    chargeComp.chargeDirection = math.mul(rotationComp.Value, math.forward());
                                    // The speed is abilityParameter.x scaled by the unit's level
                                    // speed modifier; for example, 8 × 1.25 gives 10.
                                    commandQueue.Enqueue(new AbilityCommand
                                    {
                                        commandType = AbilityCommand.AbilityCommandID.UpdateSpeed,
                                        entity = entity,
                                        value = new float4(abilityComp.abilityParameter.x * unitMoveComp.levelSpeedMod,
                                            0, 0, 0)
                                    });
                                }
                                else if (abilityComp.actionID == AbilityActionID.Pull && batchInChunk.Has(chargeTypeHandle))
                                {
                                    NativeArray<ChargeComponent> chargeArray = batchInChunk.GetNativeArray(chargeTypeHandle);
                                    var chargeComponentPtr = NativeArrayUnsafeUtility.GetUnsafePtr(chargeArray);
                                    ref ChargeComponent chargeComp =
                                        ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chargeComponentPtr, i);

                                    // Pull only starts when the hero passes the range test;
                                    // otherwise the accepted activation changes nothing else this
                                    // frame.
                                    if (UnitAbilitySystem.CheckInRangeCanPerformAttack(heroPos, translationComp.Value,
                                            rotationComp.Value, 40f, abilityComp.withinRadius))
                                    {
                                        abilityComp.isOperating = true;
                                        // Sets a frame seek and the PullAttack pattern, so the
                                        // frame controller and charge logic take over from here.
                                        frameControlComp.seekFrame = true;
                                        chargeComp.chargePattern = UnitChargePattern.PullAttack;
                                    }
                                }
                            }
                        }
                }
                else
                {
                    // AnimStateBased abilities with no condition count their timer down every idle
                    // frame with no lower bound. The attack-chance roll further down only happens
                    // once this timer is negative.
                    if (abilityComp.activationType == UnitAbilityActivationType.AnimStateBased &&
                        abilityComp.activationCondition == UnitAbilityActivationCondition.None)
                    {
                        abilityComp.timer -= deltaTime;
                    }


                    // After an ability has fired and the animation is back on track 0, frame-based
                    // units are released from standing still. AnimStateBased units are excluded.
                    if (unitMoveComp.isStationary && abilityComp.activationCount > 0
                                                  && frameControlComp.currentTrackId == 0
                                                  && abilityComp.activationType !=
                                                  UnitAbilityActivationType.AnimStateBased)
                    {
                        unitMoveComp.isStationary = false;
                    }

                    // Knockback resistance gained for an attack is dropped once the unit is back
                    // on track 0 and running.
                    if (unitMoveComp.isKnockbackResist && abilityComp.activationCount > 0
                                                       && frameControlComp.currentTrackId == 0
                                                       && animatorcomp.currentState == AnimStateID.Running)
                    {
                        unitMoveComp.isKnockbackResist = false;
                    }

                    // New activations need a living hero, a unit at least validAfter old, and a
                    // real ability: PerformAction with action None never activates.
                    if (!isHeroDead && !(unitMoveComp.age < abilityComp.validAfter)
                                    && !(abilityComp.abilityType ==
                                         UnitAbilityType.PerformAction &&
                                         abilityComp.actionID == AbilityActionID.None))
                    {
                        // A OneTime ability that already fired does nothing further in the idle
                        // path.
                        if (abilityComp.activationType == UnitAbilityActivationType.OneTime &&
                            abilityComp.activationCount > 0)
                        {
                        }
                        else
                        {
                            // Routine abilities first run down their cooldown. Example: timer 0.5
                            // at deltaTime 0.016 becomes 0.484, and checks start on the first
                            // frame the timer is at or below zero.
                            if (abilityComp.activationType == UnitAbilityActivationType.Routine &&
                                abilityComp.timer > 0)
                            {
                                abilityComp.timer -= deltaTime;
                            }
                            else
                            {
                                // StateBased abilities are only checked while the animation sits
                                // on track 0.
                                if (abilityComp.activationType == UnitAbilityActivationType.StateBased &&
                                    frameControlComp.currentTrackId != 0)
                                {
                                }
                                else
                                {
                                    // Death abilities keep the unit alive while it is not dying,
                                    // so its death is held for the ability. Once it dies with
                                    // keepAlive still set, it goes activating and the activating
                                    // branch fires the death ability next frame.
                                    if (abilityComp.activationCondition == UnitAbilityActivationCondition.UponDeath ||
                                        abilityComp.autoActivateOnDeath)
                                    {
                                        if (!unitMoveComp.keepAlive && !unitMoveComp.die)
                                        {
                                            unitMoveComp.keepAlive = true;
                                        }

                                        if (unitMoveComp.die && unitMoveComp.keepAlive)
                                        {
                                            abilityComp.isActivating = true;
                                            continue;
                                        }
                                    }

                                    // Acceleration ramp for running, non-charging units. It raises
                                    // the seek speed from default toward a maximum over
                                    // abilityDuration, then triggers the additional anim state
                                    // once the speed reaches abilityParameter.x.
                                    if (abilityComp.isAccelerateOverTime &&
                                        animatorcomp.currentState == AnimStateID.Running &&
                                        unitMoveComp.charging == false)
                                    {
                                        // && binds tighter than ||, so this skips when both the
                                        // speed target and the duration are non-positive, or when
                                        // no additional anim state is set.
                                        if (abilityComp.abilityParameter.x <= 0 && abilityComp.abilityDuration <= 0 ||
                                            abilityComp.additionalTargetAnimStateID == AnimStateID.None)
                                        {
                                            continue;
                                        }

                                        abilityComp.sourceAnimStateID = animatorcomp.currentState;

                                        // When the current speed reaches the target speed, the
                                        // ramp ends: the timer is set to cooldownTime, the source
                                        // state becomes Performing and the additional animation is
                                        // triggered.
                                        if (seekTargetComp.speed >= abilityComp.abilityParameter.x)
                                        {
                                            abilityComp.timer = abilityComp.cooldownTime;
                                            abilityComp.sourceAnimStateID = AnimStateID.Performing;
                                            animatorcomp.triggerState = abilityComp.additionalTargetAnimStateID;
                                            animatorcomp.isTriggering = true;
                                            continue;
                                        }

                                        // Being at default speed marks the start of a ramp, so the
                                        // timer is reloaded to abilityDuration minus one frame.
                                        if (seekTargetComp.speed == seekTargetComp.defaultSpeed)
                                        {
                                            abilityComp.timer = abilityComp.abilityDuration;
                                            abilityComp.timer -= deltaTime;
                                        }

                                        // When the target speed is above default it is scaled by
                                        // the level speed modifier; otherwise the ramp peaks at
                                        // twice the default speed.
                                        var maxSpeed = abilityComp.abilityParameter.x >
                                                       seekTargetComp.defaultSpeed
                                            ? abilityComp.abilityParameter.x * unitMoveComp.levelSpeedMod
                                            : seekTargetComp.defaultSpeed * 2;

                                        // Ramp progress. Example: duration 2 with 0.5 left gives
                                        // 0.75; with default speed 3 and max 6 the queued speed is
                                        // 5.25. The clamp keeps a negative timer from overshooting
                                        // the maximum.
                                        var lerp = 1 - (abilityComp.timer / abilityComp.abilityDuration);
                                        lerp = math.clamp(lerp, 0, 1);

                                        var newSpeed =
                                            math.lerp(seekTargetComp.defaultSpeed, maxSpeed, lerp);

                                        commandQueue.Enqueue(new AbilityCommand
                                        {
                                            commandType = AbilityCommand.AbilityCommandID.UpdateSpeed,
                                            entity = entity,
                                            value = new float4(newSpeed, float3.zero)
                                        });

                                        // Unless activateWhileAccelerate is set, the ramp uses up
                                        // this idle frame and no activation check follows.
                                        if (!abilityComp.activateWhileAccelerate)
                                            continue;
                                    }

                                    // AnimStateBased abilities are only checked while the animator
                                    // is in their source state. The acceleration ramp changes that
                                    // source state to steer this.
                                    if (abilityComp.activationType == UnitAbilityActivationType.AnimStateBased &&
                                        animatorcomp.currentState != abilityComp.sourceAnimStateID)
                                    {
                                        continue;
                                    }

                                    // Elite units hand activation to the elite movement handler.
                                    // Without the component in the chunk, elite handling is
                                    // switched off for the ability.
                                    if (abilityComp.hasEliteMovement && unitMoveComp.isElite)
                                    {
                                        if (!batchInChunk.Has(eliteMoveTypeHandle))
                                        {
                                            abilityComp.hasEliteMovement = false;
                                            continue;
                                        }
                                        else
                                        {
                                            NativeArray<EliteMovementComponent> eliteMoveArray = 
                                                batchInChunk.GetNativeArray(eliteMoveTypeHandle);
                                            var eliteMoveCompPtr = NativeArrayUnsafeUtility.GetUnsafePtr(eliteMoveArray);
                                            ref EliteMovementComponent eliteMovementComp =
                                                ref UnsafeUtility.ArrayElementAsRef<EliteMovementComponent>(
                                                    eliteMoveCompPtr, i);

                                            // EliteAbilityActivationConditionHandler receives refs
                                            // to the elite movement, ability, animator, animation
                                            // data, display frame, seek, movement and transform
                                            // data, and may change any of them.
                                            UnitEliteMovementSystem.EliteAbilityActivationConditionHandler(entity, index,
                                                ecb, ref eliteMovementComp, ref abilityComp, ref animatorcomp,
                                                ref animDataComp, ref displayFrameComp, ref seekTargetComp, ref unitMoveComp,
                                                unitStatComp, ref translationComp, ref rotationComp, deltaTime, heroPos, heroForward,
                                                commandQueue, ref itemHashMap);

                                            // Normal activation continues only when the elite
                                            // system is not driving movement and the elite
                                            // behaviour asks for a spawn state; otherwise the
                                            // elite handler owns this frame.
                                            if (unitMoveComp.eliteMoveSystem || eliteMovementComp.abilityBehaviour !=
                                                    UnitAbilityMoveBehaviour.SpawnEntityState)
                                                continue;
                                        }
                                    }

                                        if (abilityComp.activationCondition ==
                                            UnitAbilityActivationCondition.None)
                                        {
                                            // A combo already running is advanced by the operating
                                            // and activating paths, not restarted here.
                                            if (abilityComp.targetAnimStateID == AnimStateID.ComboAttack &&
                                                abilityComp.isComboAttacking)
                                                continue;
                                            
                                            // Range gate on straight 3D distance: withinRadius 6
                                            // accepts a hero at distance 5.9 and rejects one at
                                            // 6.1.
                                            if (math.distance(translationComp.Value, heroPos) <= abilityComp.withinRadius)
                                            {
                                                // Set before the sub-checks. Many of the branches
                                                // below clear it again when they reject the
                                                // activation.
                                                abilityComp.isActivating = true;

                                                bool useAttackSkillChance = false;

                                                // The chance roll only happens once the timer is
                                                // negative, and it restarts the cooldown whether or
                                                // not it succeeds. Example: attackSkillChance 0.3
                                                // succeeds when the roll lands below 0.3.
                                                if (abilityComp.timer < 0f)
                                                {
                                                    var chance = unitStatComp.attackSkillChance;
                                                    var random = VectorKit.GetRandom(entityArray[i], seed, heroPos);
                                                    var randomValue = random.NextFloat(0f, 1f);

                                                    if (chance > randomValue)
                                                    {
                                                        useAttackSkillChance = true;
                                                    }

                                                    abilityComp.timer = abilityComp.cooldownTime;
                                                }

                                                // Setup animation's track
                                                if (abilityComp.activationType ==
                                                    UnitAbilityActivationType.AnimStateBased)
                                                {
                                                    // Elite units that requested a spawn state consume
                                                    // that request, restart both cooldowns and trigger
                                                    // the target animation.
                                                    if (abilityComp.hasEliteMovement &&
                                                        batchInChunk.Has(eliteMoveTypeHandle))
                                                    {
                                                        NativeArray<EliteMovementComponent> eliteMoveArray = 
                                                            batchInChunk.GetNativeArray(eliteMoveTypeHandle);
                                                        var eliteMoveCompPtr = NativeArrayUnsafeUtility.GetUnsafePtr(eliteMoveArray);
                                                        ref EliteMovementComponent eliteMovementComp =
                                                            ref UnsafeUtility.ArrayElementAsRef<EliteMovementComponent>(
                                                                eliteMoveCompPtr, i);
                                                        
                                                        if (eliteMovementComp.abilityBehaviour !=
                                                            UnitAbilityMoveBehaviour.SpawnEntityState)
                                                        {
                                                            continue;
                                                        }

                                                        eliteMovementComp.abilityBehaviour = UnitAbilityMoveBehaviour.None;
                                                        eliteMovementComp.timer = eliteMovementComp.cooldown;

                                                        abilityComp.timer = abilityComp.cooldownTime;

                                                        
                                                        // When both durations are positive, the ability
                                                        // timer is drawn between abilityDuration and
                                                        // additionalAbilityDuration instead of using the
                                                        // cooldown.
                                                        if (abilityComp.additionalAbilityDuration > 0 &&
                                                            abilityComp.abilityDuration > 0)
                                                        {
                                                            abilityComp.timer =
                                                                VectorKit
                                                                    .GetRandom(entityArray[i], seed, heroPos)
                                                                    .NextFloat(
                                                                        abilityComp.abilityDuration,
                                                                        abilityComp
                                                                            .additionalAbilityDuration);
                                                        }

                                                        abilityComp.isActivating = true;

                                                        animatorcomp.triggerState = abilityComp.targetAnimStateID;
                                                        animatorcomp.isTriggering = true;

                                                        continue;
                                                    }

                                                    // Spring is cancelled for this frame when
                                                    // CheckCanAttackSpring, using abilityParameter.w,
                                                    // rejects the hero's position.
                                                    if (abilityComp.actionID == AbilityActionID.Spring
                                                        && !UnitAbilitySystem.CheckCanAttackSpring(heroPos, translationComp.Value,
                                                            rotationComp.Value, abilityComp.abilityParameter.w))
                                                    {
                                                        abilityComp.isActivating = false;
                                                        continue;
                                                    }

                                                    // Pull skips the rest of this frame when the hero
                                                    // fails the range test; isActivating keeps the value
                                                    // set above.
                                                    if (abilityComp.actionID == AbilityActionID.Pull 
                                                        && !UnitAbilitySystem.CheckInRangeCanPerformAttack(heroPos, translationComp.Value,
                                                            rotationComp.Value, 40f, abilityComp.withinRadius))
                                                    {
                                                        continue;
                                                    }

                                                    // SpeedUp applies once per radius change: it copies
                                                    // abilityParameter.y into withinRadius, triggers the
                                                    // additional animation and queues a scaled speed.
                                                    // While the two values stay equal the branch does
                                                    // not run again.
                                                    if (abilityComp.actionID == AbilityActionID.SpeedUp &&
                                                        abilityComp.withinRadius != abilityComp.abilityParameter.y)
                                                    {
                                                        abilityComp.withinRadius =
                                                            abilityComp.abilityParameter.y;
                                                        abilityComp.sourceAnimStateID = AnimStateID.Performing;
                                                        abilityComp.isActivating = false;
                                                        animatorcomp.triggerState =
                                                            abilityComp.additionalTargetAnimStateID;
                                                        animatorcomp.isTriggering = true;

                                                        commandQueue.Enqueue(new AbilityCommand
                                                        {
                                                            commandType =
                                                                AbilityCommand.AbilityCommandID.UpdateSpeed,
                                                            entity = entity,
                                                            value = new float4(
                                                                abilityComp.abilityParameter.x *
                                                                unitMoveComp.levelSpeedMod,
                                                                0, 0, 0)
                                                        });

                                                        // Only PerformAction abilities that have a spawn ID
                                                        // are promoted to SpawnEntity.
                                                        if (abilityComp.abilityType !=
                                                            UnitAbilityType.PerformAction ||
                                                            (abilityComp.spawnID == AbilitySpawnID.NONE &&
                                                             abilityComp.additionalSpawnID == AbilitySpawnID.NONE))
                                                            continue;

                                                        abilityComp.abilityType =
                                                            UnitAbilityType.SpawnEntity;
                                                        continue;
                                                    }
                                                    else if (useAttackSkillChance)
                                                    {
                                                        if (abilityComp.actionID == AbilityActionID.GroundSlamJump)
                                                        {
                                                            // Ground slam requires the hero ahead within
                                                            // abilityParameter.z and both anim states
                                                            // configured; otherwise activation is dropped.
                                                            if (!UnitAbilitySystem.IsHeroForward(heroPos,
                                                                    translationComp.Value,
                                                                    rotationComp.Value,
                                                                    abilityComp.abilityParameter.z))
                                                            {
                                                                abilityComp.isActivating = false;
                                                                continue;
                                                            }

                                                            if (abilityComp.targetAnimStateID == AnimStateID.None ||
                                                                abilityComp.additionalTargetAnimStateID ==
                                                                AnimStateID.None)
                                                            {
                                                                abilityComp.isActivating = false;
                                                                continue;
                                                            }

                                                            // The unit becomes knockback-resistant for the slam
                                                            // and is marked PerformAction, so acceptance takes
                                                            // the ground-slam handler.
                                                            unitMoveComp.knockbackForce = 0;
                                                            unitMoveComp.isKnockbackResist = true;

                                                            abilityComp.isActivating = true;

                                                            abilityComp.abilityType =
                                                                UnitAbilityType.PerformAction;
                                                            animatorcomp.triggerState = abilityComp.targetAnimStateID;
                                                            animatorcomp.isTriggering = true;
                                                            continue;
                                                        }
                                                        else if (abilityComp.actionID == AbilityActionID.JumpAttack)
                                                        {
                                                            // Jump attack has the same facing and state checks
                                                            // as the ground slam, but triggers the additional
                                                            // anim state instead of the target state.
                                                            if (!UnitAbilitySystem.IsHeroForward(heroPos,
                                                                    translationComp.Value,
                                                                    rotationComp.Value,
                                                                    abilityComp.abilityParameter.z))
                                                            {
                                                                abilityComp.isActivating = false;
                                                                continue;
                                                            }

                                                            if (abilityComp.targetAnimStateID == AnimStateID.None ||
                                                                abilityComp.additionalTargetAnimStateID ==
                                                                AnimStateID.None)
                                                            {
                                                                abilityComp.isActivating = false;
                                                                continue;
                                                            }

                                                            if (abilityComp.additionalTargetAnimStateID ==
                                                                AnimStateID.None)
                                                                continue;

                                                            unitMoveComp.knockbackForce = 0;
                                                            unitMoveComp.isKnockbackResist = true;

                                                            abilityComp.isActivating = true;
                                                            animatorcomp.triggerState =
                                                                abilityComp.additionalTargetAnimStateID;
                                                            animatorcomp.isTriggering = true;
                                                            continue;
                                                        }
                                                        else if (abilityComp.actionID == AbilityActionID.SuicideCharge)
                                                        {
                                                            // Suicide charge has the same gate, then triggers
                                                            // its additional state and may place an indicator
                                                            // along its path.
                                                            if (!UnitAbilitySystem.IsHeroForward(heroPos,
                                                                translationComp.Value,
                                                                rotationComp.Value,
                                                                abilityComp.abilityParameter.z) ||
                                                            abilityComp.targetAnimStateID == AnimStateID.None ||
                                                            abilityComp.additionalTargetAnimStateID ==
                                                                AnimStateID.None)
                                                            {
                                                                abilityComp.isActivating = false;
                                                                continue;
                                                            }
                                                            
                                                            if (abilityComp.additionalTargetAnimStateID == AnimStateID.None)
                                                                continue;

                                                            unitMoveComp.knockbackForce = 0;
                                                            unitMoveComp.isKnockbackResist = true;

                                                            abilityComp.isActivating = true;
                                                            animatorcomp.triggerState =
                                                                abilityComp.additionalTargetAnimStateID;
                                                            animatorcomp.isTriggering = true;

                                                            if (abilityComp.spawnID != AbilitySpawnID.NONE && 
                                                                itemHashMap[(int)abilityComp.spawnID].spawnInfo.hasIndicator)
                                                            {
                                                                // Level bounds from the packed rect: min = xy, max =
                                                                // xy + zw.
                                                                var layoutBound = new LevelLayoutBound
                                                                {
                                                                    min = levelLayoutRect.xy,
                                                                    max = levelLayoutRect.xy + levelLayoutRect.zw
                                                                };
                                            
                                                                // The anchor is withinRadius ahead of the unit. If
                                                                // it lies outside the level it is clamped inside,
                                                                // and the distance is shortened to the clamped
                                                                // point. Example: radius 10 clamped to 6 away puts
                                                                // the indicated position 3 ahead.
                                                                var detectBlockRange = abilityComp.withinRadius;
                                                                var worldAnchorRelativeToUnit = new float4x4(
                                                                    new float3x3(rotationComp.Value),
                                                                    translationComp.Value);
                                            
                                                                var globalUnitAnchorInWorld = math.transform(
                                                                    worldAnchorRelativeToUnit,
                                                                    new float3(0, 0, detectBlockRange));
                                            
                                                                if (!layoutBound.Contains(globalUnitAnchorInWorld))
                                                                {
                                                                    globalUnitAnchorInWorld =
                                                                        layoutBound.Clamp(globalUnitAnchorInWorld);
                                                                    detectBlockRange =
                                                                        math.distance(translationComp.Value,
                                                                            globalUnitAnchorInWorld);
                                                                }
                                            
                                                                abilityComp.indicatedSpawnPos = math.transform(
                                                                    worldAnchorRelativeToUnit,
                                                                    new float3(0, 0, detectBlockRange / 2));

                                                                // The indicator targets the clamped anchor, and
                                                                // indicatedSpawnPos is half that distance ahead
                                                                // along the unit's facing.
                                                                UnitAbilitySystem.SpawnIndicators(index, entity,
                                                                    itemHashMap, ref abilityComp, ref frameControlComp, ecb, 
                                                                    globalUnitAnchorInWorld,
                                                                    translationComp.Value, rotationComp.Value, 
                                                                    projectileHashMap);
                                                            }
                                                            continue;
                                                        }
                                                        else if (abilityComp.actionID == AbilityActionID.ErraticMovement)
                                                        {
                                                            // Erratic movement picks one of three local moves
                                                            // from one random draw: roll ≤ 0.3 moves along −x, ≤
                                                            // 0.6 along +x, otherwise forward along z. That
                                                            // gives weights of 30%, 30% and 40%.
                                                            if (abilityComp.targetAnimStateID == AnimStateID.None ||
                                                                abilityComp.additionalTargetAnimStateID ==
                                                                AnimStateID.None)
                                                            {
                                                                abilityComp.isActivating = false;
                                                                continue;
                                                            }

                                                            var random = VectorKit.GetRandom(entityArray[i], seed, heroPos);
                                                            var randomValue = random.NextFloat(0f, 1f);

                                                            var matrix = new float4x4(
                                                                new float3x3(rotationComp.Value),
                                                                translationComp.Value);
                                                            // A speed between default and abilityParameter.x
                                                            // also sets the move distance, so faster picks also
                                                            // go farther.
                                                            var newSpeed = random.NextFloat(seekTargetComp.defaultSpeed,
                                                                abilityComp.abilityParameter.x);

                                                            abilityComp.isOperating = true;
                                                            abilityComp.isActivating = false;
                                                            // The next check comes after a random fraction of
                                                            // the cooldown.
                                                            abilityComp.timer = random.NextFloat(0, abilityComp.cooldownTime);
                                                            unitMoveComp.isStationary = false;
                                                            unitMoveComp.lockRotation = false;
                                                            unitMoveComp.isErraticMovement = true;
                                                            
                                                            if (randomValue <= 0.3f)
                                                            {
                                                                // The sideways offset is the chosen speed on local
                                                                // x, with a z offset drawn between
                                                                // −abilityParameter.y and +abilityParameter.y.
                                                                var indicatedPos = math.transform(matrix,
                                                                    new float3(-newSpeed,
                                                                        0f,
                                                                        random.NextFloat(
                                                                            abilityComp.abilityParameter.y,
                                                                            -abilityComp.abilityParameter.y)));

                                                                abilityComp.indicatedSpawnPos = indicatedPos;
                                                                animatorcomp.triggerState = AnimStateID.MoveBack;
                                                            }
                                                            else if (randomValue <= 0.6f)
                                                            {
                                                                var indicatedPos = math.transform(matrix,
                                                                    new float3(newSpeed,
                                                                        0f,
                                                                        random.NextFloat(
                                                                            abilityComp.abilityParameter.y,
                                                                            -abilityComp.abilityParameter.y)));

                                                                abilityComp.indicatedSpawnPos = indicatedPos;
                                                                animatorcomp.triggerState = AnimStateID.MoveRight;
                                                            }
                                                            else
                                                            {
                                                                // The forward move distance is drawn between
                                                                // newSpeed × abilityParameter.z and newSpeed, and
                                                                // this move also locks rotation.
                                                                var indicatedPos = math.transform(matrix,
                                                                    new float3(0, 0,
                                                                        random.NextFloat(
                                                                            newSpeed * abilityComp.abilityParameter.z,
                                                                            newSpeed)));

                                                                abilityComp.indicatedSpawnPos = indicatedPos;
                                                                animatorcomp.triggerState = AnimStateID.Performing;
                                                                unitMoveComp.lockRotation = true;
                                                            }

                                                            animatorcomp.isTriggering = true;

                                                            // Queues the chosen speed scaled by the level
                                                            // modifier, then the move pattern with the full
                                                            // parameter vector.
                                                            commandQueue.Enqueue(new AbilityCommand
                                                            {
                                                                commandType =
                                                                    AbilityCommand.AbilityCommandID.UpdateSpeed,
                                                                entity = entity,
                                                                value = new float4(
                                                                    newSpeed * unitMoveComp.levelSpeedMod,
                                                                    float3.zero)
                                                            });

                                                            commandQueue.Enqueue(new AbilityCommand
                                                            {
                                                                commandType =
                                                                    AbilityCommand.AbilityCommandID.MovePattern,
                                                                entity = entity,
                                                                value = abilityComp.abilityParameter,
                                                            });
                                                            continue;
                                                        }
                                                        else if (abilityComp.targetAnimStateID ==
                                                                 AnimStateID.ComboAttack)
                                                        {
                                                            abilityComp.isComboAttacking = true;
                                                            abilityComp.isOperating = true;

                                                            var key = (int)abilityComp.spawnID;

                                                            if (comboAttackInfoHashMap.ContainsKey(key))
                                                            {
                                                                var comboAttackInfoRef = comboAttackInfoHashMap[key];
                                                                ref ComboAttackInfo comboAttackInfo = ref comboAttackInfoRef.Value;

                                                                abilityComp.targetFrame =
                                                                    comboAttackInfo.comboAttackProjectileInfo[0].frame;
                                                            }
                                                        }

                                                        // Removal spawners activate immediately: they
                                                        // optionally place an indicator at the unit, go
                                                        // operating and stationary with knockback
                                                        // resistance, then trigger the target animation.
                                                        if (abilityComp.removalOnActivation &&
                                                            abilityComp.abilityType == UnitAbilityType.SpawnEntity &&
                                                            abilityComp.activationType ==
                                                            UnitAbilityActivationType.AnimStateBased)
                                                        {
                                                            var itemInfo =
                                                                itemHashMap[(int)abilityComp.spawnID];
                                                            var target = translationComp.Value;

                                                            if (itemInfo.spawnInfo.hasIndicator)
                                                            {
                                                                UnitAbilitySystem.SpawnIndicators(index, entity,
                                                                    itemHashMap, ref abilityComp, ref frameControlComp, ecb, target,
                                                                    translationComp.Value, rotationComp.Value, 
                                                                    projectileHashMap);
                                                            }

                                                            abilityComp.isOperating = true;
                                                            abilityComp.isActivating = false;

                                                            unitMoveComp.isStationary = true;
                                                            unitMoveComp.isKnockbackResist = true;

                                                            animatorcomp.triggerState = abilityComp.targetAnimStateID;
                                                            animatorcomp.isTriggering = true;
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            // Stop-and-spawn units with the hero out of their
                                                            // forward test drop keep-distance behaviour and
                                                            // distance, so they can move into position. The
                                                            // projectile spawn restores them from the enemy
                                                            // defaults.
                                                            if (abilityComp.abilityType ==
                                                                UnitAbilityType.SpawnEntity &&
                                                                abilityComp.stopAndSpawn &&
                                                                !UnitAbilitySystem.IsHeroForward(heroPos,
                                                                    translationComp.Value,
                                                                    rotationComp.Value,
                                                                    unitStatComp.parameters.w))
                                                            {
                                                                if (seekTargetComp.keepDistanceBehavior !=
                                                                    KeepDistanceBehavior.None)
                                                                {
                                                                    seekTargetComp.keepDistanceBehavior =
                                                                        KeepDistanceBehavior.None;
                                                                }

                                                                if (seekTargetComp.keepDistance == 0)
                                                                {
                                                                    continue;
                                                                }

                                                                seekTargetComp.keepDistance = 0;
                                                                continue;
                                                            }

                                                            // Teleport needs the hero in range and the unit
                                                            // running. Otherwise both flags clear and the unit
                                                            // stays idle.
                                                            if (abilityComp.actionID ==
                                                                AbilityActionID.TeleportNearPlayer)
                                                            {
                                                                if (!UnitAbilitySystem.CheckInRangeCanPerformAttack(heroPos,
                                                                        translationComp.Value, rotationComp.Value,
                                                                        abilityComp.abilityParameter.z,
                                                                        abilityComp.withinRadius)
                                                                    || animatorcomp.currentState != AnimStateID.Running)
                                                                {
                                                                    abilityComp.isActivating = false;
                                                                    abilityComp.isOperating = false;
                                                                    continue;
                                                                }

                                                                // With an additional state configured, the unit
                                                                // plays it while standing still and
                                                                // knockback-resistant, with rotation free, and goes
                                                                // operating.
                                                                if (abilityComp.additionalTargetAnimStateID !=
                                                                    AnimStateID.None)
                                                                {
                                                                    animatorcomp.triggerState =
                                                                        abilityComp.additionalTargetAnimStateID;
                                                                    animatorcomp.isTriggering = true;
                                                                    unitMoveComp.isKnockbackResist = true;
                                                                    unitMoveComp.isStationary = true;
                                                                    unitMoveComp.lockRotation = false;
                                                                    abilityComp.isOperating = true;
                                                                }

                                                                if (abilityComp.spawnID != AbilitySpawnID.NONE &&
                                                                    itemHashMap[(int)abilityComp.spawnID].spawnInfo
                                                                        .hasIndicator)
                                                                {
                                                                    UnitAbilitySystem.SpawnIndicators(index, entity,
                                                                        itemHashMap, ref abilityComp, ref frameControlComp, ecb, heroPos,
                                                                        translationComp.Value, rotationComp.Value, 
                                                                        projectileHashMap);
                                                                }

                                                                // Two commands carry the full parameter vector: the
                                                                // move pattern first, then the agent teleport.
                                                                commandQueue.Enqueue(new AbilityCommand
                                                                {
                                                                    commandType =
                                                                        AbilityCommand.AbilityCommandID.MovePattern,
                                                                    entity = entity,
                                                                    value = abilityComp.abilityParameter
                                                                });
                                                                commandQueue.Enqueue(new AbilityCommand
                                                                {
                                                                    commandType = AbilityCommand.AbilityCommandID
                                                                        .AgentTeleport,
                                                                    entity = entity,
                                                                    value = abilityComp.abilityParameter
                                                                });

                                                                continue;
                                                            }

                                                            // Hound charge needs the hero ahead within
                                                            // abilityParameter.z. A configured additional state
                                                            // makes the unit go operating and play that state;
                                                            // the charge itself starts when the activating path
                                                            // accepts.
                                                            if (abilityComp.actionID == AbilityActionID.HoundCharge)
                                                            {
                                                                if (!UnitAbilitySystem.IsHeroForward(heroPos,
                                                                        translationComp.Value,
                                                                        rotationComp.Value,
                                                                        abilityComp.abilityParameter.z))
                                                                {
                                                                    abilityComp.isActivating = false;
                                                                    continue;
                                                                }

                                                                if (abilityComp.additionalTargetAnimStateID !=
                                                                    AnimStateID.None)
                                                                {
                                                                    unitMoveComp.isKnockbackResist = true;
                                                                    abilityComp.isOperating = true;
                                                                    animatorcomp.triggerState =
                                                                        abilityComp.additionalTargetAnimStateID;
                                                                    animatorcomp.isTriggering = true;
                                                                }

                                                                // A positive abilityParameter.w also queues an agent
                                                                // teleport before the charge.
                                                                if (abilityComp.abilityParameter.w > 0)
                                                                {
                                                                    commandQueue.Enqueue(new AbilityCommand
                                                                    {
                                                                        commandType =
                                                                            AbilityCommand.AbilityCommandID
                                                                                .AgentTeleport,
                                                                        entity = entity,
                                                                        value = abilityComp.abilityParameter
                                                                    });
                                                                }

                                                                continue;
                                                            }

                                                            // The delayed charged projectile starts here only
                                                            // while the ability is still PerformAction. The
                                                            // spawn later switches it to SpawnEntity and back
                                                            // again.
                                                            if (abilityComp.actionID ==
                                                                AbilityActionID.ChargingProjectileOnDelay &&
                                                                abilityComp.abilityType ==
                                                                UnitAbilityType.PerformAction)
                                                            {
                                                                if (!UnitAbilitySystem.CheckInRangeCanPerformAttack(heroPos,
                                                                        translationComp.Value, rotationComp.Value,
                                                                        abilityComp.abilityParameter.z,
                                                                        abilityComp.withinRadius))
                                                                {
                                                                    abilityComp.isActivating = false;
                                                                    continue;
                                                                }

                                                                var itemInfo =
                                                                    itemHashMap[(int)abilityComp.spawnID];
                                                                
                                                                // The hero's current position is stored for the
                                                                // projectile spawn, which aims height-checked shots
                                                                // at this point.
                                                                abilityComp.indicatedSpawnPos = heroPos;

                                                                if (itemInfo.spawnInfo.hasIndicator)
                                                                {
                                                                    var jitterRandom = VectorKit.GetRandom(entity, 
                                                                        translationComp.Value);

                                                                    var jitterRadius = itemInfo.spawnInfo.jitterRadius;

                                                                    var target = abilityComp.indicatedSpawnPos;

                                                                    // The indicator centre is the hero's position plus
                                                                    // spawnOffset as a world offset, plus ±jitterRadius
                                                                    // on x and z.
                                                                    target += itemInfo.spawnInfo.spawnOffset + new float3(
                                                                        jitterRandom.NextFloat(-jitterRadius, jitterRadius),
                                                                        0f,
                                                                        jitterRandom.NextFloat(-jitterRadius, jitterRadius));
                                                                    
                                                                    // Melee shots place the indicator from the
                                                                    // unit-relative spawn point, using the same forward
                                                                    // push rules as the projectile spawn.
                                                                    if (itemInfo.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.Melee)
                                                                    {
                                                                        float4x4 rotation = new float4x4(new float3x3(rotationComp.Value), 
                                                                            translationComp.Value);

                                                                        float3 targetPos = math.transform(rotation,
                                                                            itemInfo.spawnInfo.spawnOffset);
                                                                        
                                                                        if (itemInfo.spawnInfo.scaleForwardDistance != 0)
                                                                        {
                                                                            if (itemInfo.spawnInfo.followUnitForwardDirection == false)
                                                                            {
                                                                                targetPos += math.normalize(heroPos - targetPos) *
                                                                                             itemInfo.spawnInfo.scaleForwardDistance;
                                                                            }
                                                                            else
                                                                            {
                                                                                targetPos += math.mul(rotationComp.Value,
                                                                                                 math.forward()) *
                                                                                             itemInfo.spawnInfo.scaleForwardDistance;
                                                                            }
                                                                        }
                                                                        
                                                                        UnitAbilitySystem.SpawnIndicators(index, entity,
                                                                            itemHashMap, ref abilityComp, ref frameControlComp, ecb, targetPos,
                                                                            target, rotationComp.Value, 
                                                                            projectileHashMap);
                                                                    }
                                                                    else
                                                                    {
                                                                        UnitAbilitySystem.SpawnIndicators(index, entity,
                                                                            itemHashMap, ref abilityComp, ref frameControlComp, ecb, 
                                                                            abilityComp.indicatedSpawnPos,
                                                                            target, rotationComp.Value, 
                                                                            projectileHashMap);
                                                                    }
                                                                    
                                                                    itemInfo.spawnInfo.hasIndicator = false;
                                                                }

                                                                // Goes operating with knockback resistance and
                                                                // triggers the charge animation; the activating path
                                                                // spawns the projectile once the animation finishes.
                                                                unitMoveComp.isKnockbackResist = true;
                                                                abilityComp.isOperating = true;
                                                                animatorcomp.triggerState = abilityComp.targetAnimStateID;
                                                                animatorcomp.isTriggering = true;
                                                                continue;
                                                            }

                                                            // Aiming-follow-player requires the hero in range,
                                                            // optionally places an indicator at the unit's spawn
                                                            // point, then stands the unit still with rotation
                                                            // free so it can track the hero.
                                                            if (abilityComp.actionID ==
                                                                AbilityActionID.AimingFollowPlayer &&
                                                                abilityComp.abilityType ==
                                                                UnitAbilityType.PerformAction)
                                                            {
                                                                if (!UnitAbilitySystem.CheckInRangeCanPerformAttack(heroPos,
                                                                        translationComp.Value, rotationComp.Value,
                                                                        abilityComp.abilityParameter.z,
                                                                        abilityComp.withinRadius))
                                                                {
                                                                    abilityComp.isActivating = false;
                                                                    continue;
                                                                }

                                                                var itemInfo =
                                                                    itemHashMap[(int)abilityComp.spawnID];

                                                                if (itemInfo.spawnInfo.hasIndicator)
                                                                {
                                                                    float4x4 rotation = new float4x4(
                                                                        new float3x3(rotationComp.Value),
                                                                        translationComp.Value);

                                                                    float3 target = math.transform(rotation,
                                                                        itemInfo.spawnInfo.spawnOffset);

                                                                    if (itemInfo.spawnInfo.scaleForwardDistance != 0)
                                                                    {
                                                                        if (itemInfo.spawnInfo
                                                                                .followUnitForwardDirection == false)
                                                                        {
                                                                            target += math.normalize(heroPos - target) *
                                                                                      itemInfo.spawnInfo
                                                                                          .scaleForwardDistance;
                                                                        }
                                                                        else
                                                                        {
                                                                            target += math.mul(rotationComp.Value,
                                                                                          math.forward()) *
                                                                                      itemInfo.spawnInfo
                                                                                          .scaleForwardDistance;
                                                                        }
                                                                    }

                                                                    UnitAbilitySystem.SpawnIndicators(index, entity,
                                                                        itemHashMap, ref abilityComp, ref frameControlComp, ecb, heroPos, target,
                                                                        rotationComp.Value, 
                                                                        projectileHashMap);
                                                                    itemInfo.spawnInfo.hasIndicator = false;
                                                                }

                                                                unitMoveComp.isStationary = true;
                                                                unitMoveComp.lockRotation = false;
                                                                unitMoveComp.isKnockbackResist = true;
                                                                abilityComp.isOperating = true;
                                                                animatorcomp.triggerState =
                                                                    abilityComp.additionalTargetAnimStateID;
                                                                animatorcomp.isTriggering = true;

                                                                commandQueue.Enqueue(new AbilityCommand
                                                                {
                                                                    commandType =
                                                                        AbilityCommand.AbilityCommandID
                                                                            .MovePattern,
                                                                    entity = entity,
                                                                    value = abilityComp.abilityParameter
                                                                });
                                                                continue;
                                                            }

                                                            // Spawn and combo states with a non-zero
                                                            // indicatedSpawnPos take this path. The range test
                                                            // only rejects activation when abilityParameter.z is
                                                            // positive.
                                                            if ((abilityComp.targetAnimStateID ==
                                                                 AnimStateID
                                                                     .Spawning) ||
                                                                abilityComp.targetAnimStateID ==
                                                                AnimStateID.ComboAttack)
                                                            {
                                                                if (!abilityComp.indicatedSpawnPos.Equals(float3.zero))
                                                                {
                                                                    if (!UnitAbilitySystem.CheckInRangeCanPerformAttack(heroPos,
                                                                            translationComp.Value,
                                                                            rotationComp.Value,
                                                                            abilityComp.abilityParameter.z,
                                                                            abilityComp.withinRadius) && 
                                                                        abilityComp.abilityParameter.z > 0)
                                                                    {
                                                                        abilityComp.isActivating = false;
                                                                        continue;
                                                                    }

                                                                    var itemInfo =
                                                                        itemHashMap[(int)abilityComp.spawnID];

                                                                    if (itemInfo.spawnInfo.hasIndicator)
                                                                    {
                                                                        float4x4 rotation =
                                                                            new float4x4(
                                                                                new float3x3(rotationComp.Value),
                                                                                translationComp.Value);

                                                                        // Here indicatedSpawnPos is treated as a unit-local
                                                                        // offset and transformed by the unit's matrix before
                                                                        // any forward push.
                                                                        float3 target = math.transform(rotation,
                                                                            abilityComp.indicatedSpawnPos);

                                                                        if (itemInfo.spawnInfo.scaleForwardDistance !=
                                                                            0)
                                                                        {
                                                                            if (itemInfo.spawnInfo
                                                                                    .followUnitForwardDirection == false)
                                                                            {
                                                                                target += math.normalize(
                                                                                              heroPos - target) *
                                                                                          itemInfo.spawnInfo
                                                                                              .scaleForwardDistance;
                                                                            }
                                                                            else
                                                                            {
                                                                                target += math.mul(
                                                                                              rotationComp.Value,
                                                                                              math.forward()) *
                                                                                          itemInfo.spawnInfo
                                                                                              .scaleForwardDistance;
                                                                            }
                                                                        }

                                                                        UnitAbilitySystem.SpawnIndicators(index, entity,
                                                                            itemHashMap, ref abilityComp, ref frameControlComp, ecb, heroPos,
                                                                            target, rotationComp.Value, 
                                                                            projectileHashMap);
                                                                    }

                                                                    animatorcomp.triggerState =
                                                                        abilityComp.targetAnimStateID;
                                                                    animatorcomp.isTriggering = true;
                                                                    continue;
                                                                }
                                                            }

                                                            // Default for the remaining AnimStateBased cases:
                                                            // trigger the target state, with isActivating
                                                            // already set.
                                                            animatorcomp.triggerState = abilityComp.targetAnimStateID;
                                                            animatorcomp.isTriggering = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A failed or skipped chance roll cancels this
                                                        // activation; the timer has already been reloaded
                                                        // whenever a roll was made.
                                                        abilityComp.isActivating = false;
                                                        continue;
                                                    }
                                                }
                                                else
                                                {
                                                    // Frame-track abilities switch to their track and
                                                    // stand the unit still; acceptance waits for the
                                                    // display frame.
                                                    frameControlComp.targetTrack = abilityComp.targetTrackId;
                                                    unitMoveComp.isStationary = true;
                                                }

                                                // Setup animation's frame
                                                if (abilityComp.useSeekFrame)
                                                {
                                                    frameControlComp.seekFrame = true;
                                                    frameControlComp.targetFrame =
                                                        (short)abilityComp.targetFrame;
                                                }

                                                // Either way the frame ends here.
                                                // RequireLockRotation decides whether the unit keeps
                                                // its facing while the ability plays.
                                                if (!UnitAbilitySystem.RequireLockRotation(ref abilityComp))
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    unitMoveComp.lockRotation = true;
                                                    continue;
                                                }
                                            }
                                        }

                                        // Out-of-sight abilities go activating when the hero
                                        // cannot see the unit, using π/4 radians as the angle.
                                        // They then trigger the target animation or switch the
                                        // frame track to match the ability's activation type.
                                        if (abilityComp.activationCondition ==
                                            UnitAbilityActivationCondition.OutOfSight &&
                                            VectorKit.IsOutOfSight(heroPos, heroForward, translationComp.Value, 0.785398f))
                                        {
                                            abilityComp.isActivating = true;

                                            if (abilityComp.activationType ==
                                                UnitAbilityActivationType.AnimStateBased)
                                            {
                                                animatorcomp.triggerState = abilityComp.targetAnimStateID;
                                                animatorcomp.isTriggering = true;
                                            }
                                            else
                                            {
                                                frameControlComp.targetTrack = abilityComp.targetTrackId;
                                            }
                                        }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
