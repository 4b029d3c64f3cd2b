using System.Collections.ObjectModel;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A type defined in the solution, made of named, typed properties.
    /// </summary>
    public class CustomType : DomainItem
    {
        public CustomType(string name, string id = null)
            : base(name, id)
        {
            Properties = new ObservableCollection<CustomTypeProperty>();
            Properties.CollectionChanged += (x, y) => HandleCollectionChange(y);
        }

        public ObservableCollection<CustomTypeProperty> Properties { get; }

        public ITypeReference ToTypeReference()
        {
            return new CustomTypeReference(this);
        }
    }
}
