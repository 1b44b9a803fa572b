// The game's enums and ids.
namespace NORDEVEX
{
    public enum AbilitySpawnID
    {
        /// <summary>
        /// None, NONE and Default all hold 0, so they compare equal, and a switch can use only one
        /// of the three as a case label.
        /// </summary>
        None = 0, NONE = None, Default = None
    }

    public enum AbilitySpawnMode
    {
        None = 0, Projectile, AttackIndicator, Unit, ComboAttack, Melee, Bullet, Instant
    }

    public enum ProjectileAbilitySpawnMode
    {
        Single = 0, Multiple, Melee, FollowingPlayer
    }

    public enum AnimStateID
    {
        /// <summary>
        /// Death is an alias of Dead (5). A member with no value takes the previous one plus one,
        /// so Victory is 6 and ComboAttack counts on from 7.
        /// </summary>
        None = 0, Spawning, Running, Performing, Hit, Dead, Death = Dead, Victory,
        ComboAttack, FastAttack, GroundSlam, GroundSlam2Handed, AirSpecial, DASH_FORWARD, KAMIKAZE_ATTACK,
        /// <summary>
        /// TurnIntoOtherSide aliases TurnIntoOtherUnit (18), so WeaponBow is 19 and
        /// TURRET_WAIT_DURATION is 23. Adding a member earlier in the list shifts every later
        /// value.
        /// </summary>
        MoveBack, MoveRight, Skill2, SkillAction, TurnIntoOtherUnit, TurnIntoOtherSide = TurnIntoOtherUnit,
        WeaponBow, WeaponPistol, WeaponRifle, TURRET_TEMPORARY_DURATION, TURRET_WAIT_DURATION
    }

    public enum AnimStateBehaviourID
    {
        None = 0, SetStationary, UnsetStationary, LockRotation, UnlockRotation
    }

    public enum StreamAnimationType
    {
        None = 0, Emerge, EmergeAndAttract, BouncingAttractor, SpikesUp, SpikesDown,
        ApperStream_Num, DisapperStream_Num, MovementStreamY, MovementStreamXZ,
        // The ECCS_Streams manifest keys its entries with these (read back as AnimationStreamDataType).
        ECCS_EnemyTransAnimationType = 100, ECCS_EnemyRotAnimationType = 101
    }

    public enum AnimationStreamDataType
    {
        /// <summary>
        /// Both members are cast from StreamAnimationType, so the two enums share 100 and 101, and
        /// a cast between them keeps the meaning.
        /// </summary>
        ECCS_EnemyTransAnimationType = (int)StreamAnimationType.ECCS_EnemyTransAnimationType,
        ECCS_EnemyRotAnimationType = (int)StreamAnimationType.ECCS_EnemyRotAnimationType
    }

    public enum BlockShape
    {
        Circle = 0, Square, LShapeLeft
    }

    public enum BreakableEntityType
    {
        /// <summary>
        /// RANDOM is 0, so a default BreakableEntityType is RANDOM.
        /// </summary>
        RANDOM = 0, GOLD, CRYSTAL, BERRY, MULTI_GOLD, RING
    }

    /// <summary>
    /// With no members, the type has only the unnamed default 0 unless a number is cast to it.
    /// </summary>
    public enum BuffDomainType { }

    public enum ChargeLineID { }

    public enum CritProc
    {
        None = 0, x2_Damage = 1
    }

    public enum DamageShape
    {
        Circle = 0, Rectangle, Triangle, Cone
    }

    public enum DebuffID
    {
        None = 0, RootWithRange, Block_Movement
    }

    public enum EnemyID
    {
        /// <summary>
        /// No member is 0, so default(EnemyID) is a value with no name.
        /// </summary>
        Boss_10001 = 10001
    }

    public enum EntityPriority
    {
        Normal = 0, Boss, Elite, Chest, Prop
    }

    public enum EntityPropID
    {
        None = 0, MetaCurrency1, MetaCurrency2
    }

    public enum GameSoundID
    {
        None = 0, ATTRACT_EXP, ATTRACT_GOLD
    }

    public enum HealthRestorationSource
    {
        MagnetAttraction = 0
    }

    public enum ImpactType
    {
        None = 0, Only_Vfx = 1
    }

    public enum ItemGivingOnHitID
    {
        None = 0, HPUp, MapIcon
    }

    public enum ItemID { }

    public enum KeepDistanceBehavior
    {
        None = 0, Circular
    }

    public enum MuzzleID { }

    public enum PowerUpStatID
    {
        MeleeAttack = 0
    }

    public enum ShakeType { }

    public enum StatusEffectID
    {
        None = 0, Any, Applique, Fire, Possessed, PossesedLamb, Slow, Stun,
        bleed, burn, curse, dragHouse, electrified, frozen, frozenBomb, magicImmunity, poisonCloud, thunderProvoke
    }

    public enum TrapID { }

    public enum WanderingBehavior
    {
        None = 0
    }
}
