/*
 * Plain value for one damage number: an unsigned amount, a world location, a 2D direction and a
 * crit flag.
 */
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct DamageNumberData
    {
        public uint   damage;
        public float3 location;
        public float2 direction;
        public bool   crit;
    }
}
