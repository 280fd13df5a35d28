// Stands in for the phone's full screen (MiriNex.Android's AndroidFullScreenActivator): entering it
// and leaving it, when the handle is disposed, are reported.
using System;
using System.Threading;
using Obbezo.UI.Services;

namespace Stubs.Host
{
    public class HostFullScreen : IFullScreenActivator
    {
        public IDisposable EnterFullScreen()
        {
            HostPlatform.OnPhoneActed("goes full screen");
            return new Handle();
        }

        class Handle : IDisposable
        {
            int left;

            public void Dispose()
            {
                if (Interlocked.Exchange(ref left, 1) == 0)
                    HostPlatform.OnPhoneActed("leaves full screen");
            }
        }
    }
}
