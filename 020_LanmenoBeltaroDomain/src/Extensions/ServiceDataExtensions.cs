/*
 * Wraps an ImmutableServiceData in read-only views that expose its properties, events and service
 * functions as dictionaries of interface objects. ToServiceData builds a ServiceData whose
 * initializers run once, at construction. Each initializer copies a collection into an immutable
 * dictionary and wraps every element in a private adapter class. Properties are keyed by Id, while
 * events and service functions are keyed by PluginId.
 */
using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.Extensions;

internal static class ServiceDataExtensions
{
    public static IServiceData ToServiceData(this ImmutableServiceData data)
        => new ServiceData(data);

    private class ServiceData(ImmutableServiceData data) : IServiceData
    {
        /// <summary>
        /// ToImmutableDictionary throws on a repeated key with a different value, and each wrapper
        /// is a new instance, so two properties sharing an Id make construction fail.
        /// </summary>
        public IReadOnlyDictionary<string, IPropertyData> Properties { get; } =
            data.Properties.ToImmutableDictionary(
                keySelector: p => p.Id,
                elementSelector: p => (IPropertyData)new PropertyData(p));

        public IReadOnlyDictionary<string, IEventData> Events { get; } =
            data.Events.ToImmutableDictionary(
                keySelector: e => e.PluginId,
                elementSelector: e => (IEventData)new EventData(e));

        public IReadOnlyDictionary<string, IServiceFunctionData> ServiceFunctions { get; } =
            data.ServiceFunctions.ToImmutableDictionary(
                keySelector: f => f.PluginId,
                elementSelector: f => (IServiceFunctionData)new ServiceFunctionData(f));

        public string Version { get; } = data.Version;
    }

    private class PropertyData(ImmutablePropertyData data) : IPropertyData
    {
        public string Id { get; } = data.Id;
        public ITypeReference TypeReference { get; } = data.TypeReference;
        public object Value { get; } = data.Value;
        public ValueUseOption ValueUsage { get; } = data.ValueUsage;

        public T GetValue<T>()
        {
            // A Value whose runtime type already fits T is cast directly, so a stored int read as
            // int or object comes back unchanged.
            if (Value != null && typeof(T).IsAssignableFrom(Value.GetType()))
            {
                return (T)Value;
            }

            // Anything else goes through Convert.ChangeType, so a stored string "5" read as int
            // gives 5.
            return (T)Convert.ChangeType(Value, typeof(T));
        }
    }

    private class EventData(ImmutableEventData data) : IEventData
    {
        /// <summary>
        /// Id takes PluginId, the same key ServiceData uses for its Events dictionary.
        /// </summary>
        public string Id { get; } = data.PluginId;
        public string Name { get; } = data.Name;
        public IReadOnlyDictionary<string, IEventParameterData> Parameters { get; } =
            data.Parameters.ToImmutableDictionary(
                keySelector: p => p.Name,
                elementSelector: p => (IEventParameterData)new EventParameterData(p.Name, p.TypeReference));

        public ITypeReference Result { get; } = data.Result;
    }

    private record EventParameterData(string Name, ITypeReference TypeReference) : IEventParameterData;

    private class ServiceFunctionData(ImmutableServiceFunctionData data) : IServiceFunctionData
    {
        public string Id { get; } = data.PluginId;
        public string Name { get; } = data.Name;
        /// <summary>
        /// A null Parameters gives an empty dictionary instead of throwing. Otherwise the entries
        /// come from GetProperties, keyed by each property's Id.
        /// </summary>
        public IReadOnlyDictionary<string, IServiceFunctionParameterData> Parameters { get; } =
            data.Parameters == null
                ? ImmutableDictionary<string, IServiceFunctionParameterData>.Empty
                : data.Parameters.GetProperties().ToImmutableDictionary(
                    keySelector: p => p.Id,
                    elementSelector: p => (IServiceFunctionParameterData)new ServiceFunctionParameterData(p.Id, p.Name, p.TypeReference));

        public ITypeReference Result { get; } = data.Result;
    }

    private record ServiceFunctionParameterData(string Id, string Name, ITypeReference TypeReference) :
        IServiceFunctionParameterData;
}
