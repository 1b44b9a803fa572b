// Stand-in for Unity.Physics.Systems: build, step (move + overlap events), export, end-frame (stubs/, see README).
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Physics.Systems
{
    // As in Unity they run in FixedStepSimulationSystemGroup (here once per frame, first in the simulation group),
    // ordered Build -> Step -> Export -> EndFrame.
    [AlwaysUpdateSystem]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateBefore(typeof(StepPhysicsWorld))]
    public class BuildPhysicsWorld : SystemBase
    {
        public PhysicsWorld PhysicsWorld;
        private EntityQuery m_BodyQuery;

        protected override void OnCreate()
        {
            m_BodyQuery = GetEntityQuery(ComponentType.ReadOnly<PhysicsCollider>(), ComponentType.ReadOnly<Translation>());
        }

        protected override unsafe void OnUpdate()
        {
            var dynamicBodies = new List<RigidBody>();
            var staticBodies = new List<RigidBody>();
            var motions = new List<MotionData>();
            var entities = m_BodyQuery.ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var collider = EntityManager.GetComponentData<PhysicsCollider>(entity);
                if (!collider.Value.IsCreated)
                {
                    continue;
                }
                var position = EntityManager.GetComponentData<Translation>(entity).Value;
                var rotation = EntityManager.HasComponent<Rotation>(entity) ? EntityManager.GetComponentData<Rotation>(entity).Value : quaternion.identity;
                var c = collider.ColliderPtr;
                var body = new RigidBody
                {
                    Entity = entity,
                    Collider = collider.Value,
                    WorldFromBody = new RigidTransform(rotation, position),
                    Aabb = Collider.CalculateAabb(c, position, rotation),
                    Filter = c->Header.Filter,
                    Response = c->Header.Material.CollisionResponse
                };
                if (EntityManager.HasComponent<PhysicsVelocity>(entity))
                {
                    dynamicBodies.Add(body);
                    motions.Add(new MotionData
                    {
                        Position = position,
                        Velocity = EntityManager.GetComponentData<PhysicsVelocity>(entity),
                        InverseMass = EntityManager.HasComponent<PhysicsMass>(entity) ? EntityManager.GetComponentData<PhysicsMass>(entity).InverseMass : 0
                    });
                }
                else
                {
                    staticBodies.Add(body);
                }
            }
            entities.Dispose();
            dynamicBodies.AddRange(staticBodies);
            PhysicsWorld = new PhysicsWorld { Bodies = dynamicBodies.ToArray(), Motions = motions.ToArray(), NumDynamicBodies = motions.Count };
        }
    }

    [AlwaysUpdateSystem]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateBefore(typeof(ExportPhysicsWorld))]
    public class StepPhysicsWorld : SystemBase
    {
        private readonly Simulation m_Simulation = new Simulation();
        private EntityQuery m_StepQuery;

        public ISimulation Simulation => m_Simulation;

        protected override void OnCreate()
        {
            m_StepQuery = GetEntityQuery(ComponentType.ReadOnly<PhysicsStep>());
        }

        protected override void OnUpdate()
        {
            var step = PhysicsStep.Default;
            var stepEntities = m_StepQuery.ToEntityArray(Allocator.Temp);
            if (stepEntities.Length > 0)
            {
                step = EntityManager.GetComponentData<PhysicsStep>(stepEntities[0]);
            }
            stepEntities.Dispose();
            var world = World.GetExistingSystem<BuildPhysicsWorld>().PhysicsWorld;
            if (step.SimulationType == SimulationType.NoPhysics)
            {
                m_Simulation.FindEvents(default);
                return;
            }
            // Events come from the positions the world was built with; then bodies move (gravity only with mass).
            m_Simulation.FindEvents(world);
            float dt = Time.DeltaTime;
            // Contacts are not solved in this stub: a body only moves by its velocity, so two
            // colliding bodies pass through each other where Unity would push them apart, and
            // rotation is never integrated.
            for (int i = 0; i < world.NumDynamicBodies; i++)
            {
                ref var m = ref world.Motions[i];
                if (m.InverseMass > 0)
                {
                    m.Velocity.Linear += step.Gravity * dt;
                }
                m.Position += m.Velocity.Linear * dt;
            }
        }
    }

    [AlwaysUpdateSystem]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateBefore(typeof(EndFramePhysicsSystem))]
    public class ExportPhysicsWorld : SystemBase
    {
        protected override void OnUpdate()
        {
            var world = World.GetExistingSystem<BuildPhysicsWorld>().PhysicsWorld;
            for (int i = 0; i < world.NumDynamicBodies; i++)
            {
                var entity = world.Bodies[i].Entity;
                EntityManager.SetComponentData(entity, new Translation { Value = world.Motions[i].Position });
                EntityManager.SetComponentData(entity, world.Motions[i].Velocity);
            }
        }
    }

    [AlwaysUpdateSystem]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderLast = true)]
    public class EndFramePhysicsSystem : SystemBase
    {
        /// <summary>
        /// The body is empty in this stub, because each system above finishes its work inside its
        /// own OnUpdate; in Unity this system gathers the handles of the physics jobs so that later
        /// systems can wait on them.
        /// </summary>
        protected override void OnUpdate()
        {
        }
    }

    public static class PhysicsRuntimeExtensions
    {
        // Jobs complete at once here, so there is no dependency to register.
        public static void RegisterPhysicsRuntimeSystemReadOnly(this SystemBase system)
        {
        }
    }
}
