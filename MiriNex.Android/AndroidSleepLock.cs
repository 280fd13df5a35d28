using Android.Content;
using Android.OS;
using Obbezo.Infraestructure.Power;

namespace MiriNex.Droid
{
    /// <summary>
    /// A screen wake lock of its own, held from creation until disposed; releasing it leaves any
    /// other lock held.
    /// </summary>
    public class AndroidSleepLock : ISleepLock
    {
        private readonly PowerManager.WakeLock WakeLock;

        public AndroidSleepLock(Context context)
        {
            var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            WakeLock = powerManager.NewWakeLock(WakeLockFlags.ScreenBright, "MiriNex:SleepLock");
            WakeLock.SetReferenceCounted(false);
            WakeLock.Acquire();
        }

        public void Dispose()
        {
            if (WakeLock.IsHeld)
                WakeLock.Release();
        }
    }
}
