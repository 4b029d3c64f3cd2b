using System.Collections.Concurrent;

namespace Lanmeno.IxnoTo.Api.Debug
{
    /// <summary>
    /// Runs the debugger's event notifications one at a time, in the order they were added, on a
    /// thread of its own, so the debugged code never waits on the handlers.
    /// </summary>
    internal sealed class DebugEventScheduler
    {
        private readonly BlockingCollection<Action> events = new BlockingCollection<Action>();
        private readonly object idleLock = new object();
        private Thread thread;
        private int pendingCount;

        public void Start()
        {
            thread = new Thread(Run) { IsBackground = true, Name = nameof(DebugEventScheduler) };
            thread.Start();
        }

        public void Add(Action debugEvent)
        {
            Interlocked.Increment(ref pendingCount);
            events.Add(debugEvent);
        }

        /// <summary>
        /// Events already added still run before the thread ends.
        /// </summary>
        public void Stop()
        {
            events.CompleteAdding();
            thread?.Join();
        }

        /// <summary>
        /// Blocks until every event added so far has run.
        /// </summary>
        public void WaitForIdle()
        {
            lock (idleLock)
            {
                while (Volatile.Read(ref pendingCount) > 0)
                    Monitor.Wait(idleLock);
            }
        }

        private void Run()
        {
            foreach (var debugEvent in events.GetConsumingEnumerable())
            {
                try
                {
                    debugEvent();
                }
                finally
                {
                    lock (idleLock)
                    {
                        Interlocked.Decrement(ref pendingCount);
                        Monitor.PulseAll(idleLock);
                    }
                }
            }
        }
    }
}
