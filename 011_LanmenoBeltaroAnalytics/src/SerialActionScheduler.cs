using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Lanmeno.Beltaro.Analytics
{
    /// <summary>
    /// Runs queued actions one at a time, in the order they were added, on at most one background
    /// task.
    /// </summary>
    public class SerialActionScheduler
    {
        /// <summary>
        /// Adds an action to the queue.
        /// </summary>
        /// <param name="action">The action to schedule.</param>
        public void Add(Action action)
        {
            queue.Enqueue(action);
            // Called after every enqueue so an action added while the loop is stopping still gets
            // a runner.
            Start();
        }

        /// <summary>
        /// Starts the scheduler.  If it is already running, no new tasks will be started.
        /// </summary>
        private void Start()
        {
            lock (gate)
            {
                if (!isRunning)
                {
                    isRunning = true;
                    // Only one Run task exists while isRunning is true, which keeps actions
                    // strictly sequential.
                    Task.Factory.StartNew(Run);
                }
            }
        }

        /// <summary>
        /// Stops the scheduler, but only if there are no more actions left in the queue.
        /// </summary>
        /// <returns>true if there were no more actions left in the queue and the scheduler was stopped; otherwise, false.</returns>
        private bool Stop()
        {
            lock (gate)
            {
                // Checked under the same lock as Start; an item enqueued after the loop drained is
                // seen here and the loop continues, or else Start sees isRunning false and
                // launches a new task, so no action is stranded.
                if (queue.Count > 0)
                    return false;

                isRunning = false;
                return true;
            }
        }

        /// <summary>
        /// The main loop.  Gets and executes actions from the queue until there are no more left.
        /// </summary>
        private void Run()
        {
            do
            {
                Action action;
                while (queue.TryDequeue(out action))
                {
                    try
                    {
                        // An exception from one action never stops the loop or the actions queued
                        // behind it.
                        action();
                    }
                    catch (Exception)
                    {
                        // The actions should handle their own exceptions, otherwise ignore them and move to the next one.
                    }
                }
            }
            while (!Stop());
        }

        private ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private bool isRunning;
        private object gate = new object();
    }
}
