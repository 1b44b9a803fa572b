// Stand-in for Unity.Entities World, systems, groups, EntityCommandBufferSystems and DefaultWorldInitialization (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Core;
using Unity.Jobs;

namespace Unity.Entities
{
    public class World : IDisposable
    {
        static readonly List<World> s_All = new List<World>();
        readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();
        readonly Dictionary<Type, ComponentSystemBase> m_ByType = new Dictionary<Type, ComponentSystemBase>();
        TimeData m_Time;

        public static World DefaultGameObjectInjectionWorld { get; set; }

        public string Name { get; }
        public EntityManager EntityManager { get; }
        public bool IsCreated { get; private set; }
        public TimeData Time => m_Time;

        public World(string name)
        {
            Name = name;
            EntityManager = new EntityManager(this);
            IsCreated = true;
            s_All.Add(this);
        }

        public T GetOrCreateSystem<T>() where T : ComponentSystemBase => (T)GetOrCreateSystem(typeof(T));

        public ComponentSystemBase GetOrCreateSystem(Type type) => GetExistingSystem(type) ?? CreateSystem(type);

        public T CreateSystem<T>() where T : ComponentSystemBase => (T)CreateSystem(typeof(T));

        public ComponentSystemBase CreateSystem(Type type)
        {
            var system = AllocateSystem(type);
            CreateAllocatedSystem(system);
            return system;
        }

        // As in Entities, a batch of systems is allocated first and created after, so that OnCreate finds the others.
        internal ComponentSystemBase AllocateSystem(Type type)
        {
            var system = (ComponentSystemBase)Activator.CreateInstance(type, true);
            system.World = this;
            m_Systems.Add(system);
            m_ByType[type] = system;
            return system;
        }

        internal void CreateAllocatedSystem(ComponentSystemBase system)
        {
            try
            {
                system.CreateInstance();
            }
            catch
            {
                m_Systems.Remove(system);
                m_ByType.Remove(system.GetType());
                throw;
            }
        }

        public T GetExistingSystem<T>() where T : ComponentSystemBase => (T)GetExistingSystem(typeof(T));

        public ComponentSystemBase GetExistingSystem(Type type) => m_ByType.TryGetValue(type, out var s) ? s : null;

        public void DestroySystem(ComponentSystemBase system)
        {
            foreach (var g in m_Systems.OfType<ComponentSystemGroup>())
                g.RemoveSystemFromUpdateList(system);
            m_Systems.Remove(system);
            if (m_ByType.TryGetValue(system.GetType(), out var s) && s == system)
                m_ByType.Remove(system.GetType());
            system.DestroyInstance();
        }

        // One frame: the time comes from UnityEngine.Time.deltaTime (set by the host), then the root groups update.
        public void Update()
        {
            var dt = UnityEngine.Time.deltaTime;
            m_Time = new TimeData(m_Time.ElapsedTime + dt, dt);
            GetExistingSystem<InitializationSystemGroup>()?.Update();
            GetExistingSystem<SimulationSystemGroup>()?.Update();
            GetExistingSystem<PresentationSystemGroup>()?.Update();
        }

