// The game's flags and counters; AddDamage takes the (already summed and scaled) damage from the hero's health.
using Unity.Mathematics;

namespace NORDEVEX
{
    public class GameStateProvider : IGameStateProvider
    {
        private readonly HeroSystemStat _hero;

        public GameStateProvider(GameConfig gameConfig, HeroSystemStat hero)
        {
            GameConfig = gameConfig;
            _hero = hero;
        }

        public bool IsGameEnded { get; set; }
        public bool IsPausedGame => false;
        public bool IsEndOfLevelState { get; set; }
        public bool IsStageClearing { get; set; }
        /// <summary>
        /// Read live from the shared HeroSystemStat, so it turns true the moment AddDamage drops
        /// Health to 0.
        /// </summary>
        public bool IsHeroDead => _hero.IsHeroDead;
        public GameConfig GameConfig { get; }
        public float DamageNumberScale => 1f;
        public float DamageTaken { get; set; }
        public int KillCount { get; set; }

        /// <summary>
        /// The count argument plays no part. A dead or invulnerable hero takes nothing and
        /// DamageTaken stays as it was; otherwise Health is clamped at 0 while DamageTaken grows by
        /// the full amount, e.g. Health 30 and damage 50 give Health 0 but DamageTaken +50.
        /// </summary>
        public void AddDamage(float damage, int count)
        {
            if (_hero.IsHeroDead || _hero.IsInvulnerable)
            {
                return;
            }
            _hero.Health = math.max(0f, _hero.Health - damage);
            DamageTaken += damage;
        }

        public void IncreaseKillCount(int count)
        {
            KillCount += count;
        }

        public bool IsVfxHighQuality()
        {
            return true;
        }
    }
}
