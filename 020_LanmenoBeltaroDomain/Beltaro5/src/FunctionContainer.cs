using System.Collections.ObjectModel;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The base class for domain items which can contain functions.
    /// </summary>
    public abstract class FunctionContainer : DomainItem
    {
        protected FunctionContainer(string name, string id = null)
            : base(name, id)
        {
            Functions = new ObservableCollection<Function>();
            Functions.CollectionChanged += (x, y) => HandleCollectionChange(y);
        }

        public ObservableCollection<Function> Functions { get; }
    }
}
