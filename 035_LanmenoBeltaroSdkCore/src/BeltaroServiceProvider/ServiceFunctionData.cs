/*
 * Holds a service function's id, name, result type and parameters, with the parameters kept
 * read-only and keyed by each parameter's Id.
 */
using System.Collections.ObjectModel;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider;

record ServiceFunctionData(string Id, string Name, IReadOnlyDictionary<string, IServiceFunctionParameterData> Parameters, ITypeReference Result) : IServiceFunctionData
{
    /// <summary>
    /// ToDictionary throws if two parameters share an Id, so each Id must be unique.
    /// </summary>
    public ServiceFunctionData(string id, string name, IEnumerable<IServiceFunctionParameterData> parameters, ITypeReference result) : this(id, name, new ReadOnlyDictionary<string, IServiceFunctionParameterData>(parameters.ToDictionary(p => p.Id)), result)
    {
    }
}
