using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Convert.Api.Data;

/// <summary>
/// A converted property; the id and value can still be changed by the conversion rules.
/// </summary>
public class PropertyData : IPropertyData
{
    public string Id { get; set; }

    public ITypeReference TypeReference { get; set; }

    public ValueUseOption ValueUsage { get; set; }

    public object Value { get; set; }
}
