/*
 * Registers the Google Sheets conversion entries. One method adds type mappings from old type
 * names to TypeInfo targets in the plugin assembly. The other adds component mappings from old
 * function and type component names to new provider names. Both write into a caller-owned
 * dictionary with Add, so each must run once per dictionary and only on keys not already present,
 * or Dictionary.Add throws ArgumentException. Several old keys may share one target, but each key
 * appears once.
 */
using System;
using System.Collections.Generic;


namespace Lanmeno.Beltaro.Convert.Api.Helpers;

/// <summary>
/// Holds only extension methods over plain dictionaries and keeps no state of its own, so the
/// mapping content lives entirely in the caller's dictionaries.
/// </summary>
internal static class GoogleSheetsConversionMaps
{
    /// <summary>
    /// Adds fourteen type keys in two groups: five custom types keyed by assembly-qualified name,
    /// and nine Sheets API nested enums keyed by their CLR name without an assembly.
    /// </summary>
    public static void AddGoogleSheetsTypeMappings(this Dictionary<string, TypeInfo> types)
    {
        //v5 custom types
        types.Add("Lanmeno.Beltaro.Components.GoogleSheets.Data.GoogleApiConnection, Lanmeno.Beltaro.Components.GoogleSheets", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.GoogleApiConnection"));
        // Keys in this group end with a comma and the old assembly name. The target drops the
        // SpreadsheetValues segment, e.g. SpreadsheetValues.DateTimeRenderOption becomes
        // Data.DateTimeRenderOption.
        types.Add("Lanmeno.Beltaro.Components.GoogleSheets.Data.SpreadsheetValues.DateTimeRenderOption, Lanmeno.Beltaro.Components.GoogleSheets", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.DateTimeRenderOption"));
        types.Add("Lanmeno.Beltaro.Components.GoogleSheets.Data.SpreadsheetValues.MajorDimension, Lanmeno.Beltaro.Components.GoogleSheets", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.MajorDimension"));
        types.Add("Lanmeno.Beltaro.Components.GoogleSheets.Data.SpreadsheetValues.ValueInputOption, Lanmeno.Beltaro.Components.GoogleSheets", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.ValueInputOption"));
        types.Add("Lanmeno.Beltaro.Components.GoogleSheets.Data.SpreadsheetValues.ValueRenderOption, Lanmeno.Beltaro.Components.GoogleSheets", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.ValueRenderOption"));

        //v5 wrapper types
        types.Add("Google.Apis.Sheets.v4.SpreadsheetsResource+ValuesResource+AppendRequest+ResponseDateTimeRenderOptionEnum", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.DateTimeRenderOption"));
        // Nested types are written with '+' as in CLR type names. The date-time render enums of
        // the Append, Update, Get and BatchGet requests all collapse onto the one
        // DateTimeRenderOption target.
        types.Add("Google.Apis.Sheets.v4.SpreadsheetsResource+ValuesResource+UpdateRequest+ResponseDateTimeRenderOptionEnum", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.DateTimeRenderOption"));
        types.Add("Google.Apis.Sheets.v4.SpreadsheetsResource+ValuesResource+GetRequest+DateTimeRenderOptionEnum", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.DateTimeRenderOption"));
        types.Add("Google.Apis.Sheets.v4.SpreadsheetsResource+ValuesResource+BatchGetRequest+DateTimeRenderOptionEnum", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.DateTimeRenderOption"));
        // The value render enums of the same four requests likewise map to the one
        // ValueRenderOption target.
        types.Add("Google.Apis.Sheets.v4.SpreadsheetsResource+ValuesResource+AppendRequest+ResponseValueRenderOptionEnum", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.ValueRenderOption"));
        types.Add("Google.Apis.Sheets.v4.SpreadsheetsResource+ValuesResource+UpdateRequest+ResponseValueRenderOptionEnum", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.ValueRenderOption"));
        types.Add("Google.Apis.Sheets.v4.SpreadsheetsResource+ValuesResource+GetRequest+ValueRenderOptionEnum", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.ValueRenderOption"));
        types.Add("Google.Apis.Sheets.v4.SpreadsheetsResource+ValuesResource+BatchGetRequest+ValueRenderOptionEnum", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.ValueRenderOption"));
        // Only the Append request carries an InsertDataOption enum, so this entry is one-to-one.
        types.Add("Google.Apis.Sheets.v4.SpreadsheetsResource+ValuesResource+AppendRequest+InsertDataOptionEnum", GetTypeInfo("Lanmeno.Beltaro.Plugins.GoogleSheets.Data.InsertDataOption"));
    }

    /// <summary>
    /// Adds twenty-two component keys with Components replaced by Plugins in the namespace. Old
    /// function names, which repeat their last segment as a class name, map to a Provider class,
    /// and old type components drop their Type suffix.
    /// </summary>
    public static void AddGoogleSheetsComponentsMappings(this Dictionary<string, string> components)
    {
        //developerMetadata
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.DeveloperMetadata.Get.Get", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.DeveloperMetadata.Get.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.DeveloperMetadata.Search.Search", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.DeveloperMetadata.Search.Provider");

        //sheets
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Sheets.CopyTo.CopyTo", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Sheets.CopyTo.Provider");

        //spreadsheets
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Spreadsheets.BatchUpdate.BatchUpdate", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Spreadsheets.BatchUpdate.Provider");
        // Get exists under DeveloperMetadata, Spreadsheets and Values, and the full namespace
        // keeps these keys distinct.
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Spreadsheets.Create.Create", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Spreadsheets.Create.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Spreadsheets.Get.Get", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Spreadsheets.Get.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Spreadsheets.GetByDataFilter.GetByDataFilter", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Spreadsheets.GetByDataFilter.Provider");

        //values
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Values.Append.Append", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.Append.Provider");
        // The ByDataFilter variants are separate keys with their own providers, not aliases of the
        // plain batch operations.
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Values.BatchClear.BatchClear", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.BatchClear.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Values.BatchClearByDataFilter.BatchClearByDataFilter", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.BatchClearByDataFilter.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Values.BatchGet.BatchGet", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.BatchGet.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Values.BatchGetByDataFilter.BatchGetByDataFilter", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.BatchGetByDataFilter.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Values.BatchUpdate.BatchUpdate", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.BatchUpdate.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Values.BatchUpdateByDataFilter.BatchUpdateByDataFilter", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.BatchUpdateByDataFilter.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Values.Clear.Clear", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.Clear.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Values.Get.Get", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.Get.Provider");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Functions.Values.Update.Update", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.Update.Provider");

        //types
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Types.DataFilterType", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Types.DataFilter");
        // Type components map to a class name without the Type suffix, e.g.
        // Types.DataFilterValueRangeType becomes Types.DataFilterValueRange.
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Types.DataFilterValueRangeType", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Types.DataFilterValueRange");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Types.SpreadsheetType", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Types.Spreadsheet");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Types.SpreadsheetUpdateRequestType", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Types.SpreadsheetUpdateRequest");
        components.Add("Lanmeno.Beltaro.Components.GoogleSheets.Plugin.Types.ValueRangeType", "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Types.ValueRange");
    }

    /// <summary>
    /// Every target built here uses the same plugin assembly name and the default WrapInList of
    /// false, so none of these mapped types is resolved as a List&lt;&gt;.
    /// </summary>
    private static TypeInfo GetTypeInfo(string typeName)
    {
        return new TypeInfo(typeName, "Lanmeno.Beltaro.Plugins.GoogleSheets");
    }
}
