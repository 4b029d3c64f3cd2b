/*
 * Holds a converted execution path as plain settable properties behind the plugin interface;
 * nothing here checks the values, which stay exactly as the filling code sets them.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Convert.Api.Data;

/// <summary>
/// A converted execution path.
/// </summary>
public class ExecutionPathData : IExecutionPathData
{
    public string Id { get; set; }

    public string Name { get; set; }

    public ITypeReference Result { get; set; }

    public int Order { get; set; }

    public IterationHint IterationHint { get; set; }

    public bool ConstitutesControlFlow { get; set; }
}
