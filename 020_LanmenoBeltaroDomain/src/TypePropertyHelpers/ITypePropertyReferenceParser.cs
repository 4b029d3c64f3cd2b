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
        /// <returns>The type property references contained in the predecessor.</returns>
        IEnumerable<TypePropertyReference> GetTypePropertyReferences();

        /// <summary>
        /// Updates the reference to the type property in the object.
        /// </summary>
        /// <param name="new">The new value of the reference.</param>
        /// <param name="old">The old value of the reference.</param>
        /// <returns>The object with the updated usage.</returns>
        object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old);

        /// <summary>
        /// Removes all references to a property from the object.
        /// </summary>
        /// <param name="propertyToRemove">The reference property to remove.</param>
        /// <returns>The object with the updated usage.</returns>
        object RemoveTypePropertyReference(TypePropertyReference propertyToRemove);
    }
}
