namespace Obbezo.Infraestructure.Forms
{
    /// <summary>
    /// A page that wants to hear when the app goes to sleep and comes back.
    /// </summary>
    public interface IAppLifecycleReceiver
    {
        void OnSuspend();
        void OnResume();
    }
}
