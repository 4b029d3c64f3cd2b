/*
 * Wraps a thread-safe bag and raises CollectionChanged after each Add and each successful TryTake,
 * so listeners can follow changes. Reads, counts, copies and enumeration pass straight to the
 * inner bag and raise no event.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Runtime.API.Collections
{
    public class ConcurrentObservableBag<T> : IProducerConsumerCollection<T>, INotifyCollectionChanged
    {
        public int Count => ((IProducerConsumerCollection<T>)concurrentBag).Count;

        public bool IsSynchronized => true;

        public object SyncRoot => concurrentBag;

        public void CopyTo(T[] array, int index) => ((IProducerConsumerCollection<T>)concurrentBag).CopyTo(array, index);

        public T[] ToArray() => ((IProducerConsumerCollection<T>)concurrentBag).ToArray();

        public void Add(T item)
        {
            concurrentBag.Add(item);
            // The event fires on the adding thread, after the item is already in the bag.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,item));
        }

        /// <summary>
        /// Always reports true, because Add has no failure path.
        /// </summary>
        public bool TryAdd(T item)
        {
            Add(item);
            return true;
        }

        /// <summary>
        /// An empty bag returns false and raises no event; otherwise the Remove event carries
        /// whichever item the bag gave up.
        /// </summary>
        public bool TryTake(out T item)
        {
            if (((IProducerConsumerCollection<T>)concurrentBag).TryTake(out item))
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
                return true;
            }
            else
                return false;
        }

        public IEnumerator<T> GetEnumerator() => ((IProducerConsumerCollection<T>)concurrentBag).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => ((IProducerConsumerCollection<T>)concurrentBag).GetEnumerator();

        /// <summary>
        /// The array must be a T[]; any other array type fails the cast.
        /// </summary>
        public void CopyTo(Array array, int index) => ((IProducerConsumerCollection<T>)concurrentBag).CopyTo((T[])array, index);
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        ConcurrentBag<T> concurrentBag = new ConcurrentBag<T>();
    }
}
