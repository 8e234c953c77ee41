// Stand-in for the host's component model (ELREVIA development environment): dependency injection of
// [TypeGuid] classes found in the loaded assemblies. Not the host's own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.Core.ComponentModel
{
    public interface IDependencyInjectable
    {
        void InjectionComplete();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InjectSingleInstanceAttribute : Attribute
    {
        public bool Shared { get; set; }
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InjectSpecificInstanceAttribute : Attribute
    {
        public InjectSpecificInstanceAttribute(string typeGuid) => TypeGuid = new Guid(typeGuid);

        public Guid TypeGuid { get; }
    }

    public interface ISharedSingleInstanceProvider<out T>
    {
        T Value { get; }
    }

    public interface ISingleInstanceProvider<out T>
    {
        Guid TypeGuid { get; }
        T Create();
    }

    public sealed class ComponentModel
    {
        private readonly Dictionary<Type, object> _sharedInstances = new Dictionary<Type, object>();

        public static ComponentModel Singleton { get; } = new ComponentModel();

        /// <summary>
        /// Fills each attributed property of the target with a provider of the [TypeGuid] class that
        /// implements the requested interface. Without such a class an optional property gets a provider
        /// whose value is null; any other property stays null.
        /// </summary>
        public void InjectDependencies(object target, Type type)
        {
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var single = property.GetCustomAttribute<InjectSingleInstanceAttribute>();
                var specific = property.GetCustomAttribute<InjectSpecificInstanceAttribute>();
                if (single == null && specific == null)
                {
                    continue;
                }

                var requested = property.PropertyType.GetGenericArguments()[0];
                var implementation = FindClass(requested, specific?.TypeGuid);
                if (implementation == null && single?.Optional != true)
                {
                    continue;
                }

                var provider = Activator.CreateInstance(typeof(Provider<>).MakeGenericType(requested), this, implementation);
                property.SetValue(target, provider);
            }

            (target as IDependencyInjectable)?.InjectionComplete();
        }

        private static Type FindClass(Type requested, Guid? typeGuid)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && requested.IsAssignableFrom(t)
                    && t.GetCustomAttribute<TypeGuidAttribute>() is TypeGuidAttribute attribute
                    && (typeGuid == null || attribute.Guid == typeGuid));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private object SharedInstance(Type implementation)
        {
            lock (_sharedInstances)
            {
                if (!_sharedInstances.TryGetValue(implementation, out var instance))
                {
                    instance = _sharedInstances[implementation] = Activator.CreateInstance(implementation);
                }

                return instance;
            }
        }

        private sealed class Provider<T> : ISharedSingleInstanceProvider<T>, ISingleInstanceProvider<T>
        {
            private readonly ComponentModel _owner;
            private readonly Type _implementation;

            public Provider(ComponentModel owner, Type implementation)
            {
                _owner = owner;
                _implementation = implementation;
            }

            public T Value => _implementation == null ? default : (T)_owner.SharedInstance(_implementation);

            public Guid TypeGuid => _implementation.GetCustomAttribute<TypeGuidAttribute>().Guid;

            public T Create() => (T)Activator.CreateInstance(_implementation);
        }
    }
}
