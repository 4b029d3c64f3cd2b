/*
 * Merges several ObservableCollection sources into one read-only, sorted view for a tree. AddRange
 * inserts each item at its comparer position, then listens both to the source's changes and to
 * each item's PropertyChanged. Source adds, removals and resets are mirrored into the inner
 * collection, and any property change re-sorts that item by moving it. Items are only ever
 * inserted in order, so the view stays sorted without a full resort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Lanmeno.IxnoTo.Api
{
    /// <summary>
    /// Read-only composite collection
    /// </summary>
    public class TreeViewCompositeCollection<T> : ReadOnlyObservableCollection<T> where T : INotifyPropertyChanged
    {
        private readonly IComparer<T> comparer;
        /// <summary>
        /// Kept so that a Reset can tell which merged items still belong to some source.
        /// </summary>
        private readonly List<IEnumerable> sourceCollections = new List<IEnumerable>();

        public TreeViewCompositeCollection(IComparer<T> comparer)
            : base(new ObservableCollection<T>())
        {
            this.comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
        }

        private ObservableCollection<T> BaseCollection => Items as ObservableCollection<T>;

        public void AddRange(IEnumerable collection)
        {
            ValidateCollection(collection);
            sourceCollections.Add(collection);

            foreach (T clause in collection)
                AddNewItemInOrder(clause);

            RegisterPropertyChanged(collection.Cast<T>());

            ((INotifyCollectionChanged)collection).CollectionChanged += SourceCollection_CollectionChanged;
        }

        private void ValidateCollection(IEnumerable collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            var collectionType = collection.GetType();
            if (!collectionType.IsGenericType &&
                collectionType.GetGenericTypeDefinition() != typeof(ObservableCollection<>))
                throw new Exception("Collection must be an ObservableCollection.");

            var genericType = collectionType.GetGenericArguments().FirstOrDefault();
            if (genericType == null || !typeof(T).IsAssignableFrom(genericType))
                throw new Exception("Generic argument must be of type NamedItemVM.");
        }

        private void AddNewItemInOrder(T newItem)
        {
            BaseCollection.Insert(GetIndex(newItem), newItem);
        }

        /// <summary>
        /// Returns the number of other items that sort strictly before item, stopping at the first
        /// that does not. Example: with A(1) and C(3), B(2) gets 1, and an item equal to another by
        /// the comparer goes before it. The item itself is skipped, so the same call gives its
        /// target index when re-sorting.
        /// </summary>
        private int GetIndex(T item)
        {
            var index = 0;
            foreach (var other in BaseCollection)
            {
                if (item.Equals(other)) continue;
                if (comparer.Compare(item, other) <= 0) break;
                index++;
            }
            return index;
        }

        private void RegisterPropertyChanged(IEnumerable<T> items)
        {
            foreach (var subscribingClause in items)
                subscribingClause.PropertyChanged += Item_PropertyChanged;
        }

        private void DeregisterPropertyChanged(IEnumerable<T> items)
        {
            foreach (var subscribingClause in items)
                subscribingClause.PropertyChanged -= Item_PropertyChanged;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (T)sender;
            var oldIndex = BaseCollection.IndexOf(item);
            var newIndex = GetIndex(item);
            // ObservableCollection.Move removes the item and then inserts it at newIndex, which
            // matches the index GetIndex computed while skipping the item itself.
            if (oldIndex != newIndex)
                BaseCollection.Move(oldIndex, newIndex);
        }

        private void SourceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no old items, so removals are found by comparing against the current
            // source contents.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveClearedItems();
                return;
            }

            // Removing before adding lets Replace and Move, which carry both lists, drop the item
            // and reinsert it in sorted position.
            RemoveOldItems(e.OldItems);
            AddNewItems(e.NewItems);
        }

        private void RemoveClearedItems()
        {
            var itemsWithSource = sourceCollections.Cast<object>().SelectMany(item => item as IEnumerable<T>);
            // Except uses default equality and drops duplicates, leaving the items that no source
            // holds any more.
            var itemsToRemove = BaseCollection.Except(itemsWithSource);
            RemoveOldItems(itemsToRemove.ToArray());
        }

        private void AddNewItems(IEnumerable newItems)
        {
            if (newItems == null)
                return;

            RegisterPropertyChanged(newItems.Cast<T>());

            foreach (T item in newItems)
                AddNewItemInOrder(item);
        }

        private void RemoveOldItems(IEnumerable oldItems)
        {
            if (oldItems == null)
                return;

            DeregisterPropertyChanged(oldItems.Cast<T>());

            foreach (T item in oldItems)
                BaseCollection.Remove(item);
        }
    }
}
