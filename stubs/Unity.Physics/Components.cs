// Stand-in for Unity.Physics components and settings: PhysicsCollider, PhysicsVelocity, PhysicsMass, PhysicsStep (stubs/, see README).
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    public unsafe struct PhysicsCollider : IComponentData
    {
        public BlobAssetReference<Collider> Value;

        public Collider* ColliderPtr => (Collider*)Value.GetUnsafePtr();
    }

    public struct PhysicsVelocity : IComponentData
    {
        /// <summary>
        /// Unity's PhysicsVelocity also has an Angular part; here a body has only linear velocity,
        /// so nothing is ever spun.
        /// </summary>
        public float3 Linear;
    }

    public struct PhysicsMass : IComponentData
    {
        public float InverseMass;
        public float3 InverseInertia;
    }

    public enum SimulationType
    {
        NoPhysics,
        UnityPhysics
    }

    public static class Solver
    {
        public struct StabilizationHeuristicSettings
        {
            public static readonly StabilizationHeuristicSettings Default = default;
        }
    }

    public struct PhysicsStep : IComponentData
    {
        public SimulationType SimulationType;
        public float3 Gravity;
        public int SolverIterationCount;
        public Solver.StabilizationHeuristicSettings SolverStabilizationHeuristicSettings;
        public byte MultiThreaded;
        public byte SynchronizeCollisionWorld;

        public static readonly PhysicsStep Default = new PhysicsStep
        {
            SimulationType = SimulationType.UnityPhysics,
            Gravity = new float3(0, -9.81f, 0),
            SolverIterationCount = 4,
            MultiThreaded = 1
        };
    }

    // Named by a using alias in src; no queries are made.
    public struct RaycastHit
    {
    }
}

namespace Unity.Physics.Extensions
{
    public static class PhysicsComponentExtensions
    {
        public static void ApplyLinearImpulse(this ref PhysicsVelocity velocity, in PhysicsMass mass, in float3 impulse)
        {
            velocity.Linear += impulse * mass.InverseMass;
        }
    }
}
