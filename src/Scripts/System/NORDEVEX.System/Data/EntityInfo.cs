/*
 * Internal plain value pairing an entity with whether it has non-uniform scale.
 */
using Unity.Entities;

namespace NORDEVEX
{
    struct EntityInfo
    {
        public Entity entity;
        public bool hasNonUniformScale;
    }
}
