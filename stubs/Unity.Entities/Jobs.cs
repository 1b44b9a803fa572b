// Stand-in for Unity.Entities Entities.ForEach, Job.WithCode, IJobEntity, IJobEntityBatchWithIndex and InternalCompilerInterface: all run at once (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Entities
{
    // Calls a method once per matching entity, its parameters read by reflection; ref parameters are written back.
    internal static class LambdaRunner
    {
        enum Kind { Entity, Index, ThreadIndex, Component, Buffer }

        sealed class Param
        {
            internal Kind Kind;
            internal Type Type;
            internal bool WriteBack;
            internal Func<object, object> MakeBuffer;
        }

        static readonly Dictionary<MethodInfo, Param[]> s_Params = new Dictionary<MethodInfo, Param[]>();

        static Param[] Params(MethodInfo m)
        {
            lock (s_Params)
            {
                if (s_Params.TryGetValue(m, out var ps))
                    return ps;
                ps = m.GetParameters().Select(p =>
                {
                    var t = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                    if (t == typeof(Entity))
                        return new Param { Kind = Kind.Entity };
                    if (t == typeof(int))
                        return new Param { Kind = p.Name == "nativeThreadIndex" ? Kind.ThreadIndex : Kind.Index };
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(DynamicBuffer<>))
                    {
                        var et = t.GetGenericArguments()[0];
                        var make = typeof(LambdaRunner).GetMethod(nameof(MakeBuffer), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(et);
                        return new Param { Kind = Kind.Buffer, Type = et, MakeBuffer = (Func<object, object>)make.CreateDelegate(typeof(Func<object, object>)) };
                    }
                    return new Param { Kind = Kind.Component, Type = t, WriteBack = p.ParameterType.IsByRef && !p.IsIn && t.IsValueType };
                }).ToArray();
                s_Params[m] = ps;
                return ps;
            }
        }

        static object MakeBuffer<T>(object store) where T : struct => new DynamicBuffer<T>((BufferStore<T>)store);

        internal static ComponentType[] QueryTypes(MethodInfo m) =>
            Params(m).Where(p => p.Kind == Kind.Component || p.Kind == Kind.Buffer).Select(p => (ComponentType)p.Type).ToArray();

        internal static void Run(EntityQuery query, MethodInfo method, object target)
        {
            var em = query.m_Em;
            var ps = Params(method);
            var args = new object[ps.Length];
            var entities = query.Snapshot();
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];
                if (!em.Exists(e))
                    continue;
                var comps = em.m_Comps[e.Index];
                bool ok = true;
                for (int a = 0; a < ps.Length && ok; a++)
                {
                    var p = ps[a];
                    switch (p.Kind)
                    {
                        case Kind.Entity: args[a] = e; break;
                        case Kind.Index: args[a] = i; break;
                        // nativeThreadIndex is always 0 in this stub, since every lambda runs on
                        // the calling thread, unlike Unity, which passes the index of the worker
                        // thread running it.
                        case Kind.ThreadIndex: args[a] = 0; break;
                        default:
                            ok = comps.TryGetValue(p.Type, out var v);
                            args[a] = p.Kind == Kind.Buffer ? p.MakeBuffer(v) : RuntimeHelpers.GetObjectValue(v);
                            break;
                    }
                }
                if (!ok)
                    continue;
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                for (int a = 0; a < ps.Length; a++)
                    if (ps[a].WriteBack && em.Has(e, ps[a].Type))
                        em.m_Comps[e.Index][ps[a].Type] = args[a];
            }
        }

        internal static void DisposeOnCompletion(object job)
        {
            foreach (var f in job.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.GetCustomAttributes().Any(a => a.GetType().Name == "DeallocateOnJobCompletionAttribute"))
                    (f.GetValue(job) as IDisposable)?.Dispose();
        }

        internal static EntityQuery CurrentQuery(ComponentType[] all)
        {
            var system = ComponentSystemBase.s_Current;
            return system != null
                ? system.GetEntityQuery(all)
                : World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(all);
        }
    }

    public class ForEachLambdaJobDescription
    {
        readonly ComponentSystemBase m_System;
        readonly List<ComponentType> m_All = new List<ComponentType>();
        readonly List<ComponentType> m_Any = new List<ComponentType>();
        readonly List<ComponentType> m_None = new List<ComponentType>();
        Delegate m_Lambda;

        internal ForEachLambdaJobDescription(ComponentSystemBase system) { m_System = system; }

        ForEachLambdaJobDescription All(params Type[] types)
        {
            m_All.AddRange(types.Select(t => (ComponentType)t));
            return this;
        }

        public ForEachLambdaJobDescription WithAll<T1>() => All(typeof(T1));
        public ForEachLambdaJobDescription WithAll<T1, T2>() => All(typeof(T1), typeof(T2));
        public ForEachLambdaJobDescription WithAll<T1, T2, T3>() => All(typeof(T1), typeof(T2), typeof(T3));
        public ForEachLambdaJobDescription WithAll<T1, T2, T3, T4, T5>() => All(typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5));
        public ForEachLambdaJobDescription WithAll<T1, T2, T3, T4, T5, T6>() => All(typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6));

        public ForEachLambdaJobDescription WithAny<T1, T2>() { m_Any.Add(typeof(T1)); m_Any.Add(typeof(T2)); return this; }
        public ForEachLambdaJobDescription WithNone<T1>() { m_None.Add(typeof(T1)); return this; }

        /// <summary>
        /// WithName, WithBurst and WithReadOnly ignore their arguments in this stub, which compiles
        /// nothing with Burst and adds no safety checks, unlike Unity, which names the job,
        /// Burst-compiles it and marks captured containers read-only.
        /// </summary>
        public ForEachLambdaJobDescription WithName(string name) => this;
        public ForEachLambdaJobDescription WithBurst(FloatMode floatMode = FloatMode.Default, FloatPrecision floatPrecision = FloatPrecision.Standard, bool synchronousCompilation = false) => this;
        public ForEachLambdaJobDescription WithReadOnly<T>(T capturedVariable) => this;

        public ForEachLambdaJobDescription ForEach(Delegate lambda)
        {
            m_Lambda = lambda;
            return this;
        }

        internal void Execute()
        {
            var method = m_Lambda.Method;
            var query = m_System.GetEntityQuery(new EntityQueryDesc
            {
                All = LambdaRunner.QueryTypes(method).Concat(m_All).ToArray(),
                Any = m_Any.ToArray(),
                None = m_None.ToArray(),
            });
            LambdaRunner.Run(query, method, m_Lambda.Target);
        }

        public void Run() => Execute();
        /// <summary>
        /// Schedule and ScheduleParallel here run the lambda at once on the calling thread, ignore
        /// the dependency and return a default handle, unlike Unity, which queues a job that waits
        /// on the dependency and returns its handle.
        /// </summary>
        public JobHandle Schedule(JobHandle dependency = default) { Execute(); return default; }
        public JobHandle ScheduleParallel(JobHandle dependency = default) { Execute(); return default; }
    }

    public class LambdaSingleJobDescription
    {
        Action m_Code;

        public LambdaSingleJobDescription WithCode(Action code) { m_Code = code; return this; }
        public LambdaSingleJobDescription WithReadOnly<T>(T capturedVariable) => this;

        /// <summary>
        /// Runs the code at once and returns a default handle in this stub, ignoring the
        /// dependency, unlike Unity, which schedules it as a job.
        /// </summary>
        public JobHandle Schedule(JobHandle dependency = default) { m_Code(); return default; }
    }

    // ComponentSystem-style Entities: ForEach runs at once (used by GameObjectConversionSystem over the converted GameObjects).
    public class EntityQueryBuilder
    {
        readonly ComponentSystemBase m_System;

        internal EntityQueryBuilder(ComponentSystemBase system) { m_System = system; }

        public void ForEach(Delegate lambda) =>
            LambdaRunner.Run(m_System.GetEntityQuery(LambdaRunner.QueryTypes(lambda.Method)), lambda.Method, lambda.Target);
    }

    public interface IJobEntity { }

    public interface IJobEntityBatchWithIndex
    {
        void Execute(ArchetypeChunk batchInChunk, int batchIndex, int indexOfFirstEntityInQuery);
    }

    public static class IJobEntityExtensions
    {
        static JobHandle RunJob<T>(T job, EntityQuery query) where T : struct, IJobEntity
        {
            var method = typeof(T).GetMethod("Execute", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            query ??= LambdaRunner.CurrentQuery(LambdaRunner.QueryTypes(method));
            object boxed = job;
            try
            {
                LambdaRunner.Run(query, method, boxed);
            }
            finally
            {
                LambdaRunner.DisposeOnCompletion(boxed);
            }
            return default;
        }

        /// <summary>
        /// dependsOn is ignored and the job runs at once in this stub, unlike Unity, which
        /// schedules it after that dependency.
        /// </summary>
        public static JobHandle Schedule<T>(this T job, EntityQuery query, JobHandle dependsOn) where T : struct, IJobEntity => RunJob(job, query);
    }

    internal static class BatchRunner
    {
        // One batch per chunk; the chunk's arrays are written back after each Execute.
        internal static JobHandle Run(object job, EntityQuery query, Action<ArchetypeChunk, int, int> execute)
        {
            try
            {
                int first = 0, batch = 0;
                foreach (var (arch, entities) in query.Chunks())
                {
                    var data = new ChunkData(query.m_Em, arch, entities.ToArray());
                    try
                    {
                        execute(new ArchetypeChunk { m_Data = data }, batch++, first);
                    }
                    finally
                    {
                        data.Complete();
                    }
                    first += entities.Count;
                }
            }
            finally
            {
                LambdaRunner.DisposeOnCompletion(job);
            }
            return default;
        }
    }

    public static class JobEntityBatchIndexExtensions
    {
        /// <summary>
        /// Runs one batch per chunk, in order, on the calling thread in this stub and ignores
        /// dependsOn, unlike Unity, which runs batches in parallel on worker threads after the
        /// dependency.
        /// </summary>
        public static JobHandle ScheduleParallel<T>(this T jobData, EntityQuery query, JobHandle dependsOn = default) where T : struct, IJobEntityBatchWithIndex =>
            BatchRunner.Run(jobData, query, (c, b, f) => jobData.Execute(c, b, f));
    }

    // The pointer helpers that the code-generated jobs call.
    public static unsafe class InternalCompilerInterface
    {
        public static IntPtr UnsafeGetChunkEntityArrayIntPtr(ArchetypeChunk chunk, EntityTypeHandle typeHandle) =>
            (IntPtr)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(chunk.GetNativeArray(typeHandle));

        public static IntPtr UnsafeGetChunkNativeArrayIntPtr<T>(ArchetypeChunk chunk, ComponentTypeHandle<T> typeHandle) where T : struct, IComponentData
        {
            var a = chunk.GetNativeArray(typeHandle);
            return a.Length == 0 ? IntPtr.Zero : (IntPtr)NativeArrayUnsafeUtility.GetUnsafePtr(a);
        }

        public static T UnsafeGetCopyOfNativeArrayPtrElement<T>(IntPtr nativeArrayPtr, int elementIndex) where T : struct =>
            Unsafe.Add(ref Unsafe.AsRef<T>((void*)nativeArrayPtr), elementIndex);

        public static ref T UnsafeGetRefToNativeArrayPtrElement<T>(IntPtr nativeArrayPtr, int elementIndex) where T : struct =>
            ref Unsafe.Add(ref Unsafe.AsRef<T>((void*)nativeArrayPtr), elementIndex);
    }
}
