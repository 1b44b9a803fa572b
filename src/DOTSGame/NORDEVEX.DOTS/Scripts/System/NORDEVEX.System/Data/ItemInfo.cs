/*
 * Serializable value pairing an entity with its prop ID.
 */
using System;
using Unity.Entities;

namespace NORDEVEX
{
    [Serializable]
    public struct ItemInfo
    {
        public Entity entity;
        public EntityPropID id;
    }
}
