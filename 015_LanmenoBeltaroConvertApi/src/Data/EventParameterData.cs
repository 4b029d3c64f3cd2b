using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Convert.Api.Data;

/// <summary>
/// A converted service event parameter.
/// </summary>
public class EventParameterData : IEventParameterData
{
    public string Name { get; set; }

    public ITypeReference TypeReference { get; set; }
}
