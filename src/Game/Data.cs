// The game's data structs, blob roots and tag components.
using System;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// One layout serves every command kind, told apart by commandType; the other fields are a
    /// shared payload.
    /// </summary>
    public struct AbilityCommand
    {
        public enum AbilityCommandID
        {
            /// <summary>
            /// Zero is None, so a default or zero-initialised AbilityCommand carries no command.
            /// </summary>
            None = 0,
            /// <summary>
            /// Members after None number 1, 2, 3 and so on in order. The alias members below reuse
            /// those values.
            /// </summary>
            AgentTeleport, ApplyHitboxRange, ApplyMovement,
            CountCycle, DisappearBeforePerform, FacingHero, indicatorCommand, indicatorCommandEnemy, MovePattern,
            NestSpawn, PlaySoundFx, ResetEnemyHitDistance, ResetFrame,
            ResetLinearSpeed, ResetRotationDamping, RestoreMovement, SelfRevive, SetEnemyHitDistance, SetHasLoot,
            SetHeroInputState, SetLinearSpeed, SetRotationDamping, ShrinkFrame, SpawnMuzzleEffect, SpawnProjectile,
            SpawnProp, SyncProjectilePositionWithHost, UpdateBoard,
            // one payload, sent under the producer's name and handled under the consumer's
            OneshotSoundFX = PlaySoundFx, PlaySoundfx = PlaySoundFx, Muzzle = SpawnMuzzleEffect, SpawnUnit = NestSpawn,
            /// <summary>
            /// UpdateSpeed, StopMovement and SetLinearSpeed are the same value at run time. A
            /// switch can hold a case for only one of them, and ToString may give any of the three
            /// names.
            /// </summary>
            UpdateSpeed = SetLinearSpeed, StopMovement = SetLinearSpeed, ApplyRotationSpeed = SetRotationDamping,
            ApplyExtentDashAttackRadius = SetEnemyHitDistance
        }

        public AbilityCommandID commandType;
        public Entity entity;
        public Entity additionalEntity;
        public int entityID;
        public int soundfxID;
        public int amount;
        public float3 position;
        public quaternion rotation;
        public float4 value;
        public float duration;
        public bool isRotationLock;
        public bool hasIndicator;
    }

    /// <summary>
    /// Serializable so the struct can be edited inside AbilityEntityItem entries of a manifest
    /// asset.
    /// </summary>
    [Serializable]
    public struct AbilitySpawnInfo
    {
        public AbilitySpawnMode spawnMode;
        public ProjectileAbilitySpawnMode projectileSpawnMode;
        public bool hasIndicator;
        public bool hasMuzzle;
        public bool inheritDirection;
        public bool followUnitForwardDirection;
        public bool randomizeGameTimeFirstFrame;
        public int2 amountInArc;
        public float arc;
        public float3 spawnOffset;
        public float scaleForwardDistance;
        public float jitterRadius;
        public float meleeAttackRange;
        public float projectileDelay;
        public float projectileDamage;
        public MuzzleID muzzleID;
        public EnemyID unitID;
        public int2 unitAmount;
    }

    /// <summary>
    /// Holds animation states in a BlobArray, so this struct is meant to live inside a blob asset
    /// and be read through a reference.
    /// </summary>
    public struct AnimationDataDesc
    {
        public AnimStateID initialState;
        public BlobArray<AnimationStateInfo> states;

        /// <summary>
        /// Does a linear scan and returns the first state with that ID, or -1 if none matches.
        /// Callers must check for -1 before indexing states. For states with IDs [Idle, Run] and
        /// stateID Run, the result is 1.
        /// </summary>
        public int GetStateIndex(AnimStateID stateID)
        {
            for (int i = 0; i < states.Length; i++)
            {
                if (states[i].stateID == stateID)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Serializable so EnemyAnimationData's list can store these in the enemy manifest.
    /// </summary>
    [Serializable]
    public struct AnimationStateInfo
    {
        public AnimStateID stateID;
        public AnimStateID nextStateID;
        public int frameStart;
        public int frameEnd;
        public float playbackSpeed;
        public AnimStateBehaviourID enterStateBehaviour;
        public AnimStateBehaviourID additionalEnterStateBehaviour;
        public GameSoundID stateTriggerSoundID;
    }

    public struct AnimationTrackInfo
    {
    }

    [Serializable]
    public struct ProcData
    {
        public StatusEffectID statusEffectID;
        public float duration;
        public float value;
        public float chance;
        public bool useProcHandler;
        public byte indicatorParameter;
    }

    public struct ProcPoint
    {
        public int instanceID;
        public bool isCrit;
        public float3 position;
        public float3 entityPosition;
        public float3 direction;
        public Entity enProc;
        public Entity atkEn;
        public int atkID;
        public bool cantDoMainProcEventHandler;
        public bool pierce;
        public ItemGivingOnHitID itemGivingOnHitID;
    }

    public struct ImpactPoint
    {
        public ImpactType impactType;
        public float3 location;
    }

    public struct EnemyKilledData
    {
        public int instancedID;
        public bool isElite;
        public float3 position;
        public bool killTrack;
    }

    /// <summary>
    /// Equality looks only at itemInstanceID, so in the NativeParallelHashSet passed to
    /// UpdateHitStatistic, entries for the same item count as equal.
    /// </summary>
    public struct LifeStealData : IEquatable<LifeStealData>
    {
        public int itemInstanceID;

        public LifeStealData(int itemInstanceID)
        {
            this.itemInstanceID = itemInstanceID;
        }

        public bool Equals(LifeStealData other) => itemInstanceID == other.itemInstanceID;
    }

    public struct EnemyDeathData
    {
        public EnemyID enemyID;
        public float3 location;
        public int exp;
        public bool isElite;
    }

    public struct ConvertedStatusIndicator
    {
        public StatusEffectID statusID;
        public Entity entityPrefab;
        public Entity entityPrefabLowQuality;
        public Entity additionalEntityPrefab;
    }

    /// <summary>
    /// Like Target, but it also carries an EntityPriority.
    /// </summary>
    public struct CachedTarget
    {
        public float3 position;
        public Entity entity;
        public EntityPriority priority;
    }

    public struct Target
    {
        public float3 position;
        public Entity entity;

        public Target(float3 position, Entity entity)
        {
            this.position = position;
            this.entity = entity;
        }
    }

    public struct Powerup
    {
        public PowerUpStatID powerupStatID;
        public float value;
    }

    /// <summary>
    /// LightingChainComponent and RescueQuestTag carry no data; only their presence on an entity
    /// matters.
    /// </summary>
    public struct LightingChainComponent : IComponentData
    {
    }

    public struct RescueQuestTag : IComponentData
    {
    }
}
