// No member of ISharedLinkManager is called in this part.
namespace NORDEVEX
{
    public class SharedLinkManager : ISharedLinkManager
    {
    }
}
