/*
 * Immutable record holding a function's properties, execution paths, result type, runtime
 * characteristics and version, exposed as IFunctionData.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.PluginData
{
    /// <summary>
    /// Positional record: each parameter becomes an init-only property, and records compare by
    /// value across all five members.
    /// </summary>
    internal record UpdatedFunctionData(
        IReadOnlyDictionary<string, IPropertyData> Properties,
        IReadOnlyDictionary<string, IExecutionPathData> ExecutionPaths,
        ITypeReference Result,
        RuntimeCharacteristics RuntimeCharacteristics,
        string Version) : IFunctionData;
}
