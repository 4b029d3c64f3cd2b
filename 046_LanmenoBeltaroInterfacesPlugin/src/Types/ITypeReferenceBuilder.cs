namespace Lanmeno.Beltaro.Interfaces.Plugin.Types
{
    /// <summary>
    /// Collects properties and then creates a generated type reference from them. A property can refer to a type whose
    /// builder is still open, so types that refer to each other can be built.
    /// </summary>
    public interface ITypeReferenceBuilder
    {
        void AddProperty(ITypeProperty property);

        /// <summary>
        /// Adds a property whose type is the one the given builder creates, or a list of it when isList is true.
        /// </summary>
        void AddProperty(string name, ITypeReferenceBuilder typeBuilder, bool isList, AccessType access);

        ITypeReference CreateTypeReference();
    }
}
