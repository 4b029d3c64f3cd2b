using System.Linq;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class FunctionData
    {
        public ImmutablePropertyData[] Properties { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ImmutableExecutionPathData[] ExecutionPaths { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ITypeReference Result { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public RuntimeCharacteristics RuntimeCharacteristics { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Version { get; init; }

        public static FunctionData FromDomain(ImmutableFunctionData data)
        {
            // Sorting by Id writes properties in the same order whatever the domain order, e.g.
            // Ids b, a are saved as a, b; execution paths are likewise written by their Order
            // value.
            var properties = data.Properties.OrderBy(prop => prop.Id).ToArray();
            var executionPaths = data.ExecutionPaths.OrderBy(exec => exec.Order).ToArray();
            return new()
            {
                Properties = properties,
                ExecutionPaths = executionPaths.Any() ? executionPaths : null,
                Result = data.Result,
                RuntimeCharacteristics = data.RuntimeCharacteristics == RuntimeCharacteristics.Default ? null : data.RuntimeCharacteristics,
                Version = data.Version
            };
        }

        public static ImmutableFunctionData ToDomain(FunctionData data) =>
            new(data.Properties,
                data.ExecutionPaths ?? Enumerable.Empty<ImmutableExecutionPathData>(),
                data.Result,
                data.RuntimeCharacteristics ?? RuntimeCharacteristics.Default,
                data.Version);
    }
}
