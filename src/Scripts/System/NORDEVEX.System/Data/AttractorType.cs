/*
 * Enum of attractor kinds with Experience pinned to 0, so the rest count up from it: Healthpoint
 * is 1, Gold is 2, and so on.
 */
namespace NORDEVEX
{
    public enum AttractorType
    {

        Experience = 0,
        Healthpoint,
        Gold,
        Magnet,
        Weapon,        
        Passive,       
        Relic,         
        Attack1,       
        Attack2,       
        Attack3,       
        Invulnerable,
        ExpandInventory,
        MetaCurrency1,
        MetaCurrency2,
        PotionIncreaseMeleePower,
    }
}