        public void Dispose()
        {
            if (!IsCreated)
                return;
            for (int i = m_Systems.Count - 1; i >= 0; i--)
            {
                try
                {
                    m_Systems[i].DestroyInstance();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
            m_Systems.Clear();
            m_ByType.Clear();
            EntityManager.Clear();
            IsCreated = false;
            s_All.Remove(this);
            if (DefaultGameObjectInjectionWorld == this)
                DefaultGameObjectInjectionWorld = null;
        }

        public static void DisposeAllWorlds()
        {
            while (s_All.Count > 0)
                s_All[s_All.Count - 1].Dispose();
        }

        public override string ToString() => Name;
    }

    public abstract class ComponentSystemBase
    {
        internal static ComponentSystemBase s_Current;
        internal readonly List<EntityQuery> m_Queries = new List<EntityQuery>();
        readonly List<EntityQuery> m_Required = new List<EntityQuery>();
        bool m_Running;
        bool m_AlwaysUpdate;
        bool m_Updated;

        public World World { get; internal set; }
        public EntityManager EntityManager => World.EntityManager;
        public bool Enabled { get; set; } = true;
        public EntityQuery[] EntityQueries => m_Queries.ToArray();
        public TimeData Time => World.Time;

        internal void CreateInstance()
        {
            m_AlwaysUpdate = GetType().GetCustomAttribute<AlwaysUpdateSystemAttribute>(true) != null;
            OnCreateForCompiler();
            OnCreate();
        }

        internal void DestroyInstance()
        {
            if (m_Running)
            {
                m_Running = false;
                OnStopRunning();
            }
            OnDestroy();
        }

        protected virtual void OnCreateForCompiler() { }
        protected virtual void OnCreate() { }
        protected virtual void OnStartRunning() { }
        protected virtual void OnStopRunning() { }
        protected virtual void OnDestroy() { }
        protected abstract void OnUpdate();

        internal virtual void BeforeOnUpdate() { }
        internal virtual void AfterOnUpdate() { }

        public void Update()
        {
            var previous = s_Current;
            s_Current = this;
            try
            {
                if (Enabled && ShouldRunSystem())
                {
                    if (!m_Running)
                    {
                        m_Running = true;
                        OnStartRunning();
                    }
                    BeforeOnUpdate();
                    m_Updated = true;
                    try
                    {
                        OnUpdate();
                    }
                    finally
                    {
                        AfterOnUpdate();
                    }
                }
                else if (m_Running)
                {
                    m_Running = false;
                    OnStopRunning();
                }
            }
            finally
            {
                s_Current = previous;
            }
        }

        public bool ShouldRunSystem()
        {
            if (m_Required.Count > 0)
                return m_Required.All(q => !q.IsEmptyIgnoreFilter);
            // Entities makes a system's ForEach queries at its creation; here they are made as they run, so a system
            // runs its first update to make them before they decide.
            return m_AlwaysUpdate || !m_Updated || m_Queries.Count == 0 || m_Queries.Any(q => !q.IsEmptyIgnoreFilter);
        }

        protected internal EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => GetEntityQuery(EntityQuery.DescFrom(componentTypes));

        /// <summary>
        /// Only the first description is used and any further ones are ignored, unlike Unity, which
        /// builds a single query matching entities that fit any of the given descriptions.
        /// </summary>
        protected internal EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc)
        {
            var desc = queryDesc[0];
            foreach (var q in m_Queries)
                if (q.SameAs(desc))
                    return q;
            var query = new EntityQuery(EntityManager, desc);
            m_Queries.Add(query);
            return query;
        }

        public void RequireForUpdate(EntityQuery query) => m_Required.Add(query);

        public T GetSingleton<T>() where T : struct, IComponentData => GetEntityQuery(ComponentType.ReadOnly<T>()).GetSingleton<T>();
        public void SetSingleton<T>(T value) where T : struct, IComponentData => GetEntityQuery(ComponentType.ReadWrite<T>()).SetSingleton(value);

        public ComponentTypeHandle<T> GetComponentTypeHandle<T>(bool isReadOnly = false) where T : struct, IComponentData =>
            new ComponentTypeHandle<T> { m_IsReadOnly = isReadOnly };

        public EntityTypeHandle GetEntityTypeHandle() => default;

        public ComponentDataFromEntity<T> GetComponentDataFromEntity<T>(bool isReadOnly = false) where T : struct, IComponentData =>
            new ComponentDataFromEntity<T> { m_Em = EntityManager, m_IsReadOnly = isReadOnly };

        public BufferFromEntity<T> GetBufferFromEntity<T>(bool isReadOnly = false) where T : struct, IBufferElementData =>
            new BufferFromEntity<T> { m_Em = EntityManager, m_IsReadOnly = isReadOnly };

        public override string ToString() => GetType().FullName;
    }

    public abstract class SystemBase : ComponentSystemBase
    {
        public JobHandle Dependency { get; set; }

        protected internal ForEachLambdaJobDescription Entities => new ForEachLambdaJobDescription(this);
        protected internal LambdaSingleJobDescription Job => new LambdaSingleJobDescription();

