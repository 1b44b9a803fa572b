/*
 * Converts a projectile setup on a GameObject into a ProjectileComponent on its entity. Most
 * Inspector fields are value types copied straight across: orbit and impact type, speed, locks,
 * bounce and cleanup settings, curve points, easing and homing. Each of these is tied to its
 * component field by a binding attribute. The one object reference, targetEntity, takes a separate
 * path: it is declared as a referenced prefab and replaced by an entity during Convert.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class ProjectileComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        [RegisterBinding(typeof(ProjectileComponent), "projectileOrbitType")]
        public ProjectileOrbitType projectileOrbitType;
        [RegisterBinding(typeof(ProjectileComponent), "impactType")]
        public ImpactType impactType;
        [RegisterBinding(typeof(ProjectileComponent), "direction.x", true)]
        [RegisterBinding(typeof(ProjectileComponent), "direction.y", true)]
        [RegisterBinding(typeof(ProjectileComponent), "direction.z", true)]
        public float3 direction;
        [RegisterBinding(typeof(ProjectileComponent), "speed")]
        public float speed;
        [RegisterBinding(typeof(ProjectileComponent), "speedIncreaseOverTime")]
        public float speedIncreaseOverTime;
        [RegisterBinding(typeof(ProjectileComponent), "lockMovement")]
        public bool lockMovement;
        [RegisterBinding(typeof(ProjectileComponent), "lockAtGroundLevel")]
        public bool lockAtGroundLevel;
        [RegisterBinding(typeof(ProjectileComponent), "lockAtGroundLevelHandle")]
        public bool lockAtGroundLevelHandle;
        [RegisterBinding(typeof(ProjectileComponent), "changeDirOnImpact")]
        public bool changeDirOnImpact;
        [RegisterBinding(typeof(ProjectileComponent), "reflectAngle")]
        public float reflectAngle;
        /// <summary>
        /// bounces is an int and is copied as is. Convert does not clamp it, so a negative count
        /// reaches the component unchanged.
        /// </summary>
        [RegisterBinding(typeof(ProjectileComponent), "bounces")]
        public int bounces;
        [RegisterBinding(typeof(ProjectileComponent), "bouncing")]
        public bool bouncing;
        [RegisterBinding(typeof(ProjectileComponent), "bounceDamageReduction")]
        public float bounceDamageReduction;
        [RegisterBinding(typeof(ProjectileComponent), "destroyManual")]
        public bool destroyManual;
        [RegisterBinding(typeof(ProjectileComponent), "changeCleanDistance")]
        public bool changeCleanDistance;
        [RegisterBinding(typeof(ProjectileComponent), "cleanDistance")]
        public float cleanDistance;
        [RegisterBinding(typeof(ProjectileComponent), "cleanMode")]
        public ProjectileCleanMode cleanMode;
        [RegisterBinding(typeof(ProjectileComponent), "particleKeepTrail")]
        public ProjectileParticleKeepTrail particleKeepTrail;
        [RegisterBinding(typeof(ProjectileComponent), "t")]
        public float t;
        /// <summary>
        /// startPosition, p2, p3 and targetPosition are four separate float3 points, each bound
        /// axis by axis. Convert copies them unchanged, in whatever space the Inspector values were
        /// entered.
        /// </summary>
        [RegisterBinding(typeof(ProjectileComponent), "startPosition.x", true)]
        [RegisterBinding(typeof(ProjectileComponent), "startPosition.y", true)]
        [RegisterBinding(typeof(ProjectileComponent), "startPosition.z", true)]
        public float3 startPosition;
        [RegisterBinding(typeof(ProjectileComponent), "p2.x", true)]
        [RegisterBinding(typeof(ProjectileComponent), "p2.y", true)]
        [RegisterBinding(typeof(ProjectileComponent), "p2.z", true)]
        public float3 p2;
        [RegisterBinding(typeof(ProjectileComponent), "p3.x", true)]
        [RegisterBinding(typeof(ProjectileComponent), "p3.y", true)]
        [RegisterBinding(typeof(ProjectileComponent), "p3.z", true)]
        public float3 p3;
        [RegisterBinding(typeof(ProjectileComponent), "targetPosition.x", true)]
        [RegisterBinding(typeof(ProjectileComponent), "targetPosition.y", true)]
        [RegisterBinding(typeof(ProjectileComponent), "targetPosition.z", true)]
        public float3 targetPosition;
        /// <summary>
        /// This quaternion is bound under a single name rather than per component. It has no
        /// initializer, so unless it is set in the Inspector it converts as all zeros, not the
        /// identity rotation.
        /// </summary>
        [RegisterBinding(typeof(ProjectileComponent), "offsetRotate")]
        public quaternion offsetRotate;
        [RegisterBinding(typeof(ProjectileComponent), "orientAlongCurve")]
        public bool orientAlongCurve;
        [RegisterBinding(typeof(ProjectileComponent), "forceCleanDislocating")]
        public bool forceCleanDislocating;
        [RegisterBinding(typeof(ProjectileComponent), "maxDistance")]
        public float maxDistance;
        [RegisterBinding(typeof(ProjectileComponent), "tweenTime")]
        public float tweenTime;
        [RegisterBinding(typeof(ProjectileComponent), "appearEase")]
        public InterporlationEases appearEase;
        [RegisterBinding(typeof(ProjectileComponent), "vibrate")]
        public bool vibrate;
        [RegisterBinding(typeof(ProjectileComponent), "homing")]
        public bool homing;
        /// <summary>
        /// delayHoming and speedHomingRotate are copied whether or not homing is set.
        /// </summary>
        [RegisterBinding(typeof(ProjectileComponent), "delayHoming")]
        public float delayHoming;
        /// <summary>
        /// Unlike every other authoring field here, targetEntity carries no binding attribute. It
        /// holds a GameObject and becomes an Entity only through the conversion system in Convert.
        /// </summary>
        public GameObject targetEntity;
        [RegisterBinding(typeof(ProjectileComponent), "speedHomingRotate")]
        public float speedHomingRotate;
        [RegisterBinding(typeof(ProjectileComponent), "previousHomingDirection.x", true)]
        [RegisterBinding(typeof(ProjectileComponent), "previousHomingDirection.y", true)]
        [RegisterBinding(typeof(ProjectileComponent), "previousHomingDirection.z", true)]
        public float3 previousHomingDirection;

        /// <summary>
        /// Every field is copied into a new struct. A new ProjectileComponent field needs both an
        /// authoring field with its binding and an assignment here, or it stays at its default.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, global::GameObjectConversionSystem conversionSystem)
        {
            var data = new ProjectileComponent();
            data.projectileOrbitType = projectileOrbitType;
            data.impactType = impactType;
            data.direction = direction;
            data.speed = speed;
            data.speedIncreaseOverTime = speedIncreaseOverTime;
            data.lockMovement = lockMovement;
            data.lockAtGroundLevel = lockAtGroundLevel;
            data.lockAtGroundLevelHandle = lockAtGroundLevelHandle;
            data.changeDirOnImpact = changeDirOnImpact;
            data.reflectAngle = reflectAngle;
            data.bounces = bounces;
            data.bouncing = bouncing;
            data.bounceDamageReduction = bounceDamageReduction;
            data.destroyManual = destroyManual;
            data.changeCleanDistance = changeCleanDistance;
            data.cleanDistance = cleanDistance;
            data.cleanMode = cleanMode;
            data.particleKeepTrail = particleKeepTrail;
            data.t = t;
            data.startPosition = startPosition;
            data.p2 = p2;
            data.p3 = p3;
            data.targetPosition = targetPosition;
            data.offsetRotate = offsetRotate;
            data.orientAlongCurve = orientAlongCurve;
            data.forceCleanDislocating = forceCleanDislocating;
            data.maxDistance = maxDistance;
            data.tweenTime = tweenTime;
            data.appearEase = appearEase;
            data.vibrate = vibrate;
            data.homing = homing;
            data.delayHoming = delayHoming;
            // GetPrimaryEntity maps the referenced GameObject to the entity it was converted into,
            // so the component stores an Entity handle instead of an object reference. The lookup
            // relies on DeclareReferencedPrefabs having listed that GameObject.
            data.targetEntity = conversionSystem.GetPrimaryEntity(targetEntity);
            data.speedHomingRotate = speedHomingRotate;
            data.previousHomingDirection = previousHomingDirection;
            // The struct is passed by value, so the entity receives the fully assembled component
            // in one call.
            dstManager.AddComponentData(entity, data);
        }

        /// <summary>
        /// Conversion calls this before Convert. It appends targetEntity to the conversion system's
        /// list so that object is converted as well, and GetPrimaryEntity then has an entity to
        /// return for it.
        /// </summary>
        public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
        {
            Unity.Entities.Hybrid.Internal.GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, targetEntity);
        }
    }
}
