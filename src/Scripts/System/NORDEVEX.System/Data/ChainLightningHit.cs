/*
 * Plain value recording a chain-lightning hit: an id, a target entity and a lifetime.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct ChainLightningHit
    {
        public int id;
        public Entity targetEntity;
        public float lifeTime;
    }
}
