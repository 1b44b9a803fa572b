// The hero's actor: experience, currencies, power-ups, healing, invulnerability, movement space, statistics and the
// proc points kept for the hero's item handlers.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Keeps the run's totals in plain fields and managed collections. The Update, Dispatch and
    /// batch methods copy the native containers the systems fill into these collections, so the
    /// copies stay valid after the native containers are disposed.
    /// </summary>
    public class CharacterActor : ICharacterActor
    {
        /// <summary>
        /// Shared hero stat: healing and invulnerability are written through this reference, so
        /// anything else holding the same HeroSystemStat sees the change at once.
        /// </summary>
        private readonly HeroSystemStat _hero;

        public CharacterActor(HeroSystemStat hero)
        {
            _hero = hero;
        }

        public DebuffManager DebuffManager { get; } = new DebuffManager();
        public float Experience { get; set; }
        public int Gold { get; set; }
        public int MetaCurrency { get; set; }
        public int InventoryPoints { get; set; }
        public List<Powerup> PermanentPowerUps { get; } = new List<Powerup>();
        public bool MovementSpaceDenied { get; set; }
        public float2 MovementSpaceValues { get; set; }
        public int HitCount { get; set; }
        public Dictionary<int, int> LifeStealHits { get; } = new Dictionary<int, int>();
        public int StatusEffectInflictCount { get; set; }
        public float TotalDamage { get; set; }
        public Dictionary<int, float> DamageByWeapon { get; } = new Dictionary<int, float>();
        public Dictionary<int, int> KillCountByInstanceID { get; } = new Dictionary<int, int>();
        public List<EnemyKilledData> KillTrack { get; } = new List<EnemyKilledData>();
        public Dictionary<int, int> KillCountWithStatus { get; } = new Dictionary<int, int>();
        public List<ProcPoint> ProcPoints { get; } = new List<ProcPoint>();

        /// <summary>
        /// position is ignored. Only the last call counts: it overwrites both values and clears the
        /// flag that DenyHeroMovementSpace sets.
        /// </summary>
        public void ClampHeroMovementSpace(float3 position, float a, float b)
        {
            MovementSpaceDenied = false;
            MovementSpaceValues = new float2(a, b);
        }

        /// <summary>
        /// Stores (radius, 0) and sets the flag, so MovementSpaceDenied tells which of the two
        /// meanings MovementSpaceValues holds.
        /// </summary>
        public void DenyHeroMovementSpace(float3 position, float radius)
        {
            MovementSpaceDenied = true;
            MovementSpaceValues = new float2(radius, 0f);
        }

        public void SetInvulnerability(float duration, bool a, bool b)
        {
            // Keeps the later end time, so a short call never cuts a longer invulnerability short.
            // For example, if it runs until 13 and Time.time is 10, a 1 s call gives max(13, 11) =
            // 13.
            _hero.InvulnerableUntil = math.max(_hero.InvulnerableUntil, Time.time + duration);
        }

        public void IncreaseInventoryPoints()
        {
            InventoryPoints++;
        }

        public void AddMetaCurrency(int amount, bool a)
        {
            MetaCurrency += amount;
        }

        public void AddPermanentPowerUp(Powerup powerup)
        {
            PermanentPowerUps.Add(powerup);
        }

        public void RebuildStat()
        {
        }

        public void AddExperience(float amount)
        {
            Experience += amount;
        }

        public void RestoreHealthpoint(float amount, bool a, bool b, HealthRestorationSource source, bool c)
        {
            // Clamped to MaxHealth: at 90 of 100, healing 25 gives 100.
            _hero.Health = math.min(_hero.Health + amount, _hero.MaxHealth);
        }

        public void AddGold(int amount, bool a)
        {
            Gold += amount;
        }

        public void UpdateHitStatistic(int hitCount, NativeParallelHashSet<LifeStealData> lifeSteal)
        {
            HitCount += hitCount;
            foreach (var data in lifeSteal)
            {
                // TryGetValue leaves hits at 0 for a new item, so its first hit stores 1. Each
                // element of the set adds exactly one, whatever hitCount is.
                LifeStealHits.TryGetValue(data.itemInstanceID, out var hits);
                LifeStealHits[data.itemInstanceID] = hits + 1;
            }
        }

        public void UpdateStatusEffectInflictStatistic(int count)
        {
            StatusEffectInflictCount += count;
        }

        public void UpdateDamageStatistics(NativeParallelHashMap<int, float> damageByWeapon)
        {
            foreach (var pair in damageByWeapon)
            {
                // Adds to the weapon's running total (0 when absent). TotalDamage also grows by
                // each entry, so passing the same damage to the float overload as well would count
                // it twice.
                DamageByWeapon.TryGetValue(pair.Key, out var damage);
                DamageByWeapon[pair.Key] = damage + pair.Value;
                TotalDamage += pair.Value;
            }
        }

        public void UpdateDamageStatistics(float damage)
        {
            TotalDamage += damage;
        }

        public void Shake(NativeArray<bool> shakeMask)
        {
        }

        public void UpdateKillStatistic(NativeParallelHashMap<int, int> killCountByInstanceID, NativeList<EnemyKilledData> killTrack,
            NativeParallelHashMap<int, int> killCountWithStatus)
        {
            // Counts are summed per key, not replaced, so repeated calls accumulate: 2 kills and
            // then 3 more for the same key store 5.
            Add(KillCountByInstanceID, killCountByInstanceID);
            Add(KillCountWithStatus, killCountWithStatus);
            // killTrack is appended in its own order. Nothing here removes entries from KillTrack
            // or ProcPoints, so they keep growing for as long as the actor lives.
            foreach (var killed in killTrack)
            {
                KillTrack.Add(killed);
            }
        }

        public void DispatchProcEffects(NativeList<ProcPoint> procPoints)
        {
            // Proc points are only queued into ProcPoints; nothing here acts on them.
            foreach (var point in procPoints)
            {
                ProcPoints.Add(point);
            }
        }

        public void AddExperienceBatch(NativeList<EnemyDeathData> deaths)
        {
            foreach (var death in deaths)
            {
                // Sums exp over all deaths; an empty list adds nothing.
                Experience += death.exp;
            }
        }

        /// <summary>
        /// Merge helper shared by both kill counters: TryGetValue starts a missing key at 0, so new
        /// keys take the incoming count.
        /// </summary>
        private static void Add(Dictionary<int, int> into, NativeParallelHashMap<int, int> counts)
        {
            foreach (var pair in counts)
            {
                into.TryGetValue(pair.Key, out var count);
                into[pair.Key] = count + pair.Value;
            }
        }
    }
}
