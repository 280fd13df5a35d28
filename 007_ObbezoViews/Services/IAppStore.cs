using System.Threading.Tasks;

namespace Obbezo.Services
{
    /// <summary>
    /// The platform's app store, as AppUpdateService uses it; handed in by the platform.
    /// </summary>
    public interface IAppStore
    {
        /// <summary>
        /// True when the store offers a newer version than the one running.
        /// </summary>
        Task<bool> HasNewerVersion();

        /// <summary>
        /// Hands the update over to the store.
        /// </summary>
        void Update();
    }
}
