/*
 * Describes a plugin event by plugin id, name, parameters and result type, and is never changed
 * after construction. WithParameters and WithResult return new instances that carry the other
 * values over.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

public class ImmutableEventData
{
    /// <summary>
    /// Lets WithResult build a copy through an object initializer, setting the init-only properties
    /// directly.
    /// </summary>
    private ImmutableEventData()
    {
    }

    public ImmutableEventData
    (
        string pluginId,
        string name,
        IEnumerable<ImmutableEventParameterData> parameters,
        ITypeReference result
    )
    {
        PluginId = pluginId;
        Name = name;
        // Snapshots the parameters, so later changes to the caller's sequence do not reach this
        // instance.
        Parameters = parameters.ToImmutableList();
        Result = result;
    }

    public string PluginId { get; private init; }
    public string Name { get; private init; }
    public IEnumerable<ImmutableEventParameterData> Parameters { get; private init; }
    public ITypeReference Result { get; private init; }

    public ImmutableEventData WithParameters(IEnumerable<ImmutableEventParameterData> parameters) 
        => new(PluginId, Name, parameters, Result);

    public ImmutableEventData WithResult(ITypeReference result)
        => new()
        {
            PluginId = PluginId,
            Name = Name,
            Parameters = Parameters,
            Result = result
        };
}
