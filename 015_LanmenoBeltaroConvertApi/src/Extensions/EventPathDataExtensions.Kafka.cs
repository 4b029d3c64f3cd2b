using Lanmeno.Beltaro.Convert.Api.Data;
using Lanmeno.Beltaro.Domain;
using BeltaroExportedDataTypeData = Lanmeno.Beltaro.Beltaro5.Data.EventData;

namespace Lanmeno.Beltaro.Convert.Api.Extensions;

public static partial class EventPathDataExtensions
{
    /// <summary>
    /// The Kafka service's event data holds only the plugin's own types, so no custom type or
    /// process is looked up. As for the other message services, the old Data properties become
    /// top-level parameters.
    /// </summary>
    private static (EventData, IReadOnlyDictionary<string, string>) PopulateKafkaParameters(
        BeltaroExportedDataTypeData eventData,
        Service domainService,
        EventData convertedEventData)
    {
        foreach (var eventParameter in eventData.DataType.Properties)
        {
            convertedEventData.Parameters.Add(new EventParameterData()
            {
                Name = eventParameter.Name,
                TypeReference = eventParameter.Type.Convert(domainService.TypeRegister,
                    new Dictionary<string, CustomType>(), new Dictionary<string, ProcessBase>())
            });
        }

        var eventMap = new Dictionary<string, string> {
            {"$.Parameters.Data", "$.Parameters"}
        };

        return (convertedEventData, eventMap);
    }
}
