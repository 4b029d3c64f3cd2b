using System;
using System.Threading;

namespace Lanmeno.Beltaro.SolutionHost.Api
{
    /// <summary>
    /// Contains helper methods for asynchronous locks.
    /// </summary>
    internal static class Locking
    {
        /// <summary>
        /// 30 * 1000 ms gives a 30 second wait before lock acquisition fails.
        /// </summary>
        private const int lockTimeoutMilliseconds = 30*1000; // 30 seconds.

        /// <summary>
        /// A IDisposable representation of a lock for use in using(..) {} blocks.
        /// </summary>
        internal sealed class LockObject: IDisposable
        {
            private readonly object lockObject;

            public LockObject(object lockObject)
            {
                this.lockObject = lockObject;
                // The lock is taken in the constructor, so a using block holds it from creation
                // until Dispose releases it.
                AcquireLock(this.lockObject);
            }

            /// <summary>
            /// Dispose must run on the thread that acquired the lock, because Monitor.Exit throws
            /// otherwise.
            /// </summary>
            public void Dispose() => Monitor.Exit(lockObject);
        }

        /// <summary>
        /// Acquire the lock.
        /// </summary>
        /// <param name="lockObject"></param>
        /// <returns>An IDisposable representing the lock</returns>
        public static LockObject GetLock(object lockObject) => new LockObject(lockObject);

        /// <summary>
        /// Acquire the lock.
        /// </summary>
        /// <param name="lockObject"></param>
        public static void AcquireLock(object lockObject)
        {
            var lockTaken = false;
            // The ref flag reports whether the lock was actually taken once the timeout has
            // elapsed.
            Monitor.TryEnter(lockObject, lockTimeoutMilliseconds, ref lockTaken);

            if (!lockTaken)
            {
                throw new Exception("Could not acquire a lock in the specified time.");
            }
        }

        /// <summary>
        /// Wait until there are no locks on this object.
        /// </summary>
        /// <param name="lockedObject"></param>
        public static void WaitForNoLocks(object lockedObject)
        {
            bool lockTaken = false;
            try
            {
                // Takes the lock and releases it at once, which only proves no other holder
                // existed at that moment; it throws after the timeout.
                AcquireLock(lockedObject);
                lockTaken = true;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockedObject);
            }
        }
    }
}
