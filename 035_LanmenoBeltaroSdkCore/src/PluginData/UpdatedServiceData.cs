namespace Lanmeno.Beltaro.Sdk.Core.PluginData
{
    using Interfaces.Plugin.ComponentProperties;
    using Interfaces.Plugin.ServiceProvider;
    using System.Collections.Generic;

    /// <summary>
    /// Record class representing the data associated with a service after update
    /// </summary>
    /// <param name="Properties">The properties of the updated service</param>
    /// <param name="Events">The events supported by the updated service</param>
    /// <param name="ServiceFunctions">The inputs and outputs to the functions provided by the updated service</param>
    /// <param name="Version">The version after update</param>
    internal record UpdatedServiceData (
        IReadOnlyDictionary<string, IPropertyData> Properties,
        IReadOnlyDictionary<string, IEventData> Events,
        IReadOnlyDictionary<string, IServiceFunctionData> ServiceFunctions,
        string Version)
        : IServiceData;
}
