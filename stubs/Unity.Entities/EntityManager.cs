// Stand-in for Unity.Entities.EntityManager and DynamicBuffer: per-entity component storage grouped by archetype (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Collections;

namespace Unity.Entities
{
    internal static class TypeManager
    {
        static readonly List<Type> s_Types = new List<Type> { null };
        static readonly Dictionary<Type, int> s_Index = new Dictionary<Type, int>();

        internal static int GetTypeIndex(Type t)
        {
            lock (s_Types)
            {
                if (!s_Index.TryGetValue(t, out var i))
                {
                    i = s_Types.Count;
                    s_Types.Add(t);
                    s_Index[t] = i;
                }
                return i;
            }
        }

        internal static Type GetType(int index)
        {
            lock (s_Types)
            {
                return s_Types[index];
            }
        }

        internal static bool IsBuffer(Type t) => typeof(IBufferElementData).IsAssignableFrom(t);

        static readonly Dictionary<Type, Func<object>> s_Defaults = new Dictionary<Type, Func<object>>();

        // The value an entity holds right after AddComponent: default struct, empty buffer, or null object.
        internal static object DefaultValue(Type t)
        {
            Func<object> f;
            lock (s_Defaults)
            {
                if (!s_Defaults.TryGetValue(t, out f))
                {
                    if (IsBuffer(t))
                    {
                        var bt = typeof(BufferStore<>).MakeGenericType(t);
                        f = () => Activator.CreateInstance(bt);
                    }
                    else if (t.IsValueType)
                        f = () => Activator.CreateInstance(t);
                    else
                        f = () => null;
                    s_Defaults[t] = f;
                }
            }
            return f();
        }
    }

