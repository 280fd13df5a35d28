namespace Obbezo.Infraestructure.ViewModels
{
    /// <summary>
    /// Told when a step of the app's flow (licence, login, logout) ends, so the app picks the next
    /// page.
    /// </summary>
    public interface IFlowNotification
    {
        void FlowComplete();
    }
}
