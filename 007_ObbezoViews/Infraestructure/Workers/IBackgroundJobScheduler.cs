namespace Obbezo.Infraestructure.Workers
{
    /// <summary>
    /// Runs the app's jobs while it sleeps; handed in by the platform.
    /// </summary>
    public interface IBackgroundJobScheduler
    {
        void StartService();
        void StopService();
        void RequestPermissions();
    }
}
