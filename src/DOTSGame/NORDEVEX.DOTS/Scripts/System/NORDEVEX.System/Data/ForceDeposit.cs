/*
 * Plain value recording a force of a given size and direction for an entity, with a deposit flag.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct ForceDeposit
    {
        public Entity entity;
        public bool isDeposit;
        public float force;
        public float3 direction;
    }
}
