using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;

namespace Lanmeno.Beltaro.Convert.Api.Data;

/// <summary>
/// Service data of the current version being built by the conversion. Beltaro 5 services have no
/// service functions, so none are listed.
/// </summary>
public class ServiceData : IServiceData
{
    public List<IPropertyData> Properties { get; } = new();

    public List<IEventData> Events { get; } = new();

    public string Version { get; set; }

    IReadOnlyDictionary<string, IPropertyData> IServiceData.Properties => Properties.ToDictionary(p => p.Id);

    IReadOnlyDictionary<string, IEventData> IServiceData.Events => Events.ToDictionary(e => e.Id);

    IReadOnlyDictionary<string, IServiceFunctionData> IServiceData.ServiceFunctions => new Dictionary<string, IServiceFunctionData>();
}
