using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Lanmeno.Beltaro.Plugin.Common
{
    /// <summary>
    /// A keyed collection of properties.
    /// </summary>
    public class PropertyCollection : KeyedCollection<string, Property>, INotifyCollectionChanged
    {
        /// <inheritdoc/>
        protected override string GetKeyForItem(Property item)
        {
            // Properties are looked up by Id. Changing an Id after insertion is not possible from
            // outside, because its setter is private.
            return item.Id;
        }

        /// <summary>
        /// Notifies that a collection changed event has occurred.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Notifies that a property changed event has occurred.
        /// </summary>
        public event EventHandler ItemChanged;

        /// <summary>
        /// Returns the property with the specified identifier.
        /// </summary>
        /// <param name="id">The identifier of the property to return.</param>
        /// <returns>The property with the specified identifier, or null if not property exists by that identifier.</returns>
        public Property GetItemById(string id)
        {
            // A blank or unknown id returns null instead of throwing KeyNotFoundException.
            return ContainsId(id) ? this[id] : null;
        }

        /// <summary>
        /// Returns the property with the specified name.
        /// </summary>
        /// <param name="name">The name of the property to return.</param>
        /// <returns>The property with the specified name, or null if not property exists by that name.</returns>
        public Property GetItemByName(string name)
        {
            return this.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// Determines whether a property exists with the unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the property.</param>
        /// <returns>True if a property exists with the specified Id, false otherwise.</returns>
        public bool ContainsId(string id)
        {
            return !string.IsNullOrWhiteSpace(id) && Contains(id);
        }

        /// <summary>
        /// Determines whether a property with the specified name exists.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <returns>True if a property exists with the specified name, false otherwise.</returns>
        public bool ContainsName(string name)
        {
            return Items.Any(x => x.Name == name);
        }

        /// <see cref="Collection{T}"/>
        protected override void InsertItem(int index, Property item)
        {
            // Name is checked before Id, and both checks run before anything is inserted.
            if (ContainsName(item.Name)) { throw new Exception(string.Format("Property [{0}] already exists.", item.Name)); }
            if (ContainsId(item.Id)) { throw new Exception(string.Format("Property with Id [{0}] already exists.", item.Id)); }
            base.InsertItem(index, item);
            // The property is attached only after the base insert succeeds, so a rejected property
            // never has a handler left on it.
            item.ItemChanging += this.PropertyChanging;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        /// <see cref="Collection{T}"/>
        protected override void RemoveItem(int index)
        {
            var removedItem = this[index];
            if (removedItem != null)
            {
                base.RemoveItem(index);
                // Once detached, later edits to the removed property no longer raise ItemChanged.
                removedItem.ItemChanging -= this.PropertyChanging;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem));
            }
        }

        /// <see cref="Collection{T}"/>
        protected override void ClearItems()
        {
            // Handlers are detached before clearing, because the items can no longer be reached
            // once the collection is empty.
            foreach (var property in Items)
            {
                property.ItemChanging -= this.PropertyChanging;
            }
            base.ClearItems();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <see cref="Collection{T}"/>
        protected override void SetItem(int index, Property item)
        {
            // The property being replaced is excluded from both checks. A replacement may
            // therefore reuse its own Name or Id, but not those of any other property.
            if (Items.Except(new List<Property> { this.Items[index] }).Any(p => p.Name == item.Name)) { throw new Exception(string.Format("Property [{0}] already exists.", item.Name)); }
            if (this.Items.Except(new List<Property> { this.Items[index] }).Any(p => p.Id == item.Id)) { throw new Exception(string.Format("Property with Id [{0}] already exists.", item.Id)); }
            var removedItem = this.Items[index];
            // The outgoing property is detached and the incoming one attached, so only contained
            // properties raise ItemChanged.
            removedItem.ItemChanging -= this.PropertyChanging;
            base.SetItem(index, item);
            item.ItemChanging += this.PropertyChanging;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, removedItem));
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// ItemChanging arms a one-shot handler on both ValueChanged and TypeChanged. Property
        /// raises ItemChanging only for an actual change, so each change produces exactly one
        /// ItemChanged.
        /// </summary>
        private void PropertyChanging(object sender, EventArgs e)
        {
            (sender as Property).ValueChanged += this.SavePropertyValue;
            (sender as Property).TypeChanged += this.SavePropertyValue;
        }

        /// <summary>
        /// Both handlers are removed before ItemChanged is raised, so the next change must re-arm
        /// through ItemChanging. The sender passed on is the Property itself.
        /// </summary>
        private void SavePropertyValue(object sender, EventArgs e)
        {
            (sender as Property).ValueChanged -= this.SavePropertyValue;
            (sender as Property).TypeChanged -= this.SavePropertyValue;
            ItemChanged?.Invoke(sender, e);
        }
    }
}
