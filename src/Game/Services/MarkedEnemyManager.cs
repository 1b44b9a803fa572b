// No member of IMarkedEnemyManager is called.
namespace NORDEVEX
{
    /// <summary>
    /// Declares no members; it only supplies the IMarkedEnemyManager type.
    /// </summary>
    public class MarkedEnemyManager : IMarkedEnemyManager
    {
    }
}
