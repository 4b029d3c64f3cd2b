/*
 * Looks up events by id or by name among a dictionary's values, and builds changed copies of it.
 * The Try methods wrap the Find methods and turn a null result into false. Add, replace and update
 * first locate the stored event through FindEventById, then rebuild a dictionary keyed on each
 * event's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider;

namespace Lanmeno.Beltaro.Sdk.Core.PluginData
{
  /// <summary>
  /// Finds and updates events in an event dictionary keyed on event id. Each update returns a new dictionary and
  /// leaves the given one as it was.
  /// </summary>
  internal static class IEventDataUpdateExtensions
  {
    public static bool TryFindEventById(this IReadOnlyDictionary<string, IEventData> data, string id, out IEventData @event)
    {
      @event = data.FindEventById(id);
      return @event != null;
    }

    public static bool TryFindEventByName(this IReadOnlyDictionary<string, IEventData> data, string name, out IEventData @event)
    {
      @event = data.FindEventByName(name);
      return @event != null;
    }

    public static IEventData FindEventById(this IReadOnlyDictionary<string, IEventData> data, string id)
    {
      id.Validate(nameof(id));
      // SingleOrDefault gives null when no value has this id and throws when two or more do; it
      // searches values, so the keys are never consulted.
      return data.Values.SingleOrDefault(e => e.Id == id);
    }

    public static IEventData FindEventByName(this IReadOnlyDictionary<string, IEventData> data, string name)
    {
      name.Validate(nameof(name));
      // Names are not keys, so two events sharing a name make this throw rather than return either
      // one.
      return data.Values.SingleOrDefault(e => e.Name == name);
    }

    public static IReadOnlyDictionary<string, IEventData> AddEvent(this IReadOnlyDictionary<string, IEventData> data, IEventData @event)
    {
      @event.Validate(nameof(@event));
      if (data.FindEventById(@event.Id) != null)
        throw new Exception($"Event with id [{@event.Id}] already exists.");
      // The rebuild keys every entry on its own Id, whatever key it had in the input.
      return data.Values.Append(@event).ToDictionary(e => e.Id, e => e);
    }

    public static IReadOnlyDictionary<string, IEventData> ReplaceEvent(this IReadOnlyDictionary<string, IEventData> data, IEventData oldEvent, IEventData newEvent)
    {
      oldEvent.Validate(nameof(oldEvent));
      newEvent.Validate(nameof(newEvent));

      if (!data.TryFindEventById(oldEvent.Id, out IEventData foundEvent))
        throw new Exception($"Event with id [{oldEvent.Id}] does not exist.");

      // The stored event is dropped before the new one is appended, so the new event may reuse the
      // old id. If it takes the id of another remaining event, ToDictionary throws; for example,
      // replacing A1 with an event whose Id is B2 while B2 is present.
      return data.Values.Except(Enumerable.Repeat(foundEvent, 1)).Append(newEvent).ToDictionary(e => e.Id, e => e);
    }

    public static IReadOnlyDictionary<string, IEventData> UpdateEvent(this IReadOnlyDictionary<string, IEventData> data, IEventData @event, string id, string name, IEnumerable<IEventParameterData> parameters, ITypeReference result)
    {
      @event.Validate(nameof(@event));
      id.Validate(nameof(id));
      name.Validate(nameof(name));
      // The event to replace is located by its Id, so the new id and name may both differ from the
      // old ones.
      return data.ReplaceEvent(@event, new EventData(id, name, parameters, result));
    }
  }
}
