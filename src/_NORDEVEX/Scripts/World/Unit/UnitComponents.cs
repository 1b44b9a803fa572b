/*
 * Declares two ECS components that are authorable from GameObjects and split a unit's data in two.
 * UnitMoveComponent carries the per-frame motion and combat state: avoidance, knockback, charging,
 * lifetime, hit timing, force fields and speed modifiers. UnitStatComponent carries identity,
 * rewards, health and damage values. Both structs contain enemyID and a boss flag, so the two
 * copies are stored separately.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Every field here is plain data and starts zeroed, so all flags begin false and modifiers
    /// such as speedMod and levelSpeedMod begin at 0 unless they are authored.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct UnitMoveComponent : IComponentData
    {
        public EnemyID              enemyID;
        public float3               avoidanceDirection;
        public float                avoidanceSpeed;
        public float                avoidanceDistance;

        public float3               knockbackDirection;
        public bool                 isErraticMovement;
        public float3               erraticDirection;
        public float                knockbackForce;
        public float                knockbackDamping;
        public bool                 isKnockbackResist;

        public bool                 isStationary;
        public bool                 lockRotation;
        public float                chargingForce;
        public float                pushingForce;
        public bool                 pushed;

        public bool                 collide;
        public bool                 die;

        public bool                 invulnerable;
        public bool                 untargetable;

        public bool                 keepAlive;

        /// <summary>
        /// age, hasLifetime and lifetime are independent fields, and nothing in this struct links
        /// age to lifetime.
        /// </summary>
        public float                age;
        public bool                 hasLifetime;
        public float                lifetime;

        public float3               chargeDirection;
        public bool                 charging;
        public bool                 chargingNoise;
        public bool                 chargeSystem;

        public bool                 vectorFieldClamping;
        public bool                 collideVectorField;

        public float                hitDistance;
        public float                hitTimer;
        public float                nextHitIntervalMod;

        public bool                 isBoss;
        public bool                 isLevelBoss;
        public bool                 isElite;
        public bool                 eliteMoveSystem;
        public bool                 isMarked;

        /// <summary>
        /// This pairs a world-space origin point with a scalar strength, and no direction is stored
        /// for this force.
        /// </summary>
        public float3               suckForceOrigin; 
        public float                suckForce;

        public float                speedMod;
        public float                levelSpeedMod;

        public bool                 isBuffType;
        public bool                 buffHealth;
        public bool                 buffSpeed;
        public bool                 buffDamage;

        public bool                 cold;
    }


    /// <summary>
    /// Per-unit stats covering rewards, health and damage values, plus four general float
    /// parameters packed into one float4.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct UnitStatComponent : IComponentData
    {
        public EnemyID              enemyID;

        public bool                 isBoss;
        public bool                 isBerserk;

        public AbilityCollectionID  abilityCollectionID;
        public bool                 isAbilitySwitch;

        public int                  experience;
        public int                  gold;
        public int                  material;
        /// <summary>
        /// Unlike activeChance in abilityDynamicCollectionItem, no Range attribute limits this
        /// value in the inspector.
        /// </summary>
        public float                attackSkillChance;
        public bool                 relocate;

        public float                health;
        public float                maxHealth;
        public float                damage;
        public float                damageProjectile;
        public float                damageMod;

        public float                flashTime;

        public bool                 discardExp;

        public float                variantScale;

        public bool                 hasLoot;

        /// <summary>
        /// A float4 packs four floats that are read as x, y, z and w, and this struct does not
        /// define what they mean.
        /// </summary>
        public float4               parameters;
    }
}
