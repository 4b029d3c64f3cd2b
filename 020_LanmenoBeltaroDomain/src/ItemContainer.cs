using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The base class for domain items which hold other solution items, such as
    /// the solution itself, folders and test projects.
    /// </summary>
    public abstract class ItemContainer : DomainItem
    {
        /// <summary>
        /// Constructs a new instance of an ItemContainer.
        /// </summary>
        protected ItemContainer(string name, string id = null)
            : base(name, id)
        {
            Initialize();
        }

        /// <summary>
        /// Constructs a copy of an ItemContainer, copying each contained item with the shared
        /// ID map.
        /// </summary>
        protected ItemContainer(ItemContainer copyFrom, ref Dictionary<string, string> idMap, string newId = null)
            : base(copyFrom, ref idMap, newId)
        {
            // The change handler is attached before the copies are added, so each copied item
            // becomes a child of this container.
            Initialize();
            foreach (var item in copyFrom.Items)
            {
                Items.Add(item.Copy(ref idMap));
            }
        }

        /// <summary>
        /// The items contained by this item.
        /// </summary>
        public ObservableCollection<DomainItem> Items { get; private set; }

        private void Initialize()
        {
            Items = new ObservableCollection<DomainItem>();
            Items.CollectionChanged += (x, y) => HandleCollectionChange(y, nameof(Items));
        }
    }
}
