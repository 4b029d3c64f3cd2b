/*
 * Converts Beltaro5 service data into the current `Data.ServiceData`, choosing a converter by the
 * service's component type full name. The RabbitMQ, REST and Timer converters each run
 * `ConvertGeneric` first and then patch its output: RabbitMQ rebuilds header entries, REST renames
 * a property and may drop another, and Timer renames a property. Every path returns the converted
 * data together with a map from each source event's Id to the lookup produced while converting
 * that event.
 */
using System.Collections.Frozen;
using System.Reflection;
using Lanmeno.Beltaro.Convert.Api.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using D = Lanmeno.Beltaro.Domain;
using JP = Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.Beltaro.Convert.Api.Extensions;

static class ServiceDataExtensions
{
    /// <summary>
    /// The switch needs an exact full-name match, so any other component type, including plugins
    /// not listed here, goes through `ConvertGeneric`.
    /// </summary>
    public static (Data.ServiceData, IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>>) Convert(this Beltaro5.Data.ServiceData serviceData, Service domainService, IReadOnlyDictionary<string, CustomType> customTypeMap, IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        var typeName = domainService.GetComponentType().FullName;

        return typeName switch
        {
            "Lanmeno.Beltaro.Plugins.RabbitMQ.RabbitMQService.Provider" => ConvertRabbitMQService(serviceData, domainService, customTypeMap, processMap),
            "Lanmeno.Beltaro.Plugins.Rest.OpenAPIWebService.Provider" => ConvertRESTHost(serviceData, domainService, customTypeMap, processMap),
            "Lanmeno.Beltaro.Plugins.Utilities.Timer.Provider" => ConvertTimer(serviceData, domainService, customTypeMap, processMap),
            _ => ConvertGeneric(serviceData, domainService, customTypeMap, processMap)
        };
    }

    static (Data.ServiceData, IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>>) ConvertGeneric(this Beltaro5.Data.ServiceData serviceData, Service domainService, IReadOnlyDictionary<string, CustomType> customTypeMap, IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        // The designer is used only to read the current service data Version, so the result
        // carries the target version rather than the source one.
        var designer = domainService.CreateDesigner(null);
        var result = new Data.ServiceData
        {
            Version = designer.GetServiceData().Version
        };
        var lookupsById = new Dictionary<string, IReadOnlyDictionary<string, string>>();

        // Properties are converted one by one in source order, and events keep their source order
        // below.
        result.Properties.AddRange(serviceData.Properties.Select(p => p.Convert(domainService, customTypeMap, processMap)));
        foreach (var pathEventData in serviceData.Events)
        {
            var (eventData, lookup) = pathEventData.Convert(domainService, customTypeMap, processMap);

            result.Events.Add(eventData);
            // `Dictionary.Add` throws if two source events share an Id, so event Ids must be
            // unique.
            lookupsById.Add(pathEventData.Id, lookup);
        }

        return (result, lookupsById);
    }

    static (Data.ServiceData, IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>>) ConvertRabbitMQService(this Beltaro5.Data.ServiceData serviceData, Service domainService, IReadOnlyDictionary<string, CustomType> customTypeMap, IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        // The rebuild below expects at least one event whose `Message` parameter exists; if that
        // message type has no `Headers` property, the generic result is returned unchanged.
        var (client, lookupsById) = ConvertGeneric(serviceData, domainService, customTypeMap, processMap);

        // Recreate the Headers data
        if (client.Events[0].Parameters["Message"].TypeReference.GetProperties().SingleOrDefault(p => p.Name == "Headers") is { } headersProp)
        {
            var designerContext = new ServiceDesignerContext(domainService);
            var headers = client.Properties.First(p => p.Id == "Headers");
            dynamic headersValue = headers.Value;
            // Headers are copied into a new collection of the property's underlying type, and the
            // existing value is not modified.
            dynamic newHeaders = Activator.CreateInstance(headers.TypeReference.GetUnderlyingType());

            foreach (var newHeader in headersValue)
            {
                // Each header's type is looked up on the message's `Headers` type under the header
                // name as normalised by the name utility, so header types follow the message
                // schema.
                ITypeReference newHeaderType = ((ITypeProperty)headersProp.TypeReference.GetProperty(designerContext.NameUtility.GetValidName(newHeader.Name))).TypeReference;

                // Special case: integers must be longs
                if (newHeaderType.GetUnderlyingType() == typeof(int))
                {
                    // An int header type is replaced by a compiled long type; every other type is
                    // kept.
                    newHeaderType = domainService.TypeRegister.CreateCompiled(typeof(long));
                }

                // The new header has the same runtime type as the old one and is built with its
                // (Name, PropertyName, type) constructor.
                newHeaders.Add(
                    Activator.CreateInstance(newHeader.GetType(), new object[] { newHeader.Name, newHeader.PropertyName, newHeaderType })
                );
            }
            ((Data.PropertyData)headers).Value = newHeaders;
        }

        return (client, lookupsById);
    }

    static (Data.ServiceData, IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>>) ConvertRESTHost(this Beltaro5.Data.ServiceData serviceData, Service domainService, IReadOnlyDictionary<string, CustomType> customTypeMap, IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        var (service, lookupsById) = ConvertGeneric(serviceData, domainService, customTypeMap, processMap);

        ((Data.PropertyData)service.Properties.First(p => p.Id == "Return server errors")).Id = "Show server errors";

        // Remove "None" API doc security schemes
        if (service.Properties.First(p => p.Id == "API documentation").Value?.ToString() == "None")
        {
            // The security scheme is dropped only when API documentation is "None"; if no scheme
            // property exists, nothing changes.
            if (service.Properties.FirstOrDefault(p => p.Id == "API doc security scheme") is { } securityScheme)
            {
                service.Properties.Remove(securityScheme);
            }
        }

        return (service, lookupsById);
    }

    static (Data.ServiceData, IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>>) ConvertTimer(this Beltaro5.Data.ServiceData serviceData, Service domainService, IReadOnlyDictionary<string, CustomType> customTypeMap, IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        var (service, lookupsById) = ConvertGeneric(serviceData, domainService, customTypeMap, processMap);

        // Rename "Starting time"
        if (service.Properties.FirstOrDefault(p => p.Id == "Starting time") is { } startAt)
        {
            ((Data.PropertyData)startAt).Id = "Run from";
        }

        return (service, lookupsById);
    }
}
