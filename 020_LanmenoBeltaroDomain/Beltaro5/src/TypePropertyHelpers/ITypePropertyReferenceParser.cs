using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain.TypePropertyHelpers
{
    /// <summary>
    /// Defines common reference operations on a type property reference.
    /// </summary>
    public interface ITypePropertyReferenceParser
    {
        /// <summary>
        /// Gets the type property references contained in the object.
        /// </summary>
        IEnumerable<TypePropertyReference> GetTypePropertyReferences();

        /// <summary>
        /// Updates the reference to the type property in the object.
        /// </summary>
        /// <returns>The object with the updated usage.</returns>
        object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old);
    }
}
