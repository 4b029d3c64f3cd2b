/*
 * Creates a plugin-runtime service context for one service, given its identifier and read-only
 * named parameters.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public interface IServiceContextFactory
    {
        Lanmeno.Beltaro.Interfaces.Plugin.Runtime.IServiceContext Create(string serviceId, IReadOnlyDictionary<string, object> serviceParameters);
    }
}
