/*
 * Boots the game the way the host scene does, by adding CoreLifetimeScope to a new GameObject,
 * then steps it by hand: each frame advances the clock, updates the ECS world and ticks DOTween
 * with the same step, so tweens and systems stay in step.
 */
using System.Linq;
using DG.Tweening;
using NORDEVEX;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using VContainer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NORDEVEX.Tests
{
    // Starts the program as the host does (the GameObject carrying CoreLifetimeScope) and runs its frames.
    public static class Game
    {
        public static World Start()
        {
            // Drops any world left by an earlier test so each start begins empty; the default
            // world is static, which is also why test parallelization is turned off.
            World.DefaultGameObjectInjectionWorld?.Dispose();
            new GameObject("CoreLifetimeScope").AddComponent<CoreLifetimeScope>();
            return World.DefaultGameObjectInjectionWorld;
        }

        public static void Frame(World world, float deltaTime = 1f / 30f)
        {
            Time.Advance(deltaTime);
            world.Update();
            // Both step arguments get the same value, so DOTween treats scaled and unscaled time
            // alike.
            DOTween.ManualUpdate(deltaTime, deltaTime);
        }

        public static void Frames(World world, int count, float deltaTime = 1f / 30f)
        {
            for (var i = 0; i < count; i++) Frame(world, deltaTime);
        }

        public static Entity Convert(World world, GameObject go)
        {
            var settings = GameObjectConversionSettings.FromWorld(world, new BlobAssetStore());
            return GameObjectConversionUtility.ConvertGameObjectHierarchy(go, settings);
        }

        public static T Service<T>() => CoreLifetimeScope.SharedContainer.Resolve<T>();

        public static T Get<T>(World world, Entity e) where T : struct, IComponentData => world.EntityManager.GetComponentData<T>(e);

        public static Entity[] All<T>(EntityManager em) => em.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp).ToArray();
    }
}
