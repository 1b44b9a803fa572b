// Spawns summoned enemies from their converted prefabs, gives each enemy's hit distance (1 for an enemy without a
// prefab) and counts deaths per enemy.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX
{
    public class SpawnerManager : ISpawnerManager
    {
        private readonly AssetService _assetService;
        private readonly Dictionary<EnemyID, Entity> _prefabs = new Dictionary<EnemyID, Entity>();
        private World _world;
        private BlobAssetStore _blobAssetStore;

        public SpawnerManager(AssetService assetService)
        {
            _assetService = assetService;
        }

        public List<Entity> SummonedUnits { get; } = new List<Entity>();
        public Dictionary<EnemyID, int> DeathCounts { get; } = new Dictionary<EnemyID, int>();

        public void ExecuteSummonCommand(AbilityCommand command)
        {
            var prefab = GetEnemyPrefabEntity((EnemyID)command.entityID);
            var em = _world.EntityManager;
            for (int i = 0; i < command.amount; i++)
            {
                var unit = em.Instantiate(prefab);
                var rotation = command.isRotationLock ? command.rotation : em.GetComponentData<Rotation>(unit).Value;
                em.SetComponentData(unit, new Translation { Value = command.position });
                em.SetComponentData(unit, new Rotation { Value = rotation });
                em.SetComponentData(unit, new LocalToWorld { Value = new float4x4(rotation, command.position) });
                SummonedUnits.Add(unit);
            }
        }

        public float GetEnemyHitDistance(EnemyID enemyID)
        {
            var prefab = GetEnemyPrefabEntity(enemyID);
            return prefab != Entity.Null ? _world.EntityManager.GetComponentData<UnitMoveComponent>(prefab).hitDistance : 1f;
        }

        public void UpdateCounting(NativeList<EnemyDeathData> deaths)
        {
            foreach (var death in deaths)
            {
                DeathCounts.TryGetValue(death.enemyID, out var count);
                DeathCounts[death.enemyID] = count + 1;
            }
        }

        private Entity GetEnemyPrefabEntity(EnemyID enemyID)
        {
            if (_world != World.DefaultGameObjectInjectionWorld)
            {
                _world = World.DefaultGameObjectInjectionWorld;
                _blobAssetStore = new BlobAssetStore();
                _prefabs.Clear();
            }
            if (!_prefabs.TryGetValue(enemyID, out var prefab))
            {
                var go = _assetService.GetEnemyPrefab(enemyID);
                prefab = go == null ? Entity.Null : GameObjectConversionUtility.ConvertGameObjectHierarchy(go,
                    GameObjectConversionSettings.FromWorld(_world, _blobAssetStore));
                _prefabs[enemyID] = prefab;
            }
            return prefab;
        }
    }
}
