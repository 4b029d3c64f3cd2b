using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider
{
    /// <summary>
    /// A function that a service offers to processes.
    /// </summary>
    public interface IServiceFunctionData
    {
        string Id { get; }

        string Name { get; }

        IReadOnlyDictionary<string, IServiceFunctionParameterData> Parameters { get; }

        ITypeReference Result { get; }
    }
}
