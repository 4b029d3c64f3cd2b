/*
 * Converts one exported event into the converted EventData model plus a small path map. Convert
 * fills Id, Name and Result, then picks a populate method by the full name of the service's
 * component type. Each populate method adds the event's parameters to that same EventData object
 * and returns it with a map. The map's keys are path strings such as $.Parameters.Data, and its
 * values give the matching path in the converted event. An unknown component type throws
 * NotImplementedException, and so does an unknown directory-watch event id.
 */
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Convert.Api.Data;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using BeltaroExportedDataTypeData = Lanmeno.Beltaro.Beltaro5.Data.EventData;

namespace Lanmeno.Beltaro.Convert.Api.Extensions;

public static partial class EventPathDataExtensions
{
    /// <summary>
    /// Creates a new instance of the Beltaro 2019 data model from Beltaro 5 data.
    /// </summary>
    /// <param name="eventData">The event data.</param>
    /// <param name="domainService">The service the event belongs to.</param>
    /// <param name="customTypeMap">The map of custom type id.</param>
    /// <param name="processMap">The map of process id.</param>
    /// <returns>The converted object.</returns>
    public static (EventData, IReadOnlyDictionary<string, string>) Convert(
        this BeltaroExportedDataTypeData eventData,
        Service domainService,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        // Result is converted before the dispatch below, so that conversion runs even when the
        // component type then proves unknown. The same customTypeMap and processMap are passed on
        // to the parameter conversions.
        var convertedEventData = new EventData()
        {
            Id = eventData.Id,
            Name = eventData.Name,
            Result = eventData.ResultType.Convert(domainService.TypeRegister, customTypeMap, processMap),
        };

        // The switch compares this full type name exactly, so a provider in any other namespace or
        // with any other class name falls to the default branch.
        var componentType = domainService.GetComponentType().FullName;

        switch (componentType)
        {
            case "Lanmeno.Beltaro.Plugins.File.DirectoryWatch.Provider":
                return PopulateDirectoryWatchParameters(eventData, domainService, convertedEventData);
            case "Lanmeno.Beltaro.Plugins.Kafka.KafkaService.Provider":
                return PopulateKafkaParameters(eventData, domainService, convertedEventData);
            case "Lanmeno.Beltaro.Plugins.RabbitMQ.RabbitMQService.Provider":
                return PopulateRabbitMQParameters(eventData, domainService, convertedEventData, customTypeMap, processMap);
            case "Lanmeno.Beltaro.Plugins.Rest.OpenAPIWebService.Provider":
                return PopulateRESTHostParameters(eventData, domainService, convertedEventData, customTypeMap, processMap);
            case "Lanmeno.Beltaro.Plugins.Rest.WebServiceWithDefinitionEditor.Provider":
                return PopulateSimpleRESTHostParameters(eventData, domainService, convertedEventData, customTypeMap, processMap);
            // Cron and Timer share one branch and both get the single Time parameter. This branch,
            // like the directory-watch one, never reads the event's DataType properties.
            case "Lanmeno.Beltaro.Plugins.Utilities.Cron.Provider":
            case "Lanmeno.Beltaro.Plugins.Utilities.Timer.Provider":
                return PopulateTimerParameters(domainService, convertedEventData);

            default: throw new NotImplementedException($"Unknown service type \"{componentType}\".");
        }
    }

    /// <summary>
    /// Chooses one fixed parameter by event id. For example, Id "CreatedEvent" yields a parameter
    /// named Created of the ChangedOutputValues type and the map entry $.Parameters.Data →
    /// $.Parameters.Created.
    /// </summary>
    private static (EventData, IReadOnlyDictionary<string, string>) PopulateDirectoryWatchParameters(
        BeltaroExportedDataTypeData eventData,
        Service domainService,
        EventData convertedEventData)
    {
        var eventMap = new Dictionary<string, string>();

        // Both plugin types are looked up by name in the component's own assembly before the id is
        // checked, even though only some branches use each.
        var changedOutputValuesType = domainService.GetComponentType().Assembly.GetType("Lanmeno.Beltaro.Plugins.File.DirectoryWatch.ChangedOutputValues");
        var oldChangedOutputValuesType = domainService.GetComponentType().Assembly.GetType("Lanmeno.Beltaro.Plugins.File.DirectoryWatch.OldChangedOutputValues");


        // Ids are compared case-sensitively with ==. Changed, Created and Deleted share one type,
        // Error uses string, and Renamed uses the old-values type.
        if (eventData.Id == "ChangedEvent")
        {
            convertedEventData.Parameters.Add(new EventParameterData()
            {
                Name = "Changed",
                TypeReference = domainService.TypeRegister.CreateCompiled(changedOutputValuesType)
            });

            eventMap.Add("$.Parameters.Data", "$.Parameters.Changed");
        }
        else if (eventData.Id == "CreatedEvent")
        {
            convertedEventData.Parameters.Add(new EventParameterData()
            {
                Name = "Created",
                TypeReference = domainService.TypeRegister.CreateCompiled(changedOutputValuesType)
            });

            eventMap.Add("$.Parameters.Data", "$.Parameters.Created");
        }
        else if (eventData.Id == "DeletedEvent")
        {
            convertedEventData.Parameters.Add(new EventParameterData()
            {
                Name = "Deleted",
                TypeReference = domainService.TypeRegister.CreateCompiled(changedOutputValuesType)
            });

            eventMap.Add("$.Parameters.Data", "$.Parameters.Deleted");
        }
        else if (eventData.Id == "ErrorEvent")
        {
            convertedEventData.Parameters.Add(new EventParameterData()
            {
                Name = "Error",
                TypeReference = domainService.TypeRegister.CreateCompiled(typeof(string))
            });

            eventMap.Add("$.Parameters.Data", "$.Parameters.Error");
        }
        else if (eventData.Id == "RenamedEvent")
        {
            convertedEventData.Parameters.Add(new EventParameterData()
            {
                Name = "Renamed",
                TypeReference = domainService.TypeRegister.CreateCompiled(oldChangedOutputValuesType)
            });

            eventMap.Add("$.Parameters.Data", "$.Parameters.Renamed");
        }
        else
        {
            // Any other id, including null, ends here without a result.
            throw new NotImplementedException($"Unknown event \"{eventData.Id}\".");
        }

        // Every branch that reaches this return has added exactly one parameter and one map entry.
        return (convertedEventData, eventMap);
    }

