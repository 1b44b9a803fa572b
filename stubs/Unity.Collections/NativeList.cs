// Stand-in for Unity.Collections: NativeList<T> (unmanaged memory shared by copies), NativeSortExtension (stubs/, see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Collections
{
    internal unsafe struct UnsafeListData
    {
        public void* Ptr;
        public int Length;
        public int Capacity;
        public Allocator Allocator;
    }

    public unsafe struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal UnsafeListData* m_ListData;

        public NativeList(Allocator allocator) : this(1, allocator)
        {
        }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            m_ListData = (UnsafeListData*)UnsafeUtility.Malloc(sizeof(UnsafeListData), 16, allocator);
            *m_ListData = default;
            m_ListData->Allocator = allocator;
            Capacity = initialCapacity;
        }

        public int Length
        {
            get => m_ListData->Length;
            set
            {
                if (value > Capacity)
                {
                    Capacity = value;
                }
                if (value > m_ListData->Length)
                {
                    long size = Unsafe.SizeOf<T>();
                    UnsafeUtility.MemClear((byte*)m_ListData->Ptr + m_ListData->Length * size, (value - m_ListData->Length) * size);
                }
                m_ListData->Length = value;
            }
        }

        public int Capacity
        {
            get => m_ListData->Capacity;
            set
            {
                // A value below Length is raised to Length here, whereas Unity throws
                // ArgumentOutOfRangeException with safety checks on.
                int capacity = Math.Max(Math.Max(value, m_ListData->Length), 1);
                long size = Unsafe.SizeOf<T>();
                void* ptr = UnsafeUtility.Malloc(capacity * size, 16, m_ListData->Allocator);
                if (m_ListData->Ptr != null)
                {
                    UnsafeUtility.MemCpy(ptr, m_ListData->Ptr, m_ListData->Length * size);
                    UnsafeUtility.Free(m_ListData->Ptr, m_ListData->Allocator);
                }
                m_ListData->Ptr = ptr;
                m_ListData->Capacity = capacity;
            }
        }

        /// <summary>
        /// No index is checked here, whereas Unity, with collection safety checks on, throws for an
        /// index outside 0 to Length - 1.
        /// </summary>
        public T this[int index]
        {
            get => UnsafeUtility.ReadArrayElement<T>(m_ListData->Ptr, index);
            set => UnsafeUtility.WriteArrayElement(m_ListData->Ptr, index, value);
        }

        public void Add(in T value)
        {
            if (m_ListData->Length == m_ListData->Capacity)
            {
                Capacity = m_ListData->Capacity * 2;
            }
            AddNoResize(value);
        }

        public void AddNoResize(T value) => AsParallelWriter().AddNoResize(value);

        public void AddRange(NativeArray<T> array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                Add(array[i]);
            }
        }

        public void RemoveAt(int index)
        {
            var span = AsSpan();
            span.Slice(index + 1).CopyTo(span.Slice(index));
            m_ListData->Length--;
        }

        public void Clear() => m_ListData->Length = 0;

        internal Span<T> AsSpan() => MemoryMarshal.CreateSpan(ref Unsafe.AsRef<T>(m_ListData->Ptr), m_ListData->Length);

        public NativeArray<T> AsArray()
        {
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(m_ListData->Ptr, m_ListData->Length, Allocator.None);
        }

        public void Dispose()
        {
            if (m_ListData != null)
            {
                UnsafeUtility.Free(m_ListData->Ptr, m_ListData->Allocator);
                UnsafeUtility.Free(m_ListData, m_ListData->Allocator);
            }
            m_ListData = null;
        }

        public NativeArray<T>.Enumerator GetEnumerator() => AsArray().GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public ParallelWriter AsParallelWriter() => new ParallelWriter { ListData = m_ListData };

        public struct ParallelWriter
        {
            internal UnsafeListData* ListData;

            public void AddNoResize(T value)
            {
                int index = Interlocked.Increment(ref ListData->Length) - 1;
                if (index >= ListData->Capacity)
                {
                    Interlocked.Decrement(ref ListData->Length);
                    throw new InvalidOperationException($"AddNoResize: length {index + 1} exceeds capacity {ListData->Capacity}");
                }
                UnsafeUtility.WriteArrayElement(ListData->Ptr, index, value);
            }
        }
    }

    public static class NativeSortExtension
    {
        public static void Sort<T, U>(this NativeList<T> list, U comp) where T : struct where U : IComparer<T>
        {
            list.AsSpan().Sort(comp);
        }
    }
}
