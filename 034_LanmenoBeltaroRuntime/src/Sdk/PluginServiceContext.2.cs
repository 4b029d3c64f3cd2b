namespace Lanmeno.Beltaro.Runtime.SDK
{
    using System.Collections.Generic;
    using Lanmeno.Beltaro.Plugin.Common;

    // Represents the context of a plugin service being executed.

    public class PluginServiceContext : PluginContext, IServiceContext
    {
        public PluginServiceContext(string componentId) : base(componentId)
        {
            // Starts with an empty parameter set that callers fill in.
            Parameters = new Dictionary<string, object>();
        }

        // Gets or sets the parameters of the current execution context.
        public IDictionary<string, object> Parameters { get; private set; }

        // Returns whether or not the parameters dictionary contains the parameter specified
        public bool HasParameter(string parameterName)
        {
            return Parameters.ContainsKey(parameterName);
        }

        // Returns the value of the parameter specified.
        public T GetParameterValue<T>(string parameterName)
        {
            // Throws KeyNotFoundException for a missing name and InvalidCastException when the
            // stored type differs; there is no conversion.
            return (T)Parameters[parameterName];
        }
    }
}
