/*
 * Byte-sized list of commands for when a lifetime ends; None is the default.
 */
namespace NORDEVEX
{
    public enum AfterLifetimeCommandType : byte
    {
        None,
        SpawnUnit,
        SpawnUnitAndCleanAbility,
        ItemBombExplo,
        ItemBombPulsating,
    }
}
