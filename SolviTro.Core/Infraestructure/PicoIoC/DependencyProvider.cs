using System;
using System.Collections.Concurrent;

namespace SolviTro.Core.Infraestructure.PicoIoC
{
    /// <summary>
    /// One service per type: an instance, or a factory that runs on every Resolve.
    /// </summary>
    public class DependencyProvider
    {
        private readonly ConcurrentDictionary<Type, Func<object>> services = new ConcurrentDictionary<Type, Func<object>>();

        public static DependencyProvider Current { get; } = new DependencyProvider();

        /// <summary>
        /// Hands each initializer the current provider, in order; a later registration of a type
        /// replaces an earlier one.
        /// </summary>
        public static void Initialize(params IDependencyInitializer[] initializers)
        {
            foreach (var initializer in initializers)
            {
                initializer.AddDependencies(Current);
            }
        }

        public void Register<T>(T instance) where T : class
            => this.services[typeof(T)] = () => instance;

        public void Register<T>(Func<T> factory) where T : class
            => this.services[typeof(T)] = factory;

        public T Resolve<T>() where T : class
            => this.TryResolve(typeof(T), out var service) ? (T)service : throw new InvalidOperationException($"No service registered for {typeof(T).FullName}.");

        public bool TryResolve(Type type, out object service)
        {
            service = this.services.TryGetValue(type, out var factory) ? factory() : null;
            return service != null;
        }
    }
}
