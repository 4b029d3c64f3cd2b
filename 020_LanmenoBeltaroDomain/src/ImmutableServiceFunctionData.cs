using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

/// <summary>
/// Read-only description of a function of a plugin service; the With methods return new instances
/// and never change this one.
/// </summary>
public class ImmutableServiceFunctionData
{
    public ImmutableServiceFunctionData(string pluginId, string name, ITypeReference parameters, ITypeReference result)
    {
        PluginId = pluginId;
        Name = name;
        Parameters = parameters;
        Result = result;
    }

    public string PluginId { get; }
    public string Name { get; }

    /// <summary>
    /// All parameters as one generated type, or null when the function takes none.
    /// </summary>
    public ITypeReference Parameters { get; }
    public ITypeReference Result { get; }

    internal ImmutableServiceFunctionData WithParameters(ITypeReference parameters)
        => new(PluginId, Name, parameters, Result);

    internal ImmutableServiceFunctionData WithResult(ITypeReference result)
        => new(PluginId, Name, Parameters, result);
}
