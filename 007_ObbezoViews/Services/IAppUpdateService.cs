using System.Threading.Tasks;
using Obbezo.Infraestructure.ViewModels;

namespace Obbezo.Services
{
    /// <summary>
    /// Checks for a newer version of the app and installs it.
    /// </summary>
    public interface IAppUpdateService
    {
        Task VerifyAppUpdates(IFlowNotification navigationFlow);
        void UpdateNow();
    }
}
