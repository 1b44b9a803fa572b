/*
 * Turns an authored enemy projectile into an EnemyProjectileComponent on the converted entity. The
 * Inspector fields hold flight, damage, homing, Bezier-path, radius and spawn settings, and
 * RegisterBinding binds each one to the component field of the same name. Convert copies them over
 * as authored. The one reference field, hostEntity, takes a second path: DeclareReferencedPrefabs
 * first passes that GameObject to the conversion system's list of referenced prefabs, and Convert
 * then replaces it with its primary entity through GetPrimaryEntity. Vector fields are bound
 * element by element with path strings such as "direction.x".
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    using Unity.Mathematics;
    using NORDEVEX;
    using Unity.Physics;
    using UnityEngine.Scripting;

    /// <summary>
    /// Implements IDeclareReferencedPrefabs as well as conversion because hostEntity is a
    /// GameObject reference, which the runtime component holds only as an Entity.
    /// </summary>
    [DisallowMultipleComponent]
    public class EnemyProjectileComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.id))]
        public int id;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.discard))]
        public bool discard;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.delay))]
        public float delay;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.destroy))]
        public bool destroy;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.oneShot))]
        public bool oneShot;
        /// <summary>
        /// These vector elements are bound by string paths rather than nameof. If direction is
        /// renamed in the component, these strings go stale without any compile error.
        /// </summary>
        [RegisterBinding(typeof(EnemyProjectileComponent), "direction.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "direction.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "direction.z", true)]
        public float3 direction;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.speed))]
        public float speed;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.radius))]
        public float radius;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.damage))]
        public float damage;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.destroyOnHit))]
        public bool destroyOnHit;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.notCleanByDist))]
        public bool notCleanByDist;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.checkHeight))]
        public bool checkHeight;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.birthPropID))]
        public EntityPropID birthPropID;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.birthPropIDWhenHitGround))]
        public EntityPropID birthPropIDWhenHitGround;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.birthPropDamage))]
        public float birthPropDamage;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.debuffID))]
        public DebuffID debuffID;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.homing))]
        public bool homing;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.delayHoming))]
        public float delayHoming;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.homingInitialized))]
        public bool homingInitialized;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.homingDistance))]
        public float homingDistance;
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingSourcePosition.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingSourcePosition.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingSourcePosition.z", true)]
        public float3 homingSourcePosition;
        /// <summary>
        /// homingStrength is a float2, so only the x and y elements get bindings.
        /// </summary>
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingStrength.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingStrength.y", true)]
        public float2 homingStrength;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.isPredictHeroMove))]
        public bool isPredictHeroMove;
        /// <summary>
        /// float4 fields such as homingParameter take four bindings, x through w, each with its own
        /// unchecked path string.
        /// </summary>
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingParameter.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingParameter.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingParameter.z", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "homingParameter.w", true)]
        public float4 homingParameter;
        /// <summary>
        /// Convert copies bezier and the path fields t, startPosition, p2, p3 and targetPosition
        /// independently. None of them is derived from another here.
        /// </summary>
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.bezier))]
        public bool bezier;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.t))]
        public float t;
        [RegisterBinding(typeof(EnemyProjectileComponent), "startPosition.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "startPosition.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "startPosition.z", true)]
        public float3 startPosition;
        [RegisterBinding(typeof(EnemyProjectileComponent), "p2.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "p2.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "p2.z", true)]
        public float3 p2;
        [RegisterBinding(typeof(EnemyProjectileComponent), "p3.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "p3.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "p3.z", true)]
        public float3 p3;
        [RegisterBinding(typeof(EnemyProjectileComponent), "targetPosition.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "targetPosition.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "targetPosition.z", true)]
        public float3 targetPosition;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.damageShape))]
        public DamageShape damageShape;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.controlRotate))]
        public bool controlRotate;
        /// <summary>
        /// The nameof check passes at compile time only if EnemyProjectileComponent has a member
        /// with this exact casing.
        /// </summary>
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.RadiusOverTime))]
        public bool RadiusOverTime;
        [RegisterBinding(typeof(EnemyProjectileComponent), "radiusParameter.x", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "radiusParameter.y", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "radiusParameter.z", true)]
        [RegisterBinding(typeof(EnemyProjectileComponent), "radiusParameter.w", true)]
        public float4 radiusParameter;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.clampProjectileInBound))]
        public bool clampProjectileInBound;
        [RegisterBinding(typeof(EnemyProjectileComponent), nameof(EnemyProjectileComponent.isSyncWithHost))]
        public bool isSyncWithHost;
        /// <summary>
        /// hostEntity has no RegisterBinding because the component stores an Entity rather than a
        /// GameObject. Convert resolves it, and DeclareReferencedPrefabs also lists it.
        /// </summary>
        public GameObject hostEntity;


        /// <summary>
        /// The conversion system runs this after its reference-discovery step, which includes
        /// DeclareReferencedPrefabs. All value fields, including homingInitialized and t, are
        /// copied unchanged, so the entity starts with whatever the Inspector held.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            // hostEntity is the only field not copied directly. GetPrimaryEntity turns it from a
            // GameObject into the entity the conversion system made for that object.
            var component = new EnemyProjectileComponent
            {
                id = this.id,
                discard = this.discard,
                delay = this.delay,
                destroy = this.destroy,
                oneShot = this.oneShot,
                direction = this.direction,
                speed = this.speed,
                radius = this.radius,
                damage = this.damage,
                destroyOnHit = this.destroyOnHit,
                notCleanByDist = this.notCleanByDist,
                checkHeight = this.checkHeight,
                birthPropID = this.birthPropID,
                birthPropIDWhenHitGround = this.birthPropIDWhenHitGround,
                birthPropDamage = this.birthPropDamage,
                debuffID = this.debuffID,
                homing = this.homing,
                delayHoming = this.delayHoming,
                homingInitialized = this.homingInitialized,
                homingDistance = this.homingDistance,
                homingSourcePosition = this.homingSourcePosition,
                homingStrength = this.homingStrength,
                isPredictHeroMove = this.isPredictHeroMove,
                homingParameter = this.homingParameter,
                bezier = this.bezier,
                t = this.t,
                startPosition = this.startPosition,
                p2 = this.p2,
                p3 = this.p3,
                targetPosition = this.targetPosition,
                damageShape = this.damageShape,
                controlRotate = this.controlRotate,
                RadiusOverTime = this.RadiusOverTime,
                radiusParameter = this.radiusParameter,
                clampProjectileInBound = this.clampProjectileInBound,
                isSyncWithHost = this.isSyncWithHost,
                hostEntity = conversionSystem.GetPrimaryEntity(hostEntity),
            };
            dstManager.AddComponentData(entity, component);
        }
        /// <summary>
        /// Adds hostEntity to the list the conversion system gathers before Convert runs. This lets
        /// that GameObject take part in conversion, so GetPrimaryEntity can find an entity for it.
        /// </summary>
        public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
        {
            // Delegates to a helper from the Entities package's Hybrid.Internal namespace instead
            // of calling referencedPrefabs.Add directly.
            Unity.Entities.Hybrid.Internal.GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, hostEntity);
        }
    }
}
