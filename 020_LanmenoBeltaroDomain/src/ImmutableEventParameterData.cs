using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

/// <summary>
/// Read-only description of one parameter of a plugin event.
/// </summary>
public class ImmutableEventParameterData
{
    public ImmutableEventParameterData(string name, ITypeReference typeReference)
    {
        Name = name;
        TypeReference = typeReference;
    }

    public string Name { get; }
    public ITypeReference TypeReference { get; }
}
