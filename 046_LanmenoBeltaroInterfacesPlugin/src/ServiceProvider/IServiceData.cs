using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider
{
    /// <summary>
    /// The persisted state of one service: its properties, events and service functions keyed by id, and its version.
    /// </summary>
    public interface IServiceData
    {
        IReadOnlyDictionary<string, IPropertyData> Properties { get; }

        IReadOnlyDictionary<string, IEventData> Events { get; }

        IReadOnlyDictionary<string, IServiceFunctionData> ServiceFunctions { get; }

        string Version { get; }
    }
}
