// Stand-in for Unity.Collections: NativeParallelHashMap, NativeParallelMultiHashMap, NativeParallelHashSet (stubs/, see README).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    internal sealed class HashStore<TStore>
    {
        public TStore Items;
        public int Count; // values held (multi-hash map)
        public int Capacity;

        // Add grows the capacity; a ParallelWriter add past capacity throws, as in Unity.
        public void Reserve(int count, bool grow)
        {
            if (count < Capacity)
            {
                return;
            }
            if (!grow)
            {
                throw new InvalidOperationException($"Hash container is full (capacity {Capacity})");
            }
            Capacity = Math.Max(Capacity * 2, 1);
        }
    }

    public struct KeyValue<TKey, TValue>
    {
        public TKey Key { get; internal set; }

        public TValue Value { get; internal set; }
    }

    public struct NativeParallelHashMap<TKey, TValue> : IDisposable, IEnumerable<KeyValue<TKey, TValue>>
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        private HashStore<Dictionary<TKey, TValue>> m_Store;

        public NativeParallelHashMap(int capacity, Allocator allocator)
        {
            m_Store = new HashStore<Dictionary<TKey, TValue>> { Items = new Dictionary<TKey, TValue>(), Capacity = capacity };
        }

        public int Count() => m_Store.Items.Count;

        public int Capacity
        {
            get => m_Store.Capacity;
            set => m_Store.Capacity = Math.Max(value, m_Store.Items.Count);
        }

        public TValue this[TKey key]
        {
            get => m_Store.Items[key];
            set
            {
                if (!TryAdd(key, value))
                {
                    m_Store.Items[key] = value;
                }
            }
        }

        public bool TryAdd(TKey key, TValue value) => TryAdd(key, value, true);

        internal bool TryAdd(TKey key, TValue value, bool grow)
        {
            var store = m_Store;
            if (store.Items.ContainsKey(key))
            {
                return false;
            }
            store.Reserve(store.Items.Count, grow);
            store.Items.Add(key, value);
            return true;
        }

        public void Add(TKey key, TValue value)
        {
            if (!TryAdd(key, value))
            {
                throw new ArgumentException($"An item with the same key has already been added: {key}");
            }
        }

        public bool TryGetValue(TKey key, out TValue item) => m_Store.Items.TryGetValue(key, out item);

        public bool ContainsKey(TKey key) => m_Store.Items.ContainsKey(key);

        public bool Remove(TKey key) => m_Store.Items.Remove(key);

        public void Clear() => m_Store.Items.Clear();

        public NativeArray<TKey> GetKeyArray(Allocator allocator)
        {
            var keys = new TKey[m_Store.Items.Count];
            m_Store.Items.Keys.CopyTo(keys, 0);
            return new NativeArray<TKey>(keys, allocator);
        }

        public IEnumerator<KeyValue<TKey, TValue>> GetEnumerator()
        {
            foreach (var pair in m_Store.Items)
            {
                yield return new KeyValue<TKey, TValue> { Key = pair.Key, Value = pair.Value };
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Only this copy drops its store: other copies keep working on the same data, whereas
        /// Unity frees the memory for every copy and, with safety checks on, they throw once it is
        /// disposed. The multi-hash map and hash set below do the same.
        /// </summary>
        public void Dispose() => m_Store = null;
    }

    public struct NativeParallelMultiHashMapIterator<TKey> where TKey : struct
    {
        internal TKey key;
        internal int NextEntryIndex;
    }

    public struct NativeParallelMultiHashMap<TKey, TValue> : IDisposable, IEnumerable<KeyValue<TKey, TValue>>
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        // Values of one key are handed out newest first, as Unity's bucket chains do.
        private HashStore<Dictionary<TKey, List<TValue>>> m_Store;

        public NativeParallelMultiHashMap(int capacity, Allocator allocator)
        {
            m_Store = new HashStore<Dictionary<TKey, List<TValue>>> { Items = new Dictionary<TKey, List<TValue>>(), Capacity = capacity };
        }

        public int Count() => m_Store.Count;

        public int Capacity
        {
            get => m_Store.Capacity;
            set => m_Store.Capacity = Math.Max(value, m_Store.Count);
        }

        public void Add(TKey key, TValue item) => Add(key, item, true);

        internal void Add(TKey key, TValue item, bool grow)
        {
            var store = m_Store;
            store.Reserve(store.Count, grow);
            if (!store.Items.TryGetValue(key, out var values))
            {
                store.Items.Add(key, values = new List<TValue>());
            }
            values.Add(item);
            store.Count++;
        }

        public bool TryGetFirstValue(TKey key, out TValue item, out NativeParallelMultiHashMapIterator<TKey> it)
        {
            it = new NativeParallelMultiHashMapIterator<TKey> { key = key, NextEntryIndex = CountValuesForKey(key) };
            return TryGetNextValue(out item, ref it);
        }

        public bool TryGetNextValue(out TValue item, ref NativeParallelMultiHashMapIterator<TKey> it)
        {
            item = default;
            if (it.NextEntryIndex <= 0 || !m_Store.Items.TryGetValue(it.key, out var values))
            {
                return false;
            }
            it.NextEntryIndex = Math.Min(it.NextEntryIndex, values.Count) - 1;
            if (it.NextEntryIndex < 0)
            {
                return false;
            }
            item = values[it.NextEntryIndex];
            return true;
        }

        public bool ContainsKey(TKey key) => m_Store.Items.ContainsKey(key);

        public int CountValuesForKey(TKey key) => m_Store.Items.TryGetValue(key, out var values) ? values.Count : 0;

        public int Remove(TKey key)
        {
            int count = CountValuesForKey(key);
            m_Store.Items.Remove(key);
            m_Store.Count -= count;
            return count;
        }

        public void Clear()
        {
            m_Store.Items.Clear();
            m_Store.Count = 0;
        }

        public (NativeArray<TKey>, int) GetUniqueKeyArray(Allocator allocator)
        {
            // The array holds each key once, so its length equals the returned count; Unity's
            // array has one slot per value, with the sorted unique keys at the front and the count
            // marking where they end. Keys are sorted here only when TKey is comparable, whereas
            // Unity requires it to be.
            var keys = new TKey[m_Store.Items.Count];
            m_Store.Items.Keys.CopyTo(keys, 0);
            if (typeof(IComparable<TKey>).IsAssignableFrom(typeof(TKey)))
            {
                Array.Sort(keys);
            }
            return (new NativeArray<TKey>(keys, allocator), keys.Length);
        }

        public IEnumerator<KeyValue<TKey, TValue>> GetEnumerator()
        {
            foreach (var pair in m_Store.Items)
            {
                for (int i = pair.Value.Count - 1; i >= 0; i--)
                {
                    yield return new KeyValue<TKey, TValue> { Key = pair.Key, Value = pair.Value[i] };
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() => m_Store = null;

        public ParallelWriter AsParallelWriter() => new ParallelWriter { m_Map = this };

        public struct ParallelWriter
        {
            internal NativeParallelMultiHashMap<TKey, TValue> m_Map;

            public void Add(TKey key, TValue item)
            {
                lock (m_Map.m_Store)
                {
                    m_Map.Add(key, item, false);
                }
            }
        }
    }

    public struct NativeParallelHashSet<T> : IDisposable, IEnumerable<T> where T : struct, IEquatable<T>
    {
        private HashStore<HashSet<T>> m_Store;

        public NativeParallelHashSet(int capacity, Allocator allocator)
        {
            m_Store = new HashStore<HashSet<T>> { Items = new HashSet<T>(), Capacity = capacity };
        }

        public int Count() => m_Store.Items.Count;

        public bool Add(T item) => Add(item, true);

        internal bool Add(T item, bool grow)
        {
            var store = m_Store;
            if (store.Items.Contains(item))
            {
                return false;
            }
            store.Reserve(store.Items.Count, grow);
            return store.Items.Add(item);
        }

        public bool Contains(T item) => m_Store.Items.Contains(item);

        public void Clear() => m_Store.Items.Clear();

        public NativeArray<T> ToNativeArray(Allocator allocator)
        {
            var items = new T[m_Store.Items.Count];
            m_Store.Items.CopyTo(items);
            return new NativeArray<T>(items, allocator);
        }

        public HashSet<T>.Enumerator GetEnumerator() => m_Store.Items.GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() => m_Store = null;
    }
}
