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
        }

        [Fact]
        public void TaskCallbacksRunOnceAfterTheFramesJobs()
        {
            var world = Game.Start();
            int taskRuns = 0, endSimRuns = 0;
            world.GetExistingSystem<TaskMasterSystem>().AddUpdateCallback(() => taskRuns++);
            world.GetExistingSystem<EndSimTaskSystem>().AddUpdateCallback(() => endSimRuns++);

            Game.Frames(world, 2);

            Assert.Equal(1, taskRuns);
            Assert.Equal(1, endSimRuns);
            var systems = world.GetExistingSystem<SimulationSystemGroup>().Systems.ToList();
            var endSim = systems.IndexOf(world.GetExistingSystem<EndSimulationEntityCommandBufferSystem>());
            Assert.True(systems.IndexOf(world.GetExistingSystem<TaskMasterSystem>()) < endSim);
            Assert.True(endSim < systems.IndexOf(world.GetExistingSystem<EndSimTaskSystem>()));
        }
    }
}
