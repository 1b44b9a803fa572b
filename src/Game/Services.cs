// The game's service interfaces (resolved from CoreLifetimeScope) and the types reached through them.
using System.Collections.Generic;
using DG.Tweening;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Every interface here is registered in CoreLifetimeScope against a class of the same name
    /// without the leading I.
    /// </summary>
    public interface IHeroPositionProvider
    {
        float3 TargetPosition3 { get; }
        float3 GetTargetForward();
    }

    public interface IHeroSystemStat
    {
        /// <summary>
        /// IsHeroDead is also declared on IGameStateProvider, so a class implementing both
        /// interfaces can answer it through either.
        /// </summary>
        bool IsHeroDead { get; }
        float DamageReduction { get; }
    }

    public interface IGameStateProvider
    {
        bool IsGameEnded { get; }
        bool IsPausedGame { get; }
        bool IsEndOfLevelState { get; }
        bool IsHeroDead { get; }
        bool IsStageClearing { get; }
        GameConfig GameConfig { get; }
        float DamageNumberScale { get; }
        void AddDamage(float damage, int count);
        void IncreaseKillCount(int count);
        bool IsVfxHighQuality();
    }

    public interface ISpawnerManager
    {
        void ExecuteSummonCommand(AbilityCommand command);
        float GetEnemyHitDistance(EnemyID enemyID);
        /// <summary>
        /// Receives a batch of deaths as a NativeList, the same element type that
        /// ICharacterActor.AddExperienceBatch takes.
        /// </summary>
        void UpdateCounting(NativeList<EnemyDeathData> deaths);
    }

    public interface ICharacterActor
    {
        DebuffManager DebuffManager { get; }
        void ClampHeroMovementSpace(float3 position, float a, float b);
        void DenyHeroMovementSpace(float3 position, float radius);
        void SetInvulnerability(float duration, bool a, bool b);
        void IncreaseInventoryPoints();
        void AddMetaCurrency(int amount, bool a);
        void AddPermanentPowerUp(Powerup powerup);
        void RebuildStat();
        void AddExperience(float amount);
        void RestoreHealthpoint(float amount, bool a, bool b, HealthRestorationSource source, bool c);
        void AddGold(int amount, bool a);
        /// <summary>
        /// Native containers are structs holding a pointer, so these parameters pass handles to the
        /// caller's memory rather than copies of the data.
        /// </summary>
        void UpdateHitStatistic(int hitCount, NativeParallelHashSet<LifeStealData> lifeSteal);
        void UpdateStatusEffectInflictStatistic(int count);
        void UpdateDamageStatistics(NativeParallelHashMap<int, float> damageByWeapon);
        void UpdateDamageStatistics(float damage);
        void Shake(NativeArray<bool> shakeMask);
        /// <summary>
        /// Kill data arrives as three separate collections: two maps keyed by instance ID, plus a
        /// list of EnemyKilledData.
        /// </summary>
        void UpdateKillStatistic(NativeParallelHashMap<int, int> killCountByInstanceID, NativeList<EnemyKilledData> killTrack,
            NativeParallelHashMap<int, int> killCountWithStatus);
        void DispatchProcEffects(NativeList<ProcPoint> procPoints);
        void AddExperienceBatch(NativeList<EnemyDeathData> deaths);
    }

    public interface IImpactSpawner
    {
        void SpawnMuzzle(MuzzleID muzzleID, float3 position, quaternion rotation);
        /// <summary>
        /// Two overloads: one takes a whole batch of impacts and the other a single impact.
        /// </summary>
        void SpawnImpacts(NativeList<ImpactPoint> impacts);
        void SpawnImpacts(ImpactPoint impact);
        /// <summary>
        /// The multi-hash map can hold several EnemyKilledData entries under one key.
        /// </summary>
        void SpawnItemByKillWithStatusData(NativeParallelMultiHashMap<int, EnemyKilledData> killWithStatus);
    }

    public interface IStageController
    {
        bool IsReady { get; }
    }

    /// <summary>
    /// The far corner is xy + zw; for example, xy (-50, -50) with zw (100, 100) spans -50 to 50 on
    /// both X and Z.
    /// </summary>
    public interface ILevelLayoutProvider
    {
        // xy: the min corner on XZ, zw: the size.
        float4 GetLevelLayoutRect();
    }

    public interface ISoundPlayer
    {
        void PlaySFXSound(GameSoundID soundID);
        /// <summary>
        /// Sits beside the plain PlaySFXSound as a second way to play the same GameSoundID.
        /// </summary>
        void PlayThrottledSFXSound(GameSoundID soundID);
    }

    public interface ICharacterStatProvider
    {
        float MaxHealth { get; }
        bool CheckKillCountByStatus { get; }
        float GetCurseStatusSlowValue { get; }
        PoisonCloudData GetPoisonCloudData { get; }
        int NumberGoldOnKillMarkedEnemy { get; }
        int GoldGainOnKillMarkedEnemyAmount { get; }
        float IncreaseMeleePowerValue { get; }
    }

    public interface IDamageNumberProvider
    {
        void SpawnPowerUpText(float value, PowerUpStatID statID);
    }

    public interface IHeroMovementProvider
    {
        float MoveSpeed { get; }
    }

    public interface ICharacterControlModeProvider
    {
        bool IsTwinStickMode { get; }
    }

    public interface IDOTweenECSCleaner
    {
        void AddCleanDoTween(Tween tween);
    }

    /// <summary>
    /// ISharedLinkManager, IMarkedEnemyManager and IBreakablePlotter declare no members.
    /// </summary>
    public interface ISharedLinkManager
    {
    }

    public interface IMarkedEnemyManager
    {
    }

    public interface IBreakablePropManager
    {
        int GetNumberGold { get; }
        void SetPropDistortion(Entity entity);
        void SpawnDust(Entity entity);
        void ClearBreakProp(Entity entity);
        void SetupItemBombExplosion(Entity entity);
        void SpawnBombExplosionVFX(float3 position);
        void SetupItemBombPulsating(Entity entity);
        void AddForce(Entity entity);
        void ProcessQuestBreakBarrel(int count);
        void SpawnLootRay(Entity entity, float3 position, BreakableEntityType type);
        void SpawnBreakProp(Entity entity);
    }

    public interface IBreakableEntityProvider
    {
        BreakableEntityType GetRandomType();
        float GetAttractDistance(BreakableEntityType type);
        BreakableEntityTypeData GetBreakableEntityTypeData(BreakableEntityType type);
    }

    public interface IBreakablePlotter
    {
    }

    public interface IEntityPropProvider
    {
        void Initialize();
        /// <summary>
        /// BreakablePropManager calls Initialize before this lookup and treats Entity.Null as "no
        /// prefab".
        /// </summary>
        Entity GetConvertedEntityProp(EntityPropID propID);
        List<ConvertedStatusIndicator> GetConvertedStatusIndicators();
        void ClearManagedEntities();
    }

    public interface ITrapManager
    {
        void SpawnSpikesCasting(TrapID trapID, float3 position, quaternion rotation);
    }

    /// <summary>
    /// AddDebuff appends, so adding the same ID twice gives two entries. The list field is readonly
    /// only as a reference, so callers can still change its contents.
    /// </summary>
    public class DebuffManager
    {
        public readonly List<(DebuffID id, float duration)> debuffs = new List<(DebuffID id, float duration)>();

        public void AddDebuff(DebuffID debuffID, float duration)
        {
            debuffs.Add((debuffID, duration));
        }
    }

    public struct PoisonCloudData
    {
        public float slowValue;
    }

    public struct BreakableEntityTypeData
    {
        public quaternion rotation;
        public bool permanentRotation;
    }

    /// <summary>
    /// The path uses the enum's name: EnemyID.Boss_10001 loads "Prefabs/Enemies/Boss_10001".
    /// Resources.Load returns null when no asset has that path.
    /// </summary>
    public class AssetService
    {
        public GameObject GetEnemyPrefab(EnemyID id)
        {
            return Resources.Load<GameObject>("Prefabs/Enemies/" + id);
        }
    }
}
