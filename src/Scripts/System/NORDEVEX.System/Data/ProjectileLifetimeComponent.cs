/*
 * ECS component holding the lifetime value at which a projectile's attack is discarded.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct ProjectileLifetimeComponent : IComponentData
    {
        public float discardAttackAtLifetime;
    }
}
