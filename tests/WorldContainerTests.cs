/*
 * Tests the ECS world container through the Game harness. Each test starts a fresh world with
 * Game.Start and reads services through Service<T>. It then instantiates the Boss_10001 enemy
 * prefab, advances one frame at a time with Game.Frame, and checks which entities exist and what
 * their component data holds. The tests cover startup conversion and physics setup, death
 * handling, stage clearing, pausing systems, queued cleaning and disposal.
 */
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using Xunit;
using static NORDEVEX.Tests.Game;

namespace NORDEVEX.Tests
{
    public class WorldContainerTests
    {
        /// <summary>
        /// Makes a new instance of the prefab and sets the die flag on its UnitMoveComponent. The
        /// added AbilityComponent's useAnimTurnIntoOtherUnit chooses which death variant the frame
        /// should produce. Returns the killed instance.
        /// </summary>
        static Entity Kill(EntityManager em, Entity prefab, bool turnInto)
        {
            var enemy = em.Instantiate(prefab);
            var move = em.GetComponentData<UnitMoveComponent>(enemy);
            move.die = true;
            em.SetComponentData(enemy, move);
            em.AddComponentData(enemy, new AbilityComponent { useAnimTurnIntoOtherUnit = turnInto });
            return enemy;
        }

        [Fact]
        public void StartConvertsEachManifestEnemyAndHandsItsVariantsToUCCleanSystem()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var container = Service<WorldContainer>();
            Assert.True(container.IsECSWorldInitialized && container.EnableSystem);
            // The solver iteration count must come from GameConfig into the PhysicsStep singleton
            // during startup.
            Assert.Equal(Service<GameConfig>().physic_SolverIterationCount,
                world.GetExistingSystem<StepPhysicsWorld>().GetSingleton<PhysicsStep>().SolverIterationCount);
            var prefab = container.enemiesEntityDict[EnemyID.Boss_10001];
            Assert.True(em.HasComponent<Prefab>(prefab) && em.HasComponent<StatusEffectComponent>(prefab));
            Assert.True(em.HasComponent<PhysicsCollider>(prefab));

            var dead = Kill(em, prefab, false);
            var turned = Kill(em, prefab, true);
            Game.Frame(world);

            // After one frame both killed instances are gone, and each one is replaced by an
            // EnemyDeathComponent entity.
            Assert.False(em.Exists(dead) || em.Exists(turned));
            var variants = All<EnemyDeathComponent>(em).Select(em.GetComponentData<EnemyDeathComponent>).ToList();
            Assert.Equal(2, variants.Count);
            // A plain death yields the isDeadPrefab variant, and the turn-into death yields the
            // other variant.
            Assert.Contains(variants, d => d.isDeadPrefab && d.currentFrame >= 31);
            Assert.Contains(variants, d => !d.isDeadPrefab && d.currentFrame >= 131);
            // No death variant keeps a SeekTarget.
            Assert.All(All<EnemyDeathComponent>(em), e => Assert.False(em.HasComponent<SeekTarget>(e)));

            // While the stage is clearing, a living instance is removed within a frame, leaving
            // exactly one EnemyCleanControlComponent. KillCount stays at the two earlier kills.
            Service<GameStateProvider>().IsStageClearing = true;
            var alive = em.Instantiate(prefab);
            Game.Frame(world);
            Assert.False(em.Exists(alive));
            Assert.Single(All<EnemyCleanControlComponent>(em));
            Assert.Equal(2, Service<GameStateProvider>().KillCount);
        }

        [Fact]
        public void DisabledSystemsStopUntilEnabledAgain()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var container = Service<WorldContainer>();
            var enemy = em.Instantiate(container.enemiesEntityDict[EnemyID.Boss_10001]);
            em.SetComponentData(enemy, new Translation { Value = new float3(5f, 0f, 0f) });

            // While systems are disabled, a frame must leave the translation x at 5.
            container.DisableSystems();
            Game.Frame(world);
            Assert.Equal(5f, em.GetComponentData<Translation>(enemy).Value.x);

            // Once systems are enabled again, a single frame moves x below 5.
            container.EnableSystems();
            Game.Frame(world);
            Assert.True(em.GetComponentData<Translation>(enemy).Value.x < 5f);
        }

        [Fact]
        public void QueuedCleanDestroysTheSystemsEntitiesAfterTheFrameButSparesTheIgnoredSystems()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var container = Service<WorldContainer>();
            var prefab = container.enemiesEntityDict[EnemyID.Boss_10001];
            var enemy = em.Instantiate(prefab);
            Kill(em, prefab, false);
            Game.Frame(world);
            var corpse = All<EnemyDeathComponent>(em).Single();

            // Queuing does not destroy anything at once. The next frame removes the live instance
            // but keeps the death variant and the prefab.
            container.QueueCleanEntities();
            Assert.True(em.Exists(enemy));
            Game.Frame(world);

            Assert.False(em.Exists(enemy));
            Assert.True(em.Exists(corpse));
            Assert.True(em.Exists(prefab));
        }

        [Fact]
        public void DisposeEmptiesAndDisposesTheWorld()
        {
            var world = Game.Start();
            var container = Service<WorldContainer>();
            world.EntityManager.Instantiate(container.enemiesEntityDict[EnemyID.Boss_10001]);

            // Dispose runs while an instance still exists, and it must still tear down the world
            // and clear the initialized flag.
            container.Dispose();

            Assert.False(world.IsCreated);
            Assert.False(container.IsECSWorldInitialized);
        }
    }
}
