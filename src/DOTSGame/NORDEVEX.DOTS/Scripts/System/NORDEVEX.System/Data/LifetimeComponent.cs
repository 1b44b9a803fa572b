/*
 * ECS component for a timed entity: remaining and total lifetime, an optional prop spawned at
 * death, commands for expiry and near-expiry, and clean-up, scale and color overrides.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct LifeTimeComponent : IComponentData
    {
        public float lifetime;
        public float totalLifetime;
        public bool birthAtDead;
        public EntityPropID birthPropID;
        /// <summary>
        /// Byte-backed enum whose first member, None, is what an unset field reads as.
        /// </summary>
        public AfterLifetimeCommandType commandType;
        public EnemyID enemyID;
        public AfterLifetimeCommandType commandNearLifeTimeExpire;
        public float startTime;
        public float scale;
        public bool keepAlive;
        public CleanType cleanType;
        public bool useDifferentClean;
        public bool forceClean;
        public bool changeColor;
        public float4 color;
    }
}
