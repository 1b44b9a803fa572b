using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Xunit;

namespace NORDEVEX.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartCreatesTheWorldWithTheGamesSystems()
        {
            var world = Game.Start();

            Assert.NotNull(CoreLifetimeScope.SharedContainer);
            var simulation = world.GetExistingSystem<SimulationSystemGroup>();
            var systems = simulation.Systems.ToList();
            var taskMaster = world.GetExistingSystem<TaskMasterSystem>();
            var endSim = world.GetExistingSystem<EndSimulationEntityCommandBufferSystem>();
            var endSimTask = world.GetExistingSystem<EndSimTaskSystem>();
            Assert.True(systems.IndexOf(taskMaster) < systems.IndexOf(endSim));
            Assert.True(systems.IndexOf(endSim) < systems.IndexOf(endSimTask));
        }

        [Fact]
        public void AuthoringPrefabConvertsWithItsValuesReferencedPrefabsAndBuffers()
        {
            var world = Game.Start();
            var go = new GameObject("Enemy");
            go.transform.position = new Vector3(1f, 0f, 2f);
            var stat = go.AddComponent<UnitStatComponentAuthoring>();
            stat.enemyID = EnemyID.Boss_10001;
            stat.health = 40f;
            stat.maxHealth = 50f;
            var indicator = go.AddComponent<AttackIndicatorComponentAuthoring>();
            indicator.radius = 3f;
            indicator.trackingEntity = new GameObject("Tracked");
            var status = go.AddComponent<StatusEffectComponentAuthoring>();
            status.Values = new[]
            {
                new StatusEffectComponentAuthoring.___StatusEffectComponentGeneratedStruct___ { statusID = StatusEffectID.Slow, duration = 2f },
                new StatusEffectComponentAuthoring.___StatusEffectComponentGeneratedStruct___ { statusID = StatusEffectID.burn, value = 5f },
            };

            var prefab = Game.Convert(world, go);
            var em = world.EntityManager;

            Assert.True(em.HasComponent<Prefab>(prefab));
            Assert.Equal(new float3(1f, 0f, 2f), em.GetComponentData<Translation>(prefab).Value);
            var unitStat = em.GetComponentData<UnitStatComponent>(prefab);
            Assert.Equal(EnemyID.Boss_10001, unitStat.enemyID);
            Assert.Equal(40f, unitStat.health);
            var tracked = em.GetComponentData<AttackIndicatorComponent>(prefab).trackingEntity;
            Assert.Equal(3f, em.GetComponentData<AttackIndicatorComponent>(prefab).radius);
            Assert.True(em.Exists(tracked));
            Assert.True(em.HasComponent<Prefab>(tracked));
            var buffer = em.GetBuffer<StatusEffectComponent>(prefab);
            Assert.Equal(2, buffer.Length);
            Assert.Equal(StatusEffectID.burn, buffer[1].statusID);
            Assert.Equal(5f, buffer[1].value);

            var instance = em.Instantiate(prefab);
            Assert.False(em.HasComponent<Prefab>(instance));
            Assert.Equal(40f, em.GetComponentData<UnitStatComponent>(instance).health);
        }

        [Fact]
        public void TaskCallbacksRunOnceAfterTheFramesJobs()
        {
            var world = Game.Start();
            int taskRuns = 0, endSimRuns = 0;
            world.GetExistingSystem<TaskMasterSystem>().AddUpdateCallback(() => taskRuns++);
            world.GetExistingSystem<EndSimTaskSystem>().AddUpdateCallback(() => endSimRuns++);

            Game.Frame(world);
            Game.Frame(world);

            Assert.Equal(1, taskRuns);
            Assert.Equal(1, endSimRuns);
        }
    }
}
