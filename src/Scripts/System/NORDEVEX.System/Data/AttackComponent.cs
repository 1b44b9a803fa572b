/*
 * ECS component describing one attack, grouped by its summary comments. It covers fixed or ranged
 * damage, the source weapon and item instance, shake, knockback force and origin, and impact type.
 * It also holds passthrough, crit, multihit and lifesteal settings, a combo group, two proc
 * payloads, distance-based damage scaling, target filters, clean-up flags, an item-on-hit chance
 * and a second impact for the last hit.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Properties;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct AttackComponent : IComponentData
    {
        /// <summary>
        /// DAMAGE
        /// </summary>
        public bool  useDamageRange;
        public float damage;
        /// <summary>
        /// Two floats beside the flat damage above; useDamageRange chooses between the flat value
        /// and this range.
        /// </summary>
        public float2 damageRange;

        /// <summary>
        /// DAMAGE TYPE WHERE TRANSLATE DAMAGE
        /// </summary>
        public ItemID weapon;
        public int    itemInstanceID;

        /// <summary>
        /// HIT EFFECT
        /// </summary>
        public ShakeType shakeType;

        /// <summary>
        /// SETTING
        /// </summary>
        public bool   discard;
        public float  force;
        public float3 forceOrigin;

        /// <summary>
        /// DAMAGE LOLATION
        /// </summary>
        public ImpactType impactType;

        /// <summary>
        /// PASSTHROUGH
        /// </summary>
        public bool  alwayPassthrough;
        public int   passthroughCount;
        public float ratioDamagePassThrough;
        public int   numberPassThrough;

        /// <summary>
        /// CRIT
        /// </summary>
        public float critChance;

        public float critModifier;
        public bool passthroughOnCrit;
        /// <summary>
        /// Declared as a short, so it holds whole numbers from -32768 to 32767.
        /// </summary>
        public short critProc;

        /// <summary>
        /// MULTIHIT
        /// </summary>
        public bool multihit;

        /// <summary>
        /// BOOLEAN
        /// </summary>
        public bool isHit;

        /// <summary>
        /// MISC
        /// </summary>
        public float lifesteal;

        public float extraLifeStealOnKill;

        /// <summary>
        /// COMBO ATTACK GROUP
        /// </summary>
        public int   id;
        public float duration;
        public bool  isStartDeactive;

        /// <summary>
        /// PROC EFFECT
        /// </summary>
        public bool     hasProc;
        public ProcData procData;
        
        /// <summary>
        /// Paired with damageScalingDistance below: one gives the scale factor and the other gives
        /// the distance over which scaling applies.
        /// </summary>
        public float damageScaleAtMaxDistance;
        public float damageScalingDistance;

        public bool manually;

        /// <summary>
        /// Stored as a double, the same precision as the double timestamp in EntityHit.
        /// </summary>
        public double delay;
        public bool   hitEnemies;

        public bool hitBreakables;
        public bool discardBreakable;
        public bool stampReset;
        public bool noDamageNoHit;
        public bool changeLogicPassthrough;
        public bool useDiscardAtk;

        /// <summary>
        /// Defaults to Entity.Null when left unset.
        /// </summary>
        public Entity enProc;

        public bool cleanByDislocating;
        public bool forceCleanDislocating;

        public bool useAtkShared;
        public bool cantDoMainProcEventHandler;
        public bool forceProcEventHandler;

        /// <summary>
        /// Two floats in one field; this struct gives x and y no fixed meaning.
        /// </summary>
        public float2 chanceGiveItemOnHit;

        public bool                       killTrack;
        /// <summary>
        /// A second ProcData beside procData, so one attack can carry two proc payloads.
        /// </summary>
        public ProcData procData2;
        
        public bool changeImpactOnLastHit;
        /// <summary>
        /// An alternative impact type that sits beside changeImpactOnLastHit, separate from
        /// impactType above.
        /// </summary>
        public ImpactType secondImpact;
    }
}
