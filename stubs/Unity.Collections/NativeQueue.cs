// Stand-in for Unity.Collections: NativeQueue<T> and its ParallelWriter (stubs/, see README).
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeQueue<T> : IDisposable where T : struct
    {
        private Queue<T> m_Queue;

        /// <summary>
        /// The allocator is ignored here, whereas Unity allocates the queue's native memory with
        /// it.
        /// </summary>
        public NativeQueue(Allocator allocator)
        {
            m_Queue = new Queue<T>();
        }

        public bool TryDequeue(out T item) => m_Queue.TryDequeue(out item);

        public void Dispose() => m_Queue = null;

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
