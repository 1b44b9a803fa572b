// Stand-in for VContainer: registrations, constructor injection, LifetimeScope (stubs/, see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VContainer
{
    /// <summary>
    /// The enum has only Singleton here, unlike VContainer, which also defines Transient and
    /// Scoped.
    /// </summary>
    public enum Lifetime { Singleton }

    public class VContainerException : Exception
    {
        public VContainerException(Type invalidType, string message) : base(message) { }
    }

    public interface IObjectResolver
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
        internal readonly object Instance;
        internal readonly List<Type> InterfaceTypes = new List<Type>();

        internal RegistrationBuilder(Type implementationType, object instance = null)
        {
            ImplementationType = implementationType;
            Instance = instance;
        }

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
        /// <summary>
        /// The lifetime argument is ignored in this stub: each registration caches the first
        /// instance it creates, whereas VContainer builds a new instance on every resolve for
        /// Transient.
        /// </summary>
        public static RegistrationBuilder Register<T>(this IContainerBuilder builder, Lifetime lifetime) =>
            builder.Register(new RegistrationBuilder(typeof(T)));

        public static RegistrationBuilder RegisterInstance<TInterface>(this IContainerBuilder builder, TInterface instance) =>
            builder.Register(new RegistrationBuilder(instance.GetType(), instance));
    }

    public class ContainerBuilder : IContainerBuilder
    {
        readonly List<RegistrationBuilder> registrations = new List<RegistrationBuilder>();
        readonly List<Action<IObjectResolver>> callbacks = new List<Action<IObjectResolver>>();

        public T Register<T>(T registrationBuilder) where T : RegistrationBuilder
        {
            registrations.Add(registrationBuilder);
            return registrationBuilder;
        }

        public void RegisterBuildCallback(Action<IObjectResolver> callback) => callbacks.Add(callback);

        public IObjectResolver Build()
        {
            var container = new Container();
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

    // Resolves its registrations (the last one per type wins), else throws.
    sealed class Container : IObjectResolver
    {
        internal sealed class Registration
        {
            internal readonly RegistrationBuilder Builder;
            internal object Instance;
            internal Registration(RegistrationBuilder b) { Builder = b; Instance = b.Instance; }
        }

        internal readonly Dictionary<Type, Registration> map = new Dictionary<Type, Registration>();

        public object Resolve(Type type)
        {
            if (map.TryGetValue(type, out var reg))
            {
                if (reg.Instance != null) return reg.Instance;
                return reg.Instance = Create(reg.Builder.ImplementationType);
            }
            if (type == typeof(IObjectResolver)) return this;
            throw new VContainerException(type, $"No such registration of type: {type}");
        }

        // Injects through the public constructor with the most parameters.
        object Create(Type type)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                       ?? throw new VContainerException(type, $"{type} has no public constructor");
            return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}

namespace VContainer.Unity
{
    public class LifetimeScope : UnityEngine.MonoBehaviour
    {
        // Builds the container from Configure.
        protected virtual void Awake()
        {
            var builder = new ContainerBuilder();
            Configure(builder);
            // The built resolver is dropped in this stub, unlike VContainer, whose LifetimeScope
            // keeps it in its Container property.
            builder.Build();
        }

        protected virtual void Configure(IContainerBuilder builder) { }
    }
}
