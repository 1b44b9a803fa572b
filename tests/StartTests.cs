/*
 * Tests the game's setup helpers. Each test builds a fresh world with Game.Start, then either
 * converts GameObjects through Game.Convert and reads the entities back through the EntityManager,
 * or steps frames with Game.Frames and checks when registered callbacks ran. The first test checks
 * one prefab conversion in detail, the second sweeps the assembly's conversion classes by
 * reflection, and the third checks where the task systems sit in the simulation group.
 */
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
        /// <summary>
        /// Converts one GameObject carrying three authoring components and expects an entity tagged
        /// Prefab. The GameObject referenced as trackingEntity must itself become an existing
        /// prefab entity. The two status entries must arrive as a two-element buffer in array
        /// order, so buffer[1] is the burn entry with value 5.
        /// </summary>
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
                new StatusEffectComponentAuthoring.StatusEffectElement { statusID = StatusEffectID.Slow, duration = 2f },
                new StatusEffectComponentAuthoring.StatusEffectElement { statusID = StatusEffectID.burn, value = 5f },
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

        // For every authoring class: its number fields reach the component of its name.
        [Fact]
        public void EveryAuthoringClassBakesItsNumberFieldsIntoItsComponent()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            // The status-effect class is excluded because its values land in a
            // StatusEffectComponent buffer, as the first test shows, and GetComponentData cannot
            // read a buffer. The lower bound of 66 makes the test fail if the scan finds too few
            // classes.
            var authorings = typeof(UnitStatComponentAuthoring).Assembly.GetTypes()
                .Where(t => typeof(IConvertGameObjectToEntity).IsAssignableFrom(t) && t != typeof(StatusEffectComponentAuthoring)).ToList();
            Assert.True(authorings.Count >= 66);
            foreach (var t in authorings)
            {
                var authoring = new GameObject(t.Name).AddComponent(t);
                var fields = t.GetFields().Where(f => f.FieldType == typeof(float) || f.FieldType == typeof(int)).ToList();
                // Every public float or int field is set to 7. A field that is copied keeps 7 on
                // the entity, while one left at its default reads 0 and fails the comparison.
                fields.ForEach(f => f.SetValue(authoring, System.Convert.ChangeType(7, f.FieldType)));
                var entity = Game.Convert(world, authoring.gameObject);
                // The component type is found by dropping "Authoring" from the class name. The
                // search covers this assembly plus the one holding CompositeScale, so transform
                // components match too. Single throws if no value type, or more than one, has that
                // name.
                var type = t.Assembly.GetTypes().Concat(typeof(CompositeScale).Assembly.GetTypes()).Single(c => c.IsValueType && c.Name == t.Name.Replace("Authoring", ""));
                Assert.True(em.GetComponentTypes(entity).ToArray().Contains(new ComponentType(type)), t.Name);
                // GetComponentData is generic, so it is bound to the runtime type by reflection.
                // The boxed result is then compared with the authoring class field by field, by
                // name.
                var data = typeof(EntityManager).GetMethod("GetComponentData").MakeGenericMethod(type).Invoke(em, new object[] { entity });
                Assert.All(fields, f => Assert.Equal(f.GetValue(authoring), type.GetField(f.Name).GetValue(data)));
            }
        }

        /// <summary>
        /// Two frames are run, but each callback is expected exactly once. In the
        /// SimulationSystemGroup's list, TaskMasterSystem must come before
        /// EndSimulationEntityCommandBufferSystem and EndSimTaskSystem after it.
        /// </summary>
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
