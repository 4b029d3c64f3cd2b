using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider
{
    /// <summary>
    /// The execution paths of a function designer, keyed by id and kept in the order they are added. Adding, removing
    /// or replacing a path, and editing one, raise <see cref="CollectionChanged"/>.
    /// </summary>
    public sealed class DesignerExecutionPathCollection : KeyedCollection<string, DesignerExecutionPath>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Adds an execution path; an id already present throws.
        /// </summary>
        public void Add(string id, string name, ITypeReference result, IterationHint iterationHint)
        {
            Add(new DesignerExecutionPath(id, name, result, iterationHint));
        }

        protected override string GetKeyForItem(DesignerExecutionPath item)
        {
            // Id cannot change after construction, so a stored key never goes stale.
            return item.Id;
        }

        protected override void InsertItem(int index, DesignerExecutionPath item)
        {
            base.InsertItem(index, item);
            item.PropertyChanged += ExecutionPath_PropertyChanged;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.PropertyChanged -= ExecutionPath_PropertyChanged;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void ClearItems()
        {
            foreach (var item in Items)
            {
                item.PropertyChanged -= ExecutionPath_PropertyChanged;
            }

            base.ClearItems();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void SetItem(int index, DesignerExecutionPath item)
        {
            var oldItem = Items[index];
            base.SetItem(index, item);
            oldItem.PropertyChanged -= ExecutionPath_PropertyChanged;
            item.PropertyChanged += ExecutionPath_PropertyChanged;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
        }

        private void ExecutionPath_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An edited path is reported as replaced by itself.
            var index = Items.IndexOf((DesignerExecutionPath)sender);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, index));
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }
    }
}
