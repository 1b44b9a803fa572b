// The hero's move speed.
namespace NORDEVEX
{
    public class HeroMovementProvider : IHeroMovementProvider
    {
        public float MoveSpeed => 5f;
    }
}
