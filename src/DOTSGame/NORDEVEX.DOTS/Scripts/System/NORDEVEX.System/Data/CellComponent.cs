/*
 * Plain value bundling an entity with its position, avoidance and hit distances, knockback and
 * pushing forces, and its stationary or charging state with a charge direction.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct CellData
    {
        public Entity entity;
        public float3 position;
        public float avoidanceDistance;
        public float hitDistance;
        public float knockbackForce;
        public bool stationary;
        public bool charging;
        public float pushingForce;
        public float3 chargeDir;
    }
}
