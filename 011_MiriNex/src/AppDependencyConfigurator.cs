using SolviTro.Core.Infraestructure.PicoIoC;
using Obbezo.Services;


namespace MiriNex
{
    public class AppDependencyConfigurator : IDependencyInitializer
    {

        /// <summary>
        /// Registers nothing; App resolves optional services with TryResolve.
        /// </summary>
        public void AddDependencies(DependencyProvider provider)
        {
        }
    }
}
