/*
 * Enums that name unit charge patterns, stored as short, and the steps of a charge behaviour. In
 * each enum the first member is the default value 0.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public enum UnitChargePattern : short
    {
        Default,
        SurrounderMover,
        SpringAttack,
        PullAttack,
        StationaryAndRotate,
        JumpAttack,
        FinalBoss,
        SuicideForwardCharge,
        GroundSlampJump
    }

    public enum UnitChargeBehaviour
    {
        None,
        StartCharge,
        ChargeForward,
        BackToPosition,
        SpawnProjectileBetweenInterval,
        EndCharge
    }
}
