// Stand-in for Unity.Entities GameObject conversion (GameObjectConversionUtility, GameObjectConversionSystem, authoring interfaces) and hybrid helpers (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Entities;
using Unity.Entities.Conversion;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Jobs;

namespace Unity.Entities
{
    public interface IConvertGameObjectToEntity
    {
        void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem);
    }

    public interface IDeclareReferencedPrefabs
    {
        void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs);
    }

    public class GameObjectConversionSettings
    {
        public World DestinationWorld;
        public BlobAssetStore BlobAssetStore;

        public static GameObjectConversionSettings FromWorld(World destinationWorld, BlobAssetStore blobAssetStore) =>
            new GameObjectConversionSettings { DestinationWorld = destinationWorld, BlobAssetStore = blobAssetStore };
    }

    public static class GameObjectConversionUtility
    {
        /// <summary>
        /// This stub never reads settings.BlobAssetStore, whereas Unity passes it on to conversion
        /// systems so they can share blob assets.
        /// </summary>
        public static Entity ConvertGameObjectHierarchy(GameObject root, GameObjectConversionSettings settings) =>
            new ConversionContext(settings).Convert(root);
    }

    internal sealed class CompanionLink
    {
        internal GameObject Companion;
        internal bool Owned;
    }

    public static class EntityQueryExtensionsForTransformAccessArray
    {
        public static TransformAccessArray GetTransformAccessArray(this EntityQuery query) =>
            new TransformAccessArray(query.Snapshot().Select(e => query.m_Em.GetComponentObject<Transform>(e)).ToArray());
    }
}

namespace Unity.Entities.Hybrid.Internal
{
    public static class GeneratedAuthoringComponentImplementation
    {
        public static void AddReferencedPrefab(List<GameObject> referencedPrefabs, GameObject gameObject)
        {
            if (gameObject != null && !referencedPrefabs.Contains(gameObject))
                referencedPrefabs.Add(gameObject);
        }
    }
}

namespace Unity.Entities.Conversion
{
    // One conversion: entities for the hierarchy and its referenced prefabs, Convert on each authoring
    // component, then the GameObjectConversionSystems over a conversion world that holds the GameObjects.
    internal sealed class ConversionContext
    {
        static int s_AssemblyCount = -1;
        static List<Type> s_SystemTypes;

        internal readonly GameObjectConversionSettings Settings;
        internal readonly EntityManager Dst;
        internal readonly Dictionary<GameObject, Entity> Primary = new Dictionary<GameObject, Entity>();
        readonly List<GameObject> m_All = new List<GameObject>();

        internal ConversionContext(GameObjectConversionSettings settings)
        {
            Settings = settings;
            Dst = settings.DestinationWorld.EntityManager;
        }

        static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            for (int i = 0; i < go.transform.childCount; i++)
                foreach (var c in Hierarchy(go.transform.GetChild(i).gameObject))
                    yield return c;
        }

