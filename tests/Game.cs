using DG.Tweening;
using NORDEVEX;
using Unity.Entities;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NORDEVEX.Tests
{
    // Starts the program as the host does (the GameObject carrying CoreLifetimeScope) and runs its frames.
    public static class Game
    {
        public static World Start()
        {
            World.DefaultGameObjectInjectionWorld?.Dispose();
            new GameObject("CoreLifetimeScope").AddComponent<CoreLifetimeScope>();
            return World.DefaultGameObjectInjectionWorld;
        }

        public static void Frame(World world, float deltaTime = 1f / 30f)
        {
            Time.Advance(deltaTime);
            world.Update();
            DOTween.ManualUpdate(deltaTime, deltaTime);
        }

        public static Entity Convert(World world, GameObject go)
        {
            var settings = GameObjectConversionSettings.FromWorld(world, new BlobAssetStore());
            return GameObjectConversionUtility.ConvertGameObjectHierarchy(go, settings);
        }
    }
}
