/*
 * Holds a service's properties, events, service functions and version as a snapshot that is not
 * changed after construction. Sequences are copied into immutable lists on the way in. The
 * internal With methods produce new instances that replace one collection and share the others
 * with this one.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Lanmeno.Beltaro.Domain;

public class ImmutableServiceData
{
    /// <summary>
    /// Lets the With methods set the init-only properties through object initializers.
    /// </summary>
    private ImmutableServiceData()
    {
    }

    public ImmutableServiceData
    (
        IEnumerable<ImmutablePropertyData> properties,
        IEnumerable<ImmutableEventData> events,
        IEnumerable<ImmutableServiceFunctionData> serviceFunctions,
        string version
    )
    {
        Properties = properties.ToImmutableList();
        Events = events.ToImmutableList();
        ServiceFunctions = serviceFunctions.ToImmutableList();
        Version = version;
    }

    public IEnumerable<ImmutablePropertyData> Properties { get; private init; }
    public IEnumerable<ImmutableEventData> Events { get; private init; }
    public IEnumerable<ImmutableServiceFunctionData> ServiceFunctions { get; private init; }
    public string Version { get; private init; }

    /// <summary>
    /// Only the given collection is copied; Events, ServiceFunctions and Version are taken over
    /// unchanged.
    /// </summary>
    internal ImmutableServiceData WithProperties(IEnumerable<ImmutablePropertyData> properties)
        => new()
        {
            Properties = properties.ToImmutableList(),
            Events = Events,
            ServiceFunctions = ServiceFunctions,
            Version = Version
        };
    
    internal ImmutableServiceData WithEvents(IEnumerable<ImmutableEventData> events)
        => new()
        {
            Properties = Properties,
            Events = events.ToImmutableList(),
            ServiceFunctions = ServiceFunctions,
            Version = Version
        };

    /// <summary>
    /// Version is carried over as is, so a copy keeps the version of the data it came from.
    /// </summary>
    internal ImmutableServiceData WithServiceFunctions(IEnumerable<ImmutableServiceFunctionData> serviceFunctions)
        => new()
        {
            Properties = Properties,
            Events = Events,
            ServiceFunctions = serviceFunctions.ToImmutableList(),
            Version = Version
        };
}
