/*
 * ECS component for an enemy projectile, grouped by its inline comments. It holds id, discard,
 * delay, destroy and one-shot flags with a direction, then speed, radius and damage, and movement
 * overrides. It also covers props spawned at birth or on ground hit with a debuff, homing setup,
 * cubic Bezier control points, damage shape, rotation control, radius growth, bounds clamping and
 * syncing to a host entity.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// This struct is also embedded by value in AttackInfo, so those copies do not follow later
    /// changes to an entity's live component.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct EnemyProjectileComponent : IComponentData
    {
        public int    id;
        public bool   discard;
        public float  delay;
        public bool   destroy;
        public bool   oneShot;
        public float3 direction;

        /// <summary>
        /// Projectile stat
        /// </summary>
        public float speed;
        public float radius;
        public float damage;

        //Movement override
        public bool destroyOnHit;
        public bool notCleanByDist;
        public bool checkHeight;

        //Projectile extension
        public EntityPropID birthPropID;
        public EntityPropID birthPropIDWhenHitGround;
        public float        birthPropDamage;
        public DebuffID     debuffID;
        
        
        /// <summary>
        /// Homing Extension
        /// </summary>

        public bool   homing;
        public float  delayHoming;
        public bool   homingInitialized;
        public float  homingDistance;
        public float3 homingSourcePosition;
        public float2 homingStrength;

        public bool   isPredictHeroMove;
        public float4 homingParameter;

        /// <summary>
        /// Bezier Curve
        /// </summary>

        public bool   bezier;
        /// <summary>
        /// Position along the cubic Bezier whose four control points are startPosition, p2, p3 and
        /// targetPosition below.
        /// </summary>
        public float  t;
        public float3 startPosition;
        public float3 p2;
        public float3 p3;
        public float3 targetPosition;

        public DamageShape damageShape;

        public bool controlRotate;

        public bool RadiusOverTime;
        public float4 radiusParameter;

        public bool clampProjectileInBound;

        /// <summary>
        /// Sync with Host
        /// </summary>
        public bool   isSyncWithHost;
        /// <summary>
        /// Defaults to Entity.Null when left unset.
        /// </summary>
        public Entity hostEntity;
    }
}
