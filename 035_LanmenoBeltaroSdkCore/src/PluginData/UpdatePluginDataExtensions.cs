using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.PluginData
{
	#region IFunctionData

	/// <summary>
	/// Provides extension methods on the <see cref="IFunctionData"/> interface for plugin developers.
	/// </summary>
	public static class IFunctionDataUpdateExtensions
	{
		#region Finding

		/// <summary>
		/// Finds the property in this <see cref="IFunctionData"/> with the specified Id,
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		/// <param name="property">The property found in <paramref name="data"/> with the specified <paramref name="id"/>, 
		/// or <c>null</c> if such a property does not exist.</param>
		public static bool TryFindPropertyById(this IFunctionData data, string id, out IPropertyData property)
		{
			// This delegates to the collection helper. A missing Id gives false, but validation
			// and duplicate-Id errors still throw.
			return data.Properties.TryFindPropertyById(id, out property);
		}

		/// <summary>
		/// Finds the execution path in this <see cref="IFunctionData"/> with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		/// <param name="executionPath">The execution path found in <paramref name="data"/> with the specified <paramref name="id"/>, 
		/// or <c>null</c> if such a path does not exist.</param>
		public static bool TryFindExecutionPathById(this IFunctionData data, string id, out IExecutionPathData executionPath)
		{
			// This delegates to the execution path collection helper. The result depends on how
			// that helper matches Ids.
			return data.ExecutionPaths.TryFindExecutionPathById(id, out executionPath);
		}

		/// <summary>
		/// Finds the execution path in this <see cref="IFunctionData"/> with the specified name, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the name</param>
		/// <param name="name">The name to search for</param>
		/// <param name="executionPath">The execution path found in <paramref name="data"/> with the specified <paramref name="name"/>, 
		/// or <c>null</c> if such a path does not exist.</param>
		public static bool TryFindExecutionPathByName(this IFunctionData data, string name, out IExecutionPathData executionPath)
		{
			// Matching by name is left to the execution path collection helper.
			return data.ExecutionPaths.TryFindExecutionPathByName(name, out executionPath);
		}

		/// <summary>
		/// Finds the property in this <see cref="IFunctionData"/> with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		public static IPropertyData FindPropertyById(this IFunctionData data, string id)
		{
			// This returns null when no property has the Id. It throws if more than one does.
			return data.Properties.FindPropertyById(id);
		}

		/// <summary>
		/// Finds the execution path in this <see cref="IFunctionData"/> with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		public static IExecutionPathData FindExecutionPathById(this IFunctionData data, string id)
		{
			return data.ExecutionPaths.FindExecutionPathById(id);
		}

		/// <summary>
		/// Finds the execution path in this <see cref="IFunctionData"/> with the specified name, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the name</param>
		/// <param name="name">The name to search for</param>
		public static IExecutionPathData FindExecutionPathByName(this IFunctionData data, string name)
		{
			return data.ExecutionPaths.FindExecutionPathByName(name);
		}

		#endregion

		#region Property Mutation

		/// <summary>
		/// Adds the specified property to this <see cref="IFunctionData">function data</see>.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="property">The property to add to the data</param>
		public static IFunctionData AddProperty(this IFunctionData data, IPropertyData property)
		{
			// This returns a new function data object. Only the properties change; execution
			// paths, result, runtime characteristics and version are passed on from data. The
			// original data object is not modified, so callers must keep the returned value.
			return new UpdatedFunctionData(data.Properties.AddProperty(property), data.ExecutionPaths, data.Result, data.RuntimeCharacteristics, data.Version);
		}

		/// <summary>
		/// Removes the specified property from function data.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="property">The property to remove from the data</param>
		public static IFunctionData RemoveProperty(this IFunctionData data, IPropertyData property)
		{
			// The property to remove is located by its Id, so it need not be the same instance
			// that is stored.
			return new UpdatedFunctionData(data.Properties.RemoveProperty(property), data.ExecutionPaths, data.Result, data.RuntimeCharacteristics, data.Version);
		}

		/// <summary>
		/// Replaces the specified property in function data with a new property.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="oldProperty">The property to remove from the data</param>
		/// <param name="newProperty">The property to replace <paramref name="oldProperty"/> with</param>
		public static IFunctionData ReplaceProperty(this IFunctionData data, IPropertyData oldProperty, IPropertyData newProperty)
		{
			// The replacement removes first and then adds. The new property may therefore keep the
			// old Id, but it must not take the Id of another existing property.
			return new UpdatedFunctionData(data.Properties.ReplaceProperty(oldProperty, newProperty), data.ExecutionPaths, data.Result, data.RuntimeCharacteristics, data.Version);
		}

		/// <summary>
		/// Updates a specified property to a new value.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="property">The property to update</param>
		/// <param name="id">The new Id to give the property</param>
		/// <param name="typeReference">The new reference to specify for the property</param>
		/// <param name="value">The new value to set for the property</param>
		/// <param name="valueUsage">The way in which to use the value</param>
		public static IFunctionData UpdateProperty(this IFunctionData data, IPropertyData property, string id, ITypeReference typeReference, object value, ValueUseOption valueUsage)
		{
			// The updated property is rebuilt from the given values, and only its Id is kept from
			// the arguments. Other members of the function data pass through unchanged.
			return new UpdatedFunctionData(data.Properties.UpdateProperty(property, id, typeReference, value, valueUsage), data.ExecutionPaths, data.Result, data.RuntimeCharacteristics, data.Version);
		}

		#endregion

		#region Execution Path Mutation

		/// <summary>
		/// Adds the specified execution path to this <see cref="IFunctionData">function data</see>.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="executionPath">The execution path to add to the data</param>
		public static IFunctionData AddExecutionPath(this IFunctionData data, IExecutionPathData executionPath)
		{
			// Only the execution paths change in the returned copy. Duplicate handling is left to
			// the execution path helper.
			return new UpdatedFunctionData(data.Properties, data.ExecutionPaths.AddExecutionPath(executionPath), data.Result, data.RuntimeCharacteristics, data.Version);
		}

		/// <summary>
		/// Replaces the specified execution path in function data with a new execution path.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="oldPath">The execution path to remove from the data</param>
		/// <param name="newPath">The execution path to replace <paramref name="oldPath"/> with</param>
		public static IFunctionData ReplaceExecutionPath(this IFunctionData data, IExecutionPathData oldPath, IExecutionPathData newPath)
		{
			// Only the execution paths change. Properties, result, runtime characteristics and
			// version come from data.
			return new UpdatedFunctionData(data.Properties, data.ExecutionPaths.ReplaceExecutionPath(oldPath, newPath), data.Result, data.RuntimeCharacteristics, data.Version);
		}

		/// <summary>
		/// Updates a specified execution path to a new value.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="executionPath">The execution path to update</param>
		/// <param name="id">The new Id to give the execution path</param>
		/// <param name="name">The new name to give the execution path</param>
		/// <param name="result">The new result to use for the execution path</param>
		/// <param name="iterationHint">The information about iteration (collection type) of the function.</param>
		/// <param name="constitutesControlFlow">Whether this execution path signifies some kind of control flow provided by the function at designtime and/or runtime, or whether the result path is simply additional passive information that is not related to control flow.</param>
		public static IFunctionData UpdateExecutionPath(this IFunctionData data, IExecutionPathData executionPath, string id, string name, ITypeReference result, IterationHint iterationHint, bool? constitutesControlFlow = null)
		{
			// A null constitutesControlFlow is passed on as null, so the helper decides what that
			// means.
			return new UpdatedFunctionData(data.Properties, data.ExecutionPaths.UpdateExecutionPath(executionPath, id, name, result, iterationHint, constitutesControlFlow), data.Result, data.RuntimeCharacteristics, data.Version);
		}

		#endregion

		#region Result Update

		/// <summary>
		/// Updates the 'Result' of this function data.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="result">The new result type</param>
		public static IFunctionData UpdateResult(this IFunctionData data, ITypeReference result)
		{
			// Only the result changes. A null result is passed through without any check here.
			return new UpdatedFunctionData(data.Properties, data.ExecutionPaths, result, data.RuntimeCharacteristics, data.Version);
		}

		#endregion

		#region Characteristics Update

		/// <summary>
			/// Updates the 'Runtime Characteristics' of this function data.
			/// </summary>
			/// <param name="data">The data to which to make the change</param>
			/// <param name="runtimeCharacteristics">The new runtime characteristics type</param>
			public static IFunctionData UpdateRuntimeCharacteristics(this IFunctionData data, RuntimeCharacteristics runtimeCharacteristics)
		{
			// Only the runtime characteristics change in the returned copy.
			return new UpdatedFunctionData(data.Properties, data.ExecutionPaths, data.Result, runtimeCharacteristics, data.Version);
		}

		#endregion

		#region Version

		/// <summary>
		/// Updates the 'Version' of this function data.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="version">The new version</param>
		public static IFunctionData UpdateVersion(this IFunctionData data, string version)
		{
			// Only the version string changes. No format check is made here.
			return new UpdatedFunctionData(data.Properties, data.ExecutionPaths, data.Result, data.RuntimeCharacteristics, version);
		}

		#endregion
	}

	#endregion

	#region IPropertyData

	/// <summary>
	/// Provides extension methods for plugin developers on <see cref="IPropertyData"/> and relating types.
	/// </summary>
	internal static class IPropertyDataUpdateExtensions
	{
		#region Finding

		/// <summary>
		/// Finds the property in this collection with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The property data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		/// <param name="property">The property found in <paramref name="data"/> with the specified <paramref name="id"/>, 
		/// or <c>null</c> if such a property does not exist.</param>
		internal static bool TryFindPropertyById(this IReadOnlyDictionary<string, IPropertyData> data, string id, out IPropertyData property)
		{
			// This returns true exactly when a non-null property is found. Exceptions from the
			// lookup are not caught: an invalid Id or duplicate Ids still throw instead of
			// returning false.
			property = data.FindPropertyById(id);
			return property != null;
		}

		/// <summary>
		/// Finds the property in this collection with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The property data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		internal static IPropertyData FindPropertyById(this IReadOnlyDictionary<string, IPropertyData> data, string id)
		{
			// The Id is validated before any value is scanned, including when the collection is
			// empty.
			id.Validate(nameof(id));
			// Matching is on each value's Id, not on the dictionary key, so a property stored
			// under a key that differs from its Id is still found. SingleOrDefault throws if two
			// values share the Id. It does not return the first match, so a collection with
			// duplicate Ids fails every lookup.
			return data.Values.SingleOrDefault(p => p.Id == id);
		}

		#endregion

		#region Property Mutation

		/// <summary>
		/// Adds the specified property to this collection of properties.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="property">The property to add to the collection</param>
		internal static IReadOnlyDictionary<string, IPropertyData> AddProperty(this IReadOnlyDictionary<string, IPropertyData> data, IPropertyData property)
		{
			// The property is validated before its Id is read, because the duplicate check and the
			// dictionary key both use property.Id.
			property.Validate(nameof(property));

			// The check is by Id only. Adding a second instance that equals an existing one but
			// has a different Id is allowed.
			if (data.FindPropertyById(property.Id) != null)
				throw new Exception($"Property with id [{property.Id}] already exists.");

			// The result is a new dictionary keyed by each property's Id, and the input dictionary
			// is left as it was. ToDictionary would throw on a repeated Id anyway, but the check
			// above fails first with a message that names the Id.
			return data.Values.Concat(new[] { property }).ToDictionary(p => p.Id, p => p);
		}

		/// <summary>
		/// Removes the specified property from a collection of properties.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="property">The property to remove from the collection</param>
		internal static IReadOnlyDictionary<string, IPropertyData> RemoveProperty(this IReadOnlyDictionary<string, IPropertyData> data, IPropertyData property)
		{
			// The property is validated before its Id is used for the lookup.
			property.Validate(nameof(property));

			// A property whose Id is missing is an error here rather than a no-op. Remove and
			// Replace therefore fail loudly on stale references.
			if (!data.TryFindPropertyById(property.Id, out var oldProperty))
				throw new Exception($"Property with id [{property.Id}] does not exist.");

			// The stored instance found by Id is excluded, not the argument. A caller may pass a
			// different object with the same Id and still remove the stored one. Except uses
			// default equality and also drops repeated equal values. The rebuilt dictionary is
			// keyed by Id.
			return data.Values.Except(new[] { oldProperty }).ToDictionary(p => p.Id, p => p);
		}

		/// <summary>
		/// Replaces the specified property in a collection of properties with a new property.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="oldProperty">The property to remove from the collection</param>
		/// <param name="newProperty">The property to replace <paramref name="oldProperty"/> with</param>
		internal static IReadOnlyDictionary<string, IPropertyData> ReplaceProperty(this IReadOnlyDictionary<string, IPropertyData> data, IPropertyData oldProperty, IPropertyData newProperty)
		{
			// Removal must come before adding. The new property often reuses the old Id, and
			// adding first would throw "already exists". If the add fails, the exception escapes
			// and no new collection is returned. The caller's data is unchanged because each step
			// builds a fresh dictionary.
			return data.RemoveProperty(oldProperty).AddProperty(newProperty);
		}

		/// <summary>
		/// Updates a specified property to a new value.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="property">The property to update</param>
		/// <param name="id">The new Id to give the property</param>
		/// <param name="typeReference">The new reference to specify for the property</param>
		/// <param name="value">The new value to set for the property</param>
		/// <param name="valueUsage">The way in which to use the value</param>
		internal static IReadOnlyDictionary<string, IPropertyData> UpdateProperty(this IReadOnlyDictionary<string, IPropertyData> data, IPropertyData property, string id, ITypeReference typeReference, object value, ValueUseOption valueUsage)
		{
			// Both arguments are validated before the new property is built, so a bad Id fails
			// before any collection work starts.
			property.Validate(nameof(property));
			id.Validate(nameof(id));

			// A new property is built from the arguments rather than altering the old one. Only
			// the Id, type reference, value usage and value are taken from the caller. The fourth
			// constructor argument is always null here, so nothing in that slot is carried over
			// from the old property.
			var newProperty = new BeltaroProperties.PropertyData(id, typeReference, valueUsage, null) { Value = value };

			// Replacing by the old property's Id lets the new Id differ from the old one. If the
			// new Id already belongs to another property, the add step throws.
			return data.ReplaceProperty(property, newProperty);
		}

		#endregion
	}

	#endregion

	#region IServiceData

	/// <summary>
	/// Provides extension methods on the <see cref="IServiceData"/> interface for plugin developers.
	/// </summary>
	public static class IServiceDataUpdateExtensions
	{
		#region Find

		/// <summary>
		/// Finds the property in this <see cref="IServiceData"/> with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		/// <param name="property">The property found in <paramref name="data"/> with the specified <paramref name="id"/>, 
		/// or <c>null</c> if such a property does not exist.</param>
		public static bool TryFindPropertyById(this IServiceData data, string id, out IPropertyData property)
		{
			// This uses the same property lookup as function data. A missing Id gives false, and
			// invalid or duplicate Ids throw.
			return data.Properties.TryFindPropertyById(id, out property);
		}

		/// <summary>
		/// Finds the property in this <see cref="IServiceData"/> with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		public static IPropertyData FindPropertyById(this IServiceData data, string id)
		{
			// This returns null when the Id is absent.
			return data.Properties.FindPropertyById(id);
		}

		#endregion

		#region Event Find

		/// <summary>
		/// Finds the event in this <see cref="IServiceData"/> with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		/// <param name="event">The event found in <paramref name="data"/> with the specified <paramref name="id"/>, 
		/// or <c>null</c> if such an event does not exist.</param>
		public static bool TryFindEventById(this IServiceData data, string id, out IEventData @event)
		{
			// This delegates to the event collection helper.
			return data.Events.TryFindEventById(id, out @event);
		}

		/// <summary>
		/// Finds the event in this <see cref="IServiceData"/> with the specified name, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the name</param>
		/// <param name="name">The name to search for</param>
		/// <param name="event">The event found in <paramref name="data"/> with the specified <paramref name="name"/>, 
		/// or <c>null</c> if such an event does not exist.</param>
		public static bool TryFindEventByName(this IServiceData data, string name, out IEventData @event)
		{
			// Name matching for events is left to the event collection helper.
			return data.Events.TryFindEventByName(name, out @event);
		}

		/// <summary>
		/// Finds the event in this <see cref="IServiceData"/> with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		public static IEventData FindEventById(this IServiceData data, string id)
		{
			return data.Events.FindEventById(id);
		}

		/// <summary>
		/// Finds the event in this <see cref="IServiceData"/> with the specified name, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the name</param>
		/// <param name="name">The name to search for</param>
		public static IEventData FindEventByName(this IServiceData data, string name)
		{
			return data.Events.FindEventByName(name);
		}

		#endregion

		#region Service Function Find

		/// <summary>
		/// Finds the service function in this <see cref="IServiceData"/> with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		/// <param name="serviceFunction">The service function found in <paramref name="data"/> with the specified <paramref name="id"/>, 
		/// or <c>null</c> if such a function does not exist.</param>
		public static bool TryFindServiceFunctionById(this IServiceData data, string id, out IServiceFunctionData serviceFunction)
		{
			// This delegates to the service function collection helper.
			return data.ServiceFunctions.TryFindServiceFunctionById(id, out serviceFunction);
		}

		/// <summary>
		/// Finds the service function in this <see cref="IServiceData"/> with the specified name, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the name</param>
		/// <param name="name">The name to search for</param>
		/// <param name="serviceFunction">The service function found in <paramref name="data"/> with the specified <paramref name="name"/>, 
		/// or <c>null</c> if such a function does not exist.</param>
		public static bool TryFindServiceFunctionByName(this IServiceData data, string name, out IServiceFunctionData serviceFunction)
		{
			// Name matching for service functions is left to the service function collection
			// helper.
			return data.ServiceFunctions.TryFindServiceFunctionByName(name, out serviceFunction);
		}

		/// <summary>
		/// Finds the service function in this <see cref="IServiceData"/> with the specified Id, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the Id</param>
		/// <param name="id">The Id to search for</param>
		public static IServiceFunctionData FindServiceFunctionById(this IServiceData data, string id)
		{
			return data.ServiceFunctions.FindServiceFunctionById(id);
		}

		/// <summary>
		/// Finds the service function in this <see cref="IServiceData"/> with the specified name, 
		/// or null if one does not exist.
		/// </summary>
		/// <param name="data">The data in which to search for the name</param>
		/// <param name="name">The name to search for</param>
		public static IServiceFunctionData FindServiceFunctionByName(this IServiceData data, string name)
		{
			return data.ServiceFunctions.FindServiceFunctionByName(name);
		}

		#endregion

		#region Property Mutation

		/// <summary>
		/// Adds the specified property to this <see cref="IServiceData">service data</see>.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="property">The property to add to the data</param>
		public static IServiceData AddProperty(this IServiceData data, IPropertyData property)
		{
			// This returns a new service data object with only the properties changed. Events,
			// service functions and version come from data.
			return new UpdatedServiceData(data.Properties.AddProperty(property), data.Events, data.ServiceFunctions, data.Version);
		}

		/// <summary>
		/// Removes the specified property from service data.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="property">The property to remove from the data</param>
		public static IServiceData RemoveProperty(this IServiceData data, IPropertyData property)
		{
			// The property is removed by its Id. An Id that does not exist throws.
			return new UpdatedServiceData(data.Properties.RemoveProperty(property), data.Events, data.ServiceFunctions, data.Version);
		}

		/// <summary>
		/// Replaces the specified property in service data with a new property.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="oldProperty">The property to remove from the data</param>
		/// <param name="newProperty">The property to replace <paramref name="oldProperty"/> with</param>
		public static IServiceData ReplaceProperty(this IServiceData data, IPropertyData oldProperty, IPropertyData newProperty)
		{
			// This removes and then adds, so the new property may reuse the old Id.
			return new UpdatedServiceData(data.Properties.ReplaceProperty(oldProperty, newProperty), data.Events, data.ServiceFunctions, data.Version);
		}

		/// <summary>
		/// Updates a specified property to a new value.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="property">The property to update</param>
		/// <param name="id">The new Id to give the property</param>
		/// <param name="typeReference">The new reference to specify for the property</param>
		/// <param name="value">The new value to set for the property</param>
		/// <param name="valueUsage">The way in which to use the value</param>
		public static IServiceData UpdateProperty(this IServiceData data, IPropertyData property, string id, ITypeReference typeReference, object value, ValueUseOption valueUsage)
		{
			// The property is rebuilt from the arguments. Other service data members pass through
			// unchanged.
			return new UpdatedServiceData(data.Properties.UpdateProperty(property, id, typeReference, value, valueUsage), data.Events, data.ServiceFunctions, data.Version);
		}

		#endregion

		#region Event Mutation

		/// <summary>
		/// Adds the specified event to this <see cref="IServiceData">service data</see>.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="event">The event to add to the data</param>
		public static IServiceData AddEvent(this IServiceData data, IEventData @event)
		{
			// Only the events change in the returned copy.
			return new UpdatedServiceData(data.Properties, data.Events.AddEvent(@event), data.ServiceFunctions, data.Version);
		}

		/// <summary>
		/// Replaces the specified event in service data with a new event.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="oldEvent">The event to remove from the data</param>
		/// <param name="newEvent">The event to replace <paramref name="oldEvent"/> with</param>
		public static IServiceData ReplaceEvent(this IServiceData data, IEventData oldEvent, IEventData newEvent)
		{
			// Only the events change. The replacement rules belong to the event collection helper.
			return new UpdatedServiceData(data.Properties, data.Events.ReplaceEvent(oldEvent, newEvent), data.ServiceFunctions, data.Version);
		}

		/// <summary>
		/// Updates a specified event to a new value.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="event">The event to update</param>
		/// <param name="id">The new Id to give the event</param>
		/// <param name="name">The new name to give the event</param>
		/// <param name="result">The new result to use for the event</param>
		/// <param name="parameters">The event parameters to use for the event</param>
		public static IServiceData UpdateEvent(this IServiceData data, IEventData @event, string id, string name, ITypeReference result, params IEventParameterData[] parameters)
		{
			// The inner call takes parameters before result, which is the reverse of this method's
			// order. When no parameters are given, the params array is empty rather than null.
			return new UpdatedServiceData(data.Properties, data.Events.UpdateEvent(@event, id, name, parameters, result), data.ServiceFunctions, data.Version);
		}

		#endregion

		#region Service Function Mutation

		/// <summary>
		/// Adds the specified service function to this <see cref="IServiceData">service data</see>.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="serviceFunctions">The service function to add to the data</param>
		public static IServiceData AddServiceFunction(this IServiceData data, IServiceFunctionData serviceFunctions)
		{
			// Only the service functions change in the returned copy.
			return new UpdatedServiceData(data.Properties, data.Events, data.ServiceFunctions.AddServiceFunction(serviceFunctions), data.Version);
		}

		/// <summary>
		/// Replaces the specified service function in service data with a new service function.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="oldServiceFunction">The service function to remove from the data</param>
		/// <param name="newServiceFunction">The service function to replace <paramref name="oldServiceFunction"/> with</param>
		public static IServiceData ReplaceServiceFunction(this IServiceData data, IServiceFunctionData oldServiceFunction, IServiceFunctionData newServiceFunction)
		{
			// Only the service functions change. The replacement rules belong to the service
			// function collection helper.
			return new UpdatedServiceData(data.Properties, data.Events, data.ServiceFunctions.ReplaceServiceFunction(oldServiceFunction, newServiceFunction), data.Version);
		}

		/// <summary>
		/// Updates a specified service function to a new value.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="serviceFunction">The service function to update</param>
		/// <param name="id">The new Id to give the service function</param>
		/// <param name="name">The new name to give the service function</param>
		/// <param name="result">The new result to use for the service function</param>
		/// <param name="parameters">The service function parameters to use for the service function</param>
		public static IServiceData UpdateServiceFunction(this IServiceData data, IServiceFunctionData serviceFunction, string id, string name, ITypeReference result, params IServiceFunctionParameterData[] parameters)
		{
			// The inner call takes parameters before result, which is the reverse of this method's
			// order. When no parameters are given, the params array is empty rather than null.
			return new UpdatedServiceData(data.Properties, data.Events, data.ServiceFunctions.UpdateServiceFunction(serviceFunction, id, name, parameters, result), data.Version);
		}

		#endregion

		#region Version

		/// <summary>
		/// Updates the 'Version' of this service data.
		/// </summary>
		/// <param name="data">The data to which to make the change</param>
		/// <param name="version">The new version</param>
		public static IServiceData UpdateVersion(this IServiceData data, string version)
		{
			// Only the version string changes. Properties, events and service functions come from
			// data.
			return new UpdatedServiceData(data.Properties, data.Events, data.ServiceFunctions, version);
		}

		#endregion
	}

	#endregion
}
