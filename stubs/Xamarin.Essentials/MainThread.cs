// Stands in for Xamarin.Essentials.MainThread: the main thread is the one running the
// SynchronizationContext the host installs in MainThread.Context.
using System;
using System.Threading;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>
        /// The host's main loop. While unset, every thread counts as the main thread.
        /// </summary>
        public static SynchronizationContext Context { get; set; }

        public static bool IsMainThread => Context == null || SynchronizationContext.Current == Context;

        /// <summary>
        /// Runs the action at once on the main thread, otherwise posts it to the main loop.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else Context.Post(_ => action(), null);
        }
    }
}
