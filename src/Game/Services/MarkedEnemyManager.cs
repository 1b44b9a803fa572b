// No member of IMarkedEnemyManager is called in this part.
namespace NORDEVEX
{
    public class MarkedEnemyManager : IMarkedEnemyManager
    {
    }
}
