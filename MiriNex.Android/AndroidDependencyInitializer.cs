using Android.App;
using Obbezo.Infraestructure.Audio;
using Obbezo.Infraestructure.Power;
using Obbezo.UI.Services;
using SolviTro.Core.Infraestructure.PicoIoC;

namespace MiriNex.Droid
{
    /// <summary>
    /// Registers the phone's own services the screens resolve: the tone, a fresh screen lock on each
    /// resolve and the activity's full screen.
    /// </summary>
    public class AndroidDependencyInitializer : IDependencyInitializer
    {
        private readonly Activity Activity;

        public AndroidDependencyInitializer(Activity activity)
        {
            Activity = activity;
        }

        public void AddDependencies(DependencyProvider provider)
        {
            provider.Register<IToneGenerator>(new AndroidToneGenerator());
            provider.Register<ISleepLock>(() => new AndroidSleepLock(Activity));
            provider.Register<IFullScreenActivator>(new AndroidFullScreenActivator(Activity));
        }
    }
}
