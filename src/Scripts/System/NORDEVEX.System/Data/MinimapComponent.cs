/*
 * ECS component holding a single integer item ID.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct MinimapComponent : IComponentData
    {
        public int itemID;
    }
}
