/*
 * Enums that classify unit abilities by kind, trigger condition, activation mode, movement style
 * and movement state. Most of them use byte storage, while UnitAbilityMoveBehaviour uses the
 * default int.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public enum UnitAbilityType : byte
    {
        SpawnEntity,
        PerformAction,
        None
    }

    public enum UnitAbilityActivationCondition : byte
    {
        WithinRadius,
        UponDeath,
        OutOfSight,
        None
    }

    public enum UnitAbilityActivationType : byte
    {
        Cooldown,
        OneTime,
        StateBased,
        AnimStateBased,
        None,
        /// <summary>
        /// Routine is an alias of Cooldown and shares the value 0, so the two cannot be told apart
        /// at runtime.
        /// </summary>
        Routine = Cooldown
    }

    public enum UnitAbilityMovementType : byte
    {
        None,
        DashAndSpawnProjectile,
        AccelerateOverTime,
        MultiChargeAndErraticMove,
        RotateSpawnProjectile
    }

    public enum UnitAbilityMoveBehaviour
    {
        None,
        StartAbilityState,
        PerformAbilityState,
        EndAbilitySate,
        SpawnEntityState,
        DashForwardState,
        DashRandomState,
    }
}
