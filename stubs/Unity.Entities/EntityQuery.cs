// Stand-in for Unity.Entities EntityQuery, ArchetypeChunk, type handles, ComponentDataFromEntity, BufferFromEntity (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Entities
{
    public sealed class EntityQuery : IDisposable
    {
        internal readonly EntityManager m_Em;
        internal readonly EntityQueryDesc m_Desc;
        readonly Type[] m_All, m_Any, m_None;
        readonly bool m_IncludePrefab, m_IncludeDisabled;
        readonly Dictionary<Archetype, bool> m_Match = new Dictionary<Archetype, bool>();

        internal EntityQuery(EntityManager em, EntityQueryDesc desc)
        {
            m_Em = em;
            m_Desc = desc;
            m_All = (desc.All ?? Array.Empty<ComponentType>()).Select(t => t.Type).Distinct().ToArray();
            m_Any = (desc.Any ?? Array.Empty<ComponentType>()).Select(t => t.Type).Distinct().ToArray();
            m_None = (desc.None ?? Array.Empty<ComponentType>()).Select(t => t.Type).Distinct().ToArray();
            var named = m_All.Concat(m_Any).ToArray();
            m_IncludePrefab = (desc.Options & EntityQueryOptions.IncludePrefab) != 0 || named.Contains(typeof(Prefab));
            m_IncludeDisabled = (desc.Options & EntityQueryOptions.IncludeDisabled) != 0 || named.Contains(typeof(Disabled));
        }

        internal static EntityQueryDesc DescFrom(ComponentType[] types) => new EntityQueryDesc
        {
            All = types.Where(t => t.AccessModeType != ComponentType.AccessMode.Exclude).ToArray(),
            None = types.Where(t => t.AccessModeType == ComponentType.AccessMode.Exclude).ToArray(),
        };

        bool Matches(Archetype a)
        {
            if (m_Match.TryGetValue(a, out var r))
                return r;
            r = m_All.All(a.Set.Contains) && (m_Any.Length == 0 || m_Any.Any(a.Set.Contains)) && !m_None.Any(a.Set.Contains)
                && (m_IncludePrefab || !a.Set.Contains(typeof(Prefab)))
                && (m_IncludeDisabled || !a.Set.Contains(typeof(Disabled)));
            m_Match[a] = r;
            return r;
        }

        // Matching entities grouped by archetype (one chunk per distinct component set), in a stable order.
        internal List<(Archetype arch, List<Entity> entities)> Chunks()
        {
            var byArch = new Dictionary<Archetype, List<Entity>>();
            for (int i = 0; i < m_Em.m_Count; i++)
            {
                if (!m_Em.IsAlive(i))
                    continue;
                var a = m_Em.ArchetypeOf(i);
                if (!Matches(a))
                    continue;
                if (!byArch.TryGetValue(a, out var list))
                    byArch[a] = list = new List<Entity>();
                list.Add(new Entity { Index = i, Version = m_Em.m_Versions[i] });
            }
            return byArch.OrderBy(kv => kv.Key.Id).Select(kv => (kv.Key, kv.Value)).ToList();
        }

        internal List<Entity> Snapshot() => Chunks().SelectMany(c => c.entities).ToList();

        internal bool SameAs(EntityQueryDesc desc) => m_Desc.Equals(desc);

        /// <summary>
        /// Both counts give the same number in this stub: change filters and shared-component
        /// filters are never applied, while in Unity CalculateEntityCount honours a query's filters
        /// and the WithoutFiltering form ignores them.
        /// </summary>
        public int CalculateEntityCount() => Snapshot().Count;
        public int CalculateEntityCountWithoutFiltering() => Chunks().Sum(c => c.entities.Count);
        public bool IsEmptyIgnoreFilter => CalculateEntityCountWithoutFiltering() == 0;

        public NativeArray<Entity> ToEntityArray(Allocator allocator)
        {
            var list = Snapshot();
            var a = new NativeArray<Entity>(list.Count, allocator);
            for (int i = 0; i < list.Count; i++)
                a[i] = list[i];
            return a;
        }

        public Entity GetSingletonEntity()
        {
            var list = Snapshot();
            if (list.Count != 1)
                throw new InvalidOperationException($"GetSingleton() requires that exactly one entity exists that matches this query, but there are {list.Count}.");
            return list[0];
        }

        public T GetSingleton<T>() where T : struct, IComponentData => m_Em.GetComponentData<T>(GetSingletonEntity());
        public void SetSingleton<T>(T value) where T : struct, IComponentData => m_Em.SetComponentData(GetSingletonEntity(), value);

        /// <summary>
        /// Empty in this stub, so the query stays in its system's list and keeps caching archetype
        /// matches; in Unity, Dispose releases the query.
        /// </summary>
        public void Dispose() { }
    }

    public struct ComponentTypeHandle<T>
    {
        internal bool m_IsReadOnly;
        /// <summary>
        /// Does nothing in this stub, whereas in Unity Update refreshes the handle for the system's
        /// current frame before a job uses it.
        /// </summary>
        public void Update(SystemBase system) { }
    }

    public struct EntityTypeHandle
    {
    }

    // The arrays handed out for one chunk while a job runs: unmanaged copies, written back to the entities afterwards.
    internal sealed unsafe class ChunkData
    {
        internal readonly EntityManager Em;
        internal readonly Archetype Arch;
        internal readonly Entity[] Entities;
        readonly Dictionary<Type, Binding> m_Arrays = new Dictionary<Type, Binding>();

        internal ChunkData(EntityManager em, Archetype arch, Entity[] entities)
        {
            Em = em;
            Arch = arch;
            Entities = entities;
        }

        abstract class Binding
        {
            internal void* Ptr;
            internal bool Write;
            internal abstract void Finish(ChunkData c);
        }

        sealed class Binding<T> : Binding where T : struct
        {
            internal T[] Original;

            internal override void Finish(ChunkData c)
            {
                if (Write)
                {
                    for (int i = 0; i < Original.Length; i++)
                    {
                        ref T now = ref Unsafe.Add(ref Unsafe.AsRef<T>(Ptr), i);
                        if (!Same(ref now, ref Original[i]) && c.Em.Has(c.Entities[i], typeof(T)))
                            c.Em.SetBoxed(c.Entities[i], typeof(T), now);
                    }
                }
                NativeMemory.Free(Ptr);
            }

            static bool Same(ref T a, ref T b)
            {
                if (RuntimeHelpers.IsReferenceOrContainsReferences<T>())
                    return EqualityComparer<T>.Default.Equals(a, b);
                var size = Unsafe.SizeOf<T>();
                return new ReadOnlySpan<byte>(Unsafe.AsPointer(ref a), size).SequenceEqual(new ReadOnlySpan<byte>(Unsafe.AsPointer(ref b), size));
            }
        }

        internal NativeArray<T> GetArray<T>(bool readOnly, Func<Entity, T> read) where T : struct
        {
            if (!m_Arrays.TryGetValue(typeof(T), out var b))
            {
                var n = Entities.Length;
                var bt = new Binding<T> { Original = new T[n] };
                bt.Ptr = NativeMemory.AllocZeroed((nuint)Math.Max(1, n * Unsafe.SizeOf<T>()));
                for (int i = 0; i < n; i++)
                {
                    bt.Original[i] = read(Entities[i]);
                    Unsafe.Add(ref Unsafe.AsRef<T>(bt.Ptr), i) = bt.Original[i];
                }
                m_Arrays[typeof(T)] = b = bt;
            }
            b.Write |= !readOnly;
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(b.Ptr, Entities.Length, Allocator.None);
        }

        internal void Complete()
        {
            foreach (var b in m_Arrays.Values)
                b.Finish(this);
            m_Arrays.Clear();
        }
    }

    public unsafe struct ArchetypeChunk
    {
        internal ChunkData m_Data;

        public int Count => m_Data.Entities.Length;

        public bool Has<T>(ComponentTypeHandle<T> typeHandle) => m_Data.Arch.Set.Contains(typeof(T));

        public NativeArray<Entity> GetNativeArray(EntityTypeHandle typeHandle) => m_Data.GetArray(true, e => e);

        public NativeArray<T> GetNativeArray<T>(ComponentTypeHandle<T> typeHandle) where T : struct, IComponentData
        {
            if (!m_Data.Arch.Set.Contains(typeof(T)))
                return default;
            var em = m_Data.Em;
            return m_Data.GetArray(typeHandle.m_IsReadOnly, e => (T)em.GetBoxed(e, typeof(T)));
        }
    }

    public struct ComponentDataFromEntity<T> where T : struct, IComponentData
    {
        internal EntityManager m_Em;
        internal bool m_IsReadOnly;

        public bool HasComponent(Entity entity) => m_Em.HasComponent<T>(entity);

        /// <summary>
        /// The setter writes even when the lookup was made read-only, because this stub never
        /// checks m_IsReadOnly; Unity, with collection safety checks on, throws on a write through
        /// a read-only ComponentDataFromEntity.
        /// </summary>
        public T this[Entity entity]
        {
            get => m_Em.GetComponentData<T>(entity);
            set => m_Em.SetComponentData(entity, value);
        }
    }

    public struct BufferFromEntity<T> where T : struct, IBufferElementData
    {
        internal EntityManager m_Em;
        internal bool m_IsReadOnly;

        public bool HasComponent(Entity entity) => m_Em.HasComponent<T>(entity);

        public bool TryGetBuffer(Entity entity, out DynamicBuffer<T> bufferData)
        {
            var has = HasComponent(entity);
            bufferData = has ? m_Em.GetBuffer<T>(entity) : default;
            return has;
        }
    }
}
