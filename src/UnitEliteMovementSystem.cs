/*
 * Runs scripted moves for elite enemy units and turns them into deferred entity changes. Each
 * update, once Resolve has supplied the services and the game is running, two parallel jobs run
 * over elite units in order. The first maps each unit's display frame to a move phase and moves or
 * turns the unit (dash, charge and erratic sidesteps, or rotate-and-shoot); the second reads the
 * resulting phase and queues EliteAbilityCommand entries into a shared persistent queue. The
 * combined job handle goes to TaskMasterSystem together with HandleJobComplete, which drains the
 * queue through EntityManager to change speeds and hit radii and to spawn projectiles and trails.
 * EliteAbilityActivationConditionHandler starts these moves by setting the components the jobs
 * read, using a command buffer and queue supplied by its caller.
 */
using System;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Scheduled after SeekTargetSystem in the update order, so the jobs below read
    /// SeekTarget.speed and rotationSpeed after that system has run for the frame.
    /// </summary>
    [UpdateAfter(typeof(SeekTargetSystem))]
    public class UnitEliteMovementSystem : SystemBase, IDynamicResolveSystem
    {
        BlobAssetStore _blobAssetStore;
        /// <summary>
        /// These service references stay null until Resolve runs; OnUpdate reads them only after
        /// its _resolved check.
        /// </summary>
        IHeroPositionProvider _positionProvider;
        ILevelLayoutProvider _levelLayoutProvider;
        IHeroMovementProvider _heroMovementProvider;
        ISpawnerManager _spawnerManager;
        IGameStateProvider _gameStateProvider;
        ICharacterControlModeProvider _controlModeProvider;

        /// <summary>
        /// Receives the combined job handle and the HandleJobComplete callback on each update that
        /// schedules work.
        /// </summary>
        TaskMasterSystem _taskMasterSystem;

        /// <summary>
        /// Shared between the second parallel job, which enqueues through a ParallelWriter, and
        /// HandleJobComplete, which drains it. It uses a Persistent allocation because entries must
        /// survive until the drain, and OnDestroy disposes it.
        /// </summary>
        NativeQueue<EliteAbilityCommand> _commandQueue;

        /// <summary>
        /// Keyed by (int)EnemyID. It holds animation descriptions only for elite enemies whose
        /// manifest entry has animation data. GetChargeAnimationData and
        /// ErraticMoveAnimationHandler read it with the indexer, which needs the key to be present.
        /// </summary>
        NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> _animationHashMap;
        /// <summary>
        /// Keyed by (int)AbilitySpawnID, with one entry per ability manifest item. The handlers
        /// look up projectile and trail spawn info here by the IDs stored on the unit's components.
        /// </summary>
        NativeParallelHashMap<int, SpawnAbilityItemInfo> _itemHashMap;

        /// <summary>
        /// Both systems are consulted only in OnCreate to build the two lookup maps. They are taken
        /// from DefaultGameObjectInjectionWorld rather than from this system's World.
        /// </summary>
        AnimatorSystem animSystem;
        UnitAbilitySystem abilitySystem;

        /// <summary>
        /// Set by Resolve once every service is in place and cleared by UnResolve; OnUpdate checks
        /// it first.
        /// </summary>
        bool _resolved;

        public void UnResolve()
        {
            _resolved = false;
        }

        /// <summary>
        /// Pulls all six services from the shared container and sets the flag last. If any Resolve
        /// call throws, the flag stays false and OnUpdate keeps returning early.
        /// </summary>
        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _heroMovementProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
            _spawnerManager = CoreLifetimeScope.SharedContainer.Resolve<ISpawnerManager>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _controlModeProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterControlModeProvider>();

            _resolved = true;
        }

        /// <summary>
        /// Builds everything the jobs need that does not change between frames: the command queue,
        /// plus the two lookup maps filled from the enemy and ability manifests.
        /// </summary>
        protected override void OnCreate()
        {
            _blobAssetStore = new BlobAssetStore();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            // Persistent allocation, so the queue outlives each frame's jobs; OnDestroy releases
            // it.
            _commandQueue = new NativeQueue<EliteAbilityCommand>(Allocator.Persistent);

            animSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<AnimatorSystem>();
            abilitySystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<UnitAbilitySystem>();

            // Both manifests are loaded from Resources by fixed path, and their list counts size
            // the maps. The animation map can end up with fewer entries than its capacity because
            // non-elite enemies are skipped.
            var enemyList = Resources.Load<EnemyManifest>($"Manifests/EnemyDataManifest").list;
            var itemList = Resources.Load<AbilityEntityManifest>($"Manifests/AbilityEntityManifest").list;
            _animationHashMap = new NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>>(enemyList.Count, Allocator.Persistent);
            _itemHashMap = new NativeParallelHashMap<int, SpawnAbilityItemInfo>(itemList.Count, Allocator.Persistent);

            foreach (var enemyData in enemyList)
            {
                // Enemies without animation data get no description lookup and no map entry.
                if (enemyData.animationData == null)
                {
                    continue;
                }

                // The description is fetched for every enemy with animation data, but only elite
                // ones are stored.
                var animationDataReference = animSystem.GetAnimationDataDescription(enemyData.enemyID);

                if (enemyData.isElite)
                {
                    // Add expects each elite enemyID to appear only once in the manifest.
                    _animationHashMap.Add((int)enemyData.enemyID, animationDataReference);
                }
            }

            foreach (var item in itemList)
            {
                // Each ability item contributes its spawn info: the prefab entity and the spawn
                // settings the handlers read when building commands.
                var itemInfo = abilitySystem.GetAbilitySpawnInfo(item.spawnID);

                // Add expects spawn IDs to be unique across the ability manifest.
                _itemHashMap.Add((int)item.spawnID, itemInfo);
            }
        }
        /// <summary>
        /// Releases the Persistent containers created in OnCreate. Any commands still queued are
        /// discarded along with the queue.
        /// </summary>
        protected override void OnDestroy()
        {
            _blobAssetStore.Dispose();
            _animationHashMap.Dispose();
            _commandQueue.Dispose();
            _itemHashMap.Dispose();
        }

        protected override void OnUpdate()
        {
            // Nothing is scheduled until Resolve has supplied the providers used below.
            if (!_resolved)
            {
                return;
            }

            // Both frame times come from UnityEngine.Time, not from the world's time. Dash
            // movement and cooldown steps use deltaTime; projectile bursts, the forward charge and
            // the erratic dashes use smoothDeltaTime.
            float deltaTime = UnityEngine.Time.deltaTime;
            float smoothDeltaTime = UnityEngine.Time.smoothDeltaTime;

            // If the game has ended or either delta is zero (as when Time.timeScale is zero), no
            // jobs are scheduled and no completion callback is registered. Every timer and phase
            // then stays frozen for that frame.
            if (_gameStateProvider.IsGameEnded || deltaTime == 0 || smoothDeltaTime == 0)
            {
                return;
            }

            // Local copies let the job lambdas capture the containers by value; Entities.ForEach
            // lambdas cannot reach the system's instance fields.
            var animationHashMap = _animationHashMap;
            var itemHashMap = _itemHashMap;

            // The rect is read as an origin in xy and a size in zw. For (-10, -20, 20, 40), the
            // bound runs from (-10, -20) to (10, 20).
            float4 levelLayoutRect = _levelLayoutProvider.GetLevelLayoutRect();

            var levelLayoutBound = new LevelLayoutBound
            {
                min = levelLayoutRect.xy,
                max = levelLayoutRect.xy + levelLayoutRect.zw,
            };

            // Hero state is sampled once on the main thread and captured by value, so every unit
            // in both jobs sees the same snapshot.
            float3 heroPos = _positionProvider.TargetPosition3;
            float3 heroForward = _positionProvider.GetTargetForward();
            float heroSpeed = _heroMovementProvider.MoveSpeed;
            bool isHeroTwinStick = _controlModeProvider.IsTwinStickMode;

            // First job: advances each active elite's movement and animation phase. The animation
            // map is marked read-only so parallel threads can share it.
            Entities
            .WithReadOnly(animationHashMap)
            .ForEach((
                ref SeekTarget skt,
                ref EliteMovementComponent emc,
                ref UnitMoveComponent uc,
                ref Translation trans,
                ref Rotation rot,
                ref FrameControlComponent frameControl,
                ref AnimatorComponent animator,
                ref DisplayFrame df
            ) =>
            {

                // Only elite units are processed; both jobs leave other units untouched.
                if (!uc.isElite)
                {
                    return;
                }

                // A unit with no elite movement type has its elite flag cleared every frame, which
                // keeps it out of the branches below.
                if (emc.movementType == UnitAbilityMovementType.None)
                {
                    uc.eliteMoveSystem = false;
                    return;
                }

                // Movement runs only while both isMoving and eliteMoveSystem are set.
                // EliteAbilityActivationConditionHandler sets them when it starts a move, and the
                // dash and rotate End phases and the charge reset clear eliteMoveSystem.
                if (!emc.isMoving || !uc.eliteMoveSystem)
                {
                    return;
                }

                // Dash units are pulled back inside the level bound before this frame's step. A
                // step that leaves the bound is therefore corrected on the next frame.
                if (emc.movementType == UnitAbilityMovementType.DashAndSpawnProjectile)
                {

                    if (!levelLayoutBound.Contains(trans.Value))
                    {
                        trans.Value = levelLayoutBound.Clamp(trans.Value);
                    }

                    DashMovementAnimationHandler(ref skt, ref emc, ref uc, ref frameControl, ref animator, ref trans, ref rot, ref animationHashMap, df, deltaTime, levelLayoutBound, heroPos, heroForward, heroSpeed);
                }
                else if (emc.movementType == UnitAbilityMovementType.MultiChargeAndErraticMove)
                {
                    // Charge and erratic units do nothing until an action has been queued for
                    // them; ChargeTypeAbilityHandler sets the queue back to None when a move
                    // finishes.
                    if (emc.activateAbilityQueue == UnitActivationAbilityType.None)
                    {
                        return;
                    }

                    if (!levelLayoutBound.Contains(trans.Value))
                    {
                        trans.Value = levelLayoutBound.Clamp(trans.Value);
                    }

                    // A queued Dash runs the erratic sidestep and AttackCharge runs the forward
                    // charge. Any other queued value, such as RepeatRotate, only gets the bound
                    // clamp.
                    if (emc.activateAbilityQueue == UnitActivationAbilityType.Dash)
                    {
                        ErraticMoveAnimationHandler(ref skt, ref emc, ref uc, ref frameControl, ref animator, ref trans, ref rot, ref animationHashMap, df, deltaTime, heroPos, smoothDeltaTime);
                    }
                    else if (emc.activateAbilityQueue == UnitActivationAbilityType.AttackCharge)
                    {
                        EliteChargeForwardAnimationHandler(ref skt, ref emc, ref uc, ref frameControl, ref animator, ref trans, ref rot, ref animationHashMap, df, deltaTime, heroPos, smoothDeltaTime, heroForward, heroSpeed, isHeroTwinStick);
                    }
                }
                else if (emc.movementType == UnitAbilityMovementType.RotateSpawnProjectile)
                {
                    // Rotating units are never translated here, so no bound clamp is applied.
                    RotateSpawnProjectileAnimationHandler(ref skt, ref emc, ref uc, ref frameControl, ref animator, ref trans, ref rot, ref animationHashMap, df, smoothDeltaTime);
                }

            }).ScheduleParallel();

            // Entries written from different threads can reach the queue in any order, so
            // HandleJobComplete must not depend on ordering between units.
            var commandQueue = _commandQueue.AsParallelWriter();

            // Second job: turns the phases just written into commands. SystemBase chains it on
            // Dependency after the first job, so it sees this frame's behaviour changes. An End
            // phase set by the first job is therefore acted on in the same update.
            Entities
            .WithReadOnly(itemHashMap)
            .ForEach((
                Entity en,
                ref EliteMovementComponent emc,
                ref UnitMoveComponent uc,
                ref AnimatorComponent animator,
                ref Translation trans,
                ref Rotation rot,
                ref AbilityComponent ability
            ) =>
            {

                if (!uc.isElite)
                {
                    return;
                }

                // Besides clearing the elite flag, this tells the ability component that the unit
                // has no elite movement.
                if (emc.movementType == UnitAbilityMovementType.None)
                {
                    uc.eliteMoveSystem = false;
                    ability.hasEliteMovement = false;
                    return;
                }

                // Unlike the first job, this job does not require eliteMoveSystem. A unit whose
                // End phase has just released it still reaches the reset code in its handler.
                if (!emc.isMoving)
                {
                    return;
                }

                if (emc.movementType == UnitAbilityMovementType.DashAndSpawnProjectile)
                {
                    DashTypeAbilityHandler(en, ref emc, ref uc, ref animator, ref ability, itemHashMap, commandQueue, trans.Value, rot.Value, heroPos);
                }
                else if (emc.movementType == UnitAbilityMovementType.MultiChargeAndErraticMove)
                {
                    ChargeTypeAbilityHandler(en, ref emc, ref uc, ref animator, ref ability, itemHashMap, commandQueue, trans.Value, rot.Value, heroPos);
                }
                else if (emc.movementType == UnitAbilityMovementType.RotateSpawnProjectile)
                {
                    RotateSpawnProjectileAbilityHandler(en, ref emc, ref uc, ref animator, ref ability, itemHashMap, commandQueue, trans.Value, rot.Value, heroPos);
                }

            }).ScheduleParallel();

            // this.Dependency covers both jobs, so once it completes the queue holds every command
            // from this update. The task master receives the handle together with the callback
            // that drains the queue.
            _taskMasterSystem.AddJobHandleForProducer(this.Dependency, HandleJobComplete);
        }

        /// <summary>
        /// Ability side of the rotate-and-shoot move. Once the animation handler has returned the
        /// behaviour to None, this ends the move and asks for the default speed back. Otherwise, in
        /// the perform phase, each expiry of clampTimer while isAbilityActivating is set fires one
        /// burst of projectiles fanned in an arc toward the hero. It then reloads clampTimer as the
        /// gap before the next burst.
        /// </summary>
        static void RotateSpawnProjectileAbilityHandler(Entity en, ref EliteMovementComponent emc, ref UnitMoveComponent uc,
            ref AnimatorComponent animator,
            ref AbilityComponent ability,
            NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap,
            NativeQueue<EliteAbilityCommand>.ParallelWriter commandQueue,
            float3 trans, quaternion rot,
            float3 heroPos
        )
        {
            if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.None)
            {
                emc.isMoving = false;
                uc.eliteMoveSystem = false;
                // timer is reloaded with the cooldown that EliteAbilityActivationConditionHandler
                // counts down before the next activation.
                emc.timer = emc.cooldown;
                emc.clampTimer = 0.0f;
                commandQueue.Enqueue(new EliteAbilityCommand
                {
                    commandType = AbilityCommand.AbilityCommandID.RestoreMovement,
                    entity = en,
                    entityID = (int)uc.enemyID,
                });

                return;
            }

            float heroDistance = math.distance(trans, heroPos);
            // VectorKit.GetRandom is given the entity, the floor of hero distance plus timer, and
            // the position; these values change between bursts.
            var rnd = VectorKit.GetRandom(en, FloorToInt(heroDistance + emc.timer), trans);

            // A burst fires only when the interval has run out, the animation handler has armed
            // the unit, and the behaviour is in the perform phase.
            if (emc.clampTimer < 0f && emc.isAbilityActivating && emc.abilityBehaviour == UnitAbilityMoveBehaviour.PerformAbilityState)
            {
                emc.isAbilityActivating = false;

                // The animation handler counts clampTimer down, so it becomes the gap before the
                // next burst. A casting duration of 0.4 gives a burst about every 0.4 seconds of
                // smoothDeltaTime; a zero casting duration falls back to 1 second.
                emc.clampTimer = emc.abilityCastingDuration != 0 ? emc.abilityCastingDuration : 1f;
                // Clearing the queue lets the animation handler trigger the additional animation
                // again while perform time remains.
                emc.activateAbilityQueue = UnitActivationAbilityType.None;

                // With no projectile to spawn, timer is zeroed. The next perform frame drives it
                // negative, after which the animation handler stops re-arming the unit.
                if (emc.abilitySpawnEntityID == AbilitySpawnID.None)
                {
                    emc.timer = 0.0f;
                    return;
                }

                // The spread angle is drawn from jitter in degrees (converted with math.radians
                // below). The projectile count is the ceiling of a draw between parameter.x and
                // parameter.y, and at least 1. For parameter.x = 2.2 and parameter.y = 4, a draw
                // of 3.1 gives 4 projectiles.
                var hasSecondEntity = emc.additionalSpawnEntityID != AbilitySpawnID.None;
                float rndSpreadAngle = rnd.NextFloat(emc.jitter.x, emc.jitter.y);
                int rndSpreadAmount = CellingToInt(rnd.NextFloat(emc.parameter.x, emc.parameter.y));
                rndSpreadAmount = math.max(rndSpreadAmount, 1);

                // This is the chance that an individual projectile uses the second entity:
                // parameter.z clamped to 0..1, or 0 when there is no second entity. With z = 0.25,
                // each projectile independently has a one-in-four chance.
                var advanceMultiplier = hasSecondEntity ? math.clamp(emc.parameter.z, 0, 1) : 0;

                for (int i = 0; i < rndSpreadAmount; i++)
                {
                    var abItemInfo = itemHashMap[(int)emc.abilitySpawnEntityID];

                    var abItemEntity = abItemInfo.entity;

                    if ((rnd.NextFloat(0, 1) < advanceMultiplier) && hasSecondEntity)
                    {
                        abItemInfo = itemHashMap[(int)emc.additionalSpawnEntityID];
                        abItemEntity = abItemInfo.entity;
                    }


                    // spawnOffset is in the unit's local space: it is rotated by rot and moved to
                    // trans.
                    var itemSpawnPos = math.transform(new float4x4(new float3x3(rot), trans), abItemInfo.spawnInfo.spawnOffset);

                    // A non-zero scaleForwardDistance pushes the spawn point further out. It goes
                    // toward the hero or along the unit's facing, depending on
                    // followUnitForwardDirection.
                    if (abItemInfo.spawnInfo.scaleForwardDistance != 0)
                    {
                        if (!abItemInfo.spawnInfo.followUnitForwardDirection)
                        {
                            itemSpawnPos += math.normalize(heroPos - itemSpawnPos) * abItemInfo.spawnInfo.scaleForwardDistance;
                        }
                        else
                        {
                            itemSpawnPos += math.mul(rot, math.forward()) * abItemInfo.spawnInfo.scaleForwardDistance;
                        }
                    }

                    // The aim points from the spawn point toward the hero, unless the item follows
                    // the unit's facing; then the unit's forward vector replaces it.
                    var itemSpawnDirection = heroPos - itemSpawnPos;

                    itemSpawnDirection = math.normalize(itemSpawnDirection);

                    if (abItemInfo.spawnInfo.followUnitForwardDirection)
                    {
                        itemSpawnDirection = math.mul(rot, math.forward());
                    }

                    // Each projectile gets slot i out of rndSpreadAmount within the arc, plus a
                    // random offset in -0.3..0.3. The result is then passed through toPinnedY.
                    itemSpawnDirection = VectorKit.SpreadedDirectionInArc(itemSpawnDirection, math.radians(rndSpreadAngle), i, rndSpreadAmount, rnd.NextFloat(-0.3f, 0.3f)).toPinnedY();

                    // One command is queued per projectile. The index and total travel with it so
                    // SpawnGazerProjectileInArc can spread homing delays across the burst.
                    commandQueue.Enqueue(new EliteAbilityCommand
                    {
                        EliteCommandID = EliteAbilityCommand.EliteAbilityCommandID.SpawnProjectileInArc,
                        entity = en,
                        abilityEntity = abItemEntity,
                        position = itemSpawnPos,
                        rotation = quaternion.LookRotation(itemSpawnDirection, math.up()),
                        direction = itemSpawnDirection,
                        targetPostion = heroPos,
                        abilitySpawnInfo = abItemInfo,
                        amount = rndSpreadAmount,
                        abilityActiveCount = i,
                    });
                }

            }
        }
        /// <summary>
        /// Animation side of rotate-and-shoot. The display frame picks the phase from three frame
        /// windows supplied by GetChargeAnimationData; a frame outside every window keeps the
        /// previous phase. Windows are narrowed by half a frame (the start window only at its lower
        /// end). With a wait range of 10..20, the perform phase holds for 10.5 &lt; frame &lt;
        /// 19.5.
        /// </summary>
        static void RotateSpawnProjectileAnimationHandler(
            ref SeekTarget skt,
            ref EliteMovementComponent emc,
            ref UnitMoveComponent uc,
            ref FrameControlComponent frameControl,
            ref AnimatorComponent animator,
            ref Translation trans,
            ref Rotation rot,
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            DisplayFrame df,
            float smoothDeltaTime
        )
        {
            float3x3 moveDurationTarget = GetChargeAnimationData(ref animationHashMap, uc.enemyID);

            float3 temporaryDuration = moveDurationTarget.c0;
            float3 waitDuration = moveDurationTarget.c1;
            float3 returnDuration = moveDurationTarget.c2;

            if (df.Value > (temporaryDuration.x + 0.5f) && df.Value <= temporaryDuration.y)
            {
                emc.abilityBehaviour = UnitAbilityMoveBehaviour.StartAbilityState;
            }
            else if (df.Value > (waitDuration.x + 0.5f) && df.Value < (waitDuration.y - 0.5f))
            {
                emc.abilityBehaviour = UnitAbilityMoveBehaviour.PerformAbilityState;
            }
            else if (df.Value > (returnDuration.x + 0.5f) && df.Value < (returnDuration.y - 0.5f))
            {
                emc.abilityBehaviour = UnitAbilityMoveBehaviour.EndAbilitySate;
            }

            // clampTimer falls every frame in every phase. It is the burst interval that the
            // ability handler checks and reloads.
            emc.clampTimer -= smoothDeltaTime;

            switch (emc.abilityBehaviour)
            {
                // While the start window lasts, timer is reset to moveDuration every frame, so the
                // perform phase gets moveDuration seconds from the moment the start window ends.
                // Arming here lets the first burst fire as soon as perform begins: activation set
                // clampTimer to 0, and it has already gone negative.
                case UnitAbilityMoveBehaviour.StartAbilityState:
                    emc.timer = emc.moveDuration;
                    emc.isAbilityActivating = true;
                    break;
                // timer counts down the perform time. Once it is negative the unit is no longer
                // re-armed, so bursts stop even if the phase lasts longer.
                case UnitAbilityMoveBehaviour.PerformAbilityState:
                    emc.timer -= smoothDeltaTime;


                    if (!(emc.timer < 0))
                    {
                        if (emc.clampTimer < 0)
                        {
                            emc.isAbilityActivating = true;
                        }

                        // Frames past the end of the wait window fall in the gap between windows,
                        // so the phase stays at perform. There, with time left and nothing queued,
                        // the additional animation is triggered once. RepeatRotate then blocks
                        // repeats until the next burst clears the queue.
                        if (emc.timer > 0 && df.Value > (waitDuration.y - 0.5f) && emc.activateAbilityQueue == UnitActivationAbilityType.None)
                        {
                            animator.triggerState = emc.additionalAnimState;
                            animator.isTriggering = true;

                            emc.activateAbilityQueue = UnitActivationAbilityType.RepeatRotate;
                        }

                    }

                    break;
                // Releasing eliteMoveSystem stops this handler from running. Setting behaviour to
                // None lets the ability handler end the move in the second job of this same
                // update.
                case UnitAbilityMoveBehaviour.EndAbilitySate:
                    uc.eliteMoveSystem = false;
                    emc.activateAbilityQueue = UnitActivationAbilityType.None;
                    emc.abilityBehaviour = UnitAbilityMoveBehaviour.None;
                    break;
            }

        }

        /// <summary>
        /// Ability side of the dash. During the perform phase it spawns the dash trail once:
        /// activation sets isTrailActivating only when an additional spawn ID exists, and this
        /// method clears it. When the behaviour is None or SpawnEntityState and the ability is
        /// idle, it ends the move. That means restarting the cooldown and queuing commands that
        /// restore speed, reset rotation speed and restore the hit radius.
        /// </summary>
        static void DashTypeAbilityHandler(Entity en, ref EliteMovementComponent emc, ref UnitMoveComponent uc,
            ref AnimatorComponent animator,
            ref AbilityComponent ability,
            NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap,
            NativeQueue<EliteAbilityCommand>.ParallelWriter commandQueue,
            float3 trans, quaternion rot,
            float3 heroPos
        )
        {

            if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.PerformAbilityState && uc.eliteMoveSystem && emc.isTrailActivating)
            {
                emc.isTrailActivating = false;
                // The trail is placed at the item's spawn offset in unit space, plus
                // scaleForwardDistance along the unit's facing, and it keeps the unit's rotation.
                // projectileDelay is passed on as the command's duration.
                var abilitySpawnInfo = itemHashMap[(int)ability.additionalSpawnID];
                commandQueue.Enqueue(new EliteAbilityCommand
                {
                    commandType = AbilityCommand.AbilityCommandID.SpawnProjectile,
                    entity = en,
                    additionalEntity = abilitySpawnInfo.entity,
                    position = math.transform(new float4x4(new float3x3(rot), trans), abilitySpawnInfo.spawnInfo.spawnOffset) + math.mul(rot, math.forward()) * abilitySpawnInfo.spawnInfo.scaleForwardDistance,
                    rotation = rot,
                    duration = abilitySpawnInfo.spawnInfo.projectileDelay,
                });
            }

            if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.None || emc.abilityBehaviour == UnitAbilityMoveBehaviour.SpawnEntityState)
            {
                if (!ability.isOperating)
                {
                    emc.isMoving = false;
                    uc.eliteMoveSystem = false;
                    emc.timer = emc.cooldown;

                    // A random cooldown replaces the fixed one only when both bounds are positive.
                    // With z = 2 and w = 5, the unit waits between 2 and 5 seconds.
                    if (emc.parameter.z > 0 && emc.parameter.w > 0)
                    {
                        var rnd = VectorKit.GetRandom(en, trans);
                        emc.timer = rnd.NextFloat(emc.parameter.z, emc.parameter.w);
                    }

                    // In HandleJobComplete, these three commands set SeekTarget.speed back to
                    // defaultSpeed, set rotationSpeed to 0.5, and reload hitDistance from the
                    // spawner manager.
                    commandQueue.Enqueue(new EliteAbilityCommand
                    {
                        commandType = AbilityCommand.AbilityCommandID.RestoreMovement,
                        entity = en,
                        entityID = (int)uc.enemyID,
                    });

                    commandQueue.Enqueue(new EliteAbilityCommand
                    {
                        commandType = AbilityCommand.AbilityCommandID.ApplyMovement,
                        entity = en,
                        entityID = (int)uc.enemyID,
                    });

                    commandQueue.Enqueue(new EliteAbilityCommand
                    {
                        commandType = AbilityCommand.AbilityCommandID.ApplyHitboxRange,
                        entity = en,
                        entityID = (int)uc.enemyID,
                    });

                    // A follow-up attack is flagged only if the hero is within the ability's angle
                    // and radius and the ability's cooldown has run out. isMoving is already false
                    // here, so this job does not act on SpawnEntityState itself.
                    if (emc.isAbilityAfterMovement && ability.spawnID != AbilitySpawnID.None && CheckInRangeCanPerformAttack(heroPos, trans, rot, ability.abilityParameter.z, ability.withinRadius) && ability.timer < 0)
                    {
                        emc.abilityBehaviour = UnitAbilityMoveBehaviour.SpawnEntityState;
                    }


                }
            }
        }
        /// <summary>
        /// Animation side of the dash, using the same three frame windows as the other handlers. In
        /// the start phase the unit stays put and, if the hero is far enough away, turns toward its
        /// target. In the perform phase it dashes along moveDirection until either the distance
        /// budget or the time budget is used up. The End phase releases the unit.
        /// </summary>
        static void DashMovementAnimationHandler(
            ref SeekTarget skt,
            ref EliteMovementComponent emc,
            ref UnitMoveComponent uc,
            ref FrameControlComponent frameControl,
            ref AnimatorComponent animator,
            ref Translation trans,
            ref Rotation rot,
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            DisplayFrame df,
            float deltaTime,
            LevelLayoutBound levelLayoutBound,
            float3 heroPos,
            float3 heroForward,
            float heroSpeed
        )
        {
            // distance is measured from where the dash began (moveSourcePosition, recorded at
            // activation), not from the current position.
            float distance = math.distance(emc.moveSourcePosition, heroPos);

            float3x3 moveDurationTarget = GetChargeAnimationData(ref animationHashMap, uc.enemyID);
            float3 temporaryDuration = moveDurationTarget.c0;
            float3 waitDuration = moveDurationTarget.c1;
            float3 returnDuration = moveDurationTarget.c2;

            if (df.Value > (temporaryDuration.x + 0.5f) && df.Value <= temporaryDuration.y)
            {
                emc.abilityBehaviour = UnitAbilityMoveBehaviour.StartAbilityState;
            }
            else if (df.Value > (waitDuration.x + 0.5f) && df.Value < (waitDuration.y - 0.5f))
            {
                emc.abilityBehaviour = UnitAbilityMoveBehaviour.PerformAbilityState;
            }
            else if (df.Value > (returnDuration.x + 0.5f) && df.Value < (returnDuration.y - 0.5f))
            {
                emc.abilityBehaviour = UnitAbilityMoveBehaviour.EndAbilitySate;
            }

            // During the first half of the wait window the target keeps following the hero; after
            // the midpoint it is fixed. With a wait range of 10..30, tracking stops after frame
            // 20.
            if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.PerformAbilityState)
            {
                if (df.Value <= (waitDuration.x + waitDuration.y) / 2.0f)
                {
                    emc.moveTargetPosition = heroPos;
                }
            }

            // A floor of 0.01 keeps the moveDistance / speed divisions below finite when
            // SeekTarget.speed is zero.
            float speed = math.max(skt.speed, 0.01f);

            switch (emc.abilityBehaviour)
            {

                // The start phase holds the unit still and resistant to knockback, and scales the
                // start animation to last moveDuration.
                case UnitAbilityMoveBehaviour.StartAbilityState:
                    uc.isKnockbackResist = true;
                    uc.isStationary = true;
                    uc.knockbackForce = 0;
                    uc.lockRotation = true;

                    frameControl.trackSpeeds = SyncAnimationTrackSpeeds(temporaryDuration.y, temporaryDuration.x, emc.moveDuration, 30f);

                    // The unit turns only when the hero is farther than parameter.y from the dash
                    // origin. isStationary is still true, so DashMovementAndRotationHandler
                    // rotates the unit and updates moveDirection without moving it.
                    if (distance > emc.parameter.y)
                    {
                        uc.lockRotation = false;
                        DashMovementAndRotationHandler(ref trans, ref rot, ref emc, speed, deltaTime * 2.5f, deltaTime, uc.isStationary, uc.lockRotation);
                    }

                    break;
                case UnitAbilityMoveBehaviour.PerformAbilityState:
                    // The distance for this step is accumulated before moving. A NaN step (from a
                    // NaN moveDirection) counts as 0, so clampTravelDistance stays usable.
                    float multipliedDistance = math.length(emc.moveDirection * speed * deltaTime);
                    emc.clampTimer += deltaTime;

                    if (math.isnan(multipliedDistance))
                    {
                        multipliedDistance = 0;
                    }

                    emc.clampTravelDistance += multipliedDistance;

                    // The dash continues while both budgets remain: travelled distance below
                    // moveDistance, and elapsed time below moveDistance / speed. With moveDistance
                    // 6 and speed 4, the dash lasts at most 1.5 seconds. Past either limit the
                    // unit stops moving until the End window.
                    if (emc.clampTravelDistance < emc.moveDistance && emc.clampTimer < emc.moveDistance / speed)
                    {
                        uc.isStationary = false;
                        uc.lockRotation = false;
                        uc.keepAlive = true;

                        DashMovementAndRotationHandler(ref trans, ref rot, ref emc, speed, skt.rotationSpeed * deltaTime, deltaTime, uc.isStationary, uc.lockRotation);

                        // The wait animation is stretched to the dash time. A 30-frame clip (1
                        // second at 30 fps) over 1.5 seconds plays at about 0.67.
                        frameControl.trackSpeeds = SyncAnimationTrackSpeeds(waitDuration.y, waitDuration.x, emc.moveDistance / speed, 30f);
                    }

                    break;
                // End clears every flag the start phase set and releases eliteMoveSystem.
                // Behaviour None then lets DashTypeAbilityHandler run its reset in the second job
                // of the same update.
                case UnitAbilityMoveBehaviour.EndAbilitySate:
                    uc.keepAlive = false;
                    uc.isStationary = true;
                    uc.eliteMoveSystem = false;
                    uc.knockbackForce = 0;
                    uc.isKnockbackResist = false;
                    uc.vectorFieldClamping = false;
                    emc.abilityBehaviour = UnitAbilityMoveBehaviour.None;
                    break;
            }

        }

        /// <summary>
        /// Ability side of charge and erratic moves. During a dash it spawns a trail once:
        /// additionalSpawnEntityID for a forward dash, trailSpawnEntityID for a random one. During
        /// a charge it spawns the ability's own spawn item once. When the behaviour returns to None
        /// and the ability is idle, it resets the unit, records which action just ran, and queues
        /// the same three restore commands as the dash.
        /// </summary>
        static void ChargeTypeAbilityHandler(Entity en, ref EliteMovementComponent emc, ref UnitMoveComponent uc,
            ref AnimatorComponent animator,
            ref AbilityComponent ability,
            NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap,
            NativeQueue<EliteAbilityCommand>.ParallelWriter commandQueue,
            float3 trans, quaternion rot,
            float3 heroPos
        )
        {
            if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.DashForwardState || emc.abilityBehaviour == UnitAbilityMoveBehaviour.DashRandomState)
            {
                if (uc.eliteMoveSystem && emc.isTrailActivating)
                {
                    emc.isTrailActivating = false;
                    var id = (int)emc.trailSpawnEntityID;

                    if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.DashForwardState)
                    {
                        id = (int)emc.additionalSpawnEntityID;
                    }

                    var abilitySpawnInfo = itemHashMap[id];
                    commandQueue.Enqueue(new EliteAbilityCommand
                    {
                        commandType = AbilityCommand.AbilityCommandID.SpawnProjectile,
                        entity = en,
                        additionalEntity = abilitySpawnInfo.entity,
                        position = math.transform(new float4x4(new float3x3(rot), trans), abilitySpawnInfo.spawnInfo.spawnOffset) + math.mul(rot, math.forward()) * abilitySpawnInfo.spawnInfo.scaleForwardDistance,
                        rotation = rot,
                        duration = abilitySpawnInfo.spawnInfo.projectileDelay,
                    });
                }
            }
            else if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.PerformAbilityState)
            {
                if (uc.eliteMoveSystem && emc.isTrailActivating)
                {
                    emc.isTrailActivating = false;
                    var abilitySpawnInfo = itemHashMap[(int)ability.spawnID];
                    commandQueue.Enqueue(new EliteAbilityCommand
                    {
                        commandType = AbilityCommand.AbilityCommandID.SpawnProjectile,
                        entity = en,
                        additionalEntity = abilitySpawnInfo.entity,
                        position = math.transform(new float4x4(new float3x3(rot), trans), abilitySpawnInfo.spawnInfo.spawnOffset) + math.mul(rot, math.forward()) * abilitySpawnInfo.spawnInfo.scaleForwardDistance,
                        rotation = rot,
                        duration = abilitySpawnInfo.spawnInfo.projectileDelay,
                    });
                }
            }

            if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.None)
            {
                if (!ability.isOperating)
                {
                    // reset
                    uc.eliteMoveSystem = false;
                    uc.keepAlive = false;
                    uc.isKnockbackResist = false;
                    uc.knockbackForce = 0;
                    emc.isMoving = false;
                    emc.timer = emc.cooldown;
                    emc.moveDistance = 0.0f;
                    emc.moveDuration = 0f;
                    emc.clampTimer = 0.0f;
                    emc.clampTravelDistance = 0f;

                    // After a charge, both the movement and ability cooldowns restart.
                    // lastAbilityQueue records the finished action so
                    // EliteAbilityActivationConditionHandler can pick the next one.
                    if (emc.activateAbilityQueue == UnitActivationAbilityType.AttackCharge)
                    {
                        emc.timer = emc.cooldown;
                        ability.timer = ability.cooldownTime;
                        emc.lastAbilityQueue = UnitActivationAbilityType.AttackCharge;
                    }
                    else
                    {
                        emc.lastAbilityQueue = UnitActivationAbilityType.Dash;
                    }

                    // With the queue cleared, the first job's charge/erratic branch returns early
                    // until a new action is queued.
                    emc.activateAbilityQueue = UnitActivationAbilityType.None;
                    commandQueue.Enqueue(new EliteAbilityCommand
                    {
                        commandType = AbilityCommand.AbilityCommandID.RestoreMovement,
                        entity = en,
                        entityID = (int)uc.enemyID,
                    });

                    commandQueue.Enqueue(new EliteAbilityCommand
                    {
                        commandType = AbilityCommand.AbilityCommandID.ApplyMovement,
                        entity = en,
                        entityID = (int)uc.enemyID,
                    });

                    commandQueue.Enqueue(new EliteAbilityCommand
                    {
                        commandType = AbilityCommand.AbilityCommandID.ApplyHitboxRange,
                        entity = en,
                        entityID = (int)uc.enemyID,
                    });

                }
            }
        }
        /// <summary>
        /// Animation side of the forward charge. In the start phase the unit stands still and
        /// turns, while the charge target, direction, distance and duration are recomputed every
        /// frame. In the perform phase it moves straight along moveDirection until either budget
        /// runs out, then goes straight to End. End releases the knockback and clamping flags and
        /// sets the behaviour to None for ChargeTypeAbilityHandler.
        /// </summary>
        static void EliteChargeForwardAnimationHandler(
            ref SeekTarget skt,
            ref EliteMovementComponent emc,
            ref UnitMoveComponent uc,
            ref FrameControlComponent frameControl,
            ref AnimatorComponent animator,
            ref Translation trans,
            ref Rotation rot,
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            DisplayFrame df,
            float deltaTime,
            float3 heroPos,
            float smoothDeltaTime,
            float3 heroForward,
            float heroSpeed,
            bool isHeroTwinStick
        )
        {

            float distance = math.distance(emc.moveSourcePosition, heroPos);

            float3x3 moveDurationTarget = GetChargeAnimationData(ref animationHashMap, uc.enemyID);
            float3 temporaryDuration = moveDurationTarget.c0;
            float3 waitDuration = moveDurationTarget.c1;
            float3 returnDuration = moveDurationTarget.c2;

            if (df.Value > (temporaryDuration.x + 0.5f) && df.Value <= temporaryDuration.y)
            {
                emc.abilityBehaviour = UnitAbilityMoveBehaviour.StartAbilityState;
            }
            else if (df.Value > (waitDuration.x + 0.5f) && df.Value < (waitDuration.y - 0.5f))
            {
                emc.abilityBehaviour = UnitAbilityMoveBehaviour.PerformAbilityState;
            }
            else if (df.Value > (returnDuration.x + 0.5f) && df.Value < (returnDuration.y - 0.5f))
            {
                emc.abilityBehaviour = UnitAbilityMoveBehaviour.EndAbilitySate;
            }

            float speed = math.max(skt.speed, 0.01f);

            switch (emc.abilityBehaviour)
            {
                case UnitAbilityMoveBehaviour.StartAbilityState:
                    uc.isStationary = true;
                    uc.knockbackForce = 0;
                    uc.lockRotation = false;

                    // The start animation is stretched to abilityCastingDuration.
                    frameControl.trackSpeeds = SyncAnimationTrackSpeeds(temporaryDuration.y, temporaryDuration.x, emc.abilityCastingDuration, 30f);

                    // The turning rate is rotationSpeed × smoothDeltaTime × 2.5. isStationary is
                    // true, so only rotation and moveDirection change.
                    DashMovementAndRotationHandler(ref trans, ref rot, ref emc, speed, skt.rotationSpeed * smoothDeltaTime * 2.5f, deltaTime, uc.isStationary, uc.lockRotation);


                    // If VectorKit.IsOutOfSight holds for the hero's forward and an angle of
                    // 2.0943952 radians, and the hero is not in twin-stick mode, the target leads
                    // 1.5 units ahead of the hero along its forward. Otherwise the target is the
                    // hero itself.
                    if (VectorKit.IsOutOfSight(heroPos, heroForward, trans.Value, 2.0943952f) && !isHeroTwinStick)
                    {
                        var forwardForce = 1.5f;
                        var forwardTarget = heroPos + heroForward * forwardForce;

                        emc.moveTargetPosition = forwardTarget;
                    }
                    else
                    {
                        emc.moveTargetPosition = heroPos;
                    }


                    // The direction runs from the charge origin, not from the current position,
                    // and overwrites the moveDirection the rotation step just set. moveDistance
                    // overshoots the hero by 4 units: with the hero 6 units from the origin and
                    // speed 5, the charge covers 10 units in 2 seconds. A speed of exactly 0 gives
                    // a 0.5 second duration instead.
                    emc.moveDirection = math.normalize(emc.moveTargetPosition - emc.moveSourcePosition);
                    emc.moveDistance = distance + 4f;
                    emc.moveDuration = skt.speed != 0 ? emc.moveDistance / skt.speed : 0.5f;

                    break;
                case UnitAbilityMoveBehaviour.PerformAbilityState:

                    float multipliedDistance = math.length(emc.moveDirection * speed * smoothDeltaTime);
                    if (math.isnan(multipliedDistance))
                    {
                        multipliedDistance = 0;
                    }

                    // Both budget limits are inclusive here. The step is applied directly to
                    // trans, so the rotation does not change during the charge. Once either budget
                    // is exceeded, the phase jumps to End and the method returns before the flags
                    // below are set.
                    if (emc.clampTravelDistance <= emc.moveDistance && emc.clampTimer <= emc.moveDuration)
                    {
                        trans.Value += speed * emc.moveDirection * smoothDeltaTime;
                        emc.clampTimer += smoothDeltaTime;
                        emc.clampTravelDistance += multipliedDistance;
                    }
                    else
                    {
                        emc.abilityBehaviour = UnitAbilityMoveBehaviour.EndAbilitySate;
                        return;
                    }

                    uc.isStationary = true;
                    uc.lockRotation = true;
                    uc.keepAlive = true;

                    // The wait animation is stretched to the full charge duration.
                    frameControl.trackSpeeds = SyncAnimationTrackSpeeds(waitDuration.y, waitDuration.x, emc.moveDuration, 30f);

                    break;
                // Unlike the dash End, this leaves eliteMoveSystem set; ChargeTypeAbilityHandler
                // clears it when it resets the unit.
                case UnitAbilityMoveBehaviour.EndAbilitySate:
                    uc.keepAlive = false;
                    uc.isStationary = true;
                    uc.lockRotation = true;
                    uc.knockbackForce = 0;
                    uc.isKnockbackResist = false;
                    uc.vectorFieldClamping = false;
                    emc.abilityBehaviour = UnitAbilityMoveBehaviour.None;

                    break;
            }

        }

        /// <summary>
        /// Animation side of the erratic dashes. It waits for the animator to be in the expected
        /// state: targetAnimState, or DASH_FORWARD for a forward dash. While in that state, the
        /// clip is stretched to moveDistance / speed and the unit moves along a fixed
        /// moveDirection. The move ends (behaviour None) when the display frame reaches the last
        /// half frame of that state.
        /// </summary>
        static void ErraticMoveAnimationHandler(
            ref SeekTarget skt,
            ref EliteMovementComponent emc,
            ref UnitMoveComponent uc,
            ref FrameControlComponent frameControl,
            ref AnimatorComponent animator,
            ref Translation trans,
            ref Rotation rot,
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            DisplayFrame df,
            float deltaTime,
            float3 heroPos,
            float smoothDeltaTime
        )
        {
            var targetState = emc.targetAnimState;

            if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.DashForwardState)
            {
                targetState = AnimStateID.DASH_FORWARD;
            }

            ref var animationData = ref animationHashMap[(int)uc.enemyID].Value;

            var stateIndex = animationData.GetStateIndex(targetState);

            ref var stateInfo = ref animationData.states[stateIndex];

            var currAnimationState = animator.currentState;

            float speed = math.max(skt.speed, 0.01f);

            if (currAnimationState == targetState)
            {
                if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.DashForwardState || emc.abilityBehaviour == UnitAbilityMoveBehaviour.DashRandomState)
                {
                    uc.keepAlive = true;
                    uc.isKnockbackResist = true;
                    uc.knockbackForce = 0;

                    // Example: a state spanning frames 0..15 (0.5 s at 30 fps), with moveDistance
                    // 3 and speed 3, plays at 0.5.
                    frameControl.trackSpeeds = SyncAnimationTrackSpeeds(stateInfo.frameEnd, stateInfo.frameStart, emc.moveDistance / speed, 30f);

                    // Setting None here takes effect for the ability handler in the same update,
                    // but the rest of this frame's step still runs.
                    if (df.Value <= stateInfo.frameEnd && df.Value >= (stateInfo.frameEnd - 0.5f))
                    {
                        emc.abilityBehaviour = UnitAbilityMoveBehaviour.None;
                    }

                    float multipliedDistance = math.length(emc.moveDirection * speed * smoothDeltaTime);
                    emc.clampTimer += smoothDeltaTime;
                    if (math.isnan(multipliedDistance))
                    {
                        multipliedDistance = 0;
                    }


                    emc.clampTravelDistance += multipliedDistance;

                    // The dash stops moving once travelled distance reaches parameter.y or elapsed
                    // time reaches moveDuration. Because the step is counted before the check, the
                    // final counted step is not applied.
                    if (emc.clampTravelDistance >= emc.parameter.y || emc.clampTimer >= emc.moveDuration)
                    {
                        return;
                    }

                    trans.Value += speed * emc.moveDirection * smoothDeltaTime;

                    // A forward dash faces its target point, while a random dash keeps facing the
                    // hero as it sidesteps. moveDirection is not updated from the rotation, so the
                    // path stays straight.
                    var forwardRot = quaternion.LookRotationSafe((emc.moveTargetPosition).toPinnedY() - (trans.Value).toPinnedY(), math.up());

                    if (emc.abilityBehaviour == UnitAbilityMoveBehaviour.DashRandomState)
                    {
                        forwardRot = quaternion.LookRotationSafe((heroPos).toPinnedY() - (trans.Value).toPinnedY(), math.up());
                    }

                    rot.Value = math.nlerp(rot.Value, forwardRot, skt.rotationSpeed * deltaTime);
                }
            }
        }

        /// <summary>
        /// Shared step for the dash and the charge start phase. The translation uses the
        /// moveDirection from before this call's rotation. The unit then turns toward
        /// moveTargetPosition, and moveDirection is replaced with the new facing, so a moving dash
        /// curves toward its target over successive frames. LookRotationSafe yields identity when
        /// the two points coincide.
        /// </summary>
        internal static void DashMovementAndRotationHandler(ref Translation trans, ref Rotation rot, ref EliteMovementComponent emc, float dashSpeed, float rotateSpeed, float deltaTime, bool isLockMovement, bool isLockRotation)
        {
            if (!isLockMovement)
            {
                trans.Value += dashSpeed * emc.moveDirection * deltaTime;
            }

            if (isLockRotation)
            {
                return;
            }

            var forwardRot = quaternion.LookRotationSafe((emc.moveTargetPosition).toPinnedY() - (trans.Value).toPinnedY(), math.up());

            rot.Value = math.nlerp(rot.Value, forwardRot, rotateSpeed);

            emc.moveDirection = math.mul(rot.Value, math.forward());
        }

        /// <summary>
        /// Rounds toward negative infinity: -1.5 gives -2, and 2.7 gives 2.
        /// </summary>
        internal static int FloorToInt(float x)
        {
            return (int)math.floor(x);
        }
        /// <summary>
        /// Rounds toward positive infinity: 2.1 gives 3, and -1.5 gives -1.
        /// </summary>
        internal static int CellingToInt(float x)
        {
            return (int)math.ceil(x);
        }
        /// <summary>
        /// Returns the playback speed that makes a clip with the given frame range last duration
        /// seconds. Frames 10..40 at 30 fps last 1 second, so a duration of 0.5 gives 2.0. A zero
        /// duration gives 1.0, and the abs makes frame order irrelevant. The same value fills x and
        /// y; z is 0.
        /// </summary>
        internal static float3 SyncAnimationTrackSpeeds(float endFrame, float startFrame, float duration, float fps)
        {
            float animationDuration = math.abs(endFrame - startFrame) / fps;
            float totalDuration = duration != 0 ? animationDuration / duration : 1.0f;


            return new float3(totalDuration, totalDuration, 0);
        }

        /// <summary>
        /// Packs three animation states as columns of (frameStart, frameEnd, playbackSpeed):
        /// TURRET_TEMPORARY_DURATION, TURRET_WAIT_DURATION and KAMIKAZE_ATTACK. The dash, charge
        /// and rotate handlers read these as their start, perform and end windows. The enemy must
        /// have an entry in the animation map.
        /// </summary>
        internal static float3x3 GetChargeAnimationData(ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap, EnemyID enemyID)
        {
            ref var animationData = ref animationHashMap[(int)enemyID].Value;

            var stateIndex = animationData.GetStateIndex(AnimStateID.TURRET_TEMPORARY_DURATION);

            ref var stateInfo = ref animationData.states[stateIndex];

            float3 temporaryDuration = new float3(stateInfo.frameStart, stateInfo.frameEnd, stateInfo.playbackSpeed);

            stateIndex = animationData.GetStateIndex(AnimStateID.TURRET_WAIT_DURATION);

            // stateInfo is a ref local, so this rebinds it to the next state rather than copying
            // over the first.
            stateInfo = ref animationData.states[stateIndex];

            float3 waitDuration = new float3(stateInfo.frameStart, stateInfo.frameEnd, stateInfo.playbackSpeed);

            stateIndex = animationData.GetStateIndex(AnimStateID.KAMIKAZE_ATTACK);

            stateInfo = ref animationData.states[stateIndex];

            float3 returnDuration = new float3(stateInfo.frameStart, stateInfo.frameEnd, stateInfo.playbackSpeed);


            return new float3x3(temporaryDuration, waitDuration, returnDuration);
        }

        /// <summary>
        /// Both tests are inclusive. The angle between the rotation that would face the hero and
        /// the current rotation must not exceed angleCondition, and the straight-line distance must
        /// not exceed distanceCondition.
        /// </summary>
        internal static bool CheckInRangeCanPerformAttack(float3 heroPos, float3 trans, quaternion rot, float angleCondition, float distanceCondition)
        {
            var ang = UnitAbilitySystem.AngleBetweenQuaternions(quaternion.LookRotation(math.normalize(heroPos - trans), math.up()), rot);
            var len = math.distance(heroPos, trans);

            if (ang <= angleCondition && len <= distanceCondition)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drains every queued command and applies it through EntityManager. Each command checks
        /// that its entity still exists, and has the needed component, before touching it; the
        /// first matching command type wins via continue. The arc-spawn case is matched on
        /// EliteCommandID, the only ID the arc commands set.
        /// </summary>
        void HandleJobComplete()
        {
            while (_commandQueue.TryDequeue(out EliteAbilityCommand command))
            {
                if (command.commandType == AbilityCommand.AbilityCommandID.ApplyRotationSpeed)
                {
                    if (EntityManager.Exists(command.entity) && EntityManager.HasComponent<SeekTarget>(command.entity))
                    {
                        var skt = EntityManager.GetComponentData<SeekTarget>(command.entity);

                        skt.rotationSpeed = command.value.x;

                        EntityManager.SetComponentData(command.entity, skt);
                    }
                    continue;
                }

                // ApplyMovement resets only the rotation speed, to 0.5; the speed itself is
                // handled by RestoreMovement.
                if (command.commandType == AbilityCommand.AbilityCommandID.ApplyMovement)
                {
                    if (EntityManager.Exists(command.entity) && EntityManager.HasComponent<SeekTarget>(command.entity))
                    {
                        var skt = EntityManager.GetComponentData<SeekTarget>(command.entity);

                        skt.rotationSpeed = 0.5f;

                        EntityManager.SetComponentData(command.entity, skt);
                    }
                    continue;
                }

                // StopMovement sets speed to value.x, which need not be zero.
                if (command.commandType == AbilityCommand.AbilityCommandID.StopMovement)
                {
                    if (EntityManager.Exists(command.entity) && EntityManager.HasComponent<SeekTarget>(command.entity))
                    {
                        var skt = EntityManager.GetComponentData<SeekTarget>(command.entity);

                        skt.speed = command.value.x;

                        EntityManager.SetComponentData(command.entity, skt);
                    }
                    continue;
                }

                if (command.commandType == AbilityCommand.AbilityCommandID.RestoreMovement)
                {
                    if (EntityManager.Exists(command.entity) && EntityManager.HasComponent<SeekTarget>(command.entity))
                    {
                        var skt = EntityManager.GetComponentData<SeekTarget>(command.entity);

                        skt.speed = skt.defaultSpeed;

                        EntityManager.SetComponentData(command.entity, skt);
                    }
                    continue;
                }

                // hitDistance takes value.w, so a float4.zero command shrinks the hit radius to 0.
                if (command.commandType == AbilityCommand.AbilityCommandID.ApplyExtentDashAttackRadius)
                {
                    if (EntityManager.Exists(command.entity))
                    {
                        if (EntityManager.HasComponent<UnitMoveComponent>(command.entity))
                        {
                            var uc = EntityManager.GetComponentData<UnitMoveComponent>(command.entity);

                            uc.hitDistance = command.value.w;

                            EntityManager.SetComponentData(command.entity, uc);
                        }

                    }
                    continue;
                }

                // Restores the enemy type's hit distance from the spawner manager, keyed by the
                // entityID carried in the command.
                if (command.commandType == AbilityCommand.AbilityCommandID.ApplyHitboxRange)
                {
                    if (EntityManager.Exists(command.entity))
                    {
                        if (EntityManager.HasComponent<UnitMoveComponent>(command.entity))
                        {
                            var uc = EntityManager.GetComponentData<UnitMoveComponent>(command.entity);

                            uc.hitDistance = _spawnerManager.GetEnemyHitDistance((EnemyID)command.entityID);

                            EntityManager.SetComponentData(command.entity, uc);
                        }

                    }
                    continue;
                }

                // Trail spawns require only that the owner exists; SpawnEliteDashTrail checks the
                // spawned entity's components itself.
                if (command.commandType == AbilityCommand.AbilityCommandID.SpawnProjectile)
                {
                    if (EntityManager.Exists(command.entity))
                    {
                        SpawnEliteDashTrail(EntityManager, command);
                    }
                    continue;
                }

                if (command.EliteCommandID == EliteAbilityCommand.EliteAbilityCommandID.SpawnProjectileInArc)
                {
                    if (EntityManager.Exists(command.entity))
                    {
                        SpawnGazerProjectileInArc(EntityManager, command);

                    }
                }
            }
        }

        /// <summary>
        /// Spawns one projectile of an arc burst. The new entity is destroyed again if the owner
        /// has no UnitStatComponent or the prefab lacks EnemyProjectileComponent. Otherwise it
        /// takes the command's pose, with LocalToWorld written directly so the matrix agrees with
        /// Translation and Rotation before any transform update. Its projectile data takes damage
        /// from the owner's stats and the delay from the spawn info.
        /// </summary>
        void SpawnGazerProjectileInArc(EntityManager entityManager, EliteAbilityCommand cmd)
        {
            var abilitySpawnInfo = cmd.abilitySpawnInfo;
            var spawned = entityManager.Instantiate(cmd.abilityEntity);

            if (!entityManager.HasComponent<UnitStatComponent>(cmd.entity) || !entityManager.HasComponent<EnemyProjectileComponent>(spawned))
            {
                entityManager.DestroyEntity(spawned);
                return;
            }

            var stat = entityManager.GetComponentData<UnitStatComponent>(cmd.entity);
            var projectileComp = entityManager.GetComponentData<EnemyProjectileComponent>(spawned);

            entityManager.SetComponentData(spawned, new Translation { Value = cmd.position });
            entityManager.SetComponentData(spawned, new Rotation { Value = cmd.rotation });
            entityManager.SetComponentData(spawned, new LocalToWorld { Value = new float4x4(new float3x3(cmd.rotation), cmd.position) });

            projectileComp.direction = cmd.direction;
            projectileComp.damage = stat.damageProjectile;
            projectileComp.delay = abilitySpawnInfo.spawnInfo.projectileDelay;
            projectileComp.startPosition = cmd.position;
            projectileComp.targetPosition = cmd.targetPostion;

            if (projectileComp.homing)
            {
                var homingParameter = projectileComp.homingParameter;

                if (homingParameter.y > 0.0f && homingParameter.z > 0.0f)
                {
                    // Homing delays are spread across the burst by (index + 1) / amount. With
                    // amount 4, y = 0.2 and z = 1.0, projectile 0 gets 0.4 and projectile 3 gets
                    // 1.0. The lerp applies only when both bounds are positive.
                    projectileComp.delayHoming = math.lerp(homingParameter.y, homingParameter.z, (cmd.abilityActiveCount + 1) / (float)cmd.amount);
                }

            }

            entityManager.SetComponentData(spawned, projectileComp);

            // When requested, the projectile starts at a random GameTimeFirstFrame between 0 and
            // 360, drawn from its entity and position.
            if (abilitySpawnInfo.spawnInfo.randomizeGameTimeFirstFrame)
            {
                var rnd = VectorKit.GetRandom(spawned, cmd.position);
                var time = rnd.NextFloat(0, 360);
                entityManager.SetComponentData(spawned, new GameTimeFirstFrame { Value = time });
            }
        }


        /// <summary>
        /// Spawns a trail entity at the command's pose. If it carries EnemyProjectileComponent, it
        /// is tied to the owner as host with sync enabled. Its direction is the owner's
        /// moveDirection as read at drain time, not when the command was queued.
        /// </summary>
        void SpawnEliteDashTrail(EntityManager entityManager, EliteAbilityCommand cmd)
        {
            var spawned = entityManager.Instantiate(cmd.additionalEntity);

            entityManager.SetComponentData(spawned, new Translation { Value = cmd.position });
            entityManager.SetComponentData(spawned, new Rotation { Value = cmd.rotation });
            entityManager.SetComponentData(spawned, new LocalToWorld { Value = new float4x4(new float3x3(cmd.rotation), cmd.position) });

            if (entityManager.HasComponent<EnemyProjectileComponent>(spawned) && entityManager.Exists(spawned))
            {
                var projectileComp = entityManager.GetComponentData<EnemyProjectileComponent>(spawned);

                projectileComp.delay = cmd.duration;
                projectileComp.hostEntity = cmd.entity;
                projectileComp.isSyncWithHost = true;

                if (entityManager.HasComponent<EliteMovementComponent>(cmd.entity) && entityManager.Exists(cmd.entity))
                {
                    projectileComp.direction = entityManager.GetComponentData<EliteMovementComponent>(cmd.entity).moveDirection;
                }


                entityManager.SetComponentData(spawned, projectileComp);
            }
        }

        /// <summary>
        /// Decides whether an idle elite starts a move this frame. If so, it sets up the movement
        /// component, triggers the start animation and queues speed, rotation and hitbox commands
        /// on the caller's queue; an attack charge can also spawn an indicator through the command
        /// buffer. The checks run in this order: not already moving, cooldown over, hero inside the
        /// movement radius, chance roll, then the branch for the unit's movement type.
        /// </summary>
        internal static void EliteAbilityActivationConditionHandler(
            Entity en, int entityInQueryIndex,
            EntityCommandBuffer.ParallelWriter ecb,
            ref EliteMovementComponent emc,
            ref AbilityComponent ability,
            ref AnimatorComponent animator,
            ref AnimationDataComponent animationData,
            ref DisplayFrame df,
            ref SeekTarget seekTarget,
            ref UnitMoveComponent uc,
            UnitStatComponent us,
            ref Translation trans,
            ref Rotation rot,
            float deltaTime,
            float3 heroPos,
            float3 heroForward,
            NativeQueue<AbilityCommand>.ParallelWriter commandQueue,
            ref NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap)
        {
            // A unit in the middle of a move is not re-evaluated.
            if (emc.isMoving || uc.eliteMoveSystem)
            {
                return;
            }

            // The cooldown ticks down only while timer is non-negative and a cooldown is
            // configured. With a cooldown of 3, the unit waits about 3 seconds of deltaTime before
            // the checks below run.
            if ((emc.timer >= 0) && emc.cooldown > 0 && !uc.eliteMoveSystem)
            {
                emc.timer -= deltaTime;
                return;
            }

            float distance = math.distance(trans.Value, heroPos);
            // A radius of zero or less means no radius limit, because distance is then compared
            // with itself.
            float compDistance = emc.movementRadiusCondition > 0 ? emc.movementRadiusCondition : distance;

            if (distance <= compDistance)
            {
                emc.isMoving = true;

                var attackSkillChance = false;

                // The roll happens only once timer is negative; an attackSkillChance of 0.3 passes
                // about 30% of rolls. A failed roll, or no roll, restarts the cooldown below.
                if (emc.timer < 0)
                {
                    var chanceAttackSkill = us.attackSkillChance;


                    var rnd = VectorKit.GetRandom(en, heroPos);

                    var chance = rnd.NextFloat(0, 1);

                    if (chanceAttackSkill > chance)
                    {
                        attackSkillChance = true;
                    }

                }

                // An ability that is already activating blocks the start.
                if (emc.isMoving && !ability.isActivating && !uc.eliteMoveSystem)
                {

                    if (!attackSkillChance)
                    {
                        emc.isMoving = false;
                        emc.timer = emc.cooldown;
                        return;
                    }

                    if (emc.movementType == UnitAbilityMovementType.DashAndSpawnProjectile)
                    {
                        // Outside the angle or radius, the method returns with isMoving still set.
                        // Later calls then stop at the first check until a reset handler clears
                        // it.
                        if (!CheckInRangeCanPerformAttack(heroPos, trans.Value, rot.Value, ability.abilityParameter.z, emc.movementRadiusCondition))
                        {
                            return;
                        }

                        // A move needs both animation states configured and the animator not
                        // already in the ability's own state. Otherwise isMoving is dropped
                        // without restarting the cooldown, so the check repeats next frame.
                        if (emc.targetAnimState == AnimStateID.None || emc.additionalAnimState == AnimStateID.None || animator.currentState == ability.targetAnimStateID)
                        {
                            emc.isMoving = false;
                            return;
                        }

                        emc.clampTimer = 0f;
                        emc.clampTravelDistance = 0f;
                        var rnd = VectorKit.GetRandom(en, trans.Value);

                        // rndDistance, drawn from the jitter range, replaces moveDistance only
                        // when positive; otherwise the previous moveDistance is kept.
                        float rndDistance = rnd.NextFloat(emc.jitter.x, emc.jitter.y);

                        // The default target leads the hero by defaultSpeed units along the hero's
                        // forward.
                        var targetPosition = heroPos + heroForward * seekTarget.defaultSpeed;

                        // parameter.x is overwritten with the ability radius, which gives three
                        // bands. Between parameter.y and parameter.x the dash targets the hero;
                        // closer than parameter.y there is no dash; farther than parameter.x it
                        // targets the lead point. With parameter.y = 3 and a radius of 8,
                        // distances of 5, 2 and 10 fall into those bands in that order.
                        emc.parameter.x = ability.withinRadius;

                        if (distance >= emc.parameter.y && distance <= emc.parameter.x)
                        {
                            targetPosition = heroPos;
                        }
                        else if (distance < emc.parameter.y)
                        {

                            // Too close to dash: a ready ability is flagged for SpawnEntityState
                            // instead, and the cooldown restarts (randomised between parameter.z
                            // and parameter.w when both are positive).
                            if (ability.timer < 0 && ability.spawnID != AbilitySpawnID.None)
                            {
                                emc.abilityBehaviour = UnitAbilityMoveBehaviour.SpawnEntityState;
                            }

                            emc.isMoving = false;
                            uc.eliteMoveSystem = false;
                            emc.timer = emc.cooldown;

                            if (emc.parameter.z > 0 && emc.parameter.w > 0)
                            {
                                emc.timer = rnd.NextFloat(emc.parameter.z, emc.parameter.w);
                            }
                            return;
                        }


                        emc.moveTargetPosition = targetPosition;
                        // The dash starts along the current facing; DashMovementAndRotationHandler
                        // steers it toward the target.
                        emc.moveDirection = math.mul(rot.Value, math.forward());
                        emc.abilityBehaviour = UnitAbilityMoveBehaviour.StartAbilityState;
                        emc.moveSourcePosition = trans.Value;

                        if (rndDistance > 0)
                        {
                            emc.moveDistance = rndDistance;
                        }

                        // isTrailActivating lets DashTypeAbilityHandler spawn the trail once
                        // during the perform phase.
                        if (ability.additionalSpawnID != AbilitySpawnID.None)
                        {
                            emc.isTrailActivating = true;
                        }

                        // lock movement mechanism

                        uc.eliteMoveSystem = true;

                        // eliteMoveSystem hands the unit to this system's first job. Vector field
                        // clamping is switched on for the dash and off again in its End phase.
                        uc.vectorFieldClamping = true;

                        ability.isActivating = false;

                        // Dash speed is max(levelSpeedMod, 0.05) × max(abilityParameter.x, 1): 1.2
                        // and 3 give 3.6, while 1.2 and 0.5 give 1.2. The value is queued both as
                        // the speed and as the rotation speed. In this system's drain loop, the
                        // same command IDs write value.x into SeekTarget.speed and rotationSpeed.
                        var speed = math.max(uc.levelSpeedMod, 0.05f) * math.max(ability.abilityParameter.x, 1.0f);

                        var cmd = new AbilityCommand
                        {
                            commandType = AbilityCommand.AbilityCommandID.StopMovement,
                            entity = en,
                            value = new float4(speed, 0, 0, 0),
                        };

                        commandQueue.Enqueue(cmd);

                        cmd = new AbilityCommand
                        {
                            commandType = AbilityCommand.AbilityCommandID.ApplyRotationSpeed,
                            entity = en,
                            value = new float4(speed, 0, 0, 0),
                        };

                        commandQueue.Enqueue(cmd);

                        // Without a hitbox during the dash, the hit radius is set to value.w,
                        // which is 0 here; ApplyHitboxRange restores it when the move ends.
                        if (!emc.isHitboxWhenDash)
                        {
                            cmd = new AbilityCommand
                            {
                                commandType = AbilityCommand.AbilityCommandID.ApplyExtentDashAttackRadius,
                                entity = en,
                                value = float4.zero,
                            };

                            commandQueue.Enqueue(cmd);
                        }


                        animator.triggerState = emc.targetAnimState;
                        animator.isTriggering = true;
                    }
                    else if (emc.movementType == UnitAbilityMovementType.MultiChargeAndErraticMove)
                    {
                        if (!CheckInRangeCanPerformAttack(heroPos, trans.Value, rot.Value, ability.abilityParameter.z, emc.movementRadiusCondition))
                        {
                            return;
                        }

                        if (emc.targetAnimState == AnimStateID.None || emc.additionalAnimState == AnimStateID.None || animator.currentState == ability.targetAnimStateID)
                        {
                            emc.isMoving = false;
                            return;
                        }

                        emc.clampTimer = 0f;
                        emc.clampTravelDistance = 0f;
                        // chanceRange is 0.5 shifted by parameter.w clamped to ±0.49, and
                        // abilityRange is its complement. totalRange is therefore 1 and
                        // chargeRatio equals abilityRange: with w = 0.2, chargeRatio is 0.3 and
                        // chance is drawn from 0..1.
                        float chanceRange = 0.5f + math.clamp(emc.parameter.w, -0.49f, 0.49f);
                        float abilityRange = 1.0f - chanceRange;


                        float totalRange = chanceRange + abilityRange;

                        float chargeRatio = abilityRange / totalRange;



                        var rnd = VectorKit.GetRandom(en, trans.Value);

                        float chance = rnd.NextFloat(0, totalRange);

                        // The next action depends on the last one. After nothing: Dash if the roll
                        // is within chargeRatio and the ability is still cooling down, otherwise
                        // AttackCharge. After a Dash: AttackCharge only if isAbilityAfterMovement;
                        // otherwise the history is cleared and the queue stays as the reset left
                        // it (None), so this activation ends with a cooldown. After an
                        // AttackCharge: Dash, and the history is cleared.
                        switch (emc.lastAbilityQueue)
                        {
                            case UnitActivationAbilityType.None:
                                if (chance <= chargeRatio && ability.timer > 0)
                                {
                                    emc.activateAbilityQueue = UnitActivationAbilityType.Dash;
                                }
                                else
                                {
                                    emc.activateAbilityQueue = UnitActivationAbilityType.AttackCharge;
                                }
                                break;
                            case UnitActivationAbilityType.Dash:
                                if (emc.isAbilityAfterMovement)
                                {
                                    emc.activateAbilityQueue = UnitActivationAbilityType.AttackCharge;
                                }
                                else
                                {
                                    emc.lastAbilityQueue = UnitActivationAbilityType.None;
                                }
                                break;
                            case UnitActivationAbilityType.AttackCharge:
                                emc.activateAbilityQueue = UnitActivationAbilityType.Dash;
                                emc.lastAbilityQueue = UnitActivationAbilityType.None;
                                break;
                        }

                        if (emc.activateAbilityQueue == UnitActivationAbilityType.AttackCharge)
                        {
                            // The charge starts only if the hero is within the ability's angle and
                            // radius and its cooldown is over; otherwise it falls back to a Dash.
                            if (CheckInRangeCanPerformAttack(heroPos, trans.Value, rot.Value, ability.abilityParameter.z, ability.withinRadius) && ability.timer < 0)
                            {
                                uc.isStationary = true;
                                uc.isKnockbackResist = true;

                                // lock movement mechanism
                                uc.eliteMoveSystem = true;

                                uc.vectorFieldClamping = true;
                                emc.moveTargetPosition = heroPos;
                                emc.abilityBehaviour = UnitAbilityMoveBehaviour.StartAbilityState;
                                emc.moveSourcePosition = trans.Value;
                                emc.moveDirection = math.normalize(heroPos - trans.Value);
                                // EliteChargeForwardAnimationHandler recomputes moveDistance
                                // during its start phase, so this value lasts only until then.
                                emc.moveDistance = emc.parameter.y;

                                // With a spawn item, the charge also arms its one-time spawn. If
                                // the item has an indicator, one is placed through the command
                                // buffer at indicatedSpawnPos in the unit's local space, tracking
                                // this unit for additionalAbilityDuration.
                                if (ability.spawnID != AbilitySpawnID.None)
                                {
                                    emc.isTrailActivating = true;
                                    var abilitySpawnInfo = itemHashMap[(int)ability.spawnID];
                                    var rtMat = new float4x4(rot.Value, trans.Value);
                                    if (abilitySpawnInfo.spawnInfo.hasIndicator)
                                    {
                                        var centerPos = math.transform(rtMat, ability.indicatedSpawnPos);
                                        var spawned = ecb.Instantiate(entityInQueryIndex, abilitySpawnInfo.indicatorEntity);
                                        ecb.SetComponent(entityInQueryIndex, spawned, new Translation { Value = centerPos });
                                        ecb.SetComponent(entityInQueryIndex, spawned, new Rotation { Value = rot.Value });
                                        ecb.SetComponent(entityInQueryIndex, spawned, new LocalToWorld { Value = new float4x4(rot.Value, centerPos) });
                                        ecb.SetComponent(entityInQueryIndex, spawned, new AttackIndicatorComponent
                                        {
                                            useTrackingEntity = true,
                                            trackingEntity = en,
                                            targetTrackDuration = ability.additionalAbilityDuration,
                                            indicatorType = AttackIndicatorComponent.IndicatorType.Flash,
                                        });
                                    }
                                }

                                ability.isActivating = false;
                                // The ability cooldown restarts when the charge launches;
                                // ChargeTypeAbilityHandler reloads it again when the charge ends.
                                ability.timer = ability.cooldownTime;
                                var speed = math.max(uc.levelSpeedMod, 0.05f) * math.max(ability.abilityParameter.x, 1.0f);

                                var cmd = new AbilityCommand
                                {
                                    commandType = AbilityCommand.AbilityCommandID.StopMovement,
                                    entity = en,
                                    value = new float4(speed, 0, 0, 0),
                                };

                                commandQueue.Enqueue(cmd);

                                // The rotation speed for the charge comes from abilityParameter.y
                                // rather than from the dash speed.
                                cmd = new AbilityCommand
                                {
                                    commandType = AbilityCommand.AbilityCommandID.ApplyRotationSpeed,
                                    entity = en,
                                    value = new float4(ability.abilityParameter.y, 0, 0, 0),
                                };

                                commandQueue.Enqueue(cmd);

                                // A positive abilityParameter.w widens the hit radius for the
                                // charge. The whole parameter vector is sent, and the drain loop
                                // reads its w.
                                if (ability.abilityParameter.w > 0)
                                {
                                    cmd = new AbilityCommand
                                    {
                                        commandType = AbilityCommand.AbilityCommandID.ApplyExtentDashAttackRadius,
                                        entity = en,
                                        value = ability.abilityParameter,
                                    };

                                    commandQueue.Enqueue(cmd);
                                }

                                animator.triggerState = ability.targetAnimStateID;
                                animator.isTriggering = true;

                                // Returning here skips the Dash setup below.
                                return;
                            }
                            else
                            {
                                emc.activateAbilityQueue = UnitActivationAbilityType.Dash;
                                emc.lastAbilityQueue = UnitActivationAbilityType.None;
                            }
                        }

                        if (emc.activateAbilityQueue == UnitActivationAbilityType.Dash)
                        {

                            // rtMat maps points from the unit's local space to world space.
                            float4x4 rtMat = new float4x4(new float3x3(rot.Value), trans.Value);

                            // A random sidestep: the sideways offset lies between jitter.x and
                            // parameter.y with a random sign, and the forward offset between
                            // -jitter.y × 0.5 and jitter.y. With jitter = (1, 2) and parameter.y =
                            // 4, x is ±1..4 and z is -1..2 units relative to the unit.
                            var directionX = rnd.NextFloat(emc.jitter.x, emc.parameter.y);
                            var posNeg = rnd.NextFloat(-1, 1) >= 0 ? directionX : -directionX;
                            float directionZ = rnd.NextFloat(emc.jitter.y, -emc.jitter.y * 0.5f);

                            var animStateTarget = emc.targetAnimState;

                            emc.moveTargetPosition = math.transform(rtMat, new float3(posNeg, 0, directionZ));
                            emc.abilityBehaviour = UnitAbilityMoveBehaviour.DashRandomState;

                            // When the same chance roll exceeds three quarters of chargeRatio, the
                            // sidestep becomes a straight forward dash of jitter.y units using the
                            // additional animation. With chargeRatio 0.3, any roll above 0.225
                            // does this.
                            if (chance > (chargeRatio * 0.75f))
                            {
                                emc.moveTargetPosition = math.transform(rtMat, new float3(0, 0, emc.jitter.y));
                                emc.abilityBehaviour = UnitAbilityMoveBehaviour.DashForwardState;
                                animStateTarget = emc.additionalAnimState;

                                uc.isStationary = true;
                            }

                            emc.moveSourcePosition = trans.Value;
                            emc.moveDirection = math.normalize(emc.moveTargetPosition - trans.Value);
                            emc.moveDistance = math.distance(trans.Value, emc.moveTargetPosition);


                            // The trail is armed only when both trail IDs are set, because
                            // ChargeTypeAbilityHandler picks one or the other depending on the
                            // dash kind.
                            if (emc.trailSpawnEntityID != AbilitySpawnID.None && emc.additionalSpawnEntityID != AbilitySpawnID.None)
                            {
                                emc.isTrailActivating = true;
                            }

                            // lock movement mechanism
                            uc.eliteMoveSystem = true;

                            // Erratic dashes run with vector field clamping off.
                            uc.vectorFieldClamping = false;

                            ability.isActivating = false;

                            // Speed uses parameter.x here. The time budget is max(distance, 1.5) /
                            // speed, so a 1-unit sidestep at speed 2 gets 0.75 seconds.
                            var speed = math.max(uc.levelSpeedMod, 0.05f) * math.max(emc.parameter.x, 1.0f);

                            emc.moveDuration = math.max(emc.moveDistance, 1.5f) / speed;

                            var cmd = new AbilityCommand
                            {
                                commandType = AbilityCommand.AbilityCommandID.StopMovement,
                                entity = en,
                                value = new float4(speed, 0, 0, 0),
                            };

                            commandQueue.Enqueue(cmd);

                            cmd = new AbilityCommand
                            {
                                commandType = AbilityCommand.AbilityCommandID.ApplyRotationSpeed,
                                entity = en,
                                value = new float4(speed, 0, 0, 0),
                            };

                            commandQueue.Enqueue(cmd);

                            if (!emc.isHitboxWhenDash)
                            {
                                cmd = new AbilityCommand
                                {
                                    commandType = AbilityCommand.AbilityCommandID.ApplyExtentDashAttackRadius,
                                    entity = en,
                                    value = float4.zero,
                                };

                                commandQueue.Enqueue(cmd);
                            }

                            animator.triggerState = animStateTarget;
                            animator.isTriggering = true;
                        }
                        else
                        {
                            // No action could be queued, so the move is dropped and the cooldown
                            // restarts.
                            emc.isMoving = false;
                            uc.eliteMoveSystem = false;
                            emc.timer = emc.cooldown;
                            return;
                        }

                    }
                    else if (emc.movementType == UnitAbilityMovementType.RotateSpawnProjectile)
                    {

                        if (!CheckInRangeCanPerformAttack(heroPos, trans.Value, rot.Value, ability.abilityParameter.z, emc.movementRadiusCondition))
                        {
                            return;
                        }

                        // Without both animation states, the unit is taken out of elite movement
                        // entirely, including the ability's hasEliteMovement flag.
                        if (emc.targetAnimState == AnimStateID.None || emc.additionalAnimState == AnimStateID.None)
                        {
                            emc.isMoving = false;
                            ability.hasEliteMovement = false;
                            uc.eliteMoveSystem = false;
                            return;
                        }


                        emc.abilityBehaviour = UnitAbilityMoveBehaviour.StartAbilityState;

                        emc.moveSourcePosition = trans.Value;

                        // With clampTimer at 0 and isAbilityActivating set, the first burst fires
                        // as soon as the perform window is reached.
                        emc.isAbilityActivating = true;

                        uc.eliteMoveSystem = true;
                        ability.isActivating = false;

                        emc.clampTimer = 0;

                        // Both factors are floored at 0.05, so the speed sent with StopMovement is
                        // positive rather than 0; with levelSpeedMod 1 and abilityParameter.x 0.5
                        // it is 0.5. No rotation speed command is queued for this move.
                        var speed = math.max(uc.levelSpeedMod, 0.05f) * math.max(ability.abilityParameter.x, 0.05f);

                        if (speed > 0)
                        {
                            var cmd = new AbilityCommand
                            {
                                commandType = AbilityCommand.AbilityCommandID.StopMovement,
                                entity = en,
                                value = new float4(speed, 0, 0, 0),
                            };

                            commandQueue.Enqueue(cmd);
                        }

                        animator.triggerState = emc.targetAnimState;
                        animator.isTriggering = true;

                    }


                }

            }
        }
    }
}
