// The hero's stats the systems read; MaxHealth is the hero stat's.
namespace NORDEVEX
{
    /// <summary>
    /// Only MaxHealth comes from the hero stat; all the other properties return fixed constants.
    /// </summary>
    public class CharacterStatProvider : ICharacterStatProvider
    {
        private readonly HeroSystemStat _hero;

        public CharacterStatProvider(HeroSystemStat hero)
        {
            _hero = hero;
        }

        /// <summary>
        /// Read through on every access, so a change to the hero's max health shows up at once.
        /// </summary>
        public float MaxHealth => _hero.MaxHealth;
        public bool CheckKillCountByStatus => false;
        /// <summary>
        /// The curse slow and the poison cloud slow are both fixed at 0.5.
        /// </summary>
        public float GetCurseStatusSlowValue => 0.5f;
        public PoisonCloudData GetPoisonCloudData => new PoisonCloudData { slowValue = 0.5f };
        public int NumberGoldOnKillMarkedEnemy => 3;
        public int GoldGainOnKillMarkedEnemyAmount => 5;
        public float IncreaseMeleePowerValue => 1f;
    }
}
