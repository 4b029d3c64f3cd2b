using System.Collections.ObjectModel;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// An item that holds folders, processes, custom types and services.
    /// </summary>
    public abstract class ItemContainer : DomainItem
    {
        protected ItemContainer(string name, string id = null)
            : base(name, id)
        {
            Items = new ObservableCollection<DomainItem>();
            Items.CollectionChanged += (x, y) => HandleCollectionChange(y);
        }

        public ObservableCollection<DomainItem> Items { get; }
    }
}
