// The hero's stats the systems read; MaxHealth is the hero stat's.
namespace NORDEVEX
{
    public class CharacterStatProvider : ICharacterStatProvider
    {
        private readonly HeroSystemStat _hero;

        public CharacterStatProvider(HeroSystemStat hero)
        {
            _hero = hero;
        }

        public float MaxHealth => _hero.MaxHealth;
        public bool CheckKillCountByStatus { get; set; }
        public float GetCurseStatusSlowValue { get; set; } = 0.5f;
        public PoisonCloudData GetPoisonCloudData { get; set; } = new PoisonCloudData { slowValue = 0.5f };
        public int NumberGoldOnKillMarkedEnemy { get; set; } = 3;
        public int GoldGainOnKillMarkedEnemyAmount { get; set; } = 5;
        public float IncreaseMeleePowerValue { get; set; } = 1f;
    }
}
