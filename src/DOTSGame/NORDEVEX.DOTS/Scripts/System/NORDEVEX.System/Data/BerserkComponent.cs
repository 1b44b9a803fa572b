/*
 * Plain value pair of per-second increase rates, one for damage and one for speed.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    struct BerserkBonus
    {
        public float damageIncreasePerSec;
        public float speedIncreasePerSec;
    }
}
