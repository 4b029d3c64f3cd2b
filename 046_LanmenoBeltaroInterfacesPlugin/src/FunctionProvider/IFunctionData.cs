using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// The persisted state of one function: its properties keyed by id, its execution paths keyed by id, its result and
    /// version.
    /// </summary>
    public interface IFunctionData
    {
        IReadOnlyDictionary<string, IPropertyData> Properties { get; }

        IReadOnlyDictionary<string, IExecutionPathData> ExecutionPaths { get; }

        ITypeReference Result { get; }

        RuntimeCharacteristics RuntimeCharacteristics { get; }

        string Version { get; }
    }
}
