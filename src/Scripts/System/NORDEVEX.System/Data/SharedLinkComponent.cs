/*
 * Shared component, so entities with equal linkID are grouped into the same chunks, and changing
 * the value moves an entity to another chunk.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct SharedLinkComponent : ISharedComponentData
    {
        public int linkID;
    }
}
