// Stands in for the phone's UI thread: one thread running queued work under its own
// SynchronizationContext, so async code that starts on it continues on it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.Host
{
    public sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread thread;

        /// <summary>
        /// Runs on the loop after each piece of work, when the queue is empty.
        /// </summary>
        public event Action Idle;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "Main loop" };
            thread.Start();
        }

        public bool IsLoopThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsLoopThread)
                d(state);
            else
                Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs the action on the loop and waits for it; its exception is rethrown here.
        /// </summary>
        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        public T Invoke<T>(Func<T> func)
        {
            if (IsLoopThread)
                return func();

            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        private void Run()
        {
            SetSynchronizationContext(this);

            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                    if (queue.Count == 0)
                        Idle?.Invoke();
                }
                catch (Exception e)
                {
                    // Exceptions of queued work (async void handlers end up here) are written to
                    // the error output, and the loop goes on.
                    Console.Error.WriteLine(e);
                }
            }
        }
    }
}
