/*
 * Plugin context for a service, logging under the service ID and giving plugins typed lookups into
 * the read-only parameter dictionary supplied at creation.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;
using IBeltaroServiceContext = Lanmeno.Beltaro.Interfaces.Compilation.Runtime.IServiceContext;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Runtime.Sdk
{
    internal sealed class PluginServiceContext : PluginContext, IServiceContext
    {
        private readonly IReadOnlyDictionary<string, object> parameters;

        public PluginServiceContext(string serviceId, IReadOnlyDictionary<string, object> parameters)
            : base(serviceId)
        {
            this.parameters = parameters;
        }

        public bool TryGetParameterValue<T>(string parameterName, out T value)
        {
            if (parameters.ContainsKey(parameterName))
            {
                // A stored value of a different type makes this cast throw InvalidCastException
                // instead of returning false.
                value = (T)parameters[parameterName];
                return true;
            }
            else
            {
                // A missing name yields default(T), e.g. 0 for int.
                value = default(T);
                return false;
            }
        }
    }
}
