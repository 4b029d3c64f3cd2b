using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The stored data of a service: what its provider's designer gave, in a form that does not
    /// change and that loads without the provider.
    /// </summary>
    public class ImmutableServiceData : IServiceData
    {
        public ImmutableServiceData(IEnumerable<ImmutablePropertyData> properties, IEnumerable<ImmutableEventData> events, string version)
        {
            Properties = (properties ?? Enumerable.Empty<ImmutablePropertyData>()).ToImmutableList();
            Events = (events ?? Enumerable.Empty<ImmutableEventData>()).ToImmutableList();
            Version = version;
        }

        /// <summary>
        /// Copies the given data, or returns it if it already is stored data.
        /// </summary>
        public static ImmutableServiceData From(IServiceData data)
        {
            return data as ImmutableServiceData ?? new ImmutableServiceData(data.Properties.Values.Select(p => ImmutablePropertyData.From(p)),
                   data.Events.Values.Select(e => ImmutableEventData.From(e)),
                   data.Version);
        }

        public IEnumerable<ImmutablePropertyData> Properties { get; }

        public IEnumerable<ImmutableEventData> Events { get; }

        public string Version { get; }

        IReadOnlyDictionary<string, IPropertyData> IServiceData.Properties => Properties.ToDictionary(p => p.Id, p => (IPropertyData)p);

        IReadOnlyDictionary<string, IEventData> IServiceData.Events => Events.ToDictionary(e => e.Id, e => (IEventData)e);
    }
}
