// Stand-in for Unity.Burst: inert BurstCompile/BurstDiscard/NoAlias attributes, SharedStatic<T>, Unity.Burst.Intrinsics.v128 (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Burst
{
    public enum FloatMode
    {
        Default = 0,
        Strict = 1,
        Deterministic = 2,
        Fast = 3
    }

    public enum FloatPrecision
    {
        Standard = 0,
        High = 1,
        Medium = 2,
        Low = 3
    }

    public sealed class BurstCompileAttribute : Attribute
    {
        public BurstCompileAttribute()
        {
        }

        public BurstCompileAttribute(FloatPrecision floatPrecision, FloatMode floatMode)
        {
            FloatPrecision = floatPrecision;
            FloatMode = floatMode;
        }

        public FloatMode FloatMode { get; set; }

        public FloatPrecision FloatPrecision { get; set; }

        public bool CompileSynchronously { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class BurstDiscardAttribute : Attribute
    {
    }

    public sealed class NoAliasAttribute : Attribute
    {
    }

    // One zeroed block of unmanaged memory per key, kept for the life of the process.
    public readonly unsafe struct SharedStatic<T> where T : struct
    {
        private static readonly Dictionary<(long, long), IntPtr> s_Blocks = new Dictionary<(long, long), IntPtr>();
        private readonly void* m_Buffer;

        private SharedStatic(void* buffer)
        {
            m_Buffer = buffer;
        }

        public ref T Data => ref Unsafe.AsRef<T>(m_Buffer);

        public static SharedStatic<T> GetOrCreate<TContext>(uint alignment = 0)
        {
            return GetOrCreateUnsafe(alignment, typeof(TContext).TypeHandle.Value.ToInt64(), 0);
        }

        public static SharedStatic<T> GetOrCreateUnsafe(uint alignment, long hashCode, long subHashCode)
        {
            lock (s_Blocks)
            {
                if (!s_Blocks.TryGetValue((hashCode, subHashCode), out var block))
                {
                    block = (IntPtr)NativeMemory.AllocZeroed((nuint)Math.Max(Unsafe.SizeOf<T>(), 1));
                    s_Blocks.Add((hashCode, subHashCode), block);
                }
                return new SharedStatic<T>((void*)block);
            }
        }
    }
}

namespace Unity.Burst.Intrinsics
{
    // A 128-bit lane mask value; the files only import this namespace.
    public struct v128
    {
        public ulong ULong0;
        public ulong ULong1;
    }
}
