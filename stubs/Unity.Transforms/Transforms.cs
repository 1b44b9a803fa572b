// Stand-in for Unity.Transforms: transform components and the systems that compose LocalToWorld each frame (stubs/, see README).
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct Translation : IComponentData
    {
        public float3 Value;
    }

    public struct Rotation : IComponentData
    {
        public quaternion Value;
    }

    public struct Scale : IComponentData
    {
        public float Value;
    }

    public struct NonUniformScale : IComponentData
    {
        public float3 Value;
    }

    public struct CompositeScale : IComponentData
    {
        public float4x4 Value;
    }

    public struct LocalToWorld : IComponentData
    {
        public float4x4 Value;

        public float3 Position => new float3(Value.c3.x, Value.c3.y, Value.c3.z);
    }

    public struct LocalToParent : IComponentData
    {
        public float4x4 Value;
    }

    public struct Parent : IComponentData
    {
        public Entity Value;
    }

    [InternalBufferCapacity(8)]
    public struct Child : IBufferElementData
    {
        public Entity Value;
    }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateBefore(typeof(EndSimulationEntityCommandBufferSystem))]
    public class TransformSystemGroup : ComponentSystemGroup { }

    // LocalToWorld of root entities and LocalToParent of children, from Translation, Rotation and scale.
    [UpdateInGroup(typeof(TransformSystemGroup))]
    public class TRSToLocalToWorldSystem : SystemBase
    {
        EntityQuery m_Query;

        internal static float4x4 Compose(EntityManager em, Entity e)
        {
            var t = em.HasComponent<Translation>(e) ? em.GetComponentData<Translation>(e).Value : float3.zero;
            var r = em.HasComponent<Rotation>(e) ? em.GetComponentData<Rotation>(e).Value : quaternion.identity;
            if (em.HasComponent<NonUniformScale>(e))
                return float4x4.TRS(t, r, em.GetComponentData<NonUniformScale>(e).Value);
            if (em.HasComponent<Scale>(e))
                return float4x4.TRS(t, r, new float3(em.GetComponentData<Scale>(e).Value));
            if (em.HasComponent<CompositeScale>(e))
                return math.mul(new float4x4(r, t), em.GetComponentData<CompositeScale>(e).Value);
            return new float4x4(r, t);
        }

        protected override void OnCreate()
        {
            m_Query = GetEntityQuery(new EntityQueryDesc
            {
                Any = new ComponentType[] { typeof(Translation), typeof(Rotation), typeof(Scale), typeof(NonUniformScale), typeof(CompositeScale) },
            });
        }

        /// <summary>
        /// Updates one entity at a time on the main thread through EntityManager, unlike Unity's
        /// transform systems, which schedule jobs over chunks.
        /// </summary>
        protected override void OnUpdate()
        {
            var em = EntityManager;
            foreach (var e in m_Query.Snapshot())
            {
                // Children get their LocalToParent here, a task that Unity gives to a separate
                // TRSToLocalToParentSystem.
                if (em.HasComponent<Parent>(e))
                {
                    if (em.HasComponent<LocalToParent>(e))
                        em.SetComponentData(e, new LocalToParent { Value = Compose(em, e) });
                }
                else if (em.HasComponent<LocalToWorld>(e))
                    em.SetComponentData(e, new LocalToWorld { Value = Compose(em, e) });
            }
        }
    }

    // LocalToWorld of children: the parent's LocalToWorld times LocalToParent, parents first.
    [UpdateInGroup(typeof(TransformSystemGroup))]
    [UpdateAfter(typeof(TRSToLocalToWorldSystem))]
    public class LocalToParentSystem : SystemBase
    {
        EntityQuery m_Query;

        protected override void OnCreate()
        {
            m_Query = GetEntityQuery(typeof(Parent), typeof(LocalToParent), typeof(LocalToWorld));
        }

        protected override void OnUpdate()
        {
            var em = EntityManager;
            var done = new HashSet<Entity>();
            void Update(Entity e, int depth)
            {
                if (done.Contains(e) || depth > 64)
                    return;
                var parent = em.GetComponentData<Parent>(e).Value;
                if (!em.HasComponent<LocalToWorld>(parent))
                    return;
                if (em.HasComponent<Parent>(parent) && em.HasComponent<LocalToParent>(parent))
                    Update(parent, depth + 1);
                done.Add(e);
                var ltw = math.mul(em.GetComponentData<LocalToWorld>(parent).Value, em.GetComponentData<LocalToParent>(e).Value);
                em.SetComponentData(e, new LocalToWorld { Value = ltw });
            }
            foreach (var e in m_Query.Snapshot())
                Update(e, 0);
        }
    }
}
