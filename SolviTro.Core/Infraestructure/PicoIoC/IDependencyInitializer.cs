namespace SolviTro.Core.Infraestructure.PicoIoC
{
    /// <summary>
    /// Registers a part of the program's services; handed to DependencyProvider.Initialize at start.
    /// </summary>
    public interface IDependencyInitializer
    {
        void AddDependencies(DependencyProvider provider);
    }
}
