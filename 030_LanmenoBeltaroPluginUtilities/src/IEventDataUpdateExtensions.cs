/*
 * Finds events in a dictionary keyed on event ID and builds changed copies of it. Lookups scan the
 * values and match each event's own Id or Name, not the key. AddEvent and RemoveEvent rebuild the
 * dictionary from the values. ReplaceEvent and UpdateEvent chain those two, removing first so the
 * new event may keep the old ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Utilities
{
    /// <summary>
    /// Contains extension methods that find and update events in an event dictionary keyed on event ID.
    /// Each update returns a new dictionary and leaves the given one as it was.
    /// </summary>
    internal static class IEventDataUpdateExtensions
    {
        internal static bool TryFindEventById(this IReadOnlyDictionary<string, IEventData> data, string id, out IEventData @event)
        {
            @event = data.FindEventById(id);
            // A false result means no event matched; several matches still throw from the find.
            return @event != null;
        }

        internal static bool TryFindEventByName(this IReadOnlyDictionary<string, IEventData> data, string name, out IEventData @event)
        {
            @event = data.FindEventByName(name);
            return @event != null;
        }

        internal static IEventData FindEventById(this IReadOnlyDictionary<string, IEventData> data, string id)
        {
            id.Validate(nameof(id));
            // SingleOrDefault returns null when no event matches and throws when two or more share
            // the ID.
            return data.Values.SingleOrDefault(e => e.Id == id);
        }

        internal static IEventData FindEventByName(this IReadOnlyDictionary<string, IEventData> data, string name)
        {
            name.Validate(nameof(name));
            return data.Values.SingleOrDefault(e => e.Name == name);
        }

        internal static IReadOnlyDictionary<string, IEventData> AddEvent(this IReadOnlyDictionary<string, IEventData> data, IEventData @event)
        {
            @event.Validate(nameof(@event));
            // Checked first so a duplicate ID gives this message instead of the key clash that
            // ToDictionary would throw.
            if (data.FindEventById(@event.Id) != null)
                throw new Exception($"Event with id [{@event.Id}] already exists.");
            return data.Values.Concat(new[] { @event }).ToDictionary(e => e.Id, e => e);
        }

        internal static IReadOnlyDictionary<string, IEventData> RemoveEvent(this IReadOnlyDictionary<string, IEventData> data, IEventData @event)
        {
            @event.Validate(nameof(@event));
            if (!data.TryFindEventById(@event.Id, out var oldEvent))
                throw new Exception($"Event with id [{@event.Id}] does not exist.");
            // Removes the stored event found by ID, compared by reference, so another instance
            // with the same ID still removes it.
            return data.Values.Where(e => e != oldEvent).ToDictionary(e => e.Id, e => e);
        }

        internal static IReadOnlyDictionary<string, IEventData> ReplaceEvent(this IReadOnlyDictionary<string, IEventData> data, IEventData oldEvent, IEventData newEvent)
        {
            return data.RemoveEvent(oldEvent).AddEvent(newEvent);
        }

        internal static IReadOnlyDictionary<string, IEventData> UpdateEvent(this IReadOnlyDictionary<string, IEventData> data, IEventData @event, string id, string name, ITypeReference dataType, ITypeReference resultType)
        {
            @event.Validate(nameof(@event));
            id.Validate(nameof(id));
            name.Validate(nameof(name));
            // Only these four fields go into the new event; the old event supplies just its ID for
            // the removal.
            var newEvent = new Event { Id = id, Name = name, DataType = dataType, ResultType = resultType };
            return data.ReplaceEvent(@event, newEvent);
        }
    }
}
