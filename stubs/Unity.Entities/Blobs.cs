// Stand-in for Unity.Entities blob assets: BlobBuilder, BlobAssetReference, BlobArray (self-relative offsets), BlobAssetStore (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Entities
{
    public unsafe struct BlobAssetReference<T> : IDisposable, IEquatable<BlobAssetReference<T>> where T : struct
    {
        const int k_Header = 16;
        internal byte* m_Ptr;

        public bool IsCreated => m_Ptr != null;

        public ref T Value
        {
            get
            {
                if (m_Ptr == null)
                    throw new InvalidOperationException("The BlobAssetReference is null.");
                return ref Unsafe.AsRef<T>(m_Ptr);
            }
        }

        public static BlobAssetReference<T> Null => default;

        public void* GetUnsafePtr() => m_Ptr;

        internal static BlobAssetReference<T> Allocate(int length)
        {
            var block = (byte*)NativeMemory.AlignedAlloc((nuint)(length + k_Header), 16);
            *(long*)block = length;
            NativeMemory.Clear(block + k_Header, (nuint)length);
            return new BlobAssetReference<T> { m_Ptr = block + k_Header };
        }

        public static BlobAssetReference<T> Create(void* ptr, int length)
        {
            var r = Allocate(length);
            Buffer.MemoryCopy(ptr, r.m_Ptr, length, length);
            return r;
        }

        public void Dispose()
        {
            if (m_Ptr != null)
                NativeMemory.AlignedFree(m_Ptr - k_Header);
            m_Ptr = null;
        }

        public bool Equals(BlobAssetReference<T> other) => m_Ptr == other.m_Ptr;
        public override bool Equals(object obj) => obj is BlobAssetReference<T> o && Equals(o);
        public override int GetHashCode() => ((IntPtr)m_Ptr).GetHashCode();
        public static bool operator ==(BlobAssetReference<T> a, BlobAssetReference<T> b) => a.m_Ptr == b.m_Ptr;
        public static bool operator !=(BlobAssetReference<T> a, BlobAssetReference<T> b) => a.m_Ptr != b.m_Ptr;
    }

    // An array inside a blob: m_OffsetPtr is the distance in bytes from this field to the first element.
    public unsafe struct BlobArray<T> where T : struct
    {
        internal int m_OffsetPtr;
        internal int m_Length;

        public int Length => m_Length;

        public void* GetUnsafePtr() => m_Length == 0 ? null : (byte*)Unsafe.AsPointer(ref m_OffsetPtr) + m_OffsetPtr;

        public ref T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)m_Length)
                    throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                return ref Unsafe.Add(ref Unsafe.AsRef<T>(GetUnsafePtr()), index);
            }
        }
    }

    public unsafe struct BlobBuilderArray<T> where T : struct
    {
        readonly void* m_Data;
        readonly int m_Length;

        internal BlobBuilderArray(void* data, int length)
        {
            m_Data = data;
            m_Length = length;
        }

        public ref T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)m_Length)
                    throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                return ref Unsafe.Add(ref Unsafe.AsRef<T>(m_Data), index);
            }
        }
    }

    // Each allocation gets its own block (so refs handed out stay put); CreateBlobAssetReference lays them out
    // one after the other and turns every BlobArray into a self-relative offset.
    public unsafe struct BlobBuilder : IDisposable
    {
        sealed class State
        {
            internal readonly List<(IntPtr ptr, int size)> Allocations = new List<(IntPtr, int)>();
            internal readonly List<(IntPtr field, int target, int length)> Patches = new List<(IntPtr, int, int)>();
        }

        State m_State;

        /// <summary>
        /// Both arguments are ignored here and each Alloc gets its own block, whereas Unity's
        /// BlobBuilder carves allocations out of chunks of chunkSize bytes taken from the given
        /// allocator.
        /// </summary>
        public BlobBuilder(Allocator allocator, int chunkSize = 65536) { m_State = new State(); }

        int Alloc(int size)
        {
            var p = NativeMemory.AlignedAlloc((nuint)Math.Max(size, 1), 16);
            NativeMemory.Clear(p, (nuint)Math.Max(size, 1));
            m_State.Allocations.Add(((IntPtr)p, size));
            return m_State.Allocations.Count - 1;
        }

        public ref T ConstructRoot<T>() where T : struct
        {
            if (m_State.Allocations.Count != 0)
                throw new InvalidOperationException("ConstructRoot can only be called once.");
            return ref Unsafe.AsRef<T>((void*)m_State.Allocations[Alloc(Unsafe.SizeOf<T>())].ptr);
        }

        public BlobBuilderArray<T> Allocate<T>(ref BlobArray<T> ptr, int length) where T : struct
        {
            var index = Alloc(Unsafe.SizeOf<T>() * length);
            m_State.Patches.Add(((IntPtr)Unsafe.AsPointer(ref ptr), index, length));
            ptr.m_Length = length;
            return new BlobBuilderArray<T>((void*)m_State.Allocations[index].ptr, length);
        }

        /// <summary>
        /// The allocator argument is ignored and the blob always comes from
        /// NativeMemory.AlignedAlloc, whereas Unity allocates the finished blob with the given
        /// allocator.
        /// </summary>
        public BlobAssetReference<T> CreateBlobAssetReference<T>(Allocator allocator) where T : struct
        {
            var allocs = m_State.Allocations;
            var offsets = new int[allocs.Count];
            int total = 0;
            for (int i = 0; i < allocs.Count; i++)
            {
                offsets[i] = total;
                total += (allocs[i].size + 15) & ~15;
            }
            var result = BlobAssetReference<T>.Allocate(total);
            for (int i = 0; i < allocs.Count; i++)
                Buffer.MemoryCopy((void*)allocs[i].ptr, result.m_Ptr + offsets[i], allocs[i].size, allocs[i].size);
            foreach (var (field, target, length) in m_State.Patches)
            {
                int owner = allocs.FindIndex(a => (long)field >= (long)a.ptr && (long)field < (long)a.ptr + a.size);
                if (owner < 0)
                    throw new InvalidOperationException("BlobBuilder.Allocate was given a BlobArray that is not inside the blob being built.");
                var at = result.m_Ptr + offsets[owner] + ((long)field - (long)allocs[owner].ptr);
                ((int*)at)[0] = length == 0 ? 0 : (int)(result.m_Ptr + offsets[target] - at);
                ((int*)at)[1] = length;
            }
            return result;
        }

        public void Dispose()
        {
            if (m_State == null)
                return;
            foreach (var a in m_State.Allocations)
                NativeMemory.AlignedFree((void*)a.ptr);
            m_State.Allocations.Clear();
            m_State.Patches.Clear();
        }
    }

    /// <summary>
    /// This stub holds and frees nothing, unlike Unity's BlobAssetStore, which caches blob assets
    /// by hash and disposes of them with the store.
    /// </summary>
    public class BlobAssetStore : IDisposable
    {
        public void Dispose() { }
    }
}
