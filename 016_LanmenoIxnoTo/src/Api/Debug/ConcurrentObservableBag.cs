using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Lanmeno.IxnoTo.API.Debug
{
    /// <summary>
    /// Represents a thread-safe, unordered collection of objects
    /// with support for a collection changed event.
    /// </summary>
    /// <typeparam name="T">The type of the elements to be stored in the collection.</typeparam>
    public class ConcurrentObservableBag<T> : IProducerConsumerCollection<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// The inner bag holds all storage and thread safety. This class only adds change
        /// notifications on top of it.
        /// </summary>
        private ConcurrentBag<T> concurrentBag = new ConcurrentBag<T>();

        /// <summary>
        /// Raised when the collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public int Count => concurrentBag.Count;

        /// <summary>
        /// Gets a value that indicates whether access to the collection
        /// is synchronized.
        /// </summary>
        public bool IsSynchronized => true;

        /// <summary>
        /// Gets an object that can be used to synchronize access
        /// to the collection.
        /// </summary>
        public object SyncRoot => concurrentBag;
        
        /// <summary>
        /// Copies the elements of the collection to an array, starting
        /// at a particular array index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional array that is the destination of the elements
        /// copied from the collection.
        /// The array must have zero-based indexing.
        /// </param>
        /// <param name="index">
        /// The zero-based index in array at which copying begins.
        /// </param>
        public void CopyTo(T[] array, int index)
            => concurrentBag.CopyTo(array, index);

        /// <summary>
        /// Copies the collection elements to a new array, or returns
        /// an existing array if the collection is empty.
        /// </summary>
        /// <returns>An array containing the copies of the collection's elements.</returns>
        public T[] ToArray()
            => concurrentBag.ToArray();

        /// <summary>
        /// Adds an element to the collection.
        /// </summary>
        /// <param name="item">The element to add to the collection.</param>
        public void Add(T item)
        {
            concurrentBag.Add(item);
            // The event is raised after the add, on the caller's thread. Handlers may run on any
            // thread, and by the time they see the collection another thread may already have
            // changed it again.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        /// <summary>
        /// Attempts to add an object to the collection.
        /// </summary>
        /// <param name="item">
        /// The object to add to the collection.
        /// </param>
        /// <returns>
        /// true if the object was added successfully; otherwise, false.
        /// </returns>
        public bool TryAdd(T item)
        {
            // Adding to a bag cannot be refused, so this always returns true.
            Add(item);
            return true;
        }

        /// <summary>
        /// Attempts to remove and return an element from the bag.
        /// </summary>
        /// <param name="item">
        /// When this method returns, if the operation was successful,
        /// item contains the object removed.
        /// If no object was available to be removed, the value is unspecified.
        /// </param>
        /// <returns>
        /// true if an element was removed and returned from the bag successfully;
        /// otherwise, false.
        /// </returns>
        public bool TryTake(out T item)
        {
            if (concurrentBag.TryTake(out item))
            {
                // The removal is reported only when an item was really taken. An empty bag returns
                // false and raises no event.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<T> GetEnumerator()
            => concurrentBag.GetEnumerator();

        /// <summary>
        /// The bag's enumerator works on a point-in-time copy. Adding or taking while enumerating
        /// does not throw, and those changes are not seen by the loop that is already running.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
            => concurrentBag.GetEnumerator();

        /// <summary>
        /// Copies the elements of the collection to an array, starting
        /// at a particular array index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional array that is the destination of the elements
        /// copied from the collection.
        /// </param>
        /// <param name="index">
        /// The zero-based index in array at which copying begins.
        /// </param>
        public void CopyTo(Array array, int index)
            => concurrentBag.CopyTo((T[])array, index);
    }
}
