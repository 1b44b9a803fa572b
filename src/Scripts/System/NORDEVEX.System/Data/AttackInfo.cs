/*
 * Plain value pairing a frame number and an entity with a by-value copy of an enemy projectile
 * component.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct AttackInfo
    {
        public int frame;
        public Entity entity;
        public EnemyProjectileComponent enemyProjectileComponent;
    }
}
