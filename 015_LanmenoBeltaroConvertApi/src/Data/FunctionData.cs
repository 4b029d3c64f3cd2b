using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Convert.Api.Data;

/// <summary>
/// Function data of the current version being built by the conversion. Properties and execution
/// paths are lists while they are edited; the plugin interface sees them keyed by id.
/// </summary>
public class FunctionData : IFunctionData
{
    public List<IPropertyData> Properties { get; } = new();

    public List<IExecutionPathData> ExecutionPaths { get; } = new();

    public ITypeReference Result { get; set; }

    public string Version { get; set; }

    public RuntimeCharacteristics RuntimeCharacteristics => RuntimeCharacteristics.Default;

    IReadOnlyDictionary<string, IPropertyData> IFunctionData.Properties => Properties.ToDictionary(p => p.Id);

    IReadOnlyDictionary<string, IExecutionPathData> IFunctionData.ExecutionPaths => ExecutionPaths.ToDictionary(p => p.Id);
}
