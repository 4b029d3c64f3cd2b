using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider
{
    /// <summary>
    /// An event that a service raises; its parameters are keyed by name.
    /// </summary>
    public interface IEventData
    {
        string Id { get; }

        string Name { get; }

        IReadOnlyDictionary<string, IEventParameterData> Parameters { get; }

        ITypeReference Result { get; }
    }
}
