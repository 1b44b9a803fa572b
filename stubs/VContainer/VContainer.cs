// Stand-in for VContainer: registrations, constructor injection, resolvers with a parent, LifetimeScope (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VContainer
{
    public enum Lifetime { Transient, Singleton, Scoped }

    public class VContainerException : Exception
    {
        public readonly Type InvalidType;
        public VContainerException(Type invalidType, string message) : base(message) { InvalidType = invalidType; }
    }

    public interface IObjectResolver : IDisposable
    {
        object Resolve(Type type);
    }

    public static class IObjectResolverExtensions
    {
        public static T Resolve<T>(this IObjectResolver resolver) => (T)resolver.Resolve(typeof(T));
    }

    public class RegistrationBuilder
    {
        internal readonly Type ImplementationType;
        internal readonly Lifetime Lifetime;
        internal readonly object Instance;
        internal readonly List<Type> InterfaceTypes = new List<Type>();

        public RegistrationBuilder(Type implementationType, Lifetime lifetime, object instance = null)
        {
            ImplementationType = implementationType;
            Lifetime = lifetime;
            Instance = instance;
        }

        public RegistrationBuilder As<TInterface>() => As(typeof(TInterface));
        public RegistrationBuilder As<TInterface1, TInterface2>() => As(typeof(TInterface1)).As(typeof(TInterface2));
        public RegistrationBuilder AsSelf() => As(ImplementationType);

        public RegistrationBuilder As(Type interfaceType)
        {
            if (!interfaceType.IsAssignableFrom(ImplementationType))
                throw new VContainerException(interfaceType, $"{ImplementationType} is not assignable to {interfaceType}");
            if (!InterfaceTypes.Contains(interfaceType)) InterfaceTypes.Add(interfaceType);
            return this;
        }

        public RegistrationBuilder AsImplementedInterfaces()
        {
            foreach (var i in ImplementationType.GetInterfaces()) As(i);
            return this;
        }
    }

    public interface IContainerBuilder
    {
        T Register<T>(T registrationBuilder) where T : RegistrationBuilder;
        void RegisterBuildCallback(Action<IObjectResolver> callback);
    }

    public static class ContainerBuilderExtensions
    {
        public static RegistrationBuilder Register<T>(this IContainerBuilder builder, Lifetime lifetime) =>
            builder.Register(new RegistrationBuilder(typeof(T), lifetime));

        public static RegistrationBuilder Register<TInterface, TImplement>(this IContainerBuilder builder, Lifetime lifetime) where TImplement : TInterface =>
            builder.Register<TImplement>(lifetime).As<TInterface>();

        public static RegistrationBuilder RegisterInstance<TInterface>(this IContainerBuilder builder, TInterface instance) =>
            builder.Register(new RegistrationBuilder(instance.GetType(), Lifetime.Singleton, instance));
    }

    public class ContainerBuilder : IContainerBuilder
    {
        readonly List<RegistrationBuilder> registrations = new List<RegistrationBuilder>();
        readonly List<Action<IObjectResolver>> callbacks = new List<Action<IObjectResolver>>();
        internal IObjectResolver Parent;

        public T Register<T>(T registrationBuilder) where T : RegistrationBuilder
        {
            registrations.Add(registrationBuilder);
            return registrationBuilder;
        }

        public void RegisterBuildCallback(Action<IObjectResolver> callback) => callbacks.Add(callback);

        public IObjectResolver Build()
        {
            var container = new Container(Parent);
            foreach (var r in registrations)
            {
                var reg = new Container.Registration(r);
                if (r.InterfaceTypes.Count == 0) container.map[r.ImplementationType] = reg;
                foreach (var t in r.InterfaceTypes) container.map[t] = reg;
            }
            foreach (var cb in callbacks) cb(container);
            return container;
        }
    }

    // Resolves its registrations (the last one per type wins), else asks the parent, else throws.
    sealed class Container : IObjectResolver
    {
        internal sealed class Registration
        {
            internal readonly RegistrationBuilder Builder;
            internal object Instance;
            internal Registration(RegistrationBuilder b) { Builder = b; Instance = b.Instance; }
        }

        internal readonly Dictionary<Type, Registration> map = new Dictionary<Type, Registration>();
        readonly IObjectResolver parent;
        readonly List<IDisposable> created = new List<IDisposable>();

        internal Container(IObjectResolver parent) { this.parent = parent; }

        public object Resolve(Type type)
        {
            if (map.TryGetValue(type, out var reg))
            {
                if (reg.Instance != null) return reg.Instance;
                var obj = Create(reg.Builder.ImplementationType);
                if (reg.Builder.Lifetime != Lifetime.Transient)
                {
                    reg.Instance = obj;
                    if (obj is IDisposable d) created.Add(d);
                }
                return obj;
            }
            if (type == typeof(IObjectResolver)) return this;
            if (parent != null) return parent.Resolve(type);
            throw new VContainerException(type, $"No such registration of type: {type}");
        }

        // Injects through the public constructor with the most parameters.
        object Create(Type type)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                       ?? throw new VContainerException(type, $"{type} has no public constructor");
            return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        public void Dispose()
        {
            foreach (var d in created) d.Dispose();
            created.Clear();
        }
    }
}

namespace VContainer.Unity
{
    [Serializable]
    public struct ParentReference
    {
        public LifetimeScope Object;
    }

    public class LifetimeScope : UnityEngine.MonoBehaviour
    {
        public ParentReference parentReference;
        public bool autoRun = true;

        public LifetimeScope Parent { get; private set; }
        public IObjectResolver Container { get; private set; }

        protected virtual void Awake()
        {
            if (autoRun) Build();
        }

        // Builds the container from Configure; what it lacks is resolved by the parent scope's container.
        public void Build()
        {
            if (Container != null) return;
            Parent = parentReference.Object;
            if (Parent != null && Parent.Container == null) Parent.Build();
            var builder = new ContainerBuilder { Parent = Parent?.Container };
            Configure(builder);
            Container = builder.Build();
        }

        protected virtual void Configure(IContainerBuilder builder) { }
    }
}
