using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Convert.Api.Data;

/// <summary>
/// A converted service event; the plugin interface sees its parameters keyed by name.
/// </summary>
public class EventData : IEventData
{
    public string Id { get; set; }

    public string Name { get; set; }

    public ITypeReference Result { get; set; }

    public List<IEventParameterData> Parameters { get; } = new();

    IReadOnlyDictionary<string, IEventParameterData> IEventData.Parameters => Parameters.ToDictionary(p => p.Name);
}
