using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

/// <summary>
/// Read-only description of one property of a type, such as a property of a custom type.
/// </summary>
public class ImmutableTypeProperty : ITypeProperty
{
    public ImmutableTypeProperty(string id, string name, ITypeReference typeReference, AccessType access)
    {
        Id = id;
        Name = name;
        TypeReference = typeReference;
        Access = access;
    }

    public string Id { get; }
    public string Name { get; }

    /// <summary>
    /// A property of a user defined type is shown under its own name.
    /// </summary>
    public string DisplayName => Name;
    public ITypeReference TypeReference { get; }
    public AccessType Access { get; }
}
