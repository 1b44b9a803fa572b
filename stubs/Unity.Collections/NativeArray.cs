// Stand-in for Unity.Collections: Allocator, NativeArray<T> (unmanaged memory), job attributes (stubs/, see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Collections
{
    public enum Allocator
    {
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public static class AllocatorManager
    {
        public const Allocator Persistent = Allocator.Persistent;
    }

    public enum NativeArrayOptions
    {
        ClearMemory = 1
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DeallocateOnJobCompletionAttribute : Attribute
    {
    }

    public unsafe struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal void* m_Buffer;
        internal int m_Length;
        internal Allocator m_AllocatorLabel;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            long bytes = (long)length * Unsafe.SizeOf<T>();
            m_Buffer = UnsafeUtility.Malloc(bytes, 16, allocator);
            m_Length = length;
            m_AllocatorLabel = allocator;
            UnsafeUtility.MemClear(m_Buffer, bytes);
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            CopyFrom(array);
        }

        public int Length => m_Length;

        /// <summary>
        /// No index is checked here, whereas Unity, with collection safety checks on, throws for an
        /// index outside 0 to Length - 1.
        /// </summary>
        public T this[int index]
        {
            get => UnsafeUtility.ReadArrayElement<T>(m_Buffer, index);
            set => UnsafeUtility.WriteArrayElement(m_Buffer, index, value);
        }

        public void Dispose()
        {
            if (m_Buffer != null && m_AllocatorLabel > Allocator.None)
            {
                UnsafeUtility.Free(m_Buffer, m_AllocatorLabel);
            }
            m_Buffer = null;
            m_Length = 0;
        }

        public void CopyFrom(T[] array)
        {
            for (int i = 0; i < m_Length; i++)
            {
                this[i] = array[i];
            }
        }

        public void CopyTo(T[] array)
        {
            for (int i = 0; i < m_Length; i++)
            {
                array[i] = this[i];
            }
        }

        public T[] ToArray()
        {
            var array = new T[m_Length];
            CopyTo(array);
            return array;
        }

        public Enumerator GetEnumerator() => new Enumerator(this);

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct Enumerator : IEnumerator<T>
        {
            private NativeArray<T> m_Array;
            private int m_Index;

            public Enumerator(NativeArray<T> array)
            {
                m_Array = array;
                m_Index = -1;
            }

            public T Current => m_Array[m_Index];

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++m_Index < m_Array.m_Length;

            public void Reset() => m_Index = -1;

            public void Dispose()
            {
            }
        }
    }
}