        /// <summary>
        /// The handle is reset before each update, and AfterOnUpdate then completes it, so every
        /// job a system schedules has finished before its next sibling updates.
        /// </summary>
        internal override void BeforeOnUpdate() => Dependency = default;

        /// <summary>
        /// Unity leaves the system's Dependency running after OnUpdate and hands it on to later
        /// systems; this stub blocks until it is complete.
        /// </summary>
        internal override void AfterOnUpdate()
        {
            Dependency.Complete();
            Dependency = default;
        }

        public T GetComponent<T>(Entity entity) where T : struct, IComponentData => EntityManager.GetComponentData<T>(entity);
        public bool HasComponent<T>(Entity entity) where T : struct, IComponentData => EntityManager.HasComponent<T>(entity);
    }

    public abstract class ComponentSystemGroup : SystemBase
    {
        readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();
        bool m_Dirty;

        public IReadOnlyList<ComponentSystemBase> Systems
        {
            get
            {
                if (m_Dirty)
                    SortSystems();
                return m_Systems;
            }
        }

        public void AddSystemToUpdateList(ComponentSystemBase system)
        {
            if (system == null || m_Systems.Contains(system))
                return;
            m_Systems.Add(system);
            m_Dirty = true;
        }

        public void RemoveSystemFromUpdateList(ComponentSystemBase system) => m_Systems.Remove(system);

        // Alphabetical by full name, then the OrderFirst / middle / OrderLast buckets, each a stable
        // topological sort of [UpdateBefore]/[UpdateAfter] among the systems of the same bucket.
        public void SortSystems()
        {
            m_Dirty = false;
            var byName = m_Systems.OrderBy(s => s.GetType().FullName, StringComparer.Ordinal).ToList();
            int Bucket(ComponentSystemBase s)
            {
                var a = s.GetType().GetCustomAttributes<UpdateInGroupAttribute>(true).FirstOrDefault(x => x.GroupType == GetType());
                return a == null ? 1 : a.OrderFirst ? 0 : a.OrderLast ? 2 : 1;
            }
            var result = new List<ComponentSystemBase>();
            for (int b = 0; b < 3; b++)
                result.AddRange(TopoSort(byName.Where(s => Bucket(s) == b).ToList()));
            m_Systems.Clear();
            m_Systems.AddRange(result);
        }

        static List<ComponentSystemBase> TopoSort(List<ComponentSystemBase> nodes)
        {
            var index = new Dictionary<Type, int>();
            for (int i = 0; i < nodes.Count; i++)
                index[nodes[i].GetType()] = i;
            var after = nodes.Select(_ => new HashSet<int>()).ToList();  // after[i]: systems that must run before i
            for (int i = 0; i < nodes.Count; i++)
            {
                var t = nodes[i].GetType();
                foreach (var a in t.GetCustomAttributes<UpdateBeforeAttribute>(true))
                    if (index.TryGetValue(a.SystemType, out var j) && j != i)
                        after[j].Add(i);
                foreach (var a in t.GetCustomAttributes<UpdateAfterAttribute>(true))
                    if (index.TryGetValue(a.SystemType, out var j) && j != i)
                        after[i].Add(j);
            }
            var done = new bool[nodes.Count];
            var result = new List<ComponentSystemBase>();
            while (result.Count < nodes.Count)
            {
                int next = -1;
                for (int i = 0; i < nodes.Count && next < 0; i++)
                    if (!done[i] && after[i].All(j => done[j]))
                        next = i;
                if (next < 0)
                {
                    // Unity throws on a circular ordering. This stub logs the cycle, takes the
                    // first system not yet placed, and carries on, so the group still updates in
                    // an order that breaks at least one attribute.
                    UnityEngine.Debug.LogError("Found a circular [UpdateBefore]/[UpdateAfter] dependency in " + string.Join(", ", nodes.Where((_, i) => !done[i])));
                    next = Array.IndexOf(done, false);
                }
                done[next] = true;
                result.Add(nodes[next]);
            }
            return result;
        }

