/*
 * Runs queued actions one at a time on a thread-pool task, starting a worker only when none is
 * active. Add enqueues the action and then calls Start. The isRunning flag is read and written
 * only under gate.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Lanmeno.Analytics
{
    public sealed class SerialActionScheduler
    {
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        private readonly object gate = new object();

        private bool isRunning;

        public void Add(Action action)
        {
            queue.Enqueue(action);

            Start();
        }

        private void Start()
        {
            lock (gate)
            {
                if (!isRunning)
                {
                    isRunning = true;

                    Task.Factory.StartNew(Run);
                }
            }
        }

        private bool Stop()
        {
            lock (gate)
            {
                // Rechecking the queue under the lock covers an item added after Run's drain loop
                // ended. Its Add saw isRunning still true and started no worker, so returning
                // false keeps this worker looping.
                if (!queue.IsEmpty)
                {
                    return false;
                }

                isRunning = false;

                return true;
            }
        }

        private void Run()
        {
            do
            {
                while (queue.TryDequeue(out var action))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception)
                    {
                        // Don't throw inside the scheduler.
                    }
                }
            }
            while (!Stop());
        }
    }
}
