// The hero's move speed; set by the host's hero.
namespace NORDEVEX
{
    public class HeroMovementProvider : IHeroMovementProvider
    {
        public float MoveSpeed { get; set; } = 5f;
    }
}
