/*
 * Converts an authored unit into a UnitMoveComponent carrying its movement, knockback, charging,
 * lifetime, hit and status settings. Each public field has a RegisterBinding to the component
 * field of the same name, and float3 values are bound axis by axis. When the conversion system
 * calls Convert, every field is copied verbatim into a new component, which is then added to the
 * entity in a single call. No value is validated or derived, so the entity starts with exactly
 * what the Inspector holds.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// DisallowMultipleComponent keeps one instance per GameObject, so this class contributes a
    /// single UnitMoveComponent to the entity.
    /// </summary>
    [DisallowMultipleComponent]
    public class UnitMoveComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        
        /// <summary>
        /// Stored by Unity as the enum's numeric value and copied as is; UnitStatComponentAuthoring
        /// has its own enemyID, and nothing here keeps the two equal.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "enemyID")]
        public EnemyID enemyID;

        /// <summary>
        /// Each float3 here binds x, y and z through separate paths; avoidanceDirection is copied
        /// without normalising, so (3, 0, 4) keeps its length of 5.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "avoidanceDirection.x", true)]
        [RegisterBinding(typeof(UnitMoveComponent), "avoidanceDirection.y", true)]
        [RegisterBinding(typeof(UnitMoveComponent), "avoidanceDirection.z", true)]
        public float3 avoidanceDirection;

        [RegisterBinding(typeof(UnitMoveComponent), "avoidanceSpeed")]
        public float avoidanceSpeed;

        [RegisterBinding(typeof(UnitMoveComponent), "avoidanceDistance")]
        public float avoidanceDistance;

        /// <summary>
        /// knockbackDirection and knockbackForce are separate fields; Convert neither normalises
        /// the direction nor multiplies it by the force.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "knockbackDirection.x", true)]
        [RegisterBinding(typeof(UnitMoveComponent), "knockbackDirection.y", true)]
        [RegisterBinding(typeof(UnitMoveComponent), "knockbackDirection.z", true)]
        public float3 knockbackDirection;

        [RegisterBinding(typeof(UnitMoveComponent), "isErraticMovement")]
        public bool isErraticMovement;

        [RegisterBinding(typeof(UnitMoveComponent), "erraticDirection.x", true)]
        [RegisterBinding(typeof(UnitMoveComponent), "erraticDirection.y", true)]
        [RegisterBinding(typeof(UnitMoveComponent), "erraticDirection.z", true)]
        public float3 erraticDirection;

        [RegisterBinding(typeof(UnitMoveComponent), "knockbackForce")]
        public float knockbackForce;

        [RegisterBinding(typeof(UnitMoveComponent), "knockbackDamping")]
        public float knockbackDamping;

        /// <summary>
        /// isKnockbackResist is only a flag on the component; Convert does not zero knockbackForce
        /// when it is set.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "isKnockbackResist")]
        public bool isKnockbackResist;

        [RegisterBinding(typeof(UnitMoveComponent), "isStationary")]
        public bool isStationary;

        [RegisterBinding(typeof(UnitMoveComponent), "lockRotation")]
        public bool lockRotation;

        [RegisterBinding(typeof(UnitMoveComponent), "chargingForce")]
        public float chargingForce;

        [RegisterBinding(typeof(UnitMoveComponent), "pushingForce")]
        public float pushingForce;

        [RegisterBinding(typeof(UnitMoveComponent), "pushed")]
        public bool pushed;

        [RegisterBinding(typeof(UnitMoveComponent), "collide")]
        public bool collide;

        [RegisterBinding(typeof(UnitMoveComponent), "die")]
        public bool die;

        [RegisterBinding(typeof(UnitMoveComponent), "invulnerable")]
        public bool invulnerable;

        [RegisterBinding(typeof(UnitMoveComponent), "untargetable")]
        public bool untargetable;

        [RegisterBinding(typeof(UnitMoveComponent), "keepAlive")]
        public bool keepAlive;

        /// <summary>
        /// age, hasLifetime and lifetime are copied independently: a lifetime of 5 is kept even
        /// when hasLifetime is false, and Convert does not reset age to 0.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "age")]
        public float age;

        [RegisterBinding(typeof(UnitMoveComponent), "hasLifetime")]
        public bool hasLifetime;

        [RegisterBinding(typeof(UnitMoveComponent), "lifetime")]
        public float lifetime;

        /// <summary>
        /// The chargeDirection axes are bound in z, y, x order here, and each axis is bound once.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "chargeDirection.z", true)]
        [RegisterBinding(typeof(UnitMoveComponent), "chargeDirection.y", true)]
        [RegisterBinding(typeof(UnitMoveComponent), "chargeDirection.x", true)]
        public float3 chargeDirection;

        [RegisterBinding(typeof(UnitMoveComponent), "charging")]
        public bool charging;

        [RegisterBinding(typeof(UnitMoveComponent), "chargingNoise")]
        public bool chargingNoise;

        [RegisterBinding(typeof(UnitMoveComponent), "chargeSystem")]
        public bool chargeSystem;

        [RegisterBinding(typeof(UnitMoveComponent), "vectorFieldClamping")]
        public bool vectorFieldClamping;

        [RegisterBinding(typeof(UnitMoveComponent), "collideVectorField")]
        public bool collideVectorField;

        /// <summary>
        /// hitDistance, hitTimer and nextHitIntervalMod pass through unchanged, so a hitTimer
        /// authored as 0.5 starts at 0.5.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "hitDistance")]
        public float hitDistance;

        [RegisterBinding(typeof(UnitMoveComponent), "hitTimer")]
        public float hitTimer;

        [RegisterBinding(typeof(UnitMoveComponent), "nextHitIntervalMod")]
        public float nextHitIntervalMod;

        /// <summary>
        /// isBoss, isLevelBoss and isElite are independent bools, and Convert accepts any
        /// combination, including all three true.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "isBoss")]
        public bool isBoss;

        [RegisterBinding(typeof(UnitMoveComponent), "isLevelBoss")]
        public bool isLevelBoss;

        [RegisterBinding(typeof(UnitMoveComponent), "isElite")]
        public bool isElite;

        [RegisterBinding(typeof(UnitMoveComponent), "eliteMoveSystem")]
        public bool eliteMoveSystem;

        [RegisterBinding(typeof(UnitMoveComponent), "isMarked")]
        public bool isMarked;

        /// <summary>
        /// suckForceOrigin is bound per axis like the other float3 fields and is copied unchanged
        /// along with suckForce.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "suckForceOrigin.z", true)]
        [RegisterBinding(typeof(UnitMoveComponent), "suckForceOrigin.y", true)]
        [RegisterBinding(typeof(UnitMoveComponent), "suckForceOrigin.x", true)]
        public float3 suckForceOrigin;

        [RegisterBinding(typeof(UnitMoveComponent), "suckForce")]
        public float suckForce;

        /// <summary>
        /// speedMod and levelSpeedMod get no default of 1: a field left untouched in the Inspector
        /// converts as 0, and Convert applies no multiplier-style default.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "speedMod")]
        public float speedMod;

        [RegisterBinding(typeof(UnitMoveComponent), "levelSpeedMod")]
        public float levelSpeedMod;

        /// <summary>
        /// isBuffType and the three buff flags are copied separately; setting buffHealth does not
        /// set isBuffType.
        /// </summary>
        [RegisterBinding(typeof(UnitMoveComponent), "isBuffType")]
        public bool isBuffType;

        [RegisterBinding(typeof(UnitMoveComponent), "buffHealth")]
        public bool buffHealth;

        [RegisterBinding(typeof(UnitMoveComponent), "buffSpeed")]
        public bool buffSpeed;

        [RegisterBinding(typeof(UnitMoveComponent), "buffDamage")]
        public bool buffDamage;

        [RegisterBinding(typeof(UnitMoveComponent), "cold")]
        public bool cold;


        /// <summary>
        /// Each assignment pairs an authoring field with the component field of the same name. A
        /// field added above must also be assigned here, or its binding exists but its value never
        /// reaches the entity.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new UnitMoveComponent();

            itemData.enemyID = enemyID;
            itemData.avoidanceDirection = avoidanceDirection;
            itemData.avoidanceSpeed = avoidanceSpeed;
            itemData.avoidanceDistance = avoidanceDistance;
            itemData.knockbackDirection = knockbackDirection;
            itemData.isErraticMovement = isErraticMovement;
            itemData.erraticDirection = erraticDirection;
            itemData.knockbackForce = knockbackForce;
            itemData.knockbackDamping = knockbackDamping;
            itemData.isKnockbackResist = isKnockbackResist;
            itemData.isStationary = isStationary;
            itemData.lockRotation = lockRotation;
            itemData.chargingForce = chargingForce;
            itemData.pushingForce = pushingForce;
            itemData.pushed = pushed;
            itemData.collide = collide;
            itemData.die = die;
            itemData.invulnerable = invulnerable;
            itemData.untargetable = untargetable;
            itemData.keepAlive = keepAlive;
            itemData.age = age;
            itemData.hasLifetime = hasLifetime;
            itemData.lifetime = lifetime;
            itemData.chargeDirection = chargeDirection;
            itemData.charging = charging;
            itemData.chargingNoise = chargingNoise;
            itemData.chargeSystem = chargeSystem;
            itemData.vectorFieldClamping = vectorFieldClamping;
            itemData.collideVectorField = collideVectorField;
            itemData.hitDistance = hitDistance;
            itemData.hitTimer = hitTimer;
            itemData.nextHitIntervalMod = nextHitIntervalMod;
            itemData.isBoss = isBoss;
            itemData.isLevelBoss = isLevelBoss;
            itemData.isElite = isElite;
            itemData.eliteMoveSystem = eliteMoveSystem;
            itemData.isMarked = isMarked;
            itemData.suckForceOrigin = suckForceOrigin;
            itemData.suckForce = suckForce;
            itemData.speedMod = speedMod;
            itemData.levelSpeedMod = levelSpeedMod;
            itemData.isBuffType = isBuffType;
            itemData.buffHealth = buffHealth;
            itemData.buffSpeed = buffSpeed;
            itemData.buffDamage = buffDamage;
            itemData.cold = cold;

            // The component is filled completely before AddComponentData, so the entity receives
            // all values in one add rather than getting a default component that is updated later.
            dstManager.AddComponentData(entity, itemData);
        }
    }
}
