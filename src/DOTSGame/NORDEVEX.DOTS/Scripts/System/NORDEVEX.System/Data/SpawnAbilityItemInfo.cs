/*
 * Plain value pairing an entity and its indicator entity with ability spawn info.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct SpawnAbilityItemInfo
    {
        public Entity entity;
        public Entity indicatorEntity;
        public AbilitySpawnInfo spawnInfo;
    }
}