    /// <summary>
    /// Copies each property of the event's DataType into a parameter of the same name, with its
    /// type converted through the same maps. An empty property list yields no parameters, but the
    /// map is still returned.
    /// </summary>
    private static (EventData, IReadOnlyDictionary<string, string>) PopulateRabbitMQParameters(
        BeltaroExportedDataTypeData eventData,
        Service domainService,
        EventData convertedEventData,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        foreach (var eventParameter in eventData.DataType.Properties)
        {
            convertedEventData.Parameters.Add(new EventParameterData()
            {
                Name = eventParameter.Name,
                TypeReference = eventParameter.Type.Convert(domainService.TypeRegister, customTypeMap, processMap)
            });
        }

        // The single entry points $.Parameters.Data straight at the $.Parameters root rather than
        // at one named parameter.
        var eventMap = new Dictionary<string, string> {
            {"$.Parameters.Data", "$.Parameters"}
        };

        return (convertedEventData, eventMap);
    }

    /// <summary>
    /// Builds parameters the same way as the RabbitMQ conversion, but its map also covers the
    /// result path.
    /// </summary>
    private static (EventData, IReadOnlyDictionary<string, string>) PopulateRESTHostParameters(
        BeltaroExportedDataTypeData eventData,
        Service domainService,
        EventData convertedEventData,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        // We donot need these in Beltaro 2019
        _ = eventData.DataType.CreateUnusedServiceParametersType();

        foreach (var eventParameter in eventData.DataType.Properties)
        {
            convertedEventData.Parameters.Add(new EventParameterData()
            {
                Name = eventParameter.Name,
                TypeReference = eventParameter.Type.Convert(domainService.TypeRegister, customTypeMap, processMap)
            });
        }

        // Two entries: $.Parameters.Data collapses to $.Parameters, and $.Result.Data collapses to
        // $.Result.
        var eventMap = new Dictionary<string, string> {
            {"$.Parameters.Data", "$.Parameters"},
            {"$.Result.Data", "$.Result"}
        };

        return (convertedEventData, eventMap);
    }

    /// <summary>
    /// Builds the same parameters and the same two-entry map as PopulateRESTHostParameters, but
    /// without its CreateUnusedServiceParametersType call.
    /// </summary>
    private static (EventData, IReadOnlyDictionary<string, string>) PopulateSimpleRESTHostParameters(
        BeltaroExportedDataTypeData eventData,
        Service domainService,
        EventData convertedEventData,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        foreach (var eventParameter in eventData.DataType.Properties)
        {
            convertedEventData.Parameters.Add(new EventParameterData()
            {
                Name = eventParameter.Name,
                TypeReference = eventParameter.Type.Convert(domainService.TypeRegister, customTypeMap, processMap)
            });
        }

        var eventMap = new Dictionary<string, string> {
            {"$.Parameters.Data", "$.Parameters"},
            {"$.Result.Data", "$.Result"}
        };

        return (convertedEventData, eventMap);
    }

    /// <summary>
    /// Takes no exported event data at all: timers get one parameter, Time of type DateTime, and
    /// $.Parameters.Data maps to $.Parameters.Time.
    /// </summary>
    private static (EventData, IReadOnlyDictionary<string, string>) PopulateTimerParameters(
        Service domainService,
        EventData convertedEventData)
    {
        convertedEventData.Parameters.Add(new EventParameterData()
        {
            Name = "Time",
            TypeReference = domainService.TypeRegister.CreateCompiled(typeof(DateTime))
        });

        var eventMap = new Dictionary<string, string> {
            {"$.Parameters.Data", "$.Parameters.Time"}
        };

        return (convertedEventData, eventMap);
    }
}
