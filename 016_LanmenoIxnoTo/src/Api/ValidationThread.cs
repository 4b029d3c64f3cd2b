using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Lanmeno.IxnoTo.Api
{
    /// <summary>
    /// Used to queue and validate designer items.
    /// </summary>
    internal class ValidationThread : IDisposable
    {
        /// <summary>
        /// Static, so every ValidationThread instance serializes timer restarts on this one lock.
        /// </summary>
        private static readonly object lockObject = new object();
        private readonly Action action;
        private readonly EventWaitHandle wait;
        private readonly Timer timer;
        private bool disposed;
        /// <summary>
        /// Milliseconds of quiet after the last Validate call before validation runs.
        /// </summary>
        private const double ValidationDelay = 5000;

        public ValidationThread(Action action)
        {
            this.action = action;
            // Auto-reset lets each Set release exactly one wait, so one timer elapse runs the
            // action once.
            wait = new AutoResetEvent(false);
            timer = new Timer(ValidationDelay) { AutoReset = false };  // Timer will only elapse once after each event
            timer.Elapsed += (x, y) => { wait.Set(); };    // Breaks WaitOne() in thread, thus starting validation work
            Start();
        }

        public void Validate()
        {
            lock(lockObject)
            {
                timer.Stop();
                timer.Start();   // Restarts count, meaning validation won't start until ValidationDelay has elapsed without another call
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // Set before signalling so the woken loop sees the flag and exits without running
                // the action.
                disposed = true;
                wait.Set();   // Break WaitOne(), thereby stopping background thread
            }
        }

        private void Start()
        {
            Task.Factory.StartNew(() => {
                while (!disposed)
                {
                    wait.WaitOne();   // Blocks thread until wait.Set() is called post-construction or post-Validate() (once the timer has elapsed)
                    if (disposed)
                        break;
                    // Runs on the dedicated thread; a throwing action ends the loop and no further
                    // validation runs.
                    action();
                }
            }, TaskCreationOptions.LongRunning);   // Long running creates dedicated thread
        }
    }
}
