using System;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A function or service: an item whose logic a plugin's provider defines.
    /// </summary>
    public abstract class Component : DomainItem
    {
        protected Component(string name, string id)
            : base(name, id)
        {
        }

        /// <summary>
        /// Gets the type of the provider that underlies the component.
        /// </summary>
        public abstract Type GetComponentType();

        /// <summary>
        /// Gets the data in the scope of this component.
        /// </summary>
        public abstract ScopedData GetDataInScope();

        /// <summary>
        /// Lets the provider bring the stored data up to its latest version.
        /// </summary>
        public abstract void UpdateExistingData();
    }
}
