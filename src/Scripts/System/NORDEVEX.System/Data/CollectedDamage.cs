/*
 * Plain value holding a damage amount and whether armor is ignored.
 */
namespace NORDEVEX
{
    public struct CollectedDamage
    {
        public float damage;
        public bool ignoreArmor;
    }
}
