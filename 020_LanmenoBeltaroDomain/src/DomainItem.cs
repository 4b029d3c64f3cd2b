using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents a part of the solution configuration, such as a process or
    /// a business entity.
    /// </summary>
    public abstract class DomainItem
    {
        private string name;

        /// <summary>
        /// Instantiates a new instance of the <see cref="DomainItem"/> copying the
        /// name and registering the old item <see cref="Id"/> against the new one
        /// in the specified ID map.
        /// </summary>
        /// <param name="copyFrom">The <see cref="DomainItem"/> to copy.</param>
        /// <param name="idMap">An ID map to update with old/new item IDs.</param>
        /// <param name="newId">An optional new ID for the copy.</param>
        protected DomainItem(DomainItem copyFrom, ref Dictionary<string, string> idMap, string newId = null) : this(copyFrom.name, newId)
        {
            // Add throws if the source ID is already in the map, so each item may be copied only
            // once per map.
            idMap.Add(copyFrom.Id, Id);
        }

        private readonly List<DomainItem> children = new List<DomainItem>();

        /// <summary>
        /// Instantiates a new instance of the <see cref="DomainItem"/> with the
        /// specified name and ID.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        protected DomainItem(string name, string id)
        {
            // Validation runs before the ID is generated or registered, so an invalid name throws
            // without consuming an ID.
            ValidateName(name);
            // A null or empty ID gets a generated one; a supplied ID is registered with the
            // generator before use.
            if (string.IsNullOrEmpty(id))
            {
                Id = IdGenerator.Generate();
            }
            else
            {
                IdGenerator.Register(id);
                Id = id;
            }
            this.name = name;
        }

        /// <summary>
        /// The ID of the item.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The name of the item.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                ValidateName(value);
                // Validated first so an invalid name throws and leaves the old name and listeners
                // untouched.
                this.ChangeProperty(ref name, value);
            }
        }

        /// <summary>
        /// The fully-qualified name of the item.
        /// </summary>
        public string FullName
        {
            get
            {
                if (Parent != null)
                {
                    // Built recursively from the root, e.g. a child "Step" under "Main" under root
                    // "App" gives "App.Main.Step".
                    return Parent.FullName + "." + Name;
                }

                return Name;
            }
        }

        /// <summary>
        /// The path of the item, calculated using <see cref="SolutionPaths"/>.
        /// If the item is not contained within a <see cref="Domain.Solution"/>, it
        /// will just return the name.
        /// </summary>
        public string QualifiedPath => NamedItemUtilities.GetQualifiedPath(this);

        /// <summary>
        /// The parent item.
        /// </summary>
        public DomainItem Parent { get; private set; }

        /// <summary>
        /// Visits the parents of this item and executes the specified
        /// visitor on each one.
        /// </summary>
        /// <param name="visitor"></param>
        public void VisitParents(Action<DomainItem> visitor)
        {
            // Visits the nearest parent first and then each ancestor up to the root.
            if (Parent != null)
            {
                visitor(Parent);
                Parent.VisitParents(visitor);
            }
        }

        /// <summary>
        /// Makes a copy of the item along with any child items it may contain.
        /// If a new item (such as a process) is copied, all of the references within the item hierarchy will also
        /// be updated accordingly to reference the new item.
        /// </summary>
        /// <returns>A copy of the item.</returns>
        public DomainItem Copy()
        {
            // The copy fills this map with old-to-new IDs for every copied item; references are
            // then rewritten only where their target was also copied, so references outside the
            // copied subtree keep pointing at the original items.
            var idMap = new Dictionary<string, string>();
            var newItem = Copy(ref idMap);
            foreach (var itemWithReference in newItem.GetDescendants().OfType<IReferenceHolder>())
            {
                foreach (var item in itemWithReference.GetCustomTypeReferences())
                {
                    if (idMap.TryGetValue(item.Id, out var newId))
                    {
                        itemWithReference.UpdateCustomTypeReference(((ValidCustomTypeReference)item).WithId(newId), item);
                    }
                }

                foreach (var item in itemWithReference.GetProcessReferences())
                {
                    if (idMap.TryGetValue(item.Id, out var newId))
                    {
                        itemWithReference.UpdateProcessReference(item.WithId(newId), item);
                    }
                }

                foreach (var item in itemWithReference.GetServiceFunctionReferences())
                {
                    // A service function reference is updated only when both the service and the
                    // function were copied, so the pair never mixes old and new IDs.
                    if (idMap.TryGetValue(item.ServiceId, out var newServiceId) &&
                        idMap.TryGetValue(item.ServiceFunctionId, out var newServiceFunctionId))
                    {
                        itemWithReference.UpdateServiceFunctionReference(item.WithIds(newServiceId, newServiceFunctionId), item);
                    }
                }

                foreach (var item in itemWithReference.GetDataReferences().OfType<DataItem>())
                {
                    if (idMap.TryGetValue(item.Id, out var newId))
                    {
                        itemWithReference.UpdateDataReference(item.WithId(newId), item);
                    }
                }

                // A process result type that belonged to the copied subtree is replaced with the
                // result of the nearest enclosing process in the copy.
                if (itemWithReference.GetProcessResultTypeReference() is { } processResultTypeReference &&
                    idMap.ContainsKey(processResultTypeReference.Id))
                {
                    var processResultTypeReferenceFromParentProcess = ((DomainItem)itemWithReference).GetFirstParent<ProcessBase>().Result;
                    itemWithReference.UpdateProcessResultTypeReference(processResultTypeReferenceFromParentProcess, processResultTypeReference);
                }
            }

            return newItem;
        }

        /// <summary>
        /// Gets the solution that this item belongs to, if any.
        /// </summary>
        /// <returns>The solution.</returns>
        public Solution GetSolution()
        {
            return GetFirstParent<Solution>();
        }

        /// <summary>
        /// Gets an enumerable of this item and all of its descendants.
        /// </summary>
        /// <returns>An enumerable of all of the item's descendants.</returns>
        public virtual IEnumerable<DomainItem> GetDescendants() => children.SelectMany(x => Enumerable.Repeat(x, 1).Concat(x.GetDescendants()));

        /// <summary>
        /// Gets an enumerable of all of descendants of this item that are of the
        /// specified type.
        /// </summary>
        /// <typeparam name="T">The type to search for.</typeparam>
        /// <returns>An enumerable of all descendants of the specified type.</returns>
        public IEnumerable<T> GetDescendantsOfType<T>() where T : DomainItem => GetDescendants().OfType<T>();

        internal IEnumerable<DomainItem> GetChildren() => children;

        internal IEnumerable<DomainItem> GetChildrenOfType<T>() where T : DomainItem => GetChildren().OfType<T>();

        /// <summary>
        /// Types that support copying override this; the base throws, so copying an unsupported
        /// item fails.
        /// </summary>
        internal virtual DomainItem Copy(ref Dictionary<string, string> idMap, string newId = null)
        {
            throw new NotSupportedException();
        }

        internal virtual void ValidateName(string nameToValidate)
        {
            if (!Resolver.Get<INameUtility>().IsNameValid(nameToValidate, out var errorMsg))
            {
                throw new Exception(errorMsg);
            }
        }

        /// <summary>
        /// Fires the property changed event for this item and all of its
        /// ancestors.
        /// </summary>
        /// <param name="args">The change information.</param>
        protected virtual void NotifyPropertyChange(PropertyChangedEventArgsBase args)
        {
            // The event fires here first, then bubbles to each ancestor, so a listener on the root
            // hears every change below it.
            if (PropertyChanged != null)
            {
                PropertyChanged(args);
            }
            if (Parent != null)
            {
                Parent.NotifyPropertyChange(args);
            }
        }

        /// <summary>
        /// Changes the value of one of the item's properties to a new value,
        /// and fires the appropriate notifications if required.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="valueToChange">The original value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        /// <param name="propertyName">The name of the property to change.</param>
        protected void ChangeProperty<T>(ref T valueToChange, T newValue,
            [CallerMemberName] string propertyName = null)
        {
            // Equal values return early, so setting a property to its current value raises no
            // notification.
            if (EqualityComparer<T>.Default.Equals(newValue, valueToChange))
            {
                return;
            }
            var originalValue = valueToChange;
            valueToChange = newValue;
            NotifyPropertyChange(new SinglePropertyChangedEventArgs(this, propertyName, originalValue, newValue));
        }

        /// <summary>
        /// Handles changes made to collections within the item, firing
        /// property changed events and updating the item child collection
        /// as required.
        /// </summary>
        /// <param name="e">The collection change information.</param>
        /// <param name="propertyName">The name of the collection property.</param>
        protected void HandleCollectionChange(NotifyCollectionChangedEventArgs e, string propertyName)
        {
            // Reset and Move are not handled here, so the child list and parent links are only
            // kept in step for Add, Remove and Replace; the notification is raised for every
            // action.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (DomainItem item in e.NewItems)
                    {
                        AddChild(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (DomainItem item in e.OldItems)
                    {
                        RemoveChild(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Old items are detached before new ones are attached, so replacing an item
                    // with itself still leaves it as a child.
                    foreach (DomainItem item in e.OldItems)
                    {
                        RemoveChild(item);
                    }
                    foreach (DomainItem item in e.NewItems)
                    {
                        AddChild(item);
                    }
                    break;
            }
            NotifyPropertyChange(new CollectionPropertyChangedEventArgs(this, propertyName, e));
        }

        /// <summary>
        /// Gets the first parent of the type specified.
        /// </summary>
        /// <typeparam name="T">The type of the parent to search for.</typeparam>
        /// <returns>The first parent found, or null if no parent of the
        /// specified type could be found.</returns>
        protected T GetFirstParent<T>() where T : DomainItem
        {
            if (Parent is T)
            {
                return (T)Parent;
            }
            // Walks up the ancestors; null when no ancestor is of type T.
            return Parent?.GetFirstParent<T>() ?? default(T);
        }

        /// <summary>
        /// Adds the specified item as a child of this item.
        /// </summary>
        /// <param name="item">The item to add.</param>
        protected void AddChild(DomainItem item)
        {
            // Detaching from the previous parent first keeps an item in only one parent's child
            // list.
            if (item.Parent != null)
            {
                item.Parent.RemoveChild(item);
            }
            item.Parent = this;
            children.Add(item);
        }

        /// <summary>
        /// Also clears the parent link so the removed item no longer bubbles notifications to this
        /// item.
        /// </summary>
        private void RemoveChild(DomainItem item)
        {
            children.Remove(item);
            item.Parent = null;
        }

        /// <summary>
        /// An event invoked when one or more properties of the item change.
        /// </summary>
        public event Action<PropertyChangedEventArgsBase> PropertyChanged;
    }
}
