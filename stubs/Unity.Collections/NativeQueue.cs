// Stand-in for Unity.Collections: NativeQueue<T> and its ParallelWriter (stubs/, see README).
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Collections
{
    public struct NativeQueue<T> : IDisposable where T : struct
    {
        private Queue<T> m_Queue;

        public NativeQueue(Allocator allocator)
        {
            m_Queue = new Queue<T>();
        }

        public bool IsCreated => m_Queue != null;

        public int Count => m_Queue.Count;

        public bool IsEmpty() => m_Queue.Count == 0;

        public void Enqueue(T value) => m_Queue.Enqueue(value);

        public T Dequeue() => m_Queue.Dequeue();

        public bool TryDequeue(out T item) => m_Queue.TryDequeue(out item);

        public void Clear() => m_Queue.Clear();

        public NativeArray<T> ToArray(Allocator allocator) => new NativeArray<T>(m_Queue.ToArray(), allocator);

        public void Dispose() => m_Queue = null;

        public JobHandle Dispose(JobHandle inputDeps)
        {
            Dispose();
            return default;
        }

        public ParallelWriter AsParallelWriter() => new ParallelWriter { m_Queue = m_Queue };

        public struct ParallelWriter
        {
            internal Queue<T> m_Queue;

            public void Enqueue(T value)
            {
                lock (m_Queue)
                {
                    m_Queue.Enqueue(value);
                }
            }
        }
    }
}
