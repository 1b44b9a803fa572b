using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Random = Unity.Mathematics.Random;

namespace NORDEVEX
{
    [UpdateAfter(typeof(EndFramePhysicsSystem))]
    public class CastingSystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// Entity attacker
        /// Entity defense
        /// double time
        /// </summary>
        public static NativeParallelMultiHashMap<Entity, EntityHit> hashmapEntityHit;
        private NativeList<ProcPoint> procPoints;
        private NativeList<ImpactPoint> impactPoints;
        private NativeList<DamageNumberData> damageNumberDatas;
        private NativeList<DamageNumberData> damageNumberScheduleList;
        private NativeParallelHashMap<int, float> damageByWeaponMap;
        private NativeParallelHashMap<int, int> killCountByInstanceIDMap;
        private NativeParallelMultiHashMap<int, EnemyKilledData> KillWithStatusData;
        private NativeList<EnemyKilledData> killTrackByInstanceIDMap;
        private NativeParallelHashMap<int, int> killCountWithStatus;
        private NativeParallelHashMap<Entity, CastingStamp> hashMapCastingStamp;
        private NativeList<CollisionEventDummy> collisionEventDummies;
        private NativeParallelHashSet<LifeStealData> lifeStealData;
        private NativeList<Entity> breakableDistortionEntity;
        private NativeList<Entity> breakableSpawnDustEntity;
        private IHeroPositionProvider _positionProvider;
        private IGameStateProvider _gameStateProvider;
        private IImpactSpawner _impactSpawner;
        private ICharacterActor _characterActor;
        private ISharedLinkManager _sharedLinkManager;
        private IBreakablePropManager _breakablePropManager;
        private ICharacterStatProvider _characterStatProvider;
        private BuildPhysicsWorld physicsWorldSystem;
        private StepPhysicsWorld stepWorld;
        public static int colliderCount = 0;
        public static float damageRatioPassive;
        public static float passiveRange;
        public static bool showDamageNumber;
        public static int exactHitCount;

        private BlobAssetStore blobAssetStore;
        private Entity dmgEntity;
        private Entity longDamageEntity;
        private GameObject damageNumberObject;
        private WorldNumberScripableObject damageNumberConfigs;
        private EndSimulationEntityCommandBufferSystem endSimCmdBufferSystem;
        private bool _resolved;
        public void UnResolve()
        {
            _resolved = false;
        }
        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _impactSpawner = CoreLifetimeScope.SharedContainer.Resolve<IImpactSpawner>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _sharedLinkManager = CoreLifetimeScope.SharedContainer.Resolve<ISharedLinkManager>();
            _breakablePropManager = CoreLifetimeScope.SharedContainer.Resolve<IBreakablePropManager>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();

