// Spawns summoned enemies from the prefabs WorldContainer converted, gives each enemy's hit distance (1 for an
// enemy without one) and counts deaths per enemy.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX
{
    public class SpawnerManager : ISpawnerManager
    {
        private readonly WorldContainer _worldContainer;

        public SpawnerManager(WorldContainer worldContainer)
        {
            _worldContainer = worldContainer;
        }

        public Dictionary<EnemyID, int> DeathCounts { get; } = new Dictionary<EnemyID, int>();

        /// <summary>
        /// Every unit of the command lands at the same position; an amount of 0 or less spawns
        /// nothing.
        /// </summary>
        public void ExecuteSummonCommand(AbilityCommand command)
        {
            // The int id is cast to EnemyID, and the indexer throws KeyNotFoundException when no
            // prefab was converted for it.
            var prefab = _worldContainer.enemiesEntityDict[(EnemyID)command.entityID];
            // EntityManager calls on the default injection world take effect at once, so each
            // instance exists when this returns.
            var em = World.DefaultGameObjectInjectionWorld.EntityManager;
            for (int i = 0; i < command.amount; i++)
            {
                var unit = em.Instantiate(prefab);
                // Without the lock each unit keeps the Rotation copied from its prefab.
                var rotation = command.isRotationLock ? command.rotation : em.GetComponentData<Rotation>(unit).Value;
                em.SetComponentData(unit, new Translation { Value = command.position });
                em.SetComponentData(unit, new Rotation { Value = rotation });
                // LocalToWorld is set too so the matrix agrees with the new Translation and
                // Rotation before transform systems next run.
                em.SetComponentData(unit, new LocalToWorld { Value = new float4x4(rotation, command.position) });
            }
        }

        public float GetEnemyHitDistance(EnemyID enemyID)
        {
            // A known prefab must carry UnitMoveComponent, else GetComponentData throws.
            return _worldContainer.enemiesEntityDict.TryGetValue(enemyID, out var prefab)
                ? World.DefaultGameObjectInjectionWorld.EntityManager.GetComponentData<UnitMoveComponent>(prefab).hitDistance
                : 1f;
        }

        public void UpdateCounting(NativeList<EnemyDeathData> deaths)
        {
            foreach (var death in deaths)
            {
                DeathCounts.TryGetValue(death.enemyID, out var count);
                DeathCounts[death.enemyID] = count + 1;
            }
        }
    }
}
