/*
 * Persisted form of ImmutableServiceData, converting each event and service function through
 * EventData and ServiceFunctionData in both directions.
 */
using System.Linq;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class ServiceData
    {
        public ImmutablePropertyData[] Properties { get; init; }
        public EventData[] Events { get; init; }
        public ServiceFunctionData[] ServiceFunctions { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Version { get; init; }

        public static ServiceData FromDomain(ImmutableServiceData data) =>
            new()
            {
                Properties = data.Properties.OrderBy(prop => prop.Id).ToArray(),
                Events = data.Events.Select(EventData.FromDomain).OrderBy(e => e.PluginId).ToArray(),
                ServiceFunctions = data.ServiceFunctions.Select(ServiceFunctionData.FromDomain).OrderBy(f => f.PluginId).ToArray(),
                Version = data.Version
            };

        public static ImmutableServiceData ToDomain(ServiceData data) =>
            new(data.Properties,
                data.Events.Select(EventData.ToDomain),
                data.ServiceFunctions.Select(ServiceFunctionData.ToDomain),
                data.Version);
    }
}
