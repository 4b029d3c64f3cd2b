/*
 * Two small adapters for the debug plumbing. ConcurrentObservableBag wraps a ConcurrentBag so that
 * subscribers to CollectionChanged hear about changes: it raises Add after every insert and Remove
 * only when a take succeeds, while reads, counts and copies go straight to the inner bag.
 * DebugEventsProxy holds one IDebugEventsHandler and passes each debug notification, unchanged, to
 * the matching handler method.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.DebugData;
using Lanmeno.Beltaro.Sdk.Helpers;

namespace Lanmeno.IxnoTo.Api.Debug
{

    /// <summary>
    /// Events are raised on the thread that added or took the item, after the bag has changed, so a
    /// handler reading Count may also see changes made by other threads in the meantime.
    /// </summary>
    public class ConcurrentObservableBag<T> : IProducerConsumerCollection<T>, INotifyCollectionChanged
    {
        private readonly ConcurrentBag<T> concurrentBag = new ConcurrentBag<T>();

        public int Count => concurrentBag.Count;
        /// <summary>
        /// Reported as synchronized because every member delegates to the thread-safe
        /// ConcurrentBag.
        /// </summary>
        public bool IsSynchronized => true;
        public object SyncRoot => concurrentBag;

        public void CopyTo(T[] array, int index) => concurrentBag.CopyTo(array, index);
        public T[] ToArray() => concurrentBag.ToArray();
        
        public void Add(T item)
        {
            concurrentBag.Add(item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        /// <summary>
        /// Always returns true, since a ConcurrentBag has no capacity limit; the notification is
        /// raised by Add.
        /// </summary>
        public bool TryAdd(T item)
        {
            Add(item);
            return true;
        }

        /// <summary>
        /// A failed take on an empty bag raises no event, so listeners get exactly one Remove for
        /// each item actually removed.
        /// </summary>
        public bool TryTake(out T item)
        {
            if(concurrentBag.TryTake(out item))
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
                return true;
            }
            return false;
        }

        /// <summary>
        /// ConcurrentBag enumerates over a snapshot, so adding or taking items during enumeration
        /// does not disturb it.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => concurrentBag.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => concurrentBag.GetEnumerator();
        public void CopyTo(Array array, int index) => concurrentBag.CopyTo((T[])array, index);

        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }

    /// <summary>
    /// Holds no state beyond the handler, so calls reach the handler in the order and on the thread
    /// they arrive.
    /// </summary>
    public class DebugEventsProxy
    {
        readonly IDebugEventsHandler handler;

        public DebugEventsProxy(IDebugEventsHandler handler)
        {
            this.handler = handler;
        }

        public void DebugStarted(DebugHost.DebuggerInfo debuggerInfo)
        {
            handler.DebuggerHasStarted(debuggerInfo);
        }

        public void DebugStopped(DebugHost.DebuggerInfo debuggerInfo)
        {
            handler.DebuggerHasStopped(debuggerInfo);
        }

        public void TraceLog(string traceLogLocation, string text)
        {
            handler.TraceLogOccurred(traceLogLocation, text);
        }
        
        public void ServiceEventFired(string eventName, DateTime fireTime)
        {
            handler.ServiceEventFired(eventName, fireTime);
        }

        public void ServiceEventRejected(string eventName, DateTime rejectTime)
        {
            handler.ServiceEventRejected(eventName, rejectTime);
        }

        public void LogEventException(DebugHost.DebuggerInfo debuggerInfo)
        {
            handler.LogEventException(debuggerInfo);
        }

        public void LogServicePaused(string serviceName)
        {
            handler.LogServicePaused(serviceName);
        }
    }
}
