/*
 * Runs a short headless session of the game. Adding the lifetime scope builds the container and,
 * through its build callback, sets up and enables the ECS world. The run then places three boss
 * enemies from the prefabs WorldContainer converted and instantiates the converted hero aura. It
 * steps 150 fixed frames, and each frame advances Time, the world and DOTween in that order. Every
 * 30 frames it prints the hero's stats and currencies, each enemy's position and health, and the
 * counts of corpses and pickups.
 */
using System;
using System.Linq;
using DG.Tweening;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX.Example
{
    // The host's part, as Unity would do it: the scene's objects, then the frame loop.
    public static class Program
    {
        private const int Frames = 150;
        private const float FrameTime = 1f / 30f;

        public static void Main()
        {
            // SharedContainer is only assigned in the scope's build callback, so it is read after
            // this component is added and not before.
            new GameObject("CoreLifetimeScope").AddComponent<CoreLifetimeScope>();
            var container = CoreLifetimeScope.SharedContainer;
            var world = World.DefaultGameObjectInjectionWorld;
            var em = world.EntityManager;

            // The scene: a few enemies from the prefabs WorldContainer converted, placed around the hero at the
            // origin, and the hero's aura attack, converted as Unity converts scene objects.
            var enemyPrefab = container.Resolve<WorldContainer>().enemiesEntityDict[EnemyID.Boss_10001];
            for (int i = 0; i < 3; i++)
            {
                var enemy = em.Instantiate(enemyPrefab);
                // For i = 0, 1, 2 the angle is 0, 2π/3 and 4π/3 and the radius 6 + 2i is 6, 8 and
                // 10. That places the enemies at (6,0,0), about (-4,0,6.93) and about
                // (-5,0,-8.66), on the XZ plane around the origin.
                var angle = i * 2f * math.PI / 3f;
                em.SetComponentData(enemy, new Translation { Value = new float3(math.cos(angle), 0f, math.sin(angle)) * (6f + 2f * i) });
            }

            // The store backs the blob assets made during conversion, so it is disposed only after
            // the world, at the very end.
            var blobAssetStore = new BlobAssetStore();
            var settings = GameObjectConversionSettings.FromWorld(world, blobAssetStore);
            // Conversion yields a prefab entity; Instantiate makes the one live aura that the
            // systems act on.
            em.Instantiate(GameObjectConversionUtility.ConvertGameObjectHierarchy(Resources.Load<GameObject>("Prefabs/HeroAura"), settings));

            for (int frame = 1; frame <= Frames; frame++)
            {
                // Time moves forward before the world updates, so systems read this frame's step.
                // DOTween is stepped manually afterwards, with FrameTime as both its scaled and
                // unscaled delta.
                Time.Advance(FrameTime);
                world.Update();
                DOTween.ManualUpdate(FrameTime, FrameTime);
                // Prints on frames 30, 60, 90, 120 and 150, five reports in all.
                if (frame % 30 == 0)
                {
                    Print(container, em, frame);
                }
            }

            world.Dispose();
            blobAssetStore.Dispose();
        }

        /// <summary>
        /// Hero figures come from singletons resolved out of the container. Enemies are any
        /// entities with both UnitStatComponent and Translation. The temporary entity array is
        /// disposed after its last use at the end.
        /// </summary>
        private static void Print(IObjectResolver container, EntityManager em, int frame)
        {
            var hero = container.Resolve<HeroSystemStat>();
            var actor = container.Resolve<CharacterActor>();
            Console.WriteLine($"frame {frame}: hero health {hero.Health}/{hero.MaxHealth}, experience {actor.Experience}, " +
                $"gold {actor.Gold}, meta currency {actor.MetaCurrency}, kills {container.Resolve<GameStateProvider>().KillCount}");
            var enemies = em.CreateEntityQuery(typeof(UnitStatComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
            // ToArray copies into a managed array so LINQ can sort it; ordering by entity index
            // keeps the lines in the same order from one report to the next.
            foreach (var enemy in enemies.ToArray().OrderBy(e => e.Index))
            {
                var stat = em.GetComponentData<UnitStatComponent>(enemy);
                Console.WriteLine($"  {stat.enemyID} {enemy} at {em.GetComponentData<Translation>(enemy).Value} health {stat.health}/{stat.maxHealth}");
            }

            // Corpses count entities carrying EnemyDeathComponent, and pickups count entities
            // carrying AttractorComponent; both are counted without copying the entities out.
            var corpses = em.CreateEntityQuery(typeof(EnemyDeathComponent)).CalculateEntityCount();
            var pickups = em.CreateEntityQuery(typeof(AttractorComponent)).CalculateEntityCount();
            Console.WriteLine($"  corpses {corpses}, pickups {pickups}");
            enemies.Dispose();
        }
    }
}