    // Replaces Entity values found in component data (fields, nested structs, buffer elements).
    internal static class EntityRemap
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type t)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(t, out var f))
                    return f;
                s_Fields[t] = Array.Empty<FieldInfo>();
                f = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.FieldType == typeof(Entity) ||
                                (x.FieldType.IsValueType && !x.FieldType.IsPrimitive && !x.FieldType.IsEnum && !x.FieldType.IsPointer && Fields(x.FieldType).Length > 0))
                    .ToArray();
                s_Fields[t] = f;
                return f;
            }
        }

        internal static bool HasEntities(Type t) => t != null && t.IsValueType && Fields(t).Length > 0;

        // Returns the value with its entities remapped; boxed values are changed in place.
        internal static object Remap(object boxed, Func<Entity, Entity> map)
        {
            if (boxed == null)
                return null;
            if (boxed is BufferStore b)
            {
                b.Remap(map);
                return boxed;
            }
            if (boxed is Entity e)
                return map(e);
            var fields = Fields(boxed.GetType());
            foreach (var f in fields)
                f.SetValue(boxed, Remap(f.GetValue(boxed), map));
            return boxed;
        }
    }

    internal sealed class Archetype
    {
        internal readonly Type[] Types;
        internal readonly HashSet<Type> Set;
        internal readonly int Id;
        internal readonly Dictionary<Type, Archetype> Added = new Dictionary<Type, Archetype>();
        internal readonly Dictionary<Type, Archetype> Removed = new Dictionary<Type, Archetype>();

        internal Archetype(Type[] types, int id)
        {
            Types = types;
            Set = new HashSet<Type>(types);
            Id = id;
        }
    }

    internal abstract class BufferStore
    {
        internal abstract BufferStore Clone();
        internal abstract void Remap(Func<Entity, Entity> map);
    }

    internal sealed class BufferStore<T> : BufferStore where T : struct
    {
        internal T[] Items = new T[8];
        internal int Length;

        internal void EnsureCapacity(int n)
        {
            if (Items.Length < n)
                Array.Resize(ref Items, Math.Max(n, Items.Length * 2));
        }

        internal override BufferStore Clone() => new BufferStore<T> { Items = (T[])Items.Clone(), Length = Length };

        internal override void Remap(Func<Entity, Entity> map)
        {
            if (!EntityRemap.HasEntities(typeof(T)))
                return;
            for (int i = 0; i < Length; i++)
                Items[i] = (T)EntityRemap.Remap(Items[i], map);
        }
    }

    public unsafe struct DynamicBuffer<T> where T : struct
    {
        /// <summary>
        /// The buffer points straight at the entity's store, so it stays usable after structural
        /// changes, which Unity's safety checks reject.
        /// </summary>
        internal BufferStore<T> m_Store;

        internal DynamicBuffer(BufferStore<T> store) { m_Store = store; }

        public int Length
        {
            get => m_Store.Length;
            set => ResizeUninitialized(value);
        }

        public T this[int index]
        {
            get => ElementAt(index);
            set => ElementAt(index) = value;
        }

        public ref T ElementAt(int index)
        {
            if ((uint)index >= (uint)m_Store.Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range in DynamicBuffer of '{m_Store.Length}' Length.");
            return ref m_Store.Items[index];
        }

        public int Add(T elem)
        {
            m_Store.EnsureCapacity(m_Store.Length + 1);
            m_Store.Items[m_Store.Length] = elem;
            return m_Store.Length++;
        }

        public void RemoveAt(int index) => RemoveRange(index, 1);

        public void RemoveRange(int index, int count)
        {
            if (index < 0 || count < 0 || index + count > m_Store.Length)
                throw new IndexOutOfRangeException($"Range {index}+{count} is out of range in DynamicBuffer of '{m_Store.Length}' Length.");
            Array.Copy(m_Store.Items, index + count, m_Store.Items, index, m_Store.Length - index - count);
            m_Store.Length -= count;
            Array.Clear(m_Store.Items, m_Store.Length, count);
        }

        /// <summary>
        /// Growing a buffer here gives default elements, because slots past Length are cleared on
        /// shrink and on removal, whereas Unity leaves the new elements uninitialized.
        /// </summary>
        public void ResizeUninitialized(int length)
        {
            m_Store.EnsureCapacity(length);
            if (length < m_Store.Length)
                Array.Clear(m_Store.Items, length, m_Store.Length - length);
            m_Store.Length = length;
        }

        public Enumerator GetEnumerator() => new Enumerator(m_Store);

        public struct Enumerator
        {
            readonly BufferStore<T> m_Store;
            int m_Index;

            internal Enumerator(BufferStore<T> s)
            {
                m_Store = s;
                m_Index = -1;
            }

            public bool MoveNext() => ++m_Index < m_Store.Length;
            public T Current => m_Store.Items[m_Index];
        }
    }

    public sealed class EntityManager
    {
        internal int[] m_Versions = new int[64];
        internal Dictionary<Type, object>[] m_Comps = new Dictionary<Type, object>[64];
        internal Archetype[] m_Arch = new Archetype[64];
        internal string[] m_Names = new string[64];
        internal int m_Count;
        readonly Stack<int> m_Free = new Stack<int>();
        readonly Dictionary<string, Archetype> m_Archetypes = new Dictionary<string, Archetype>();
        internal readonly List<Archetype> m_ArchetypeList = new List<Archetype>();
        readonly Archetype m_Empty;
        EntityQuery m_Universal;

        public World World { get; }

        internal EntityManager(World world)
        {
            World = world;
            m_Empty = GetArchetype(Array.Empty<Type>());
        }

        // ---- archetypes

        Archetype GetArchetype(IEnumerable<Type> types)
        {
            var sorted = types.Distinct().OrderBy(t => t.FullName, StringComparer.Ordinal).ToArray();
            var key = string.Join(";", sorted.Select(t => t.AssemblyQualifiedName));
            if (!m_Archetypes.TryGetValue(key, out var a))
            {
                a = new Archetype(sorted, m_ArchetypeList.Count);
                m_Archetypes[key] = a;
                m_ArchetypeList.Add(a);
            }
            return a;
        }

        Archetype With(Archetype a, Type t)
        {
            if (!a.Added.TryGetValue(t, out var r))
                a.Added[t] = r = GetArchetype(a.Types.Append(t));
            return r;
        }

        Archetype Without(Archetype a, Type t)
        {
            if (!a.Removed.TryGetValue(t, out var r))
                a.Removed[t] = r = GetArchetype(a.Types.Where(x => x != t));
            return r;
        }

        // ---- raw storage

        internal Dictionary<Type, object> Comps(Entity e)
        {
            if (!Exists(e))
                throw new ArgumentException($"{e} does not exist.");
            return m_Comps[e.Index];
        }

        internal bool Has(Entity e, Type t) => Exists(e) && m_Comps[e.Index].ContainsKey(t);

        internal object GetBoxed(Entity e, Type t)
        {
            if (!Comps(e).TryGetValue(t, out var v))
                throw new ArgumentException($"A component with type:{t.Name} has not been added to the entity {e}.");
            return v;
        }

        internal void SetBoxed(Entity e, Type t, object value)
        {
            var c = Comps(e);
            if (!c.ContainsKey(t))
                throw new ArgumentException($"A component with type:{t.Name} has not been added to the entity {e}.");
            c[t] = value;
        }

        internal bool AddBoxed(Entity e, Type t, object value)
        {
            var c = Comps(e);
            if (c.ContainsKey(t))
            {
                if (value != null)
                    c[t] = value;
                return false;
            }
            c[t] = value;
            m_Arch[e.Index] = With(m_Arch[e.Index], t);
            return true;
        }

        internal Archetype ArchetypeOf(int index) => m_Arch[index];

        internal bool IsAlive(int index) => m_Comps[index] != null;

        // ---- entities

        public bool Exists(Entity e) =>
            e.Index >= 0 && e.Index < m_Count && m_Versions[e.Index] == e.Version && m_Comps[e.Index] != null;

        Entity NewEntity()
        {
            int i;
            if (m_Free.Count > 0)
                i = m_Free.Pop();
            else
            {
                i = m_Count++;
                if (i == m_Versions.Length)
                {
                    Array.Resize(ref m_Versions, i * 2);
                    Array.Resize(ref m_Comps, i * 2);
                    Array.Resize(ref m_Arch, i * 2);
                    Array.Resize(ref m_Names, i * 2);
                }
                m_Versions[i] = 1;
            }
            m_Comps[i] = new Dictionary<Type, object>();
            m_Arch[i] = m_Empty;
            m_Names[i] = null;
            return new Entity { Index = i, Version = m_Versions[i] };
        }

        public Entity CreateEntity() => NewEntity();

        public Entity CreateEntity(params ComponentType[] types)
        {
            var e = NewEntity();
            foreach (var t in types)
                AddComponent(e, t);
            return e;
        }

        public Entity Instantiate(Entity srcEntity)
        {
            var src = Comps(srcEntity);
            if (!src.TryGetValue(typeof(LinkedEntityGroup), out var g))
                return Clone(srcEntity, null);
            var group = (BufferStore<LinkedEntityGroup>)g;
            var map = new Dictionary<Entity, Entity>();
            var olds = new List<Entity>();
            for (int i = 0; i < group.Length; i++)
            {
                var old = group.Items[i].Value;
                if (Exists(old) && !map.ContainsKey(old))
                {
                    map[old] = NewEntity();
                    olds.Add(old);
                }
            }
            if (!map.ContainsKey(srcEntity))
            {
                map[srcEntity] = NewEntity();
                olds.Add(srcEntity);
            }
            Func<Entity, Entity> remap = x => map.TryGetValue(x, out var n) ? n : x;
            foreach (var old in olds)
                Clone(old, remap, map[old]);
            return map[srcEntity];
        }

        Entity Clone(Entity src, Func<Entity, Entity> remap, Entity dst = default)
        {
            if (dst == Entity.Null)
                dst = NewEntity();
            var from = m_Comps[src.Index];
            var to = m_Comps[dst.Index];
            foreach (var kv in from)
            {
                if (kv.Key == typeof(Prefab))
                    continue;
                var v = kv.Value is BufferStore b ? b.Clone() : RuntimeHelpers.GetObjectValue(kv.Value);
                if (remap != null && (v is BufferStore || EntityRemap.HasEntities(kv.Key)))
                    v = EntityRemap.Remap(v, remap);
                to[kv.Key] = v;
            }
            if (to.TryGetValue(typeof(CompanionLink), out var l) && l is CompanionLink link && link.Companion)
            {
                var clone = UnityEngine.Object.Instantiate(link.Companion);
                to[typeof(CompanionLink)] = new CompanionLink { Companion = clone, Owned = true };
                foreach (var key in to.Keys.ToList())
                    if (to[key] is UnityEngine.Component c && !(c is UnityEngine.Transform) && c.gameObject == link.Companion)
                        to[key] = clone.GetComponent(key);
            }
            m_Arch[dst.Index] = m_Arch[src.Index].Set.Contains(typeof(Prefab)) ? Without(m_Arch[src.Index], typeof(Prefab)) : m_Arch[src.Index];
            m_Names[dst.Index] = m_Names[src.Index];
            return dst;
        }

        public void DestroyEntity(Entity e)
        {
            if (!Exists(e))
                return;
            var c = m_Comps[e.Index];
            c.TryGetValue(typeof(LinkedEntityGroup), out var g);
            if (c.TryGetValue(typeof(CompanionLink), out var l) && l is CompanionLink link && link.Owned)
                UnityEngine.Object.Destroy(link.Companion);
            m_Comps[e.Index] = null;
            m_Arch[e.Index] = null;
            m_Versions[e.Index]++;
            m_Free.Push(e.Index);
            if (g is BufferStore<LinkedEntityGroup> group)
                for (int i = 0; i < group.Length; i++)
                    DestroyEntity(group.Items[i].Value);
        }

        public void DestroyEntity(NativeArray<Entity> entities)
        {
            for (int i = 0; i < entities.Length; i++)
                DestroyEntity(entities[i]);
        }

        public void DestroyEntity(EntityQuery query)
        {
            foreach (var e in query.Snapshot())
                DestroyEntity(e);
        }

        public EntityQuery UniversalQuery => m_Universal ??= CreateEntityQuery(new EntityQueryDesc
        {
            Options = EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabled
        });

        public void SetName(Entity e, string name)
        {
            Comps(e);
            m_Names[e.Index] = name;
        }

        // ---- components

        public bool HasComponent<T>(Entity e) => Has(e, typeof(T));

        public bool AddComponent<T>(Entity e) => AddComponent(e, ComponentType.ReadWrite<T>());

        public bool AddComponent(Entity e, ComponentType type)
        {
            if (Has(e, type.Type))
                return false;
            return AddBoxed(e, type.Type, TypeManager.DefaultValue(type.Type));
        }

        public void AddComponents(Entity e, ComponentTypes types)
        {
            for (int i = 0; i < types.Length; i++)
                AddComponent(e, types.GetComponentType(i));
        }

        public bool AddComponentData<T>(Entity e, T componentData) where T : struct, IComponentData =>
            AddBoxed(e, typeof(T), componentData);

        public bool RemoveComponent<T>(Entity e) => RemoveComponent(e, ComponentType.ReadWrite<T>());

        public bool RemoveComponent(Entity e, ComponentType type)
        {
            if (!Has(e, type.Type))
                return false;
            m_Comps[e.Index].Remove(type.Type);
            m_Arch[e.Index] = Without(m_Arch[e.Index], type.Type);
            return true;
        }

        public void RemoveComponent(Entity e, ComponentTypes types)
        {
            for (int i = 0; i < types.Length; i++)
                RemoveComponent(e, types.GetComponentType(i));
        }

        /// <summary>
        /// For a zero-sized tag component this returns a default value, whereas Unity throws,
        /// because zero-sized components cannot be read.
        /// </summary>
        public T GetComponentData<T>(Entity e) where T : struct, IComponentData => (T)GetBoxed(e, typeof(T));

        public void SetComponentData<T>(Entity e, T componentData) where T : struct, IComponentData =>
            SetBoxed(e, typeof(T), componentData);

        public DynamicBuffer<T> AddBuffer<T>(Entity e) where T : struct, IBufferElementData
        {
            AddComponent<T>(e);
            return GetBuffer<T>(e);
        }

        /// <summary>
        /// isReadOnly is ignored here, whereas Unity uses it to mark the buffer read-only for its
        /// safety checks.
        /// </summary>
        public DynamicBuffer<T> GetBuffer<T>(Entity e, bool isReadOnly = false) where T : struct, IBufferElementData =>
            new DynamicBuffer<T>((BufferStore<T>)GetBoxed(e, typeof(T)));

        public void AddSharedComponentData<T>(Entity e, T componentData) where T : struct, ISharedComponentData =>
            AddBoxed(e, typeof(T), componentData);

        public T GetSharedComponentData<T>(Entity e) where T : struct, ISharedComponentData => (T)GetBoxed(e, typeof(T));

        public void SetSharedComponentData<T>(Entity e, T componentData) where T : struct, ISharedComponentData =>
            SetBoxed(e, typeof(T), componentData);

        public void AddComponentObject(Entity e, object componentData) => AddBoxed(e, componentData.GetType(), componentData);

        public T GetComponentObject<T>(Entity e) => (T)GetBoxed(e, typeof(T));

        public NativeArray<ComponentType> GetComponentTypes(Entity e, Allocator allocator = Allocator.Temp)
        {
            Comps(e);
            var types = m_Arch[e.Index].Types;
            var a = new NativeArray<ComponentType>(types.Length, allocator);
            for (int i = 0; i < types.Length; i++)
                a[i] = types[i];
            return a;
        }

        // ---- queries

        public EntityQuery CreateEntityQuery(params ComponentType[] requiredComponents) => new EntityQuery(this, EntityQuery.DescFrom(requiredComponents));

        /// <summary>
        /// Only the first description is used, whereas Unity matches entities that fit any of the
        /// descriptions given.
        /// </summary>
        public EntityQuery CreateEntityQuery(params EntityQueryDesc[] queryDesc) => new EntityQuery(this, queryDesc[0]);

        internal void Clear()
        {
            Array.Clear(m_Comps, 0, m_Comps.Length);
            m_Count = 0;
            m_Free.Clear();
        }
    }
}
