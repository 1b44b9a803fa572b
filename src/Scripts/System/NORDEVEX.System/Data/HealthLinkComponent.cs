/*
 * ECS component pairing a link ID with current and total health.
 */
using Unity.Entities;
namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct HealthLinkComponent : IComponentData
    {
        public int linkID;
        public float health;
        public float totalHealth;
    }
}
