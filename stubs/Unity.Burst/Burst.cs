// Stand-in for Unity.Burst: inert BurstCompile/NoAlias attributes, SharedStatic<T> (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Burst
{
    public enum FloatMode
    {
        Default = 0
    }

    public enum FloatPrecision
    {
        Standard = 0
    }

    /// <summary>
    /// Marking code with this attribute changes nothing here: it runs as ordinary managed C#,
    /// whereas Burst compiles it to native code.
    /// </summary>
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
    // The files only import this namespace.
    internal static class NamespacePlaceholder { }
}
