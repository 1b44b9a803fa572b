// Stand-in for Unity.Physics world, simulation events and event jobs (stubs/, see README).
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace Unity.Physics
{
    internal struct RigidBody
    {
        public Entity Entity;
        public BlobAssetReference<Collider> Collider;
        public RigidTransform WorldFromBody;
        public Aabb Aabb;
        public CollisionFilter Filter;
        public CollisionResponsePolicy Response;
    }

    internal struct MotionData
    {
        public float3 Position;
        public PhysicsVelocity Velocity;
        public float InverseMass;
    }

    // Bodies as gathered by BuildPhysicsWorld: dynamic bodies (with PhysicsVelocity) first, then static ones.
    public struct PhysicsWorld
    {
        internal RigidBody[] Bodies;
        internal MotionData[] Motions;
        internal int NumDynamicBodies;
    }

    public interface ISimulation
    {
    }

    public sealed class Simulation : ISimulation
    {
        internal readonly List<TriggerEvent> TriggerEvents = new List<TriggerEvent>();
        internal readonly List<CollisionEvent> CollisionEvents = new List<CollisionEvent>();

        // Plain overlap test: every pair with a dynamic body whose bounds overlap, whose filters agree and, for a pair
        // with a sphere, whose shapes touch.
        internal void FindEvents(in PhysicsWorld world)
        {
            TriggerEvents.Clear();
            CollisionEvents.Clear();
            var bodies = world.Bodies;
            if (bodies == null)
            {
                return;
            }
            for (int a = 0; a < world.NumDynamicBodies; a++)
            {
                for (int b = a + 1; b < bodies.Length; b++)
                {
                    var ra = bodies[a].Response;
                    var rb = bodies[b].Response;
                    if (ra == CollisionResponsePolicy.None || rb == CollisionResponsePolicy.None
                        || !CollisionFilter.IsCollisionEnabled(bodies[a].Filter, bodies[b].Filter) || !bodies[a].Aabb.Overlaps(bodies[b].Aabb)
                        || !Touch(bodies[a], bodies[b]) || !Touch(bodies[b], bodies[a]))
                    {
                        continue;
                    }
                    if (ra == CollisionResponsePolicy.RaiseTriggerEvents || rb == CollisionResponsePolicy.RaiseTriggerEvents)
                    {
                        // ColliderKeyA and ColliderKeyB stay Empty even when a body is a compound,
                        // whereas Unity names the child collider that was touched.
                        TriggerEvents.Add(new TriggerEvent
                        {
                            EntityA = bodies[a].Entity, EntityB = bodies[b].Entity, BodyIndexA = a, BodyIndexB = b,
                            ColliderKeyA = ColliderKey.Empty, ColliderKeyB = ColliderKey.Empty
                        });
                    }
                    else if (ra == CollisionResponsePolicy.CollideRaiseCollisionEvents || rb == CollisionResponsePolicy.CollideRaiseCollisionEvents)
                    {
                        CollisionEvents.Add(new CollisionEvent
                        {
                            EntityA = bodies[a].Entity, EntityB = bodies[b].Entity, BodyIndexA = a, BodyIndexB = b,
                            ColliderKeyA = ColliderKey.Empty, ColliderKeyB = ColliderKey.Empty
                        });
                    }
                }
            }
        }

        // A sphere touches another sphere within the sum of the radii, a box within its radius of the box's nearest
        // point; other pairs are left to their bounds.
        static unsafe bool Touch(in RigidBody sphere, in RigidBody other)
        {
            if (sphere.Collider.Value.Type != ColliderType.Sphere)
            {
                return true;
            }
            var s = ((SphereCollider*)sphere.Collider.GetUnsafePtr())->m_Geometry;
            var centre = sphere.WorldFromBody.pos + math.rotate(sphere.WorldFromBody.rot, s.Center);
            var t = other.WorldFromBody;
            switch (other.Collider.Value.Type)
            {
                case ColliderType.Sphere:
                {
                    var o = ((SphereCollider*)other.Collider.GetUnsafePtr())->m_Geometry;
                    return math.distance(centre, t.pos + math.rotate(t.rot, o.Center)) <= s.Radius + o.Radius;
                }
                case ColliderType.Box:
                {
                    var g = ((BoxCollider*)other.Collider.GetUnsafePtr())->m_Geometry;
                    var rot = math.mul(t.rot, g.Orientation).value;
                    var local = math.rotate(new quaternion(-rot.x, -rot.y, -rot.z, rot.w), centre - (t.pos + math.rotate(t.rot, g.Center)));
                    return math.length(local - math.max(g.Size * -0.5f, math.min(g.Size * 0.5f, local))) <= s.Radius;
                }
            }
            return true;
        }
    }

    public interface ISimulationEvent<T> : IComparable<T> where T : struct, ISimulationEvent<T>
    {
        Entity EntityA { get; }
        Entity EntityB { get; }
        int BodyIndexA { get; }
        int BodyIndexB { get; }
        ColliderKey ColliderKeyA { get; }
        ColliderKey ColliderKeyB { get; }
    }

    public static class ISimulationEventUtilities
    {
        public static int CompareEvents<T>(T thisEvent, T other) where T : struct, ISimulationEvent<T>
        {
            int i = thisEvent.EntityA.Index.CompareTo(other.EntityA.Index);
            if (i == 0)
            {
                i = thisEvent.EntityB.Index.CompareTo(other.EntityB.Index);
            }
            if (i == 0)
            {
                i = thisEvent.ColliderKeyA.Value.CompareTo(other.ColliderKeyA.Value);
            }
            if (i == 0)
            {
                i = thisEvent.ColliderKeyB.Value.CompareTo(other.ColliderKeyB.Value);
            }
            return i;
        }
    }

    public struct TriggerEvent : ISimulationEvent<TriggerEvent>
    {
        public Entity EntityA { get; internal set; }
        public Entity EntityB { get; internal set; }
        public int BodyIndexA { get; internal set; }
        public int BodyIndexB { get; internal set; }
        public ColliderKey ColliderKeyA { get; internal set; }
        public ColliderKey ColliderKeyB { get; internal set; }

        public int CompareTo(TriggerEvent other) => ISimulationEventUtilities.CompareEvents(this, other);
    }

    public struct CollisionEvent : ISimulationEvent<CollisionEvent>
    {
        public Entity EntityA { get; internal set; }
        public Entity EntityB { get; internal set; }
        public int BodyIndexA { get; internal set; }
        public int BodyIndexB { get; internal set; }
        public ColliderKey ColliderKeyA { get; internal set; }
        public ColliderKey ColliderKeyB { get; internal set; }

        public int CompareTo(CollisionEvent other) => ISimulationEventUtilities.CompareEvents(this, other);

        public struct Details
        {
            public float3 AverageContactPointPosition;
        }

        // The contact point is taken as the centre of the two bodies' overlapping bounds.
        public Details CalculateDetails(ref PhysicsWorld physicsWorld)
        {
            var a = physicsWorld.Bodies[BodyIndexA].Aabb;
            var b = physicsWorld.Bodies[BodyIndexB].Aabb;
            return new Details { AverageContactPointPosition = (math.max(a.Min, b.Min) + math.min(a.Max, b.Max)) * 0.5f };
        }
    }

    public interface ITriggerEventsJob
    {
        void Execute(TriggerEvent triggerEvent);
    }

    public interface ICollisionEventsJob
    {
        void Execute(CollisionEvent collisionEvent);
    }

    public static class ITriggerEventJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, ISimulation simulation, JobHandle inputDeps) where T : struct, ITriggerEventsJob
        {
            // Unlike Unity, which schedules a job and returns its handle, this stub runs Execute
            // on the calling thread for each trigger event from the last step, in the order they
            // were found, and returns a default handle, so all the work is done once Schedule
            // returns.
            inputDeps.Complete();
            foreach (var e in ((Simulation)simulation).TriggerEvents)
            {
                jobData.Execute(e);
            }
            return default;
        }
    }

    public static class ICollisionEventJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, ISimulation simulation, JobHandle inputDeps) where T : struct, ICollisionEventsJob
        {
            // As with trigger events, Execute runs at once on the calling thread for each
            // collision event and a default handle is returned, instead of a job being scheduled
            // as in Unity.
            inputDeps.Complete();
            foreach (var e in ((Simulation)simulation).CollisionEvents)
            {
                jobData.Execute(e);
            }
            return default;
        }
    }
}
