using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class ServiceFunctionData
    {
        public string PluginId { get; init; }
        public string Name { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ITypeReference Parameters { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ITypeReference Result { get; init; }

        public static ServiceFunctionData FromDomain(ImmutableServiceFunctionData data) =>
            new()
            {
                PluginId = data.PluginId,
                Name = data.Name,
                Parameters = data.Parameters,
                Result = data.Result
            };

        /// <summary>
        /// A missing Parameters or Result key deserializes as null and is handed to the domain
        /// constructor as null.
        /// </summary>
        public static ImmutableServiceFunctionData ToDomain(ServiceFunctionData data) =>
            new(data.PluginId, data.Name, data.Parameters, data.Result);
    }
}
