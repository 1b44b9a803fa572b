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
        [RegisterBinding(typeof(ProjectileComponent), "delayHoming")]
        public float delayHoming;
        public GameObject targetEntity;
        [RegisterBinding(typeof(ProjectileComponent), "speedHomingRotate")]
        public float speedHomingRotate;
        [RegisterBinding(typeof(ProjectileComponent), "previousHomingDirection.x", true)]
        [RegisterBinding(typeof(ProjectileComponent), "previousHomingDirection.y", true)]
        [RegisterBinding(typeof(ProjectileComponent), "previousHomingDirection.z", true)]
        public float3 previousHomingDirection;

        public void Convert(Entity __entity, EntityManager __dstManager, global::GameObjectConversionSystem __conversionSystem)
        {
            var __data = new ProjectileComponent();
            __data.projectileOrbitType = projectileOrbitType;
            __data.impactType = impactType;
            __data.direction = direction;
            __data.speed = speed;
            __data.speedIncreaseOverTime = speedIncreaseOverTime;
            __data.lockMovement = lockMovement;
            __data.lockAtGroundLevel = lockAtGroundLevel;
            __data.lockAtGroundLevelHandle = lockAtGroundLevelHandle;
            __data.changeDirOnImpact = changeDirOnImpact;
            __data.reflectAngle = reflectAngle;
            __data.bounces = bounces;
            __data.bouncing = bouncing;
            __data.bounceDamageReduction = bounceDamageReduction;
            __data.destroyManual = destroyManual;
            __data.changeCleanDistance = changeCleanDistance;
            __data.cleanDistance = cleanDistance;
            __data.cleanMode = cleanMode;
            __data.particleKeepTrail = particleKeepTrail;
            __data.t = t;
            __data.startPosition = startPosition;
            __data.p2 = p2;
            __data.p3 = p3;
            __data.targetPosition = targetPosition;
            __data.offsetRotate = offsetRotate;
            __data.orientAlongCurve = orientAlongCurve;
            __data.forceCleanDislocating = forceCleanDislocating;
            __data.maxDistance = maxDistance;
            __data.tweenTime = tweenTime;
            __data.appearEase = appearEase;
            __data.vibrate = vibrate;
            __data.homing = homing;
            __data.delayHoming = delayHoming;
            __data.targetEntity = __conversionSystem.GetPrimaryEntity(targetEntity);
            __data.speedHomingRotate = speedHomingRotate;
            __data.previousHomingDirection = previousHomingDirection;
            __dstManager.AddComponentData(__entity, __data);
        }

        public void DeclareReferencedPrefabs(List<GameObject> __referencedPrefabs)
        {
            Unity.Entities.Hybrid.Internal.GeneratedAuthoringComponentImplementation.AddReferencedPrefab(__referencedPrefabs, targetEntity);
        }
    }
}
