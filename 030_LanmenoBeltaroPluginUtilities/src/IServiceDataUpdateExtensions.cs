using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Utilities
{
    /// <summary>
    /// Contains extension methods to assist with service data updating.
    /// </summary>
    public static class IServiceDataUpdateExtensions
    {
        #region Properties

        /// <summary>
        /// Attempts to find the property with the specified ID within the given service data.
        /// </summary>
        /// <param name="data">The service data to search.</param>
        /// <param name="id">The property identifier.</param>
        /// <param name="property">The variable that will receive the property if it is found.</param>
        /// <returns>true if the property was found; otherwise false.</returns>
        public static bool TryFindPropertyById(this IServiceData data, string id, out IPropertyData property)
        {
            // This is a thin wrapper over the dictionary-level lookup of the same name. It returns
            // false rather than throwing when the id is absent.
            return data.Properties.TryFindPropertyById(id, out property);
        }

        /// <summary>
        /// Attempts to find the property with the specified name within the given service data.
        /// </summary>
        /// <param name="data">The service data to search.</param>
        /// <param name="name">The property name.</param>
        /// <param name="property">The variable that will receive the property if it is found.</param>
        /// <returns>true if the property was found; otherwise false.</returns>
        public static bool TryFindPropertyByName(this IServiceData data, string name, out IPropertyData property)
        {
            // This delegates to the name-based lookup on the property dictionary. The dictionary
            // is keyed on property ID, not name, so finding a property by name cannot use a direct
            // key hit.
            return data.Properties.TryFindPropertyByName(name, out property);
        }

        /// <summary>
        /// Searches the service data for the property with the specified ID.
        /// </summary>
        /// <param name="data">The service data to search.</param>
        /// <param name="id">The property identifier.</param>
        /// <returns>The property if it is found; otherwise null.</returns>
        public static IPropertyData FindPropertyById(this IServiceData data, string id)
        {
            // This returns null when no property has the given id. Callers that need to tell
            // "absent" from "present" without a null check should use TryFindPropertyById.
            return data.Properties.FindPropertyById(id);
        }

        /// <summary>
        /// Searches the service data for the property with the specified name.
        /// </summary>
        /// <param name="data">The service data to search.</param>
        /// <param name="name">The property name.</param>
        /// <returns>The property if it is found; otherwise null.</returns>
        public static IPropertyData FindPropertyByName(this IServiceData data, string name)
        {
            // Like FindPropertyById, this returns null when nothing matches, so the result must be
            // checked before it is passed to ReplaceProperty or UpdateProperty.
            return data.Properties.FindPropertyByName(name);
        }

        /// <summary>
        /// Adds the given property to the service data.
        /// </summary>
        /// <param name="data">The service data to update.</param>
        /// <param name="property">The property to add.</param>
        /// <returns>An updated version of the service data.</returns>
        public static IServiceData AddProperty(this IServiceData data, IPropertyData property)
        {
            // The input data is never modified. A new UpdatedServiceData is built that carries
            // over the events and version as references, so the result shares those dictionaries
            // with the original and only the properties are replaced.
            return new UpdatedServiceData
            {
                Properties = data.Properties.AddProperty(property),
                Events = data.Events,
                Version = data.Version
            };
        }

        /// <summary>
        /// Removes the given property from the service data.
        /// </summary>
        /// <param name="data">The service data to update.</param>
        /// <param name="property">The property to remove.</param>
        /// <returns>An updated version of the service data.</returns>
        public static IServiceData RemoveProperty(this IServiceData data, IPropertyData property)
        {
            // Same copy pattern as AddProperty. The result holds whatever property set
            // data.Properties.RemoveProperty returns, while the events and version are the
            // original references.
            return new UpdatedServiceData
            {
                Properties = data.Properties.RemoveProperty(property),
                Events = data.Events,
                Version = data.Version
            };
        }

        /// <summary>
        /// Replaces the given old property in the service data with the new property.
        /// </summary>
        /// <param name="data">The service data to update.</param>
        /// <param name="oldProperty">The property to replace.</param>
        /// <param name="newProperty">The property with which to replace the old property.</param>
        /// <returns>An updated version of the service data.</returns>
        public static IServiceData ReplaceProperty(this IServiceData data, IPropertyData oldProperty, IPropertyData newProperty)
        {
            // Only the property dictionary changes. The events and version are passed through so
            // that a chain of updates can be applied in any order without losing either.
            return new UpdatedServiceData
            {
                Properties = data.Properties.ReplaceProperty(oldProperty, newProperty),
                Events = data.Events,
                Version = data.Version
            };
        }

        /// <summary>
        /// Performs the specified updates to a property in the given service data.
        /// </summary>
        /// <param name="data">The service data containing the property to update.</param>
        /// <param name="property">The property to update.</param>
        /// <param name="id">The new property identifier. Pass the existing identifier to leave it unmodified.</param>
        /// <param name="name">The new property name. Pass the existing name to leave it unmodified.</param>
        /// <param name="typeReference">
        /// The new property type reference. Pass the existing type reference to leave it unmodified.
        /// If the type reference is modified, any domain type name and default value supplied will replace the existing one.
        /// If the type reference is unchanged, these will remain unmodified unless they are supplied and replace the existing one.
        /// </param>
        /// <param name="value">
        /// The new value of the property. This will always replace the existing value. You therefore need to supply it unless the
        /// property does not have one (i.e. it is a service property that serves only as a configuration input to the service).
        /// </param>
        /// <param name="isVisible">The new property visibilty state. Pass the existing value to leave it unmodified.</param>
        /// <param name="valueUsage">The new value usage option. Pass the existing value to leave it unmodifed.</param>
        /// <returns>An updated version of the service data.</returns>
        public static IServiceData UpdateProperty(this IServiceData data, IPropertyData property, string id, string name, ITypeReference typeReference, object value, bool isVisible, ValueUseOption valueUsage)
        {
            // Every argument is forwarded unchanged, so the caller must pass the current id, name,
            // type reference, visibility and value usage for any field that is to stay the same.
            // The value, however, is always overwritten.
            return new UpdatedServiceData
            {
                Properties = data.Properties.UpdateProperty(property, id, name, typeReference, value, isVisible, valueUsage),
                Events = data.Events,
                Version = data.Version
            };
        }

        /// <summary>
        /// Renames the existing property with the old name to the given new name in the given service data.
        /// If there is no existing property with the old name then the properties will remain unchanged.
        /// </summary>
        /// <param name="data">The service data whose properties are to be renamed.</param>
        /// <param name="oldName">The existing property name.</param>
        /// <param name="newName">The new property name.</param>
        /// <returns>An updated version of the service data.</returns>
        public static IServiceData RenameProperty(this IServiceData data, string oldName, string newName)
        {
            // This delegates to the property-level RenameProperty. The events and version are
            // preserved as in the other property updates.
            return new UpdatedServiceData
            {
                Properties = data.Properties.RenameProperty(oldName, newName),
                Events = data.Events,
                Version = data.Version
            };
        }

        #endregion

        #region Events

        /// <summary>
        /// Attempts to find the event with the specified ID within the given service data.
        /// </summary>
        /// <param name="data">The service data to search.</param>
        /// <param name="id">The event identifier.</param>
        /// <param name="event">The variable that will receive the event if it is found.</param>
        /// <returns>true if the event was found; otherwise false.</returns>
        public static bool TryFindEventById(this IServiceData data, string id, out IEventData @event)
        {
            // This delegates to the event dictionary's TryFind. The out parameter is named with @
            // because "event" is a C# keyword.
            return data.Events.TryFindEventById(id, out @event);
        }

        /// <summary>
        /// Attempts to find the event with the specified name within the given service data.
        /// </summary>
        /// <param name="data">The service data to search.</param>
        /// <param name="name">The event name.</param>
        /// <param name="event">The variable that will receive the event if it is found.</param>
        /// <returns>true if the event was found; otherwise false.</returns>
        public static bool TryFindEventByName(this IServiceData data, string name, out IEventData @event)
        {
            // This is a name-based search over an event dictionary keyed on event ID.
            return data.Events.TryFindEventByName(name, out @event);
        }

        /// <summary>
        /// Searches the service data for the event with the specified ID.
        /// </summary>
        /// <param name="data">The service data to search.</param>
        /// <param name="id">The event identifier.</param>
        /// <returns>The event if it is found; otherwise null.</returns>
        public static IEventData FindEventById(this IServiceData data, string id)
        {
            // This returns null when no event has the given id.
            return data.Events.FindEventById(id);
        }

        /// <summary>
        /// Searches the service data for the event with the specified name.
        /// </summary>
        /// <param name="data">The service data to search.</param>
        /// <param name="name">The event name.</param>
        /// <returns>The event if it is found; otherwise null.</returns>
        public static IEventData FindEventByName(this IServiceData data, string name)
        {
            // This returns null when no event has the given name.
            return data.Events.FindEventByName(name);
        }

        /// <summary>
        /// Adds the given event to the service data.
        /// </summary>
        /// <param name="data">The service data to update.</param>
        /// <param name="event">The event to add.</param>
        /// <returns>An updated version of the service data.</returns>
        public static IServiceData AddEvent(this IServiceData data, IEventData @event)
        {
            // This mirrors the property methods with the roles swapped: the properties and version
            // are carried over as references, and only the event set is rebuilt.
            return new UpdatedServiceData
            {
                Properties = data.Properties,
                Events = data.Events.AddEvent(@event),
                Version = data.Version
            };
        }

        /// <summary>
        /// Replaces the given old event in the service data with the new event.
        /// </summary>
        /// <param name="data">The service data to update.</param>
        /// <param name="oldEvent">The event to replace.</param>
        /// <param name="newEvent">The event with which to replace the old event.</param>
        /// <returns>An updated version of the service data.</returns>
        public static IServiceData ReplaceEvent(this IServiceData data, IEventData oldEvent, IEventData newEvent)
        {
            // The properties and version pass through untouched. The event dictionary in the
            // result is whatever data.Events.ReplaceEvent returns.
            return new UpdatedServiceData
            {
                Properties = data.Properties,
                Events = data.Events.ReplaceEvent(oldEvent, newEvent),
                Version = data.Version
            };
        }

        /// <summary>
        /// Performs the specified updates to an event in the given service data.
        /// </summary>
        /// <param name="data">The service data containing the event to update.</param>
        /// <param name="event">The event to update.</param>
        /// <param name="id">The new event identifier. Pass the existing identifier to leave it unmodified.</param>
        /// <param name="name">The new event name. Pass the existing name to leave it unmodified.</param>
        /// <param name="dataType">The type of the data that is supplied in the data to the event.</param>
        /// <param name="resultType">
        /// The type of data returned from the event. If this is not set, the event will not be able to
        /// return data back to the service that raised this event.
        /// </param>
        /// <returns>An updated version of the service data.</returns>
        public static IServiceData UpdateEvent(this IServiceData data, IEventData @event, string id, string name, ITypeReference dataType, ITypeReference resultType)
        {
            // The id and name must be supplied even when they are unchanged, because every
            // argument is forwarded as given. Passing no result type leaves the event unable to
            // return data to the service that raised it.
            return new UpdatedServiceData
            {
                Properties = data.Properties,
                Events = data.Events.UpdateEvent(@event, id, name, dataType, resultType),
                Version = data.Version
            };
        }

        #endregion

        /// <summary>
        /// Updates the version of the service.
        /// </summary>
        /// <param name="data">The service data to update.</param>
        /// <param name="version">The new service version.</param>
        /// <returns>An updated version of the service data.</returns>
        public static IServiceData UpdateVersion(this IServiceData data, string version)
        {
            // Only the version string is swapped. The properties and events are the same
            // dictionaries as in the input, so updaters can bump the version as a last step after
            // the content changes.
            return new UpdatedServiceData
            {
                Properties = data.Properties,
                Events = data.Events,
                Version = version
            };
        }
    }

    /// <summary>
    /// Contains the result of an updated service data.
    /// </summary>
    internal class UpdatedServiceData : IServiceData
    {
        /// <summary>
        /// Gets the service's properties, keyed on property ID.
        /// </summary>
        public IReadOnlyDictionary<string, IPropertyData> Properties { get; set; }

        /// <summary>
        /// Gets the service's events, keyed on event ID.
        /// </summary>
        public IReadOnlyDictionary<string, IEventData> Events { get; set; }

        /// <summary>
        /// The version of the service.
        /// </summary>
        public string Version { get; set; }
    }

    /// <summary>
    /// Contains extension methods for validating parameters.
    /// </summary>
    internal static class ValidationExtensions
    {
        /// <summary>
        /// Validates that the given object instance meets the null/blank strings requirements.
        /// </summary>
        /// <param name="parameter">The parameter to validate.</param>
        /// <param name="parameterName">The name of the parameter. Throws ArgumentNullException if null or blank.</param>
        internal static void Validate(this object parameter, string parameterName)
        {
            // A null parameter is rejected before the string test, so a null string reports
            // ArgumentNullException rather than the blank-value error.
            if (parameter == null)
            {
                throw new System.ArgumentNullException(parameterName);
            }
            // Only strings get the blank check; any other non-null object passes, even one whose
            // value is empty. An empty string throws ArgumentException rather than
            // ArgumentNullException, so callers can tell a missing value from a blank one.
            if (parameter is string && string.IsNullOrEmpty(parameter as string))
            {
                throw new System.ArgumentException("Value cannot be blank.", parameterName);
            }
        }
    }
}
