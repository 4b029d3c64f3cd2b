using System.Collections.ObjectModel;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider;

record EventData(string Id, string Name, IReadOnlyDictionary<string, IEventParameterData> Parameters, ITypeReference Result) : IEventData
{
    /// <summary>
    /// Keys parameters by Name, as event parameters have no id; a duplicate or null Name makes ToDictionary throw.
    /// </summary>
    public EventData(string id, string name, IEnumerable<IEventParameterData> parameters, ITypeReference result) : this(id, name, new ReadOnlyDictionary<string, IEventParameterData>(parameters.ToDictionary(p => p.Name)), result)
    {
    }
}
