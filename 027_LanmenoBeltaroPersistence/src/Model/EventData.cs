using System.Linq;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class EventData
    {
        public string PluginId { get; init; }
        public string Name { get; init; }
        public ImmutableEventParameterData[] Parameters { get; init; }
        /// <summary>
        /// Result is left out of the written JSON when null, so an event without a result has no
        /// Result key.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ITypeReference Result { get; init; }

        public static EventData FromDomain(ImmutableEventData data) =>
            new()
            {
                PluginId = data.PluginId,
                Name = data.Name,
                Parameters = data.Parameters.ToArray(),
                Result = data.Result
            };

        public static ImmutableEventData ToDomain(EventData data) =>
            new(data.PluginId, data.Name, data.Parameters, data.Result);
    }
}
