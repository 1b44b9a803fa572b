/*
 * Plain value for extra items of an attractor type: a selector, item number and amount, position,
 * rotation, knockback direction and force modifier.
 */
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct ExtraItem
    {
        public AttractorType attractorType;
        public EntitySelector entitySelector;
        public int numberItem;
        public float amount;
        public float3 trans;
        public quaternion rots;
        public float3 knockBackDirection;

        public float forceMod;
    }
}
