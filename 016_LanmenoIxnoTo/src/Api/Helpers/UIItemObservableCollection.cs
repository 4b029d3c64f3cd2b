using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Domain;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    /// <summary>
    /// Provides a collection that exposes notifications when items get added, removed, or when the entire collection is refreshed. Is also responsible for keeping the UI and domain collections in sync.
    /// </summary>
    /// <typeparam name="UI">The UI item type stored by this collection.</typeparam>
    /// <typeparam name="D">The domain item type that corresponds to the <typeparamref name="UI"/> item type.</typeparam>
    public class UIItemObservableCollection<UI, D> : ObservableCollection<UI> where UI : UIItem where D : DomainItem
    {
        /// <summary>
        /// Each UI item added to this collection is attached to this domain collection.
        /// </summary>
        private readonly ObservableCollection<D> domainCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="UIItemObservableCollection{UI, D}"/>.
        /// </summary>
        /// <param name="changedAction">The method to be invoked when the collection raises the <see cref="ObservableCollection{T}.CollectionChanged" /> or <see cref="ObservableCollection{T}.PropertyChanged" /> event.</param>
        /// <param name="domainCollection">The domain collection that represents this <see cref="UIItemObservableCollection{UI, D}"/> in the domain layer.</param>
        public UIItemObservableCollection(Action<object, System.Collections.Specialized.NotifyCollectionChangedEventArgs> changedAction, ObservableCollection<D> domainCollection) : this(Enumerable.Empty<UI>(), changedAction, domainCollection)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIItemObservableCollection{UI, D}"/>.
        /// </summary>
        /// <param name="items">The initial list of items from which the <see cref="UIItemObservableCollection{UI, D}"/> is to be constructed.</param>
        /// <param name="changedAction">The method to be invoked when the collection raises the <see cref="ObservableCollection{T}.CollectionChanged" /> or <see cref="ObservableCollection{T}.PropertyChanged" /> event.</param>
        /// <param name="domainCollection">The domain collection that represents this <see cref="UIItemObservableCollection{UI, D}"/> in the domain layer.</param>
        public UIItemObservableCollection(IEnumerable<UI> items, Action<object, System.Collections.Specialized.NotifyCollectionChangedEventArgs> changedAction, ObservableCollection<D> domainCollection)
        {
            // The domain collection may be null; items are then attached to null.
            this.domainCollection = domainCollection;

            // changedAction is never null-checked, so a null value throws on the first change.
            CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler((sender, args) =>
            {
                changedAction(sender, args);
            });

            // Each Add raises CollectionChanged, so changedAction runs once for each initial item.
            foreach (var item in items)
                Add(item);
        }

        /// <summary>
        /// Gets the item preceding the specified <paramref name="item" /> in this collection.
        /// </summary>
        /// <param name="item">The <typeparamref name="UI"/> belonging to this collection, from which the previous item will be retrieved.</param>
        /// <returns>The item preceding the specified <paramref name="item"/> in this collection, or <c>null</c> if there is no preceding item.</returns>
        public UI GetPreviousItem(UI item)
        {
            var itemIndex = IndexOf(item);
            // Both not found (-1) and the first item (0) return default.
            if (itemIndex <= 0)
                return default;
            return this[itemIndex - 1];
        }

        /// <summary>
        /// Gets the item following the specified <paramref name="item" /> in this collection.
        /// </summary>
        /// <param name="item">The <typeparamref name="UI"/> belonging to this collection, from which the next item will be retrieved.</param>
        /// <returns>The item following the specified <paramref name="item"/> in this collection, or <c>null</c> if there is no following item.</returns>
        public UI GetNextItem(UI item)
        {
            var itemIndex = IndexOf(item);
            if (itemIndex == -1 || itemIndex == Count - 1)
                return default;
            return this[itemIndex + 1];
        }

        /// <summary>
        /// The item is attached after the base insert, so it is already in the UI collection when
        /// it joins the domain collection.
        /// </summary>
        protected override void InsertItem(int index, UI item)
        {
            base.InsertItem(index, item);

            // Keep the domain collection in sync with the UI collection
            item.SetDomainContainerCollection(domainCollection);
        }

        /// <summary>
        /// The item is detached before the base removal, while this[index] still refers to it.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // Let UI item know that it's being removed
            this[index].SetDomainContainerCollection(null);

            base.RemoveItem(index);
        }

        /// <summary>
        /// The item being replaced is not detached here; only the new item is attached.
        /// </summary>
        protected override void SetItem(int index, UI item)
        {
            base.SetItem(index, item);

            // Keep the domain collection in sync with the UI collection
            item.SetDomainContainerCollection(domainCollection);
        }
    }
}
