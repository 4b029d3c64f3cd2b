/*
 * Holds a function's properties, execution paths, result type, runtime characteristics and version
 * as a value that is not changed after construction. The public constructor and the internal With
 * methods copy the sequences passed to them into immutable lists. Each With method builds a new
 * instance that reuses the untouched values of this one, so edits made from inside this assembly
 * yield fresh snapshots.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

public class ImmutableFunctionData
{
    /// <summary>
    /// Used only by the With methods, which fill every init-only property through an object
    /// initializer instead of calling the public constructor.
    /// </summary>
    private ImmutableFunctionData()
    {
    }

    public ImmutableFunctionData
    (
        IEnumerable<ImmutablePropertyData> properties,
        IEnumerable<ImmutableExecutionPathData> executionPaths,
        ITypeReference result,
        RuntimeCharacteristics runtimeCharacteristics,
        string version
    )
    {
        Properties = properties.ToImmutableList();
        ExecutionPaths = executionPaths.ToImmutableList();
        Result = result;
        RuntimeCharacteristics = runtimeCharacteristics;
        Version = version;
    }

    public IEnumerable<ImmutablePropertyData> Properties { get; private init; }
    public IEnumerable<ImmutableExecutionPathData> ExecutionPaths { get; private init; }
    public ITypeReference Result { get; private init; }
    public RuntimeCharacteristics RuntimeCharacteristics { get; private init; }
    public string Version { get; private init; }

    internal ImmutableFunctionData WithProperties(IEnumerable<ImmutablePropertyData> properties)
        => new()
        {
            Properties = properties.ToImmutableList(),
            ExecutionPaths = ExecutionPaths,
            Result = Result,
            RuntimeCharacteristics = RuntimeCharacteristics,
            Version = Version
        };

    internal ImmutableFunctionData WithExecutionPaths(IEnumerable<ImmutableExecutionPathData> executionPaths)
        => new()
        {
            Properties = Properties,
            ExecutionPaths = executionPaths.ToImmutableList(),
            Result = Result,
            RuntimeCharacteristics = RuntimeCharacteristics,
            Version = Version
        };

    /// <summary>
    /// Reuses the existing Properties and ExecutionPaths lists, which are already immutable, rather
    /// than copying them again.
    /// </summary>
    internal ImmutableFunctionData WithResult(ITypeReference result)
        => new()
        {
            Properties = Properties,
            ExecutionPaths = ExecutionPaths,
            Result = result,
            RuntimeCharacteristics = RuntimeCharacteristics,
            Version = Version
        };
}
