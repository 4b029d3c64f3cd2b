using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The <see cref="CustomType"/> class represents user defined Types.
    /// </summary>
    public class CustomType : DomainItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomType" /> class.
        /// </summary>
        public CustomType()
            : this("CustomType1", null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomType" /> class.
        /// </summary>
        /// <param name="name">The name of this Type.</param>
        /// <param name="id">The ID of this Type. Will be auto generated if not provided.</param>
        public CustomType(string name, string id = null)
            : base(name, id)
        {
            // Properties must exist before any caller can add to them, so every constructor runs
            // Initialize first.
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomType" /> class.
        /// </summary>
        /// <param name="copyFrom">The type to copy from.</param>
        /// <param name="idMap">A dictionary that will be filled with old-id to new-id mappings.</param>
        /// <param name="newId">The id of the new object.</param>
        private CustomType(CustomType copyFrom, ref Dictionary<string, string> idMap, string newId = null)
            : base(copyFrom, ref idMap, newId)
        {
            Initialize();
            // Each property is copied rather than shared, so edits to the copy do not change the
            // source type.
            foreach (var item in copyFrom.Properties)
            {
                Properties.Add(item.Copy() as CustomTypeProperty);
            }
        }

        /// <summary>
        /// Gets an observable collection containing the user defined properties.
        /// </summary>
        public ObservableCollection<CustomTypeProperty> Properties { get; private set; }


        /// <summary>
        /// Get this type as a reference.
        /// </summary>
        public ICustomTypeReference ToCustomTypeReference()
        {
            return new ValidCustomTypeReference(this);
        }

        /// <summary>
        /// Get this type as a reference.
        /// </summary>
        public ITypeReference ToTypeReference()
        {
            return ToCustomTypeReference();
        }

        /// <summary>
        /// <see cref="DomainItem.Copy(ref Dictionary{string, string}, string)"/>
        /// </summary>
        internal override DomainItem Copy(ref Dictionary<string, string> idMap, string newId = null)
        {
            return new CustomType(this, ref idMap, newId);
        }

        private void Initialize()
        {
            Properties = new ObservableCollection<CustomTypeProperty>();
            // Forwards add, remove and replace on the collection to the change handling of the
            // item, under the name "Properties".
            Properties.CollectionChanged += (x, y) => HandleCollectionChange(y, "Properties");
        }
    }
}
