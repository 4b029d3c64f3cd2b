using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroProperties
{
    /// <summary>
    /// Represents a keyed collection of <see cref="DesignerProperty">Properties</see>
    /// indexed by ID, supporting the <see cref="INotifyCollectionChanged"/>
    /// interface.
    /// </summary>
    public sealed class DesignerPropertyCollection : KeyedCollection<string, DesignerProperty>, INotifyCollectionChanged
    {
        /// <summary>
        /// Occurs when items are added to, removed from, replaced in or cleared
        /// from the collection.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Fires whenever a property's value or type has changed.
        /// </summary>
        public event EventHandler ItemChanged;

        /// <summary>
        /// Gets the property with the specified ID.
        /// </summary>
        /// <returns>
        /// The property with the matching ID, or <c>null</c> if the property could
        /// not be found.
        /// </returns>
        /// <param name="id">
        /// The ID of the property.
        /// </param>
        public DesignerProperty GetItem(string id)
        {
            // Checking first avoids the KeyNotFoundException the indexer throws for an unknown ID.
            if (!Contains(id))
                return null;

            return this[id];
        }

        /// <summary>
        /// Extracts the key from the specified item.
        /// </summary>
        protected override string GetKeyForItem(DesignerProperty item)
        {
            // Keys come from Id, which cannot change after construction, so a stored key never
            // goes stale.
            return item.Id;
        }

        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event after an item is inserted
        /// into the collection.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="item">
        /// The item.
        /// </param>
        protected override void InsertItem(int index, DesignerProperty item)
        {
            // Ensure the ID is unique.
            if (Contains(item.Id))
                throw new Exception($"Property [{item.Id}] already exists.");

            // Insert the item.
            base.InsertItem(index, item);

            // Subscribe to events.
            item.ItemChanging += PropertyChanging;

            // Fire the event.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event after an item is removed
        /// from the collection.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        protected override void RemoveItem(int index)
        {
            // Get the item that's about to be removed.
            var item = this[index];

            // The indexer throws for a bad index before this point, so the check guards only a
            // null stored item.
            if (item != null)
            {
                // Perform the default action.
                base.RemoveItem(index);

                // Unsubscribe from events.
                item.ItemChanging -= PropertyChanging;

                // Fire the event.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            }
        }

        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event after the items in the
        /// collection are cleared.
        /// </summary>
        protected override void ClearItems()
        {
            // Handlers are detached before the base clear empties Items, since afterwards the old
            // items can no longer be reached.
            foreach (var item in Items)
            {
                // Unsubscribe from events.
                item.ItemChanging -= PropertyChanging;
            }

            // Perform the default action.
            base.ClearItems();

            // Fire the event.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event after an item is set
        /// for the specified index of the collection.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="item">
        /// The item.
        /// </param>
        protected override void SetItem(int index, DesignerProperty item)
        {
            // Ensure the ID is unique.
            if (Items.Except(new System.Collections.Generic.List<DesignerProperty> { Items[index] }).Any(p => p.Id == item.Id))
                throw new Exception($"Property with Id [{item.Id}] already exists.");

            // Get the item being replaced.
            var oldItem = Items[index];

            // Unsubscribe from events.
            oldItem.ItemChanging -= PropertyChanging;

            // Set the item.
            base.SetItem(index, item);

            // Subscribe to events.
            item.ItemChanging += PropertyChanging;

            // Fire the event.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem));
        }

        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event.
        /// </summary>
        void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Raised after the base change, so handlers see the collection in its new state.
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Each pending change attaches SavePropertyValue to both events; it detaches both on the
        /// first one, so ItemChanged is raised once per change.
        /// </summary>
        void PropertyChanging(object sender, EventArgs e)
        {
            // Install handlers to save the value when changed.
            ((DesignerProperty)sender).ValueChanged += SavePropertyValue;
            ((DesignerProperty)sender).TypeChanged += SavePropertyValue;
        }

        void SavePropertyValue(object sender, EventArgs e)
        {
            // Uninstall the handlers to prevent attempts to save it again, either due to the handler being called
            // multiple times (it will be called for value AND type changes, so there are two sets of the handlers
            // currently installed) or due to the value being read out back in the handler.
            ((DesignerProperty)sender).ValueChanged -= SavePropertyValue;
            ((DesignerProperty)sender).TypeChanged -= SavePropertyValue;

            // The sender is the changed property, not the collection.
            ItemChanged?.Invoke(sender, e);
        }
    }
}
