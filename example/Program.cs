using System;
using DG.Tweening;
using NORDEVEX;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX.Example
{
    // The host's part, as Unity would do it: the scene's objects, then the frame loop.
    public static class Program
    {
        private const int Frames = 90;
        private const float FrameTime = 1f / 30f;

        public static void Main()
        {
            new GameObject("CoreLifetimeScope").AddComponent<CoreLifetimeScope>();
            var world = World.DefaultGameObjectInjectionWorld;
            var em = world.EntityManager;

            // Scene objects: enemy prefabs converted as Unity converts scene objects, placed around the origin.
            var blobAssetStore = new BlobAssetStore();
            var settings = GameObjectConversionSettings.FromWorld(world, blobAssetStore);
            var enemyPrefab = GameObjectConversionUtility.ConvertGameObjectHierarchy(
                Resources.Load<GameObject>("Prefabs/Enemies/" + EnemyID.Boss_10001), settings);
            for (int i = 0; i < 3; i++)
            {
                var enemy = em.Instantiate(enemyPrefab);
                var angle = i * 2f * math.PI / 3f;
                em.SetComponentData(enemy, new Translation { Value = new float3(math.cos(angle), 0f, math.sin(angle)) * 8f });
            }

            for (int frame = 1; frame <= Frames; frame++)
            {
                Time.Advance(FrameTime);
                world.Update();
                DOTween.ManualUpdate(FrameTime, FrameTime);
                if (frame % 30 == 0)
                {
                    Print(em, frame);
                }
            }

            world.Dispose();
            blobAssetStore.Dispose();
        }

        private static void Print(EntityManager em, int frame)
        {
            var entities = em.GetAllEntities(Allocator.Temp);
            Console.WriteLine($"frame {frame}: {entities.Length} entities");
            foreach (var entity in entities)
            {
                if (!em.HasComponent<Translation>(entity) || em.HasComponent<Prefab>(entity))
                {
                    continue;
                }

                var line = $"  {entity} at {em.GetComponentData<Translation>(entity).Value}";
                if (em.HasComponent<UnitStatComponent>(entity))
                {
                    var stat = em.GetComponentData<UnitStatComponent>(entity);
                    line += $" {stat.enemyID} health {stat.health}/{stat.maxHealth}";
                }

                Console.WriteLine(line);
            }

            entities.Dispose();
        }
    }
}
