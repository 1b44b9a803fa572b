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

        /// <summary>
        /// The allocator is ignored and commands go into a managed list.
        /// </summary>
        public EntityCommandBuffer(Allocator allocator) { m_Data = new Data(); }

        void Add(int sortKey, Action<PlaybackState> run) => m_Data.Commands.Add((sortKey, m_Data.Commands.Count, run));

        Entity Placeholder() => new Entity { Index = -(++m_Data.NextPlaceholder), Version = 1 };

        internal Entity Instantiate(int sortKey, Entity prefab)
        {
            var p = Placeholder();
            Add(sortKey, pb => pb.Created[p.Index] = pb.Em.Instantiate(pb.Resolve(prefab)));
            return p;
        }

        internal void DestroyEntity(int sortKey, Entity e) => Add(sortKey, pb => pb.Em.DestroyEntity(pb.Resolve(e)));

        internal void AddComponent(int sortKey, Entity e, Type t, object value) =>
            Add(sortKey, pb => pb.Em.AddBoxed(pb.Resolve(e), t, value == null ? TypeManager.DefaultValue(t) : pb.Fix(value)));

        internal void SetComponent(int sortKey, Entity e, Type t, object value) => Add(sortKey, pb => pb.Em.SetBoxed(pb.Resolve(e), t, pb.Fix(value)));

        public Entity Instantiate(Entity e) => Instantiate(k_MainThreadSortKey, e);
        public void SetComponent<T>(Entity e, T component) where T : struct, IComponentData => SetComponent(k_MainThreadSortKey, e, typeof(T), component);

        public void Playback(EntityManager mgr)
        {
            var pb = new PlaybackState { Em = mgr };
            var commands = m_Data.Commands.OrderBy(c => c.sortKey).ThenBy(c => c.seq).ToList();
            // Clearing the list makes a second Playback do nothing, whereas Unity by default
            // throws when a buffer is played back twice.
            m_Data.Commands.Clear();
            foreach (var c in commands)
                c.run(pb);
        }

        public void Dispose() => m_Data?.Commands.Clear();

        public ParallelWriter AsParallelWriter() => new ParallelWriter { m_Ecb = this };

        public struct ParallelWriter
        {
            internal EntityCommandBuffer m_Ecb;

            /// <summary>
            /// Commands are appended to the shared list without any locking, unlike Unity's
            /// ParallelWriter, which can be used from parallel jobs.
            /// </summary>
            public Entity Instantiate(int sortKey, Entity e) => m_Ecb.Instantiate(sortKey, e);
            public void DestroyEntity(int sortKey, Entity e) => m_Ecb.DestroyEntity(sortKey, e);
            public void AddComponent<T>(int sortKey, Entity e, T component) where T : struct, IComponentData => m_Ecb.AddComponent(sortKey, e, typeof(T), component);
            public void SetComponent<T>(int sortKey, Entity e, T component) where T : struct, IComponentData => m_Ecb.SetComponent(sortKey, e, typeof(T), component);
        }
    }
}
