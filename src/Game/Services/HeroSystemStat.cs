// The hero's health, damage reduction and invulnerability (health is taken by GameStateProvider.AddDamage).
using UnityEngine;

namespace NORDEVEX
{
    public class HeroSystemStat : IHeroSystemStat
    {
        public float Health { get; set; } = 100f;
        public float MaxHealth => 100f;
        public float DamageReduction { get; set; }
        public float InvulnerableUntil { get; set; }

        public bool IsHeroDead => Health <= 0f;
        public bool IsInvulnerable => Time.time < InvulnerableUntil;
    }
}