            _resolved = true;
        }
        protected override void OnCreate()
        {
            blobAssetStore = new BlobAssetStore();
            GameObjectConversionSettings settings =
                GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, blobAssetStore);
            
            physicsWorldSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<BuildPhysicsWorld>();
            stepWorld = World.DefaultGameObjectInjectionWorld.GetExistingSystem<StepPhysicsWorld>();
            endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();

            this.damageNumberObject = Resources.Load<GameObject>("Prefabs/WorldNumberPrefab");
            var longDamageObject = Resources.Load<GameObject>("Prefabs/WorldNumberLongPrefab");
            damageNumberConfigs = Resources.Load<WorldNumberScripableObject>("DamageNumberScripableObject");

            hashmapEntityHit = new NativeParallelMultiHashMap<Entity, EntityHit>(0, Allocator.Persistent);
            hashMapCastingStamp = new NativeParallelHashMap<Entity, CastingStamp>(0, Allocator.Persistent);
            procPoints = new NativeList<ProcPoint>(100, AllocatorManager.Persistent);
            impactPoints = new NativeList<ImpactPoint>(100, AllocatorManager.Persistent);
            damageNumberDatas = new NativeList<DamageNumberData>(100, AllocatorManager.Persistent);
            damageNumberScheduleList = new NativeList<DamageNumberData>(100, AllocatorManager.Persistent);
            damageByWeaponMap = new NativeParallelHashMap<int, float>(128, AllocatorManager.Persistent);
            killCountByInstanceIDMap = new NativeParallelHashMap<int, int>(128, AllocatorManager.Persistent);
            killTrackByInstanceIDMap = new NativeList<EnemyKilledData>(128, AllocatorManager.Persistent);
            killCountWithStatus = new NativeParallelHashMap<int, int>(128, AllocatorManager.Persistent);
            KillWithStatusData = new NativeParallelMultiHashMap<int, EnemyKilledData>(128, AllocatorManager.Persistent);
            collisionEventDummies = new NativeList<CollisionEventDummy>(128, AllocatorManager.Persistent);
            breakableDistortionEntity = new NativeList<Entity>(32, AllocatorManager.Persistent);
            breakableSpawnDustEntity = new NativeList<Entity>(32, AllocatorManager.Persistent);
            lifeStealData = new NativeParallelHashSet<LifeStealData>(10, AllocatorManager.Persistent);
            dmgEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(damageNumberObject, settings);
            longDamageEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(longDamageObject, settings);
        }

        protected override void OnDestroy()
        {
            collisionEventDummies.Dispose();
            hashmapEntityHit.Dispose();
            hashMapCastingStamp.Dispose();
            procPoints.Dispose();
            impactPoints.Dispose();
            damageNumberDatas.Dispose();
            damageNumberScheduleList.Dispose();
            blobAssetStore.Dispose();
            damageByWeaponMap.Dispose();
            killCountByInstanceIDMap.Dispose();
            killTrackByInstanceIDMap.Dispose();
            killCountWithStatus.Dispose();
            KillWithStatusData.Dispose();
            breakableDistortionEntity.Dispose();
            breakableSpawnDustEntity.Dispose();
            lifeStealData.Dispose();
        }

        protected override void OnStartRunning()
        {
            base.OnStartRunning();
            this.RegisterPhysicsRuntimeSystemReadOnly();
        }

        protected override void OnUpdate()
        {
            if (!_resolved) return;
            if (_gameStateProvider.IsGameEnded || _gameStateProvider.IsPausedGame) return;
#if DEBUG_UT
            colliderCount = 0;
#endif
            procPoints.Clear();
            impactPoints.Clear();
            damageNumberDatas.Clear();
            damageByWeaponMap.Clear();
            killCountByInstanceIDMap.Clear();
            killTrackByInstanceIDMap.Clear();
            killCountWithStatus.Clear();
            KillWithStatusData.Clear();
            breakableDistortionEntity.Clear();
            breakableSpawnDustEntity.Clear();
            collisionEventDummies.Clear();
            lifeStealData.Clear();
            
            NativeArray<int> hitCount = new NativeArray<int>(1, Allocator.TempJob);
            NativeArray<int> inflictStatusEffectCount = new NativeArray<int>(1, Allocator.TempJob);
            NativeArray<bool> shakeMask = new NativeArray<bool>(4, Allocator.TempJob);
            
            hitCount[0] = 0;

            var random = VectorKit.GetRandom((int)DateTime.Now.Ticks);
            var isCheckKillWithLambStatus = _characterStatProvider.CheckKillCountByStatus;
            
            if (hashMapCastingStamp.Count() > 0)
            {
                var keys = hashMapCastingStamp.GetKeyArray(Allocator.Temp);
                for (int i= keys.Length - 1; i >= 0; i--)
                {
                    var key = keys[i];
                    var castingStamp = hashMapCastingStamp[key];
                    castingStamp.lifetimeToNextCasting -= Time.DeltaTime;
                    hashMapCastingStamp[key] = castingStamp;
                    if (hashMapCastingStamp[key].lifetimeToNextCasting <= 0)
                    {
                        hashMapCastingStamp.Remove(key);
                    }
                }
                keys.Dispose();
            }

            if (hashmapEntityHit.Count() > 500)
            {
                hashmapEntityHit.Clear();
            }
            
            Dependency = new TriggerEventJob
            {
                collisionEventDummies = collisionEventDummies
            }.Schedule(stepWorld.Simulation, Dependency);
            
            Dependency.Complete();
            CollisionEventJob collisionEventJob = new CollisionEventJob
            {
                AttackGroup = GetComponentDataFromEntity<AttackComponent>(false),
                BreakableGroup = GetComponentDataFromEntity<BreakablePropComponent>(false),
                UnitGroup = GetComponentDataFromEntity<UnitMoveComponent>(false),
                UnitStatGroup = GetComponentDataFromEntity<UnitStatComponent>(false),
                TransGroup = GetComponentDataFromEntity<Translation>(true),
                ProjectileGroup = GetComponentDataFromEntity<ProjectileComponent>(false),
                StatusEffectGroup = GetBufferFromEntity<StatusEffectComponent>(false),
                ImpactPoints = impactPoints,
                ProcPoints = procPoints,
                BreakablePropDistortionEntity = breakableDistortionEntity,
                BreakablePropSpawnDustEntity = breakableSpawnDustEntity,
                DamageNumberDatas = damageNumberDatas,
                physicsWorld = physicsWorldSystem.PhysicsWorld,          
                hitCount = hitCount,
                inflictStatusEffectCount = inflictStatusEffectCount,
                lifeStealData = lifeStealData,
                shakeMask = shakeMask,
                random = random,
                currentTimestamp = Time.ElapsedTime,
                deltaTime = Time.DeltaTime,
                DamageMap = damageByWeaponMap,
                KillMap = killCountByInstanceIDMap,
                KillTrack = killTrackByInstanceIDMap,
                KillWitStatusMap = killCountWithStatus,
                KillWithStatusData = KillWithStatusData,
                CheckKillWithLambStatus = isCheckKillWithLambStatus,
                heroPosition = _positionProvider.TargetPosition3,
                hashMapCastingStamp = hashMapCastingStamp
            };
            if (collisionEventDummies.Length > 0)
            {
                foreach (var collisionEventDummy in collisionEventDummies)
                {
                    collisionEventJob.Execute(new CollisionEvent(), collisionEventDummy, jobSchedule: false);
                }
            }
            Dependency = collisionEventJob.Schedule(stepWorld.Simulation, Dependency);
            Dependency.Complete();

            if (damageNumberScheduleList.Length > 0)
            {
                damageNumberDatas.AddRange(damageNumberScheduleList.AsArray());
                damageNumberScheduleList.Clear();
            }
            var damageNumberDataLength = damageNumberDatas.Length;

            if (!showDamageNumber) damageNumberDataLength = 0;
            if (damageNumberDataLength > 0)
            {
                var damageNumbers = damageNumberDatas;
                var ecb = endSimCmdBufferSystem.CreateCommandBuffer();
                var settingLocal = damageNumberConfigs.worldNumberSetting;
                var quatRot = Camera.main.transform.rotation;
                var dmgEntityCapture = dmgEntity;
                var longDmgEntityCapture = longDamageEntity;
                var dmgNumScale = _gameStateProvider.DamageNumberScale;
                
                Dependency =
                    Job.WithReadOnly(damageNumbers).WithCode(() =>
                    {
                        for (int i = 0; i < damageNumberDataLength; i++)
                        {
                            var data = damageNumbers[i];
                        
                            var e = ecb.Instantiate(data.damage > 999 ? longDmgEntityCapture : dmgEntityCapture);
                        
                            ecb.SetComponent(e, new Translation { Value = data.location });
                            ecb.SetComponent(e, new Rotation {Value = quatRot});
                            ecb.SetComponent(e, new LocalToWorld{Value = float4x4.TRS(data.location, quatRot, float3.zero)});
                            ecb.SetComponent(e, new NonUniformScale { Value = default });
                            ecb.SetComponent(e, new EntityAge { Value = 0 });
                            ecb.SetComponent(e, new LifeTimeComponent
                            {
                                lifetime = settingLocal.duration,
                                totalLifetime = settingLocal.duration,
                                birthAtDead = false,
                                birthPropID = EntityPropID.None,
                                scale = 0,
                                keepAlive = false
                            });
                            ecb.SetComponent(e, new NumberValueComponent { Value = data.damage });
                            ecb.SetComponent(e, new ShowSignComponent{Value = 0});
                            var colorData = data.crit ? settingLocal.colorCrits : settingLocal.colorNormal;
                            ecb.SetComponent(e, new ColorValueComponent
                            {
                                Value = new float4(colorData.r, colorData.g, colorData.b, colorData.a)
                            });
                            ecb.SetComponent(e, new WorldNumberComponent
                            {
                                startPoint = data.location,
                                direction = data.direction,
                                scale = settingLocal.scale * dmgNumScale,
                                movementDuration = settingLocal.movementDuration,
                                appearDuration = settingLocal.appearDuration,
                                disappearDuration = settingLocal.disappearDuration,
                                movementY = settingLocal.movementY,
                                movementXZ = settingLocal.movementXZ,
                                appearStream = StreamAnimationType.ApperStream_Num,
                                disappearStream = StreamAnimationType.DisapperStream_Num,
                                movementStreamY = StreamAnimationType.MovementStreamY,
                                movementStreamXZ = StreamAnimationType.MovementStreamXZ,
                                type = WorldNumberID.Damage,
                            });                      
                        }                        
                    }).Schedule(Dependency);
                
                endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);   
            }

            var atkCompGroup = GetComponentDataFromEntity<AttackComponent>(false);
            var array = hashmapEntityHit.GetUniqueKeyArray(Allocator.Temp);
            foreach (var entity in array.Item1)
            {
                if (!atkCompGroup.HasComponent(entity))
                {
                    hashmapEntityHit.Remove(entity);
                }
            }
            array.Item1.Dispose();

            if (impactPoints.Length > 0)
            {
                _impactSpawner.SpawnImpacts(impactPoints);
            }

            if (hitCount[0] > 0 || lifeStealData.Count() > 0)
            {
                _characterActor.UpdateHitStatistic(hitCount[0], lifeStealData);
            }
            
            if(inflictStatusEffectCount[0] > 0)
            {
                _characterActor.UpdateStatusEffectInflictStatistic(inflictStatusEffectCount[0]);
            }

            if (damageByWeaponMap.Count() > 0)
            {
                _characterActor.UpdateDamageStatistics(damageByWeaponMap);
                _characterActor.Shake(shakeMask);
            }

            if(killCountByInstanceIDMap.Count() > 0 || killTrackByInstanceIDMap.Length >0 || killCountWithStatus.Count() > 0)
            {
                _characterActor.UpdateKillStatistic(killCountByInstanceIDMap, killTrackByInstanceIDMap, killCountWithStatus);
            }

            if(KillWithStatusData.Count() >0)
            {
                _impactSpawner.SpawnItemByKillWithStatusData(KillWithStatusData);
            }
            
            if(breakableDistortionEntity.Length > 0)
            {
                foreach (var entity in breakableDistortionEntity)
                {
                    _breakablePropManager.SetPropDistortion(entity);
                }
            }
            
            if(breakableSpawnDustEntity.Length > 0)
            {
                foreach (var entity in breakableSpawnDustEntity)
                {
                    _breakablePropManager.SpawnDust(entity);
                }
            }

            if (procPoints.Length > 0)
            {
                _characterActor.DispatchProcEffects(procPoints);
            }
            
            hitCount.Dispose();
            inflictStatusEffectCount.Dispose();
            shakeMask.Dispose();
        }

        public void ScheduleDamageNumber(int value, float3 spawnPosition, bool isCrit)
        {
            damageNumberScheduleList.Add(new DamageNumberData
            {
                crit = isCrit,
                damage = math.max(1u, (uint) value),
                location = spawnPosition,
            });
        }
        
        public readonly struct CollisionEventDummy : ISimulationEvent<CollisionEventDummy>
        {
            public Entity EntityA {get; }
            public Entity EntityB {get; }
            public ColliderKey ColliderKeyA {get; }
            public ColliderKey ColliderKeyB {get; }
            public int BodyIndexA {get; }
            public int BodyIndexB {get; }

            public CollisionEventDummy(Entity EntityA, Entity EntityB, int BodyIndexA, int BodyIndexB, ColliderKey ColliderKeyA, ColliderKey ColliderKeyB)
            {
                this.EntityA = EntityA;
                this.EntityB = EntityB;
                this.BodyIndexA = BodyIndexA;
                this.BodyIndexB = BodyIndexB;
                this.ColliderKeyA = ColliderKeyA;
                this.ColliderKeyB = ColliderKeyB;
            }
            
            public int CompareTo(CollisionEventDummy other) => ISimulationEventUtilities.CompareEvents(this, other);
        }

        struct TriggerEventJob : ITriggerEventsJob
        {
            public NativeList<CollisionEventDummy> collisionEventDummies;
            
            public void Execute(TriggerEvent triggerEvent)
            {
                collisionEventDummies.Add(new CollisionEventDummy(triggerEvent.EntityA, triggerEvent.EntityB, triggerEvent.BodyIndexA, triggerEvent.BodyIndexB, triggerEvent.ColliderKeyA, triggerEvent.ColliderKeyB));
            }
        }
        
        struct CollisionEventJob : ICollisionEventsJob
        {
            public ComponentDataFromEntity<AttackComponent> AttackGroup;
            [ReadOnly] public ComponentDataFromEntity<Translation> TransGroup;
            public ComponentDataFromEntity<BreakablePropComponent> BreakableGroup;
            public ComponentDataFromEntity<UnitMoveComponent> UnitGroup;
            public ComponentDataFromEntity<UnitStatComponent> UnitStatGroup;
            public ComponentDataFromEntity<ProjectileComponent> ProjectileGroup;
            public BufferFromEntity<StatusEffectComponent> StatusEffectGroup;

            public NativeList<ProcPoint> ProcPoints;
            public NativeList<ImpactPoint> ImpactPoints;
            public NativeList<DamageNumberData> DamageNumberDatas;
            public NativeList<Entity> BreakablePropDistortionEntity;
            public NativeList<Entity> BreakablePropSpawnDustEntity;
            public NativeParallelHashSet<LifeStealData> lifeStealData;
            public PhysicsWorld physicsWorld;        
            public NativeArray<int> hitCount;
            public NativeArray<int> inflictStatusEffectCount;
            public NativeArray<bool> shakeMask;
            public Random random;
            public NativeParallelHashMap<int, float> DamageMap;
            public NativeParallelHashMap<int, int> KillMap;
            public NativeList<EnemyKilledData> KillTrack;
            public NativeParallelHashMap<int, int> KillWitStatusMap;
            public NativeParallelMultiHashMap<int, EnemyKilledData> KillWithStatusData;
            public NativeParallelHashMap<Entity, CastingStamp> hashMapCastingStamp;
            public bool CheckKillWithLambStatus;
            public float3 heroPosition;

            [ReadOnly] public double currentTimestamp;
            [ReadOnly] public double deltaTime;
            
            public void Execute(CollisionEvent collisionEvent)
            {
                var collisionEventDummy = ToCollisionEventDummy(collisionEvent);
                Execute(collisionEvent, collisionEventDummy, jobSchedule: true);
            }
            
            public void Execute(CollisionEvent collisionEvent, CollisionEventDummy collisionEventDummy, bool jobSchedule)
            {
                CastingSystem.colliderCount++;
                bool aHasUC = UnitGroup.HasComponent(collisionEventDummy.EntityA);
                bool bHasUC = UnitGroup.HasComponent(collisionEventDummy.EntityB);

                bool aHasAttack = AttackGroup.HasComponent(collisionEventDummy.EntityA);
                bool bHasAttack = AttackGroup.HasComponent(collisionEventDummy.EntityB);

                bool aHasBreakProp = BreakableGroup.HasComponent(collisionEventDummy.EntityA);
                bool bHasBreakProp = BreakableGroup.HasComponent(collisionEventDummy.EntityB);

                if (aHasAttack && bHasUC || bHasAttack && aHasUC)
                {
                    Entity entityAtk, entityDef;
                    if (aHasAttack && bHasUC)
                    {
                        entityAtk = collisionEventDummy.EntityA;
                        entityDef = collisionEventDummy.EntityB;
                    }
                    else
                    {
                        entityAtk = collisionEventDummy.EntityB;
                        entityDef = collisionEventDummy.EntityA;
                    }
                    var atk = AttackGroup[entityAtk];
                    if(!atk.hitEnemies)
                    {
                        var uc = UnitGroup[entityDef];
                        if(!uc.die && !uc.invulnerable) 
                        {
                            atk.hitEnemies = true;
                            AttackGroup[entityAtk] = atk;
                        }                  
                    }
                    if(atk.stampReset)
                    {
                        atk.stampReset = false;
                        if(CastingSystem.hashmapEntityHit.ContainsKey(entityAtk))
                        {
                            CastingSystem.hashmapEntityHit.Remove(entityAtk);
                        }    
                        AttackGroup[entityAtk] = atk;
                    }
                    if(atk.delay > 0)
                    {
                        atk.delay = atk.delay - deltaTime;
                        AttackGroup[entityAtk] = atk;
                        return;
                    }
                    if(!atk.discard) 
                    {
                        var multi = atk.multihit;
                        var duration = atk.duration;
                        var time = (multi && duration > 0) ? duration : 0.25f;

                        var timeStampOfEntityHit = -1d;
                        var countOfEntityAtkOnEntityDef = 0;
                        if(CastingSystem.hashmapEntityHit.TryGetFirstValue(entityAtk, out var ehit, out var it))
                        {
                            do
                            {
                                if (ehit.entity == entityDef)
                                {
                                    countOfEntityAtkOnEntityDef++;
                                    timeStampOfEntityHit = math.max(ehit.timestamp, timeStampOfEntityHit);
                                }
                            } while (CastingSystem.hashmapEntityHit.TryGetNextValue(out ehit, ref it));                                            
                        }
                        
                        bool notDidYet = currentTimestamp - timeStampOfEntityHit < time;                 
                        if(!multi && countOfEntityAtkOnEntityDef > 0)
                        {
                            notDidYet = true;      
                        }
                        
                        if(atk.useAtkShared && hashMapCastingStamp.ContainsKey(entityDef) && hashMapCastingStamp[entityDef].lifetimeToNextCasting > 0 )
                        {
                            notDidYet = true;      
                        }
                        
                        if(!notDidYet)
                        {
                            var us = UnitStatGroup[entityDef];
                            var uc = UnitGroup[entityDef];
                            if(uc.die || uc.invulnerable) return;
                            
                            if (atk.changeLogicPassthrough && !atk.alwayPassthrough && atk.passthroughCount == 0)
                            {
                                return;
                            }
                            if(atk.useDiscardAtk)
                            {
                                if(atk.enProc.Equals(entityDef)) return;
                                atk.useDiscardAtk = false;
                            }
                            int weaponId = (int)atk.weapon;
                            if(atk.isStartDeactive) return;
                            bool isCrit = random.NextDouble(0, 1) < atk.critChance;
                            var pos = jobSchedule ? collisionEvent.CalculateDetails(ref physicsWorld).AverageContactPointPosition : TransGroup[entityDef].Value;
                            float damage = atk.useDamageRange ? random.NextFloat(atk.damageRange.x, atk.damageRange.y) : atk.damage;
                            
                            if (isCrit && atk.critModifier > 0)
                            {
                                damage *= atk.critModifier;
                            }
                            
                            bool exactHit = atk.passthroughOnCrit & isCrit;
                            
                            if(exactHit)
                            {
                                atk.alwayPassthrough = true;
                                AttackGroup[entityAtk] = atk;
                            }
                            
                            if (atk.isHit && atk.ratioDamagePassThrough != 0f && atk.numberPassThrough > 0)
                            {
                                for (int i = 0; i < atk.numberPassThrough; i++)
                                {
                                    if(!exactHit)
                                        damage += damage* atk.ratioDamagePassThrough;
                                }
                            }   
                            atk.numberPassThrough++;

                            if (atk.damageScalingDistance != 0)
                            {
                                var dist = math.distance(heroPosition, pos) / atk.damageScalingDistance;
                                damage = math.lerp(damage, damage * atk.damageScaleAtMaxDistance,
                                    math.clamp(dist,0,1));
                            }

                            if (uc.buffHealth)
                            {
                                damage *= .75f;
                            }
                            
                            bool isNoDamage = atk.noDamageNoHit && math.abs(atk.damage) < math.EPSILON;

                            bool instantKill = false;
                            if (isCrit && atk.critProc >= (int)CritProc.x2_Damage)
                            {
                                damage = HandleCritProc(ref atk, ref uc, damage, ref instantKill);
                            }
                            
                            if(!isNoDamage)
                            {
                                us.health -= damage;
                                
                                if (instantKill) 
                                    us.health = 0;

                                if (damage > 0)
                                {
                                    us.flashTime = 0.1f;
                                }
                            }
                            
                            
                            UnitStatGroup[entityDef] = us;
                            
                            if(!isNoDamage && DamageMap.ContainsKey(weaponId))
                            {
                                DamageMap[weaponId] = DamageMap[weaponId] + damage;
                            }
                            else if (!isNoDamage)
                            {
                                DamageMap.Add(weaponId, damage); 
                            }
                            if(math.distance(TransGroup[entityDef].Value.toPinnedY(), atk.forceOrigin) > 0.01f)
                            {
                                if(atk.force >= 0 && !uc.isKnockbackResist)
                                {
                                    uc.knockbackDirection = math.normalize((TransGroup[entityDef].Value - atk.forceOrigin).toPinnedY());
                                    uc.knockbackForce = math.max(atk.force, uc.knockbackForce);
                                }
                                else
                                {
                                    uc.suckForceOrigin = atk.forceOrigin;
                                    uc.suckForce = atk.force;
                                }
                            }
                            if(us.health <= 0 && !uc.die)
                            {
                                uc.die = true;
                                if(atk.itemInstanceID > 0 )
                                {
                                    int itemInstanceID = atk.itemInstanceID;
                                    if(KillMap.ContainsKey(itemInstanceID))
                                    {
                                        KillMap[itemInstanceID] =  KillMap[itemInstanceID] + 1;
                                    }                                    
                                    else
                                    {
                                        KillMap.Add(itemInstanceID, 1);
                                    } 
                                    
                                    if(atk.killTrack)
                                    {
                                        KillTrack.Add(new EnemyKilledData
                                        {
                                            instancedID = itemInstanceID,
                                            isElite = uc.isElite,
                                            position = pos,
                                            killTrack = atk.killTrack
                                        });
                                    }
                                }                                                          
                            } 
                            
                            UnitGroup[entityDef] = uc;
                            
                            if(!isNoDamage)
                            {
                                CastingSystem.hashmapEntityHit.Add(entityAtk, new EntityHit()
                                {
                                    entity = entityDef,
                                    timestamp = currentTimestamp
                                });
                                hitCount[0] = hitCount[0] + 1;
                            }
    
                            if (atk.useAtkShared && !hashMapCastingStamp.ContainsKey(entityDef))
                            {
                                hashMapCastingStamp.Add(entityDef, new CastingStamp
                                {
                                    lifetimeToNextCasting = atk.duration
                                });
                            }
                            
                            var shakeType = (int) atk.shakeType;
                            if (shakeType < 4)
                            {
                                shakeMask[shakeType] = true;
                            }
                            
                            
                            
                            if(damage > 0)
                            {
                                var trans = TransGroup[entityAtk];
                                var dirDamFromPos2 = (trans.Value.xz - atk.forceOrigin.xz);
                                dirDamFromPos2 = math.normalizesafe(dirDamFromPos2, float2.zero);
                                
                                DamageNumberDatas.Add(new DamageNumberData
                                {
                                    damage = math.max(1u, (uint) damage),
                                    location = pos,
                                    direction = dirDamFromPos2,
                                    crit = isCrit,
                                });   
                                
                                var lifesteal = atk.lifesteal + (uc.die ? atk.extraLifeStealOnKill : 0);
                                if(lifesteal > 0 && random.NextFloat(1f) < lifesteal) {
                                    lifeStealData.Add(new LifeStealData(atk.itemInstanceID));
                                }
                            }                     
                            
                            if (!atk.alwayPassthrough)
                            {
                                atk.passthroughCount--;
                                atk.isHit = true;
                                AttackGroup[entityAtk] = atk;
                            }
                            
                            var changeImpact = atk.changeImpactOnLastHit && atk.passthroughCount == 0 && !atk.alwayPassthrough;
                            if(atk.impactType != ImpactType.None)
                            {
                                if (changeImpact)
                                {
                                    atk.impactType = atk.secondImpact;
                                }

                                ImpactPoints.Add(new ImpactPoint
                                {
                                    impactType = atk.impactType,
                                    location = pos
                                });
                            }
                            
                            float3 directionDammage = new float3(math.NAN, math.NAN, math.NAN);
                            if(ProjectileGroup.HasComponent(entityAtk))
                            {
                                directionDammage = ProjectileGroup[entityAtk].direction;
                            }
                            
                            bool addedProcEventHandler = false;
                            if(atk.hasProc)
                            {
                                ProcessProcData(atk.procData, atk, pos, isCrit, entityAtk, entityDef, directionDammage, uc, us, out addedProcEventHandler);
                            }
                            
                            if (atk.procData2.statusEffectID != 0 &&  atk.procData2.duration > 0 && atk.procData2.value >= 0)
                            {
                                ProcessProcData(atk.procData2, atk, pos, isCrit, entityAtk, entityDef, directionDammage, uc, us, out var addedProcEventHandler2);
                                addedProcEventHandler |= addedProcEventHandler2;
                            }
                            
                            if(uc.die && StatusEffectGroup.TryGetBuffer(entityDef, out var bufferStatus) )
                            {
                                if(bufferStatus.Length > 0)
                                {
                                    if(KillWitStatusMap.ContainsKey((int)StatusEffectID.Any))
                                    {
                                        KillWitStatusMap[(int)StatusEffectID.Any] =  KillWitStatusMap[(int)StatusEffectID.Any] + 1;
                                    }                                    
                                    else
                                    {
                                        KillWitStatusMap.Add((int)StatusEffectID.Any, 1);
                                    }   
                                }
                            
                                foreach (var status in bufferStatus)
                                {
                                    if(status.statusID == StatusEffectID.PossesedLamb && CheckKillWithLambStatus && atk.lifesteal > 0f)
                                    {
                                        if(KillWitStatusMap.ContainsKey((int)StatusEffectID.PossesedLamb))
                                        {
                                            KillWitStatusMap[(int)StatusEffectID.PossesedLamb] =  KillWitStatusMap[(int)StatusEffectID.PossesedLamb] + 1;
                                        }                                    
                                        else
                                        {
                                            KillWitStatusMap.Add((int)StatusEffectID.PossesedLamb, 1);
                                        }  
                                    }

                                    KillWithStatusData.Add((int)status.statusID, new EnemyKilledData
                                    {
                                        position = pos
                                    });                                    
                                }
                            }
                            
                            if (!addedProcEventHandler && atk.forceProcEventHandler)
                            {
                                ProcPoints.Add(new ProcPoint
                                {
                                    instanceID = atk.itemInstanceID,
                                    isCrit = isCrit,
                                    position = pos,
                                    entityPosition = TransGroup[entityDef].Value,
                                    enProc = entityDef,
                                    atkID = atk.id,
                                    cantDoMainProcEventHandler = atk.cantDoMainProcEventHandler,
                                    direction = directionDammage,
                                    atkEn = entityAtk,
                                    pierce = atk.alwayPassthrough || atk.passthroughCount > 0,
                                });
                            }
                            
                            if(random.NextFloat(0f,1f) < atk.chanceGiveItemOnHit.x)
                            {
                                ProcPoints.Add(new ProcPoint
                                {
                                    instanceID = atk.itemInstanceID,
                                    isCrit = false,
                                    position = pos,
                                    entityPosition = TransGroup[entityDef].Value,
                                    enProc = entityDef,
                                    atkEn = entityAtk,
                                    atkID = atk.id,
                                    itemGivingOnHitID = ItemGivingOnHitID.HPUp,
                                    pierce = atk.alwayPassthrough || atk.passthroughCount > 0,
                                });
                            }
                            
                            if(random.NextFloat(0f,1f) < atk.chanceGiveItemOnHit.y)
                            {
                                ProcPoints.Add(new ProcPoint
                                {
                                    instanceID = atk.itemInstanceID,
                                    isCrit = false,
                                    position = pos,
                                    entityPosition = TransGroup[entityDef].Value,
                                    enProc = entityDef,
                                    atkEn = entityAtk,
                                    atkID = atk.id,
                                    itemGivingOnHitID = ItemGivingOnHitID.MapIcon,
                                    pierce = atk.alwayPassthrough || atk.passthroughCount > 0,
                                });
                            }
                            
                            if(ProjectileGroup.HasComponent(entityAtk))
                            {
                                var proj = ProjectileGroup[entityAtk];
                                
                                if(proj.bounces > 0)
                                {
                                    proj.bouncing = true;
                                    proj.p2 = pos;
                                    ProjectileGroup[entityAtk] = proj;
                                }
                                
                                if(proj.changeDirOnImpact)
                                {
                                    proj.direction = math.normalize(math.rotate(quaternion.Euler(0f,
                                        random.NextFloat(-math.radians(proj.reflectAngle),
                                            math.radians(proj.reflectAngle)),
                                        0f), proj.direction * -1f));
                                
                                    ProjectileGroup[entityAtk] = proj;
                                }

                                if(atk.forceCleanDislocating && !atk.alwayPassthrough && atk.passthroughCount <= 0)
                                {
                                    atk.discard = true;
                                    atk.discardBreakable = true;
                                    AttackGroup[entityAtk] = atk;
                                
                                    proj.forceCleanDislocating = true;
                                    ProjectileGroup[entityAtk] = proj;
                                    return;
                                }
                            }
                        }
                    }
                }
                else if(aHasAttack && bHasBreakProp || bHasAttack && aHasBreakProp)
                {
                    Entity entityAtk, entityProp;
                    if(aHasAttack && bHasBreakProp)
                    {
                        entityAtk = collisionEventDummy.EntityA;
                        entityProp = collisionEventDummy.EntityB;
                    }
                    else
                    {
                        entityAtk = collisionEventDummy.EntityB;
                        entityProp = collisionEventDummy.EntityA;
                    }

                    var prop = BreakableGroup[entityProp];
                    
                    if(!prop.CanCastAttack)
                        return;
                    
                    var atk = AttackGroup[entityAtk];

                    
                    if(atk.delay > 0)
                    {
                        atk.delay = atk.delay - deltaTime;
                        AttackGroup[entityAtk] = atk;
                        return;
                    }
                    if(!atk.hitBreakables)
                    {
                        atk.hitBreakables = true;
                        AttackGroup[entityAtk] = atk;
                    }
                    
                    if(atk.noDamageNoHit && math.abs(atk.damage) < math.EPSILON)
                        return;
                    
                    if(atk.discardBreakable)
                        return;

                    var multi = AttackGroup[entityAtk].multihit;
                    var duration = AttackGroup[entityAtk].duration;
                    var time = (multi && duration > 0) ? duration : 0.25f;
                    
                    var timeStampOfEntityHit = -1d;
                    if (CastingSystem.hashmapEntityHit.TryGetFirstValue(entityAtk, out var ehit, out var it))
                    {
                        do
                        {
                            if (ehit.entity == entityProp)
                            {
                                timeStampOfEntityHit = math.max(ehit.timestamp, timeStampOfEntityHit);
                            }
                        } while (CastingSystem.hashmapEntityHit.TryGetNextValue(out ehit, ref it));
                    }
                    
                    bool notDidYet = currentTimestamp - timeStampOfEntityHit < time;
                    
                    if(atk.useAtkShared && hashMapCastingStamp.ContainsKey(entityProp) && hashMapCastingStamp[entityProp].lifetimeToNextCasting > 0 )
                    {
                        notDidYet = true;      
                    }

                    if(!notDidYet)
                    {
                        var newAtk = AttackGroup[entityAtk];
                        CastingSystem.hashmapEntityHit.Add(entityAtk, new EntityHit()
                        {
                            entity = entityProp,
                            timestamp = currentTimestamp
                        });
                        
                        if(newAtk.useAtkShared && !hashMapCastingStamp.ContainsKey(entityProp))
                        {
                            hashMapCastingStamp.Add(entityProp, new CastingStamp
                            {
                                lifetimeToNextCasting = newAtk.duration
                            });
                        }

                        var breakProp = BreakableGroup[entityProp];
                        
                        if(newAtk.isStartDeactive) return;
                        bool isCrit = random.NextDouble(0, 1) < newAtk.critChance;
                        if(newAtk.passthroughOnCrit & isCrit)
                        {
                            newAtk.alwayPassthrough = true;
                            AttackGroup[entityAtk]= newAtk;
                        }

                        if (breakProp.invulnerableTimer > 0) return;
                        if (newAtk.changeLogicPassthrough && !newAtk.alwayPassthrough && newAtk.passthroughCount == 0)
                        {
                            return;
                        }
                        if(newAtk.useDiscardAtk)
                        {
                            if(newAtk.enProc.Equals(entityProp)) return;
                            newAtk.useDiscardAtk = false;
                        }
                        breakProp.flashTime = 0.2f;

                        float damage = newAtk.useDamageRange ? random.NextFloat(newAtk.damageRange.x, newAtk.damageRange.y) : newAtk.damage;
                        
                        if (newAtk.isHit && newAtk.ratioDamagePassThrough != 0f && newAtk.numberPassThrough > 0)
                        {
                            for (int i = 0; i < newAtk.numberPassThrough; i++)
                            {
                                damage += damage* newAtk.ratioDamagePassThrough;
                            }
                        }
                        newAtk.numberPassThrough++;
                        breakProp.hp -= damage;
                        breakProp.forceOrigin = newAtk.forceOrigin;
                        
                        BreakableGroup[entityProp] = breakProp;

                        float3 directionDammage = new float3(math.NAN, math.NAN, math.NAN);
                        if(ProjectileGroup.HasComponent(entityAtk))
                        {
                            directionDammage = ProjectileGroup[entityAtk].direction;
                        }
                        
                        var addedProcEventHandler = false;
                        if(newAtk.hasProc)
                        {
                            if((newAtk.procData.statusEffectID == StatusEffectID.Applique && breakProp.canAffectEffect) || newAtk.procData.useProcHandler)
                            {
                                if(random.NextFloat(0f,1f) < newAtk.procData.chance)
                                {
                                    if (newAtk.procData.useProcHandler)
                                    {
                                        var hitPoint = jobSchedule ? collisionEvent.CalculateDetails(ref physicsWorld).AverageContactPointPosition : TransGroup[entityProp].Value;
                                        addedProcEventHandler = true;
                                        ProcPoints.Add(new ProcPoint
                                        {
                                            instanceID = newAtk.itemInstanceID,
                                            isCrit = false,
                                            entityPosition = TransGroup[entityProp].Value,
                                            position = hitPoint,
                                            enProc = entityProp,
                                            atkID = newAtk.id,
                                            cantDoMainProcEventHandler = newAtk.cantDoMainProcEventHandler,
                                            direction = directionDammage,
                                            atkEn = entityAtk,
                                            pierce = newAtk.alwayPassthrough || newAtk.passthroughCount > 1,
                                        });
                                    }
                                    else if (StatusEffectGroup.TryGetBuffer(entityProp, out var bufferStatus))
                                    {
                                        SetProcEffect(newAtk.procData, isEnemy: false, ref bufferStatus, newAtk.itemInstanceID);
                                    }

                                }
                            }
                        }
                        
                        if (!addedProcEventHandler && newAtk.forceProcEventHandler)
                        {
                            var hitPoint = jobSchedule ? collisionEvent.CalculateDetails(ref physicsWorld).AverageContactPointPosition : TransGroup[entityProp].Value;
                            ProcPoints.Add(new ProcPoint
                            {
                                instanceID = newAtk.itemInstanceID,
                                isCrit = false,
                                entityPosition = TransGroup[entityProp].Value,
                                position = hitPoint,
                                enProc = entityProp,
                                atkID = newAtk.id,
                                cantDoMainProcEventHandler = newAtk.cantDoMainProcEventHandler,
                                direction = directionDammage,
                                atkEn = entityAtk,
                                pierce = newAtk.alwayPassthrough || newAtk.passthroughCount > 1,
                            });
                        }

                        if (!newAtk.alwayPassthrough)
                        {
                            newAtk.passthroughCount--;
                            newAtk.isHit = true;
                            AttackGroup[entityAtk] = newAtk;
                        }
                        
                        var changeImpact = newAtk.changeImpactOnLastHit && newAtk.passthroughCount == 0 && !newAtk.alwayPassthrough;
                        if(newAtk.impactType != ImpactType.None)
                        {
                            var hitPoint = jobSchedule ? collisionEvent.CalculateDetails(ref physicsWorld).AverageContactPointPosition : TransGroup[entityProp].Value;
                            var pointArc = newAtk.forceOrigin;
                            pointArc.y = 1.2f;
                            if (changeImpact)
                            {
                                newAtk.impactType = newAtk.secondImpact;
                            }

                            ImpactPoints.Add(new ImpactPoint
                            {
                                impactType = newAtk.impactType,
                                location = hitPoint
                            });
                        }

                        if(ProjectileGroup.HasComponent(entityAtk))
                        {
                            var proj = ProjectileGroup[entityAtk];
                            
                            if(proj.changeDirOnImpact)
                            {
                                proj.direction = math.normalize(math.rotate(quaternion.Euler(0f,
                                    random.NextFloat(-math.radians(proj.reflectAngle),
                                        math.radians(proj.reflectAngle)),
                                    0f), proj.direction * -1f));
                            
                                ProjectileGroup[entityAtk] = proj;
                            }
                            
                            if(newAtk.forceCleanDislocating && !newAtk.alwayPassthrough && newAtk.passthroughCount <= 0)
                            {
                                newAtk.discard = true;
                                newAtk.discardBreakable = true;
                                AttackGroup[entityAtk] = newAtk;
                            
                                proj.forceCleanDislocating = true;
                                ProjectileGroup[entityAtk] = proj;
                                return;
                            }
                        }
                    }
                }
                else if (aHasBreakProp && bHasBreakProp)
                {
                    Entity aEntity = collisionEventDummy.EntityA;
                    Entity bEntity = collisionEventDummy.EntityB;
                    if (BreakableGroup[aEntity].isGround && !BreakableGroup[bEntity].isGround && BreakableGroup[bEntity].canSpawnDust)
                    {
                        BreakablePropSpawnDustEntity.Add(bEntity);
                    }
                    else if (!BreakableGroup[aEntity].isGround && BreakableGroup[bEntity].isGround && BreakableGroup[aEntity].canSpawnDust)
                    {
                        BreakablePropSpawnDustEntity.Add(aEntity);
                    }
                    if (BreakableGroup[aEntity].isBreakProp || BreakableGroup[bEntity].isBreakProp) return;
                   
                    if (BreakableGroup[aEntity].canDistortion)
                    {
                        BreakablePropDistortionEntity.Add(aEntity);
                    }
                    if (BreakableGroup[bEntity].canDistortion)
                    {
                        BreakablePropDistortionEntity.Add(bEntity);
                    }
                }
            }

            private static float HandleCritProc(ref AttackComponent atk, ref UnitMoveComponent uc, float realDmg,
                ref bool instantKill)
            {
                switch ((CritProc)atk.critProc)
                {
                    case CritProc.x2_Damage:
                        if (uc.isElite || uc.isBoss)
                        {
                            realDmg *= 2f;
                        }
                        else
                        {
                            instantKill = true;
                        }

                        break;
                }

                return realDmg;
            }

            private CollisionEventDummy ToCollisionEventDummy(CollisionEvent collisionEvent)
            {
                return new CollisionEventDummy(collisionEvent.EntityA, collisionEvent.EntityB,
                    collisionEvent.BodyIndexA,
                    collisionEvent.BodyIndexB, collisionEvent.ColliderKeyA, collisionEvent.ColliderKeyB);
            }
            
            private void ProcessProcData(ProcData procData, AttackComponent atk, float3 detail, bool isCrit,
                Entity atkEntity, Entity defEntity, float3 directionProjectiles, UnitMoveComponent uc,
                UnitStatComponent us, out bool addedProcEventHandler)
            {
                addedProcEventHandler = false;
                if (random.NextFloat(0f, 1f) < procData.chance)
                {
                    if (procData.useProcHandler)
                    {
                        addedProcEventHandler = true;
                        ProcPoints.Add(new ProcPoint
                        {
                            instanceID = atk.itemInstanceID,
                            isCrit = isCrit,
                            position = detail,
                            entityPosition = TransGroup[defEntity].Value,
                            enProc = defEntity,
                            atkID = atk.id,
                            cantDoMainProcEventHandler = atk.cantDoMainProcEventHandler,
                            direction = directionProjectiles,
                            atkEn = atkEntity,
                            pierce = atk.alwayPassthrough || atk.passthroughCount > 0
                        });
                    }

                    if (procData.statusEffectID != 0)
                    {
                        var applyStatusEffect = true;
                        var copyData = procData;
                        if (uc.isBoss)
                        {
                            if (copyData.statusEffectID == StatusEffectID.Fire)
                                copyData.duration *= .5f;
                            if (copyData.statusEffectID == StatusEffectID.Slow)
                                copyData.duration *= 0.33f;
                            if (copyData.statusEffectID == StatusEffectID.Stun)
                                copyData.duration *= .15f;
                        }
                        if (uc.isElite)
                        {
                            if (copyData.statusEffectID == StatusEffectID.Stun || 
                                copyData.statusEffectID == StatusEffectID.Slow ||
                                copyData.statusEffectID == StatusEffectID.Fire)
                                copyData.duration *= .5f;
                        }
                        if (uc.charging && uc.chargeSystem)
                        {
                            applyStatusEffect =
                                !(copyData.statusEffectID == StatusEffectID.Stun);
                        }
                
                        if (copyData.statusEffectID == StatusEffectID.Possessed)
                        {
                            var possessedValue = copyData.value * us.maxHealth / 100f;
                            if (uc.isElite || uc.isBoss)
                            {
                                possessedValue /= 10f;
                            }

                            copyData.value = possessedValue;
                        }
                        if (applyStatusEffect && StatusEffectGroup.TryGetBuffer(defEntity, out var bufferStatus))
                        {
                            SetProcEffect(copyData, isEnemy: true, ref bufferStatus, atk.itemInstanceID);
                        }
                    }
                }
            }
            
            private void SetProcEffect(ProcData procData, bool isEnemy, ref DynamicBuffer<StatusEffectComponent> bufferData, int instancedItemID)
            {
                inflictStatusEffectCount[0] = inflictStatusEffectCount[0] + 1;
                
                var index = -1;
                for (int i = 0; i < bufferData.Length; i++)
                {
                    if (bufferData[i].statusID == procData.statusEffectID)
                    {
                        index = i;
                        break;
                    }
                }

                if(index == -1)
                {
                    var statusEffect = new StatusEffectComponent
                    {
                        statusID = procData.statusEffectID,
                        duration = procData.duration,
                        value = procData.value,
                        isEnemy = isEnemy,
                        indicatorId = procData.indicatorParameter,
                        previousInstancedItemID = instancedItemID,
                        currentInstancedItemID = instancedItemID,
                    };
                    bufferData.Add(statusEffect);
                }
                else
                {
                    var statusEffect = bufferData[index];
                    statusEffect.duration = math.max(procData.duration, statusEffect.duration);
                    statusEffect.value = math.max(procData.value, statusEffect.value);
                    statusEffect.currentInstancedItemID = instancedItemID;
                    bufferData[index] = statusEffect;
                }
            }
        }
    }
}
