/*
 * ECS component holding a projectile's setup and live state, grouped by its inline comments: orbit
 * type and impact, direction and speed, movement locks, bounce and reflection, clean-up mode and
 * distance, Bezier curve points, easing, vibration and homing with its target. The generated
 * authoring component lets these be set in the editor.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct ProjectileComponent : IComponentData
    {
        // Movement
        public ProjectileOrbitType projectileOrbitType;
        public ImpactType impactType;

        // Location/Orientation
        public float3 direction;

        // Movement Parameters
        public float speed;
        public float speedIncreaseOverTime;

        public bool lockMovement;
        public bool lockAtGroundLevel;
        public bool lockAtGroundLevelHandle;

        public bool changeDirOnImpact;
        public float reflectAngle;
        public int bounces;
        public bool bouncing;
        public float bounceDamageReduction;

        public bool destroyManual;

        public bool changeCleanDistance;
        public float cleanDistance;

        /// <summary>
        /// Byte-backed; DestroyEntity is an alias of Immediately, so both names select the same
        /// mode.
        /// </summary>
        public ProjectileCleanMode cleanMode;
        public ProjectileParticleKeepTrail particleKeepTrail;

        // Bezier
        public float t;
        /// <summary>
        /// With p2, p3 and targetPosition, these are the four control points of a cubic Bezier, and
        /// the t field above gives the position along it.
        /// </summary>
        public float3 startPosition;
        public float3 p2;
        public float3 p3;
        public float3 targetPosition;
        public quaternion offsetRotate;

        public bool orientAlongCurve;

        // Clean by dislocating
        public bool forceCleanDislocating;

        //speed over time
        public float maxDistance;

        //ease transition
        public float tweenTime;
        public InterporlationEases appearEase;

        public bool vibrate;

        //homing
        public bool  homing;
        public float delayHoming;

        /// <summary>
        /// Defaults to Entity.Null when left unset.
        /// </summary>
        public Entity targetEntity;
        public float  speedHomingRotate;
        public float3 previousHomingDirection;
    }
}
