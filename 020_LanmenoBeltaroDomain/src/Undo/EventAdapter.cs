using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reactive.Linq;
using Lanmeno.Beltaro.Undo;

namespace Lanmeno.Beltaro.Domain.Undo
{
    /// <summary>
    /// Turns the property changes of a solution into commands that can undo and redo them.
    /// </summary>
    public static class EventAdapter
    {
        /// <summary>
        /// Creates one undo/redo command per property change.
        /// </summary>
        /// <param name="propertyChanges">The property changes, such as <see cref="Solution.PropertyChanges"/>.</param>
        /// <returns>The commands, in the order of the changes.</returns>
        public static IObservable<IUndoRedo> Create(IObservable<PropertyChangedEventArgsBase> propertyChanges)
        {
            return propertyChanges.Select(args => args.IsSingleProperty
                ? (IUndoRedo)new PropertyUndoRedo(args.AsSinglePropertyChangedEventArgs())
                : new CollectionUndoRedo(args.AsCollectionPropertyChangedEventArgs()));
        }

        /// <summary>
        /// Sets the property back to its old value, or on to its new value.
        /// </summary>
        private sealed class PropertyUndoRedo : IUndoRedo
        {
            private readonly SinglePropertyChangedEventArgs args;

            public PropertyUndoRedo(SinglePropertyChangedEventArgs args)
            {
                this.args = args;
            }

            public void Undo()
            {
                SetValue(args.OldValue);
            }

            public void Redo()
            {
                SetValue(args.NewValue);
            }

            private void SetValue(object value)
            {
                // Some properties are only set internally, such as Function.Data; SetValue also
                // uses a non-public setter.
                args.Owner.GetType().GetProperty(args.PropertyName).SetValue(args.Owner, value);
            }
        }

        /// <summary>
        /// Applies the opposite of the collection change to undo it, and the change itself again to
        /// redo it.
        /// </summary>
        private sealed class CollectionUndoRedo : IUndoRedo
        {
            private readonly CollectionPropertyChangedEventArgs args;

            public CollectionUndoRedo(CollectionPropertyChangedEventArgs args)
            {
                this.args = args;
            }

            public void Undo()
            {
                var change = args.EventArgs;
                switch (change.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        Remove(change.NewStartingIndex, change.NewItems);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        Insert(change.OldStartingIndex, change.OldItems);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        Replace(change.NewStartingIndex, change.OldItems);
                        break;
                    case NotifyCollectionChangedAction.Move:
                        Move(change.NewStartingIndex, change.OldStartingIndex);
                        break;
                }
            }

            public void Redo()
            {
                var change = args.EventArgs;
                switch (change.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        Insert(change.NewStartingIndex, change.NewItems);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        Remove(change.OldStartingIndex, change.OldItems);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        Replace(change.OldStartingIndex, change.NewItems);
                        break;
                    case NotifyCollectionChangedAction.Move:
                        Move(change.OldStartingIndex, change.NewStartingIndex);
                        break;
                }
            }

            private object GetCollection()
            {
                return args.Owner.GetType().GetProperty(args.PropertyName).GetValue(args.Owner);
            }

            private void Insert(int index, IList items)
            {
                var collection = (IList)GetCollection();
                for (var i = 0; i < items.Count; i++)
                {
                    collection.Insert(index + i, items[i]);
                }
            }

            private void Remove(int index, IList items)
            {
                var collection = (IList)GetCollection();
                for (var i = 0; i < items.Count; i++)
                {
                    collection.RemoveAt(index);
                }
            }

            private void Replace(int index, IList items)
            {
                var collection = (IList)GetCollection();
                for (var i = 0; i < items.Count; i++)
                {
                    collection[index + i] = items[i];
                }
            }

            private void Move(int oldIndex, int newIndex)
            {
                // Moving keeps the item in the collection, as ObservableCollection<T>.Move does,
                // so it stays a child of the owner throughout.
                var collection = GetCollection();
                collection.GetType().GetMethod("Move").Invoke(collection, new object[] { oldIndex, newIndex });
            }
        }
    }
}
