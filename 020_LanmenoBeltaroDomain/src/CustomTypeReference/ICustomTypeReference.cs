using ITypeReference = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference;

namespace Lanmeno.Beltaro.Domain.CustomTypeReference
{
    /// <summary>
    /// Represents a custom type reference.
    /// </summary>
    public interface ICustomTypeReference : ITypeReference
    {
        /// <summary>
        /// Gets the qualified path of the custom type.
        /// </summary>
        string QualifiedPath { get; }
    }
}
