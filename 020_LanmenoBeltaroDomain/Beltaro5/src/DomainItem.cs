using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The base of every item of a solution: it has an id, a name and a parent, and knows its
    /// children through the collections of the derived classes.
    /// </summary>
    public abstract class DomainItem
    {
        private readonly List<DomainItem> children = new List<DomainItem>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainItem" /> class.
        /// </summary>
        /// <param name="name">The name of the item.</param>
        /// <param name="id">The id of the item; a new one is generated if none is given.</param>
        protected DomainItem(string name, string id)
        {
            Name = name;
            Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
        }

        public string Id { get; }

        public string Name { get; set; }

        public DomainItem Parent { get; private set; }

        /// <summary>
        /// The names of the item and its parents below the solution, outermost first, joined by
        /// dots (e.g. "Project1.Folder1.Process1").
        /// </summary>
        public string QualifiedPath => Parent == null || Parent is Solution ? Name : Parent.QualifiedPath + "." + Name;

        public Solution GetSolution()
        {
            return this as Solution ?? GetFirstParent<Solution>();
        }

        public virtual IEnumerable<DomainItem> GetDescendants() => children.SelectMany(x => Enumerable.Repeat(x, 1).Concat(x.GetDescendants()));

        public IEnumerable<T> GetDescendantsOfType<T>() where T : DomainItem => GetDescendants().OfType<T>();

        /// <summary>
        /// Visits the item's descendants, depth first, each before its own children.
        /// </summary>
        /// <param name="visitor">Called for each item; returning true ends the visit.</param>
        /// <param name="includeSelf">Whether the item itself is visited first.</param>
        /// <returns>True if the visitor ended the visit.</returns>
        public bool VisitChildren(Func<DomainItem, bool> visitor, bool includeSelf = false)
        {
            if (includeSelf && visitor(this))
                return true;

            return children.ToList().Any(child => child.VisitChildren(visitor, true));
        }

        protected T GetFirstParent<T>() where T : DomainItem
        {
            return Parent as T ?? Parent?.GetFirstParent<T>();
        }

        /// <summary>
        /// Keeps the children and their parent in step with a collection of the derived class.
        /// </summary>
        protected void HandleCollectionChange(NotifyCollectionChangedEventArgs e)
        {
            foreach (DomainItem item in e.OldItems ?? Array.Empty<DomainItem>())
            {
                children.Remove(item);
                item.Parent = null;
            }

            foreach (DomainItem item in e.NewItems ?? Array.Empty<DomainItem>())
            {
                item.Parent?.children.Remove(item);
                item.Parent = this;
                children.Add(item);
            }
        }

        public override string ToString() => Name;
    }
}
