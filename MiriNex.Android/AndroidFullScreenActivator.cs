/*
 * Counts full-screen requests for one activity. The first EnterFullScreen saves the window's
 * current system-UI flags and sets the immersive ones on the UI thread. Each returned handle
 * lowers the count once when disposed, and the saved flags come back only when the count returns
 * to zero.
 */
using System;
using System.Threading;
using Android.App;
using Android.Views;
using Obbezo.UI.Services;

namespace MiriNex.Droid
{
    /// <summary>
    /// Sets the immersive system-UI flags while any handle is held, and restores the earlier flags
    /// when the last one is disposed.
    /// </summary>
    public class AndroidFullScreenActivator : IFullScreenActivator
    {
        private const SystemUiFlags Immersive = SystemUiFlags.ImmersiveSticky | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation
            | SystemUiFlags.LayoutStable | SystemUiFlags.LayoutFullscreen | SystemUiFlags.LayoutHideNavigation;

        private readonly Activity Activity;
        private int Held;
        private StatusBarVisibility Previous;

        public AndroidFullScreenActivator(Activity activity)
        {
            Activity = activity;
        }

        public IDisposable EnterFullScreen()
        {
            // Only the call that raises the count from 0 to 1 changes the flags. Later calls while
            // full screen is already on just get another handle.
            if (Interlocked.Increment(ref Held) == 1)
            {
                Activity.RunOnUiThread(() =>
                {
                    Previous = Activity.Window.DecorView.SystemUiVisibility;
                    Activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)Immersive;
                });
            }
            return new Handle(this);
        }

        private class Handle : IDisposable
        {
            private readonly AndroidFullScreenActivator Activator;
            private int Left;

            public Handle(AndroidFullScreenActivator activator)
            {
                Activator = activator;
            }

            public void Dispose()
            {
                // Swapping Left to 1 lets a handle disposed twice decrement Held only once. The
                // dispose that brings Held to 0 schedules the restore of Previous on the UI
                // thread.
                if (Interlocked.Exchange(ref Left, 1) == 0 && Interlocked.Decrement(ref Activator.Held) == 0)
                    Activator.Activity.RunOnUiThread(() => Activator.Activity.Window.DecorView.SystemUiVisibility = Activator.Previous);
            }
        }
    }
}
