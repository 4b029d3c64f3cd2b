/*
 * Rewrites the Google Sheets option values in a function's legacy property data from underscored
 * names to underscore-free forms. It then passes the data, a list of old-to-new property ID pairs
 * and the lookup maps to RenameProperties and returns its result. The value rewrites change the
 * passed-in PropertyData objects in place before the renaming call.
 */
using System.Text.Json;
using Lanmeno.Beltaro.Domain;
using PropertyData = Lanmeno.Beltaro.Beltaro5.Data.PropertyData;

namespace Lanmeno.Beltaro.Convert.Api.Extensions;

internal static class GoogleSheetsFunctionDataConversion
{
    public static Data.FunctionData ConvertForGoogleSheets(
        this Beltaro5.Data.FunctionData functionData,
        Function domainFunction,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap,
        IReadOnlyDictionary<string, string> expressionReplacementMap)
    {
        // Each option property is looked up by ID. A missing property is skipped, so functions
        // without these options pass through unchanged.
        ReplaceJsonPropertyValue(functionData.Properties, "Value render option",
            ("FORMATTED_VALUE", "FORMATTEDVALUE"),
            ("UNFORMATTED_VALUE", "UNFORMATTEDVALUE"));

        ReplaceJsonPropertyValue(functionData.Properties, "Value input option",
            ("USER_ENTERED", "USERENTERED"));

        ReplaceJsonPropertyValue(functionData.Properties, "Date time render option",
            ("SERIAL_NUMBER", "SERIALNUMBER"),
            ("FORMATTED_STRING", "FORMATTEDSTRING"));

        return functionData.RenameProperties(new[]
            {
                ("Spreadsheet Id", "Spreadsheet ID"),
                ("Metadata Id", "Metadata ID"),
                ("Sheet Id", "Sheet ID"),
                ("Destination spreadsheet Id", "Destination spreadsheet ID")
            },
            domainFunction, customTypeMap, processMap, expressionReplacementMap);
    }

    private static void ReplaceJsonPropertyValue(IEnumerable<PropertyData> properties,
        string propertyId, params (string oldValue, string newValue)[] replacements)
    {
        PropertyData? property = properties.FirstOrDefault(p => p.Id == propertyId);
        if (property is null)
            return;
        foreach ((string oldValue, string newValue) in replacements)
        {
            // Only an exact match is replaced: "USER_ENTERED" becomes a JsonElement string
            // "USERENTERED", and any other value is left as is. The new value is built by parsing
            // a quoted JSON string.
            if (property.Value.Value.ToString() == oldValue)
                property.Value.Value = JsonDocument.Parse($"\"{newValue}\"").RootElement;
        }
    }
}