        static List<Type> ConversionSystemTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length != s_AssemblyCount)
            {
                s_AssemblyCount = assemblies.Length;
                s_SystemTypes = assemblies.Where(a => !a.IsDynamic).SelectMany(a =>
                    {
                        try { return a.GetTypes(); }
                        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                    })
                    .Where(t => typeof(GameObjectConversionSystem).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                                && t.GetCustomAttribute<DisableAutoCreationAttribute>() == null)
                    .OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
            }
            return s_SystemTypes;
        }

        internal Entity Convert(GameObject root)
        {
            var prefabs = new List<GameObject> { root };
            for (int p = 0; p < prefabs.Count; p++)
            {
                if (Primary.ContainsKey(prefabs[p]))
                    continue;
                var hierarchy = Hierarchy(prefabs[p]).Where(g => !Primary.ContainsKey(g)).ToList();
                foreach (var go in hierarchy)
                    CreatePrimary(go, go == prefabs[p]);
                var group = Dst.AddBuffer<LinkedEntityGroup>(Primary[prefabs[p]]);
                foreach (var go in hierarchy)
                    group.Add(Primary[go]);
                var declared = new List<GameObject>();
                foreach (var go in hierarchy)
                    foreach (var d in go.GetComponents<Component>().OfType<IDeclareReferencedPrefabs>())
                        d.DeclareReferencedPrefabs(declared);
                prefabs.AddRange(declared.Where(g => g != null));
            }

            using var world = new World("GameObject Conversion");
            foreach (var go in m_All)
            {
                var e = world.EntityManager.CreateEntity();
                foreach (var c in go.GetComponents<Component>())
                    if (c != null && !world.EntityManager.Has(e, c.GetType()))
                        world.EntityManager.AddComponentObject(e, c);
            }
            var convertSystem = world.CreateSystem<ConvertGameObjectToEntitySystem>();
            convertSystem.m_Context = this;
            foreach (var go in m_All)
            {
                foreach (var c in go.GetComponents<Component>().OfType<IConvertGameObjectToEntity>())
                {
                    try
                    {
                        c.Convert(Primary[go], Dst, convertSystem);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
            // Each system runs once, in ordinal full-name order, and UpdateInGroup, UpdateBefore
            // and UpdateAfter are not consulted, whereas Unity orders conversion systems by those
            // attributes within its conversion groups.
            foreach (var type in ConversionSystemTypes())
            {
                var system = (GameObjectConversionSystem)world.CreateSystem(type);
                system.m_Context = this;
                system.Update();
            }
            return Primary[root];
        }

        void CreatePrimary(GameObject go, bool isRoot)
        {
            var e = Dst.CreateEntity();
            Primary[go] = e;
            m_All.Add(go);
            Dst.SetName(e, go.name);
            Dst.AddComponent<Prefab>(e);
            var t = go.transform;
            float3 localScale = t.localScale;
            float3 position = isRoot ? t.position : t.localPosition;
            quaternion rotation = isRoot ? t.rotation : t.localRotation;
            var local = float4x4.TRS(position, rotation, localScale);
            Dst.AddComponentData(e, new Translation { Value = position });
            Dst.AddComponentData(e, new Rotation { Value = rotation });
            if (localScale.x != 1f || localScale.y != 1f || localScale.z != 1f)
                Dst.AddComponentData(e, new NonUniformScale { Value = localScale });
            if (isRoot)
            {
                Dst.AddComponentData(e, new LocalToWorld { Value = local });
            }
            else
            {
                var parent = Primary[t.parent.gameObject];
                Dst.AddComponentData(e, new Parent { Value = parent });
                Dst.AddComponentData(e, new LocalToParent { Value = local });
                Dst.AddComponentData(e, new LocalToWorld { Value = math.mul(Dst.GetComponentData<LocalToWorld>(parent).Value, local) });
                if (!Dst.HasComponent<Child>(parent))
                    Dst.AddBuffer<Child>(parent);
                Dst.GetBuffer<Child>(parent).Add(new Child { Value = e });
            }
            var renderer = go.GetComponent<MeshRenderer>();
            // Only the material is set here, whereas Unity's MeshRenderer conversion also takes
            // the mesh from the MeshFilter and adds bounds and other rendering components.
            if (renderer != null)
                Dst.AddSharedComponentData(e, new RenderMesh { material = renderer.sharedMaterial });
            // Hybrid companions: instances get their own copy of the GameObject (see EntityManager.Instantiate).
            foreach (var c in go.GetComponents<Component>())
                if (c is ParticleSystem || c is ParticleSystemRenderer)
                    Dst.AddComponentObject(e, c);
            if (go.GetComponent<ParticleSystem>() != null)
                Dst.AddComponentObject(e, new CompanionLink { Companion = go });
        }
    }

    [DisableAutoCreation]
    internal sealed class ConvertGameObjectToEntitySystem : GameObjectConversionSystem
    {
        protected override void OnUpdate() { }
    }
}

public abstract class GameObjectConversionSystem : ComponentSystemBase
{
    internal ConversionContext m_Context;

    public EntityManager DstEntityManager => m_Context.Dst;
    protected EntityQueryBuilder Entities => new EntityQueryBuilder(this);

    public Entity GetPrimaryEntity(GameObject go) => go != null && m_Context.Primary.TryGetValue(go, out var e) ? e : Entity.Null;
    public Entity GetPrimaryEntity(Component component) => component != null ? GetPrimaryEntity(component.gameObject) : Entity.Null;
}
