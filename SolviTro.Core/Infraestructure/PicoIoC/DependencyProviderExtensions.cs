namespace SolviTro.Core.Infraestructure.PicoIoC
{
    public static class DependencyProviderExtensions
    {
        /// <summary>
        /// The registered service, or null when none is registered.
        /// </summary>
        public static T TryResolve<T>(this DependencyProvider provider) where T : class
            => provider.TryResolve(typeof(T), out var service) ? (T)service : null;
    }
}
