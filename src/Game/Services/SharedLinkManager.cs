// No member of ISharedLinkManager is called.
namespace NORDEVEX
{
    /// <summary>
    /// Declares no members; it only supplies the ISharedLinkManager type.
    /// </summary>
    public class SharedLinkManager : ISharedLinkManager
    {
    }
}
