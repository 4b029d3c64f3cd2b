using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Lanmeno.IxnoTo.Process.Controls.FlowDiagramControl
{
    /// <summary>
    /// Executes a given method asynchronously once requests stop arriving.
    /// Each request is queued with a due time one delay after it was made; the
    /// method is executed once all queued due times have passed.
    /// </summary>
    class FlowRedrawThread : IDisposable
    {
        //---------------------------Fields, Constants and Enumerations------------------------

        public const int millisecondDrawDelay = 1000;

        private ConcurrentQueue<DateTime> requestTimes;
        private CancellationTokenSource tokenSource;
        private ManualResetEvent resetEvent;
        private Action redrawAction;

        //---------------------------------------Constructor-----------------------------------

        /// <summary>
        /// Initializes FlowRedrawThread with a method to be executed
        /// </summary>
        /// <param name="redrawAction">The method to be executed</param>
        public FlowRedrawThread(Action redrawAction)
        {
            this.redrawAction = redrawAction;
            requestTimes = new ConcurrentQueue<DateTime>();
            tokenSource = new CancellationTokenSource();
            // This event belongs to the cancellation token, so cancelling also sets it and wakes a
            // waiting worker.
            resetEvent = tokenSource.Token.WaitHandle as ManualResetEvent;
            Start();
        }

        //--------------------------------------Public Methods---------------------------------

        /// <summary>
        /// Requests that the given method to be executed
        /// </summary>
        public void RequestRedraw()
        {
            // Each request is due one delay after it was made. For example, requests at 0 ms and
            // 400 ms are due at 1000 ms and 1400 ms.
            requestTimes.Enqueue(DateTime.Now.AddMilliseconds(millisecondDrawDelay));
            resetEvent.Set();
        }

        //---------------------------------------Helpers---------------------------------------

        /// <summary>
        /// Starts executing the given action when requested
        /// </summary>
        private void Start()
        {
            Task.Factory.StartNew(() =>
            {
                while (!tokenSource.IsCancellationRequested)
                {
                    // Wait until request for redraw
                    resetEvent.WaitOne();
                    // Cancellation can be what woke the wait, so it is checked before doing any
                    // work.
                    if (tokenSource.IsCancellationRequested) return;

                    DateTime requestTime;
                    while (requestTimes.TryDequeue(out requestTime))
                    {
                        if (tokenSource.IsCancellationRequested)
                            break;

                        // Reset before waiting, so a new request can end this wait early and then
                        // have its own due time dequeued.
                        resetEvent.Reset();
                        // A due time that has already passed gives zero or less, and the loop
                        // moves on without waiting.
                        int millisecondWait = (int)requestTime.Subtract(DateTime.Now).TotalMilliseconds;
                        if ((millisecondWait) > 0)
                            resetEvent.WaitOne(millisecondWait);
                    }

                    if (tokenSource.IsCancellationRequested) return;

                    // Runs on the UI thread at idle priority, and the worker blocks until the
                    // redraw finishes. Requests made during the redraw trigger one more pass.
                    Application.Current.Dispatcher.Invoke(redrawAction, DispatcherPriority.ApplicationIdle);
                }
            }, tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        //--------------------------------------Interface---------------------------------------

        /// <summary>
        /// Cleans up any objects used
        /// </summary>
        public void Dispose()
        {
            // Cancelling ends the worker loop at its next check.
            tokenSource.Cancel();
        }
    }
}
