/*
 * Plain value pairing an entity with a clean type.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct LifetimeTrigger
    {
        public Entity entity;
        public CleanType cleanType;
    }
}
