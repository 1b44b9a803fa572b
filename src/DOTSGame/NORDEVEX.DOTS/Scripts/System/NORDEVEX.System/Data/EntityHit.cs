/*
 * Plain value pairing a hit entity with a double-precision timestamp.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct EntityHit
    {
        public Entity entity;
        public double timestamp;
    }
}
