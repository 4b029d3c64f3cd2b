using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The <see cref="Component"/> class represents a serializable component. A component
    /// describes a piece of logic that can be computed to produce a result.
    /// </summary>
    public abstract class Component : DomainItem
    {
        /// <summary>
        /// Holds the Types generated within this component.
        /// </summary>
        public TypeRegister TypeRegister { get; }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Component" /> class.
        /// </summary>
        /// <param name="copyFrom">The component to copy from.</param>
        /// <param name="idMap">A dictionary that will be filled with old-id to new-id mappings.</param>
        protected Component(Component copyFrom, ref Dictionary<string, string> idMap)
            : base(copyFrom, ref idMap)
        {
            // Create a new type register and update it with the generated ids from the copy base register.
            TypeRegister = TypeRegister.Create();
            // Only the generated ids are carried over, so the copy keeps the same generated type
            // ids as the source while owning a separate register instance; later registrations on
            // either component do not reach the other.
            TypeRegister.UpdateGeneratedIds(copyFrom.TypeRegister.GeneratedIds);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Component" /> class.
        /// </summary>
        /// <param name="name">The name of this component.</param>
        /// <param name="id">The id of this component. Will be auto generated if not given.</param>
        protected Component(string name, string id)
            : base(name, id)
        {
            // Every component starts with its own empty register, so a new component has no
            // generated types until its expressions compile and populate it.
            TypeRegister = TypeRegister.Create();
        }

        #endregion

        /// <summary>
        /// Get the <see cref="Type"/> of the component.
        /// </summary>
        /// <returns>The type.</returns>
        public abstract Type GetComponentType();

        /// <summary>
        /// Get the name of the component.
        /// </summary>
        /// <returns>The name.</returns>
        public abstract string GetComponentName();

        /// <summary>
        /// Get the data in the scope of this component.
        /// </summary>
        /// <returns>The data.</returns>
        public abstract ScopedData GetDataInScope();

        /// <summary>
        /// Update any data this component has that is based on references.
        /// </summary>
        public abstract void UpdateExistingData();

    }
}
