/*
 * Plain value describing a prop to spawn at a position and rotation, flagged as breakable or as an
 * enemy projectile, with a damage value.
 */
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct SpawnPropInfo
    {
        public bool isBreakableEntity;
        public BreakableEntityType breakableEntityType;
        public EntityPropID propID;
        public float3 position;
        public quaternion rotation;

        public bool isEnemyProjectileEntity;
        public float damage;
    }
}