        protected override void OnUpdate()
        {
            foreach (var system in Systems.ToArray())
            {
                if (!m_Systems.Contains(system))
                    continue;
                try
                {
                    system.Update();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }

    public class InitializationSystemGroup : ComponentSystemGroup { }

    public class SimulationSystemGroup : ComponentSystemGroup { }

    public class PresentationSystemGroup : ComponentSystemGroup { }

    // Runs once per frame with the frame's time (no fixed-rate catch-up in the stand-in).
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(BeginSimulationEntityCommandBufferSystem))]
    public class FixedStepSimulationSystemGroup : ComponentSystemGroup { }

    public abstract class EntityCommandBufferSystem : ComponentSystemBase
    {
        readonly List<EntityCommandBuffer> m_Pending = new List<EntityCommandBuffer>();

        public EntityCommandBuffer CreateCommandBuffer()
        {
            var ecb = new EntityCommandBuffer(Collections.Allocator.TempJob);
            m_Pending.Add(ecb);
            return ecb;
        }

        /// <summary>
        /// The handle is completed at once, unlike Unity, which stores it and completes it only
        /// when the buffer system plays back its buffers.
        /// </summary>
        public void AddJobHandleForProducer(JobHandle producerJob) => producerJob.Complete();

        protected override void OnUpdate()
        {
            var pending = m_Pending.ToArray();
            m_Pending.Clear();
            Exception first = null;
            foreach (var ecb in pending)
            {
                try
                {
                    ecb.Playback(EntityManager);
                }
                catch (Exception e)
                {
                    first ??= e;
                }
                ecb.Dispose();
            }
            if (first != null)
                throw first;
        }

        protected override void OnDestroy() => m_Pending.Clear();
    }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    public class BeginSimulationEntityCommandBufferSystem : EntityCommandBufferSystem { }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public class EndSimulationEntityCommandBufferSystem : EntityCommandBufferSystem { }

    public static class DefaultWorldInitialization
    {
        static readonly Type[] s_RootGroups = { typeof(InitializationSystemGroup), typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) };

        /// <summary>
        /// editorWorld is ignored, so editor and player worlds get the same systems, and the world
        /// is not added to the player loop; the host must call World.Update each frame. In Unity,
        /// the flag selects the editor-filtered systems and Initialize hooks the world into the
        /// player loop.
        /// </summary>
        public static World Initialize(string defaultWorldName, bool editorWorld = false)
        {
            var world = new World(defaultWorldName);
            World.DefaultGameObjectInjectionWorld = world;
            AddSystemsToRootLevelSystemGroups(world, GetAllSystems());
            return world;
        }

        // Every concrete system type in the loaded assemblies, except [DisableAutoCreation] and conversion systems.
        public static IReadOnlyList<Type> GetAllSystems()
        {
            var result = new List<Type>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                result.AddRange(types.Where(t => typeof(ComponentSystemBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                    && t.GetCustomAttribute<DisableAutoCreationAttribute>() == null
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    && !typeof(GameObjectConversionSystem).IsAssignableFrom(t)));
            }
            return result.OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
        }

        public static void AddSystemsToRootLevelSystemGroups(World world, IEnumerable<Type> systemTypes)
        {
            foreach (var g in s_RootGroups)
                world.GetOrCreateSystem(g);
            var allocated = systemTypes.Where(t => world.GetExistingSystem(t) == null).Select(world.AllocateSystem).ToList();
            foreach (var system in allocated)
            {
                try
                {
                    world.CreateAllocatedSystem(system);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
            foreach (var type in systemTypes)
            {
                if (s_RootGroups.Contains(type) || world.GetExistingSystem(type) == null)
                    continue;
                try
                {
                    var system = world.GetExistingSystem(type);
                    // Only the first [UpdateInGroup] attribute is used, so a system carrying
                    // several of them joins just one group; Unity adds it to every group it names.
                    var groupType = type.GetCustomAttributes<UpdateInGroupAttribute>(true).FirstOrDefault()?.GroupType ?? typeof(SimulationSystemGroup);
                    ((ComponentSystemGroup)world.GetOrCreateSystem(groupType)).AddSystemToUpdateList(system);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
