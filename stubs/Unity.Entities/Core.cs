// Stand-in for Unity.Entities core types: Entity, component interfaces, ComponentType, query descriptions, attributes, TimeData (stubs/, see README).
using System;
using System.Linq;

namespace Unity.Core
{
    public readonly struct TimeData
    {
        public readonly double ElapsedTime;
        public readonly float DeltaTime;

        public TimeData(double elapsedTime, float deltaTime)
        {
            ElapsedTime = elapsedTime;
            DeltaTime = deltaTime;
        }
    }
}

// Namespaces that the project's files only name in `using` lines.
namespace Unity.Entities.LowLevel.Unsafe
{
    internal static class NamespacePlaceholder { }
}

namespace Unity.Properties
{
    internal static class NamespacePlaceholder { }
}

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;

        public static Entity Null => default;

        public static bool operator ==(Entity a, Entity b) => a.Index == b.Index && a.Version == b.Version;
        public static bool operator !=(Entity a, Entity b) => !(a == b);
        public bool Equals(Entity other) => this == other;
        public override bool Equals(object obj) => obj is Entity e && this == e;
        public override int GetHashCode() => Index;
        public override string ToString() => this == Null ? "Entity.Null" : $"Entity({Index}:{Version})";
    }

    public interface IComponentData { }
    public interface IBufferElementData { }
    public interface ISharedComponentData { }

    public struct Prefab : IComponentData { }
    public struct Disabled : IComponentData { }

    [InternalBufferCapacity(8)]
    public struct LinkedEntityGroup : IBufferElementData
    {
        public Entity Value;
        public static implicit operator LinkedEntityGroup(Entity e) => new LinkedEntityGroup { Value = e };
    }

    public struct ComponentType : IEquatable<ComponentType>
    {
        public enum AccessMode { ReadWrite, ReadOnly, Exclude }

        public int TypeIndex;
        public AccessMode AccessModeType;

        public ComponentType(Type type, AccessMode accessMode = AccessMode.ReadWrite)
        {
            // Indices are handed out in order of first use, whereas Unity's TypeManager registers
            // types up front and packs type flags, such as the buffer and zero-size bits, into the
            // index.
            TypeIndex = TypeManager.GetTypeIndex(type);
            AccessModeType = accessMode;
        }

        internal Type Type => TypeManager.GetType(TypeIndex);

        public static ComponentType ReadWrite<T>() => new ComponentType(typeof(T));
        public static ComponentType ReadOnly<T>() => new ComponentType(typeof(T), AccessMode.ReadOnly);
        public static implicit operator ComponentType(Type t) => new ComponentType(t);

        public bool Equals(ComponentType other) => TypeIndex == other.TypeIndex && AccessModeType == other.AccessModeType;
        public override bool Equals(object obj) => obj is ComponentType c && Equals(c);
        public override int GetHashCode() => TypeIndex;
        public override string ToString() => Type == null ? "None" : Type.Name;
    }

    public struct ComponentTypes
    {
        internal ComponentType[] Types;

        public ComponentTypes(ComponentType a) { Types = new[] { a }; }
        public ComponentTypes(ComponentType[] types) { Types = (ComponentType[])types.Clone(); }

        public int Length => Types == null ? 0 : Types.Length;
        public ComponentType GetComponentType(int index) => Types[index];
    }

    [Flags]
    public enum EntityQueryOptions
    {
        Default = 0,
        IncludePrefab = 1,
        /// <summary>
        /// This stub has no FilterWriteGroup member, which Unity defines as 4.
        /// </summary>
        IncludeDisabled = 2,
    }

    public class EntityQueryDesc : IEquatable<EntityQueryDesc>
    {
        public ComponentType[] Any = Array.Empty<ComponentType>();
        public ComponentType[] None = Array.Empty<ComponentType>();
        public ComponentType[] All = Array.Empty<ComponentType>();
        public EntityQueryOptions Options = EntityQueryOptions.Default;

        static bool Same(ComponentType[] a, ComponentType[] b)
        {
            a ??= Array.Empty<ComponentType>();
            b ??= Array.Empty<ComponentType>();
            return a.Select(t => t.Type).ToHashSet().SetEquals(b.Select(t => t.Type));
        }

        public bool Equals(EntityQueryDesc other) =>
            other != null && Options == other.Options && Same(All, other.All) && Same(Any, other.Any) && Same(None, other.None);
    }

    // Attributes

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class UpdateInGroupAttribute : Attribute
    {
        public Type GroupType { get; }
        public bool OrderFirst { get; set; }
        public bool OrderLast { get; set; }
        public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class UpdateBeforeAttribute : Attribute
    {
        public Type SystemType { get; }
        public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class UpdateAfterAttribute : Attribute
    {
        public Type SystemType { get; }
        public UpdateAfterAttribute(Type systemType) { SystemType = systemType; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, Inherited = false)]
    public class DisableAutoCreationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class AlwaysUpdateSystemAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Struct)]
    public class InternalBufferCapacityAttribute : Attribute
    {
        public readonly int Capacity;
        public InternalBufferCapacityAttribute(int capacity) { Capacity = capacity; }
    }

    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public class GenerateAuthoringComponentAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field, AllowMultiple = true)]
    public class RegisterBindingAttribute : Attribute
    {
        /// <summary>
        /// Both constructors discard their arguments, whereas Unity's attribute keeps the component
        /// type and field name.
        /// </summary>
        public RegisterBindingAttribute(Type componentType, string componentFieldName) { }
        public RegisterBindingAttribute(Type componentType, string componentFieldName, bool generated) { }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class EntityInQueryIndex : Attribute { }
}
