/*
 * Describes one execution path of a plugin function by its plugin id, name, result type, order,
 * iteration hint and whether it counts as control flow, with all values fixed at construction.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

public class ImmutableExecutionPathData
{
    public ImmutableExecutionPathData
    (
        string pluginId,
        string name,
        ITypeReference result,
        int order,
        IterationHint iterationHint,
        bool constitutesControlFlow = true
    )
    {
        PluginId = pluginId;
        Name = name;
        Result = result;
        Order = order;
        IterationHint = iterationHint;
        ConstitutesControlFlow = constitutesControlFlow;
    }

    public string PluginId { get; }
    public string Name { get; }
    public ITypeReference Result { get; }
    public int Order { get; }
    public IterationHint IterationHint { get; }
    public bool ConstitutesControlFlow { get; }

    /// <summary>
    /// Only the result can be swapped, and only from this assembly. The copy keeps every other
    /// value, including ConstitutesControlFlow.
    /// </summary>
    internal ImmutableExecutionPathData WithResult(ITypeReference result)
        => new(PluginId, Name, result, Order, IterationHint, ConstitutesControlFlow);
}
