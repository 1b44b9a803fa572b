/*
 * Plain value choosing an entity or prop ID, with a scale and an integer min and max.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct EntitySelector
    {
        public Entity entity;
        public EntityPropID propID;
        public float scale;
        public int min;
        public int max;
    }
}
