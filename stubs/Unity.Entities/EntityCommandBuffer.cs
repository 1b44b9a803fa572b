// Stand-in for Unity.Entities.EntityCommandBuffer (+ ParallelWriter): records commands, plays them back in sort-key then recording order (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    public struct EntityCommandBuffer : IDisposable
    {
        const int k_MainThreadSortKey = int.MaxValue;

        internal sealed class Data
        {
            internal readonly List<(int sortKey, int seq, Action<PlaybackState> run)> Commands = new List<(int, int, Action<PlaybackState>)>();
            internal int NextPlaceholder;
        }

        internal sealed class PlaybackState
        {
            internal EntityManager Em;
            internal readonly Dictionary<int, Entity> Created = new Dictionary<int, Entity>();

            internal Entity Resolve(Entity e)
            {
                if (e.Index >= 0)
                    return e;
                if (!Created.TryGetValue(e.Index, out var real))
                    throw new InvalidOperationException($"{e} is a deferred entity created by another EntityCommandBuffer or not yet played back.");
                return real;
            }

            internal object Fix(object value) => EntityRemap.Remap(value, Resolve);
        }

        internal Data m_Data;

        public EntityCommandBuffer(Allocator allocator) { m_Data = new Data(); }

        public bool IsCreated => m_Data != null;

        void Add(int sortKey, Action<PlaybackState> run) => m_Data.Commands.Add((sortKey, m_Data.Commands.Count, run));

        Entity Placeholder() => new Entity { Index = -(++m_Data.NextPlaceholder), Version = 1 };

        internal Entity CreateEntity(int sortKey)
        {
            var p = Placeholder();
            Add(sortKey, pb => pb.Created[p.Index] = pb.Em.CreateEntity());
            return p;
        }

        internal Entity Instantiate(int sortKey, Entity prefab)
        {
            var p = Placeholder();
            Add(sortKey, pb => pb.Created[p.Index] = pb.Em.Instantiate(pb.Resolve(prefab)));
            return p;
        }

        internal void DestroyEntity(int sortKey, Entity e) => Add(sortKey, pb => pb.Em.DestroyEntity(pb.Resolve(e)));

        internal void AddComponent(int sortKey, Entity e, Type t, object value) =>
            Add(sortKey, pb => pb.Em.AddBoxed(pb.Resolve(e), t, value == null ? TypeManager.DefaultValue(t) : pb.Fix(value)));

        internal void AddComponent(int sortKey, Entity e, ComponentType t) => Add(sortKey, pb => pb.Em.AddComponent(pb.Resolve(e), t));

        internal void SetComponent(int sortKey, Entity e, Type t, object value) => Add(sortKey, pb => pb.Em.SetBoxed(pb.Resolve(e), t, pb.Fix(value)));

        internal void RemoveComponent(int sortKey, Entity e, ComponentType t) => Add(sortKey, pb => pb.Em.RemoveComponent(pb.Resolve(e), t));

        internal DynamicBuffer<T> AddBuffer<T>(int sortKey, Entity e, bool set) where T : struct, IBufferElementData
        {
            var store = new BufferStore<T>();
            Add(sortKey, pb =>
            {
                var target = pb.Resolve(e);
                if (set && !pb.Em.HasComponent<T>(target))
                    throw new ArgumentException($"A component with type:{typeof(T).Name} has not been added to the entity {target}.");
                pb.Em.m_Comps[target.Index].Remove(typeof(T));
                pb.Em.AddBoxed(target, typeof(T), pb.Fix(store.Clone()));
            });
            return new DynamicBuffer<T>(store);
        }

        internal void AppendToBuffer<T>(int sortKey, Entity e, T element) where T : struct, IBufferElementData =>
            Add(sortKey, pb => pb.Em.GetBuffer<T>(pb.Resolve(e)).Add((T)pb.Fix(element)));

        public Entity CreateEntity() => CreateEntity(k_MainThreadSortKey);
        public Entity Instantiate(Entity e) => Instantiate(k_MainThreadSortKey, e);
        public void DestroyEntity(Entity e) => DestroyEntity(k_MainThreadSortKey, e);
        public void AddComponent<T>(Entity e, T component) where T : struct, IComponentData => AddComponent(k_MainThreadSortKey, e, typeof(T), component);
        public void AddComponent<T>(Entity e) => AddComponent(k_MainThreadSortKey, e, ComponentType.ReadWrite<T>());
        public void AddComponent(Entity e, ComponentType componentType) => AddComponent(k_MainThreadSortKey, e, componentType);
        public void SetComponent<T>(Entity e, T component) where T : struct, IComponentData => SetComponent(k_MainThreadSortKey, e, typeof(T), component);
        public void RemoveComponent<T>(Entity e) => RemoveComponent(k_MainThreadSortKey, e, ComponentType.ReadWrite<T>());
        public void RemoveComponent(Entity e, ComponentType componentType) => RemoveComponent(k_MainThreadSortKey, e, componentType);
        public DynamicBuffer<T> AddBuffer<T>(Entity e) where T : struct, IBufferElementData => AddBuffer<T>(k_MainThreadSortKey, e, false);
        public DynamicBuffer<T> SetBuffer<T>(Entity e) where T : struct, IBufferElementData => AddBuffer<T>(k_MainThreadSortKey, e, true);
        public void AppendToBuffer<T>(Entity e, T element) where T : struct, IBufferElementData => AppendToBuffer(k_MainThreadSortKey, e, element);
        public void AddSharedComponent<T>(Entity e, T component) where T : struct, ISharedComponentData => AddComponent(k_MainThreadSortKey, e, typeof(T), component);
        public void SetSharedComponent<T>(Entity e, T component) where T : struct, ISharedComponentData => SetComponent(k_MainThreadSortKey, e, typeof(T), component);

        public void Playback(EntityManager mgr)
        {
            var pb = new PlaybackState { Em = mgr };
            var commands = m_Data.Commands.OrderBy(c => c.sortKey).ThenBy(c => c.seq).ToList();
            m_Data.Commands.Clear();
            foreach (var c in commands)
                c.run(pb);
        }

        public void Dispose() => m_Data?.Commands.Clear();

        public ParallelWriter AsParallelWriter() => new ParallelWriter { m_Ecb = this };

        public struct ParallelWriter
        {
            internal EntityCommandBuffer m_Ecb;

            public Entity CreateEntity(int sortKey) => m_Ecb.CreateEntity(sortKey);
            public Entity Instantiate(int sortKey, Entity e) => m_Ecb.Instantiate(sortKey, e);
            public void DestroyEntity(int sortKey, Entity e) => m_Ecb.DestroyEntity(sortKey, e);
            public void AddComponent<T>(int sortKey, Entity e, T component) where T : struct, IComponentData => m_Ecb.AddComponent(sortKey, e, typeof(T), component);
            public void AddComponent<T>(int sortKey, Entity e) => m_Ecb.AddComponent(sortKey, e, ComponentType.ReadWrite<T>());
            public void AddComponent(int sortKey, Entity e, ComponentType componentType) => m_Ecb.AddComponent(sortKey, e, componentType);
            public void SetComponent<T>(int sortKey, Entity e, T component) where T : struct, IComponentData => m_Ecb.SetComponent(sortKey, e, typeof(T), component);
            public void RemoveComponent<T>(int sortKey, Entity e) => m_Ecb.RemoveComponent(sortKey, e, ComponentType.ReadWrite<T>());
            public void RemoveComponent(int sortKey, Entity e, ComponentType componentType) => m_Ecb.RemoveComponent(sortKey, e, componentType);
            public DynamicBuffer<T> AddBuffer<T>(int sortKey, Entity e) where T : struct, IBufferElementData => m_Ecb.AddBuffer<T>(sortKey, e, false);
            public DynamicBuffer<T> SetBuffer<T>(int sortKey, Entity e) where T : struct, IBufferElementData => m_Ecb.AddBuffer<T>(sortKey, e, true);
            public void AppendToBuffer<T>(int sortKey, Entity e, T element) where T : struct, IBufferElementData => m_Ecb.AppendToBuffer(sortKey, e, element);
            public void AddSharedComponent<T>(int sortKey, Entity e, T component) where T : struct, ISharedComponentData => m_Ecb.AddComponent(sortKey, e, typeof(T), component);
            public void SetSharedComponent<T>(int sortKey, Entity e, T component) where T : struct, ISharedComponentData => m_Ecb.SetComponent(sortKey, e, typeof(T), component);
        }
    }
}
