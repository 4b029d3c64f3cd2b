using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The base class for domain items which can contain functions.
    /// To be used by domain services and executables.
    /// </summary>
    public abstract class FunctionContainer : DomainItem
    {
        /// <summary>
        /// Constructs a copy of a FunctionContainer.
        /// </summary>
        protected FunctionContainer(FunctionContainer copyFrom, ref Dictionary<string, string> idMap, string newId = null) : base(copyFrom, ref idMap, newId)
        {
            // Initialize must run before the loop so the collection exists and its change handler
            // is attached; each copied function then raises a change notification as it is added.
            Initialize();
            // copy functions
            foreach (Function f in copyFrom.Functions)
            {
                // Each function is deep-copied with the shared idMap, so ids remapped here stay
                // consistent with references remapped elsewhere in the same copy operation.
                this.Functions.Add(f.Copy(ref idMap) as Function);
            }
        }

        /// <summary>
        /// Constructs a new instance of a FunctionContainer.
        /// </summary>
        protected FunctionContainer(string name, string id = null)
            : base(name, id)
        {
            Initialize();
        }

        /// <summary>
        /// The functions contained by this item.
        /// </summary>
        public ObservableCollection<Function> Functions { get; private set; }

        /// <summary>
        /// Returns a collection of functions and their descendants.
        /// </summary>
        /// <returns>An enumerable of domain items.</returns>
        public override IEnumerable<DomainItem> GetDescendants()
        {
            // Each function is yielded before its own descendants, giving a pre-order walk; an
            // empty Functions collection yields nothing.
            return Functions.SelectMany(f => Enumerable.Repeat(f, 1).Concat(f.GetDescendants()));
        }

        private void Initialize()
        {
            Functions = new ObservableCollection<Function>();
            // The handler is attached once per instance, so replacing Functions elsewhere would
            // drop change notifications for this item.
            Functions.CollectionChanged += (x,y) => HandleCollectionChange(y, "Functions");
        }
    }
}
