// Stand-in for Unity.Collections.LowLevel.Unsafe: UnsafeUtility, NativeArrayUnsafeUtility (stubs/, see README).
using System;
using System.Runtime.InteropServices;
using SysUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static void* Malloc(long size, int alignment, Allocator allocator)
        {
            // The allocator is ignored: every block comes from the process heap, aligned to at
            // least 16 bytes, and lives until Free, whereas Unity releases Temp memory at the end
            // of the frame.
            return NativeMemory.AlignedAlloc((nuint)Math.Max(size, 1), (nuint)Math.Max(alignment, 16));
        }

        public static void Free(void* memory, Allocator allocator)
        {
            NativeMemory.AlignedFree(memory);
        }

        public static void MemCpy(void* destination, void* source, long size)
        {
            Buffer.MemoryCopy(source, destination, size, size);
        }

        public static void MemClear(void* destination, long size)
        {
            NativeMemory.Clear(destination, (nuint)size);
        }

        public static T ReadArrayElement<T>(void* source, int index) => SysUnsafe.Add(ref SysUnsafe.AsRef<T>(source), index);

        public static void WriteArrayElement<T>(void* destination, int index, T value)
        {
            SysUnsafe.Add(ref SysUnsafe.AsRef<T>(destination), index) = value;
        }

        public static ref T ArrayElementAsRef<T>(void* ptr, int index) where T : struct
        {
            return ref SysUnsafe.Add(ref SysUnsafe.AsRef<T>(ptr), index);
        }
    }

    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray.m_Buffer;

        public static void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray.m_Buffer;

        // Wraps memory the array does not own: Dispose leaves it alone.
        public static NativeArray<T> ConvertExistingDataToNativeArray<T>(void* dataPointer, int length, Allocator allocator)
            where T : struct
        {
            return new NativeArray<T> { m_Buffer = dataPointer, m_Length = length, m_AllocatorLabel = Allocator.None };
        }
    }
}
