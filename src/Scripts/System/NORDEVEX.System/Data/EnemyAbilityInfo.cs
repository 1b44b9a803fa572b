/*
 * Plain value pairing a keep-distance behaviour with its distance.
 */
namespace NORDEVEX
{
    public struct EnemyAbilityInfo
    {
        public KeepDistanceBehavior keepDistanceBehavior;
        public float keepDistance;
    }
}
