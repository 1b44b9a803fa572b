/*
 * Enum of activation ability kinds, where None is the default value 0.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public enum UnitActivationAbilityType
    {
        None,
        Dash,
        AttackCharge,
        RepeatRotate
    }
}
