using System.Collections.Generic;

namespace Lanmeno.Beltaro.Runtime.Sdk
{
    /// <summary>
    /// Constructs new plugin service contexts.
    /// </summary>
    public sealed class PluginServiceContextFactory : Lanmeno.Beltaro.Interfaces.Compilation.Runtime.IServiceContextFactory
    {
        /// <summary>
        /// Creates a new plugin service context.
        /// </summary>
        /// <param name="serviceId">The ID of the service to create a service context for.</param>
        /// <param name="serviceParameters">The parameters being used to execute the service.</param>
        public Lanmeno.Beltaro.Interfaces.Plugin.Runtime.IServiceContext Create(string serviceId, IReadOnlyDictionary<string, object> serviceParameters)
        {
            // Each call yields a separate context, so a context is never shared between service
            // runs; both arguments go to the context as given, with no null check or copying here.
            return new PluginServiceContext(serviceId, serviceParameters);
        }
    }
}
