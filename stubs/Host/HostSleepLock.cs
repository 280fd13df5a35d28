// Stands in for the phone's screen wake lock (MiriNex.Android's AndroidSleepLock): the screen stays
// on while any lock is held; the first lock taken and the last released are reported.
using System.Threading;
using Obbezo.Infraestructure.Power;

namespace Stubs.Host
{
    public class HostSleepLock : ISleepLock
    {
        static int held;
        int released;

        public HostSleepLock()
        {
            if (Interlocked.Increment(ref held) == 1)
                HostPlatform.OnPhoneActed("keeps its screen on");
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref released, 1) == 0 && Interlocked.Decrement(ref held) == 0)
                HostPlatform.OnPhoneActed("lets its screen sleep");
        }
    }
}
