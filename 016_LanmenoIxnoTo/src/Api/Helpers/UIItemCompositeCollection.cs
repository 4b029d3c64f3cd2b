/*
 * Merges several observable collections of UI items into one read-only view sorted by the
 * comparer. Items of each added source are inserted in sorted order. The view then follows its
 * sources: CollectionChanged events add and remove items, and each item's PropertyChanged moves it
 * to its new sorted place. Changes made to BaseCollection, the list wrapped by the base class,
 * raise the view's own notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Lanmeno.IxnoTo.API.Model;

namespace Lanmeno.IxnoTo.API.Helpers
{
    public class UIItemCompositeCollection : ReadOnlyObservableCollection<UIItem>
    {
        /// <summary>
        /// Holds every added source; on a Reset it shows which displayed items still belong to some
        /// source.
        /// </summary>
        private ArrayList collections;

        private ObservableCollection<UIItem> compositeCollection = new ObservableCollection<UIItem>();

        private IComparer<UIItem> comparer;

        private ObservableCollection<UIItem> BaseCollection => Items as ObservableCollection<UIItem>;

        public UIItemCompositeCollection(IComparer<UIItem> comparer)
            : base(new ObservableCollection<UIItem>())
        {
            if (comparer == null)
                throw new ArgumentNullException(nameof(comparer));

            this.comparer = comparer;
            collections = new ArrayList();
        }

        public void Add(IEnumerable collection)
        {
            ValidateCollection(collection);

            collections.Add(collection);

            foreach (UIItem newItem in collection)
            {
                AddNewItemInOrder(newItem);
            }

            ModifyPropertyChangedEvents(collection.Cast<UIItem>(), true);

            (collection as INotifyCollectionChanged).CollectionChanged += InnerCollectionChanged;
        }

        private void ValidateCollection(IEnumerable collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            Type collectionType = collection.GetType();

            // Only ObservableCollection<T> itself passes, with T being UIItem or a subclass; any
            // class derived from it is rejected.
            if (!(collectionType.IsGenericType &&
                 collectionType.GetGenericTypeDefinition() == typeof(ObservableCollection<>)))
            {
                throw new Exception("Collection must be an ObservableCollection.");
            }

            Type genericType = collectionType.GetGenericArguments().FirstOrDefault();

            if (genericType == null ||
                !typeof(UIItem).IsAssignableFrom(genericType))
            {
                throw new Exception("Generic argument must be of type NamedItemVM.");
            }
        }

        private void AddNewItemInOrder(UIItem newItem)
        {
            BaseCollection.Insert(GetIndex(newItem), newItem);
        }

        /// <summary>
        /// Counts the items that come before the first one the new item sorts at or before,
        /// skipping the item itself so it can be re-placed while still listed. Example: in [A, C],
        /// B passes A and stops at C, giving index 1.
        /// </summary>
        private int GetIndex(UIItem item)
        {
            int index = 0;

            foreach (UIItem existingItem in BaseCollection)
            {
                if (item == existingItem)
                {
                    continue;
                }

                if (comparer.Compare(item, existingItem) <= 0)
                {
                    break;
                }

                index++;
            }

            return index;
        }

        private void ModifyPropertyChangedEvents(IEnumerable<UIItem> items, bool add)
        {
            foreach (UIItem item in items)
            {
                if (add)
                {
                    item.PropertyChanged += PropertyChangedEventHandler;
                }
                else
                {
                    item.PropertyChanged -= PropertyChangedEventHandler;
                }
            }
        }

        private void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as UIItem;

            var previousIndex = BaseCollection.IndexOf(item);
            // The index is computed as if the item were absent, which matches Move removing before
            // it inserts.
            var newIndex = GetIndex(item);

            if (previousIndex != newIndex)
            {
                BaseCollection.Move(previousIndex, newIndex);
            }
        }

        private void InnerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clear is a special case: it raises Reset without the removed items.

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveClearedItems();
                return;
            }

            // Removing before adding lets Replace and Move work, since new items then land at
            // their sorted positions.
            RemoveOldItems(e.OldItems);
            AddNewItems(e.NewItems);
        }

        private void RemoveClearedItems()
        {
            var removedUIItems = collections
                .Cast<object>()
                .SelectMany(item => item as IEnumerable<UIItem>);

            // A left outer join on hash code keeps displayed items with no match in any source,
            // which are the items of the cleared source. Example: view [a, b, c] with sources {a}
            // and a cleared source that held {b, c} yields b and c.
            var intersectedItems = BaseCollection
                .GroupJoin(removedUIItems,
                    copiedItem => copiedItem.GetHashCode(),
                    originalItem => originalItem.GetHashCode(),
                    (copiedItem, joinedItems) => new { copiedItem, joinedItems })
                .SelectMany(a => a.joinedItems.DefaultIfEmpty(),
                    (a, joinedItem) => new { a, joinedItem })
                .Where(a => a.joinedItem == null)
                .Select(a => a.a.copiedItem);

            // The query is materialized first because RemoveOldItems changes BaseCollection, which
            // the query reads.
            var removedItems = intersectedItems.ToArray();

            RemoveOldItems(removedItems);
        }

        private void AddNewItems(IEnumerable newItems)
        {
            if (newItems == null)
            {
                return;
            }

            ModifyPropertyChangedEvents(newItems.Cast<UIItem>(), true);

            foreach (UIItem newItem in newItems)
            {
                AddNewItemInOrder(newItem);
            }
        }

        private void RemoveOldItems(IEnumerable oldItems)
        {
            if (oldItems == null)
            {
                return;
            }

            // Handlers are detached so that removed items no longer re-sort this view.
            ModifyPropertyChangedEvents(oldItems.Cast<UIItem>(), false);

            foreach (var item in oldItems)
            {
                BaseCollection.Remove(item as UIItem);
            }
        }
    }
}
