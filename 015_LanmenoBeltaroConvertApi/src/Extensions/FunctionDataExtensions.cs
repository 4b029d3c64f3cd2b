/*
 * Converts a function record from the older Beltaro5 data model into the new FunctionData. The
 * public Convert extension reads the full name of the domain function's component type and hands
 * the work to a per-provider converter or to a branch chosen by name prefix. Most paths start with
 * ConvertGeneric, which translates the output type, every property and every execution path, and
 * then patch that result in place. The patches rename property IDs, remove properties, rebuild
 * typed values by reflection, or append properties read from a freshly created designer's
 * GetFunctionData. Some converters instead rewrite the old JsonElement values before
 * ConvertGeneric runs, so the new value flows through the generic translation. ConvertSetValue is
 * the one path that assembles its result directly, and the custom type, process and expression
 * maps are passed through to the per-item Convert calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using Lanmeno.Beltaro.Convert.Api.Context;
using Lanmeno.Beltaro.Convert.Api.Data;
using Lanmeno.Beltaro.Convert.Api.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Convert.Api.Extensions
{
    /// <summary>
    /// Extension methods for the <see cref="FunctionData"/> class.
    /// </summary>
    public static class FunctionDataExtensions
    {
        /// <summary>
        /// Coverts an old function designer instance into all parts of a new <see cref="IFunctionDesigner"/>.
        /// </summary>
        /// <param name="functionData">The old function designer instance.</param>
        /// <param name="domainFunction">The new function designer.</param>
        /// <param name="customTypeMap">A map from old custom type ID to new custom type.</param>
        /// <param name="processMap">A map from old process ID to new process.</param>
        /// <param name="expressionReplacementMap">A map from expression to replacement expression.</param>
        /// <returns>A new function designer with all the specified data.</returns>
        public static FunctionData Convert(
            this Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // Dispatch is by exact full type name, and each branch returns, so only the first
            // match runs. GetComponentType() is dereferenced directly, so a null component type
            // throws before any branch is tried. A null FullName matches none of the exact
            // comparisons, and the null-conditional prefix checks below then fall through to the
            // generic conversion at the end.
            string componentTypeFullName = domainFunction.GetComponentType().FullName;
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Database.DbBulkCopy.Provider")
                return ConvertDBBulkCopy(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Database.ExecuteSQL.Provider")
                return ConvertExecuteSql(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Database.ExecuteStoredProcedure.Provider")
                return ConvertExecuteStoredProcedure(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Database.MongoDB.MongoDBRead.Provider")
                return ConvertMongoDBRead(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Excel.ExcelRead.Provider")
                return ConvertExcelRead(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.File.TextFileRead.Provider")
                return ConvertTextFileRead(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Pdf.AddWatermark.Provider")
                return ConvertPdfAddWatermark(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Pdf.ChangeProtection.Provider")
                return ConvertPdfChangeProtection(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Pdf.Concatenate.Provider")
                return ConvertPdfConcatenate(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Pdf.FillForm.Provider")
                return ConvertPdfFillForm(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Pdf.Read.Provider")
                return ConvertPdfRead(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Pdf.Sign.Provider")
                return ConvertPdfSign(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Pdf.Split.Provider")
                return ConvertPdfSplit(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.RabbitMQ.RabbitMQReader.Provider")
                return ConvertRabbitMQReader(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.RabbitMQ.RabbitMQWriter.Provider")
                return ConvertRabbitMQWriter(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Standard.IfElse.Provider")
                return ConvertIfElse(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Text.RegularExpression.Provider")
                return ConvertRegularExpression(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Xml.XmlReader.Provider")
                return ConvertXmlReader(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Standard.SetValue.Provider")
                return ConvertSetValue(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            // Every function whose provider type name starts with this prefix goes through
            // ConvertGeneric, and then each pair renames one ID, in list order. A pair whose old
            // ID is absent is skipped. Matching is on the whole ID, so the 'Id' entry only catches
            // a property named exactly 'Id' and never touches 'Drive Id' or 'File Id'. Those
            // longer names have their own pairs.
            if (componentTypeFullName?.StartsWith("Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions") == true)
                return functionData.RenameProperties([
                    ("Drive Id", "Drive ID"),
                    ("File Id", "File ID"),
                    ("Comment Id", "Comment ID"),
                    ("Permission Id", "Permission ID"),
                    ("Reply Id", "Reply ID"),
                    ("Revision Id", "Revision ID"),
                    ("Ocr language", "OCR language"),
                    ("Id", "ID"),
                    ("Upload Uri", "Upload URI"),
                    ("Folder color Rgb", "Folder color"),
                    ("Mime type", "MIME type"),
                    ("Original filename", "Original file name"),
                    ("Update Ocr language", "Update OCR language"),
                    ("Update folder color Rgb", "Update folder color"),
                    ("Update original filename", "Update original file name"),
                ], domainFunction, customTypeMap, processMap, expressionReplacementMap);
            // All functions under this prefix are converted by ConvertForGoogleSheets. A few
            // providers then have their result type narrowed when an include option is stored as
            // false, so the result type stops exposing members that will not be filled. Several
            // branches can be checked in turn, but since each compares the full name exactly, at
            // most one of them changes the result.
            if (componentTypeFullName?.StartsWith("Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions") == true)
            {
                var funcDataResults = functionData.ConvertForGoogleSheets(domainFunction, customTypeMap, processMap, expressionReplacementMap);
                if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.Append.Provider")
                {
                    // The stored value is compared through ToString() with $"{false}", which
                    // formats as "False". A missing property gives null and leaves the result type
                    // unchanged, and so does a null Result.
                    var includeValuesInResponseProperty = funcDataResults.Properties.FirstOrDefault(p => p.Id == "Include values in response")?.Value;
                    var resultType = funcDataResults.Result?.GetUnderlyingType();
                    if (includeValuesInResponseProperty?.ToString() == $"{false}" && resultType != null)
                    {
                        // The result type is rebuilt in two steps through the type register. First
                        // it makes a generated copy of the Updates property type without
                        // UpdatedData, then a copy of the result type whose Updates property uses
                        // that new type. First throws if the result type has no property named
                        // Updates.
                        var updatedDataPropertyType = resultType.GetProperties().First(p => p.Name == "Updates").PropertyType;
                        var updatesType = domainFunction.TypeRegister.CreateGeneratedExcludingProperties(updatedDataPropertyType, new[] { "UpdatedData" });
                        var newResultType = domainFunction.TypeRegister.CreateGeneratedReplacingProperty(resultType, "Updates", updatesType);
                        funcDataResults.Result = newResultType;
                    }
                }
                if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.BatchUpdate.Provider")
                {
                    var includeValuesInResponseProperty = funcDataResults.Properties.FirstOrDefault(p => p.Id == "Include values in response")?.Value;
                    var resultType = funcDataResults.Result?.GetUnderlyingType();
                    if (includeValuesInResponseProperty?.ToString() == $"{false}" && resultType != null)
                    {
                        // Responses is a generic collection, so its first generic argument is the
                        // element type. That element type is regenerated without UpdatedData and
                        // wrapped back into a list with CreateList, and that list then replaces
                        // Responses on a generated copy of the result type. First throws if
                        // Responses is missing or not generic.
                        var responsesGenericType = resultType.GetProperties().First(p => p.Name == "Responses").PropertyType.GenericTypeArguments.First();
                        var responsesType = domainFunction.TypeRegister.CreateGeneratedExcludingProperties(responsesGenericType, new[] { "UpdatedData" });
                        var newResultType = domainFunction.TypeRegister.CreateGeneratedReplacingProperty(resultType, "Responses",
                            domainFunction.TypeRegister.CreateList(responsesType));
                        funcDataResults.Result = newResultType;
                    }
                }
                // Same reshaping as the values BatchUpdate branch: the Responses element type
                // loses UpdatedData and is wrapped in a new list.
                if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Values.BatchUpdateByDataFilter.Provider")
                {
                    var includeValuesInResponseProperty = funcDataResults.Properties.FirstOrDefault(p => p.Id == "Include values in response")?.Value;
                    var resultType = funcDataResults.Result?.GetUnderlyingType();
                    if (includeValuesInResponseProperty?.ToString() == $"{false}" && resultType != null)
                    {
                        var responsesGenericType = resultType.GetProperties().First(p => p.Name == "Responses").PropertyType.GenericTypeArguments.First();
                        var responsesType = domainFunction.TypeRegister.CreateGeneratedExcludingProperties(responsesGenericType, new[] { "UpdatedData" });
                        var newResultType = domainFunction.TypeRegister.CreateGeneratedReplacingProperty(resultType, "Responses",
                            domainFunction.TypeRegister.CreateList(responsesType));
                        funcDataResults.Result = newResultType;
                    }
                }

                // Two options interact here. When the spreadsheet is excluded, the whole
                // UpdatedSpreadsheet property is dropped, and the grid data flag is then ignored.
                // Only when the spreadsheet is kept does an excluded grid data flag strip Data
                // from each sheet, two levels down. Example: include spreadsheet True with include
                // grid data False takes the else branch and rebuilds Result, then
                // UpdatedSpreadsheet, then the Sheets list, then the sheet type without Data.
                if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Spreadsheets.BatchUpdate.Provider")
                {
                    var includeSpreadsheetProperty = funcDataResults.Properties.FirstOrDefault(p => p.Id == "Include spreadsheet")?.Value;
                    var includeGridDataProperty = funcDataResults.Properties.FirstOrDefault(p => p.Id == "Include grid data")?.Value;
                    var resultType = funcDataResults.Result?.GetUnderlyingType();
                    if (includeSpreadsheetProperty?.ToString() == $"{false}" && resultType != null)
                    {
                        var newResultType = domainFunction.TypeRegister.CreateGeneratedExcludingProperties(resultType, new[] { "UpdatedSpreadsheet" });
                        funcDataResults.Result = newResultType;
                    }
                    else if (includeGridDataProperty?.ToString() == $"{false}" && resultType != null)
                    {
                        // GetProperty returns null when the name is absent, so the chained
                        // PropertyType access throws in that case instead of skipping the rewrite.
                        var updatedSpreadsheetType = resultType.GetProperty("UpdatedSpreadsheet").PropertyType;
                        // The inner types are rebuilt from the inside out: the sheet element type
                        // first, then the spreadsheet type with the new Sheets list, then the
                        // result type with the new spreadsheet type.
                        var sheetsGenericType = updatedSpreadsheetType.GetProperty("Sheets").PropertyType.GenericTypeArguments.First();
                        var sheetsType = domainFunction.TypeRegister.CreateGeneratedExcludingProperties(sheetsGenericType, new[] { "Data" });
                        var newUpdatedSpreadsheetType = domainFunction.TypeRegister.CreateGeneratedReplacingProperty(updatedSpreadsheetType, "Sheets",
                            domainFunction.TypeRegister.CreateList(sheetsType));
                        var newResultType = domainFunction.TypeRegister.CreateGeneratedReplacingProperty(resultType,
                            "UpdatedSpreadsheet", newUpdatedSpreadsheetType);
                        funcDataResults.Result = newResultType;
                    }
                }

                // For a plain spreadsheet Get, Sheets sits directly on the result type, so only
                // one level is rebuilt. The sheet element type loses Data, and a list of it
                // replaces Sheets.
                if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Spreadsheets.Get.Provider")
                {
                    var includeGridDataProperty = funcDataResults.Properties.FirstOrDefault(p => p.Id == "Include grid data")?.Value;
                    var resultType = funcDataResults.Result?.GetUnderlyingType();
                    if (includeGridDataProperty?.ToString() == $"{false}" && resultType != null)
                    {
                        var sheetsGenericType = resultType.GetProperty("Sheets").PropertyType.GenericTypeArguments.First();
                        var sheetsType = domainFunction.TypeRegister.CreateGeneratedExcludingProperties(sheetsGenericType, new[] { "Data" });

                        var newResultType = domainFunction.TypeRegister.CreateGeneratedReplacingProperty(resultType, "Sheets",
                            domainFunction.TypeRegister.CreateList(sheetsType));
                        funcDataResults.Result = newResultType;
                    }
                }
                // Same single-level rebuild as the Get branch, for the data filter variant.
                if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.GoogleSheets.Plugin.Functions.Spreadsheets.GetByDataFilter.Provider")
                {
                    var includeGridDataProperty = funcDataResults.Properties.FirstOrDefault(p => p.Id == "Include grid data")?.Value;
                    var resultType = funcDataResults.Result?.GetUnderlyingType();
                    if (includeGridDataProperty?.ToString() == $"{false}" && resultType != null)
                    {
                        var sheetsGenericType = resultType.GetProperty("Sheets").PropertyType.GenericTypeArguments.First();
                        var sheetsType = domainFunction.TypeRegister.CreateGeneratedExcludingProperties(sheetsGenericType, new[] { "Data" });

                        var newResultType = domainFunction.TypeRegister.CreateGeneratedReplacingProperty(resultType, "Sheets",
                            domainFunction.TypeRegister.CreateList(sheetsType));
                        funcDataResults.Result = newResultType;
                    }
                }

                // Returned whether or not any of the narrowing branches above changed the result
                // type.
                return funcDataResults;
            }

            // The option values are rewritten on the old JSON properties before ConvertGeneric, so
            // the generic conversion reads the new enum names. The ID renames run afterwards on
            // the converted properties.
            if (componentTypeFullName?.StartsWith("Lanmeno.Beltaro.Plugins.QuickBooks") == true)
            {
                // Each ValueReplacement targets one property ID. A property missing from this
                // function is skipped, and a value that matches none of the listed old values is
                // kept as it is. Example: a stored 'Sort order' of 'ascend' becomes 'Ascending',
                // while 'Ascending' itself is left alone.
                ReplaceJsonPropertyValues(functionData.Properties, new ValueReplacement[]
                {
                    ValueReplacement.Create("Return options", ("ItemByItem", "LoopItems"), ("FirstItemElseEmptyItem", "FirstItemElseNull")),
                    ValueReplacement.Create("Sort order", ("ascend", "Ascending"), ("descend", "Descending")),
                    ValueReplacement.Create("Aging method", ("Report_Date", "ReportDate")),
                });
                
                // Renames are applied after conversion because they change converted IDs, not the
                // JSON input. Each pair is a no-op when that ID does not occur on this particular
                // function.
                FunctionData data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
                data.RenameConvertedProperties(
                    ("Account Id", "Account ID"),
                    ("Attachable Id", "Attachable ID"),
                    ("Bill payment Id", "Bill payment ID"),
                    ("Bill Id", "Bill ID"),
                    ("Budget Id", "Budget ID"),
                    ("Class Id", "Class ID"),
                    ("Credit memo Id", "Credit memo ID"),
                    ("Customer Id", "Customer ID"),
                    ("Department Id", "Department ID"),
                    ("Deposit Id", "Deposit ID"),
                    ("Employee Id", "Employee ID"),
                    ("Estimate Id", "Estimate ID"),
                    ("Invoice Id", "Invoice ID"),
                    ("Item Id", "Item ID"),
                    ("Journal code Id", "Journal code ID"),
                    ("Journal entry Id", "Journal entry ID"),
                    ("Payment method Id", "Payment method ID"),
                    ("Payment Id", "Payment ID"),
                    ("Sales transaction Id", "Sales transaction ID"),
                    ("Purchase order Id", "Purchase order ID"),
                    ("Purchase Id", "Purchase ID"),
                    ("Refund receipt Id", "Refund receipt ID"),
                    ("Sales receipt Id", "Sales receipt ID"),
                    ("Tax agency Id", "Tax agency ID"),
                    ("Tax code Id", "Tax code ID"),
                    ("Tax rate Id", "Tax rate ID"),
                    ("Agency Id", "Agency ID"),
                    ("Term Id", "Term ID"),
                    ("Employee or vendor Id", "Employee or vendor ID"),
                    ("Time activity Id", "Time activity ID"),
                    ("Transfer Id", "Transfer ID"),
                    ("Vendor credit Id", "Vendor credit ID"),
                    ("Vendor Id", "Vendor ID"));

                return data;
            }

            // Only visible properties are kept for this provider. The filtered array is assigned
            // back to the old function's Properties, so the caller's input object is changed as
            // well.
            if (componentTypeFullName == "Lanmeno.Beltaro.Plugins.Cryptography.Encryption.Encrypt.Provider")
            {
                functionData.Properties = functionData.Properties.Where(p => p.IsVisible).ToArray();
                return ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
            }

            // Any provider not matched above uses the generic conversion unchanged.
            return ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);
        }

        // NOTE: When parsing the JSON file, the names of the properties are read as is, unlike when reading as Beltaro types it matches
        // case insensitively which means can't have two properties with the same name when parsed as JSON which is required as they
        // can have different case now. So need avoid using renameProperties() for properties where there will be a conflict.
        private static FunctionData ConvertGeneric(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // A designer is created with a null context only to read the version from its function
            // data. That version is stamped on the converted data in place of any version held by
            // the old record.
            var domainFunctionDesigner = domainFunction.CreateDesigner(null);
            // Result is the old Output translated through the type register and the custom type
            // and process maps.
            var data = new FunctionData
            {
                Result = functionData.Output.Convert(domainFunction.TypeRegister, customTypeMap, processMap),
                Version = domainFunctionDesigner.GetFunctionData().Version,
            };

            // Each old property is converted on its own with all three maps and keeps its old ID.
            // The per-provider converters rename or remove properties afterwards by looking them
            // up by ID.
            data.Properties.AddRange(functionData.Properties.Select((p) => p.Convert(domainFunction, customTypeMap, processMap, expressionReplacementMap)));
            // Each execution path is converted together with its zero-based position in the old
            // list. The paths are appended in their original order.
            data.ExecutionPaths.AddRange(functionData.ExecutionPaths.Select((ex, index) =>
                ex.Convert(index, domainFunction, customTypeMap, processMap)));

            return data;
        }

        private static FunctionData ConvertDBBulkCopy(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // After generic conversion, the separate 'Table name' and 'Columns' properties are
            // pulled out and recombined into a single Table value. Each First throws if its
            // property is absent.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            var connectionTypeProperty = data.Properties.First(p => p.Id == "Connection type");
            data.Properties.Remove(connectionTypeProperty);
            data.RenameProperty("Connection type\u200B", "Connection type");
            var tableNameProperty = data.Properties.First(p => p.Id == "Table name");
            data.Properties.Remove(tableNameProperty);
            var columnsProperty = data.Properties.First(p => p.Id == "Columns");
            data.Properties.Remove(columnsProperty);

            // The Table type is looked up in the provider's own assembly and created by reflection
            // with a (table name, columns) constructor, passing the already converted values as
            // they are. A missing type or a constructor that does not fit throws here.
            var tableValue = Activator.CreateInstance(domainFunction.GetComponentType().Assembly.GetType("Lanmeno.Beltaro.Plugins.Database.DbBulkCopy.Table"),
                new object[] { tableNameProperty.Value, columnsProperty.Value });
            // This designer gets a real context, and the Table value is set on it before
            // GetFunctionData is read, so the Table property it reports reflects that value. Only
            // that Table property is copied, not the whole designer output.
            var domainFunctionDesigner = domainFunction.CreateDesigner(new FunctionDesignerContext(domainFunction));
            domainFunctionDesigner.Properties["Table"].Value = tableValue;
            var newFunctionData = domainFunctionDesigner.GetFunctionData();
            data.Properties.Add(newFunctionData.Properties["Table"]);

            // The execution paths from ConvertGeneric are discarded and replaced by the ones the
            // designer reports after Table was set.
            data.ExecutionPaths.Clear();
            data.ExecutionPaths.AddRange(newFunctionData.ExecutionPaths.Values);
            return data;
        }

        private static FunctionData ConvertExecuteSql(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // The return option is edited on the old JSON before conversion, turning
            // 'FirstRowElseEmptyRow' into 'FirstRowElseNull'. The new value is serialized to a
            // JSON string, parsed, and its root cloned. The clone is needed because the
            // JsonDocument is disposed at the end of this scope, and an element that was not
            // cloned could no longer be read.
            var returnOptionProperty = functionData.Properties.First(p => p.Id == "Return options");
            if (returnOptionProperty.Value.Value is JsonElement jsonElement)
            {
                if (jsonElement.ToString() == "FirstRowElseEmptyRow")
                {
                    using var strReturn = System.Text.Json.JsonDocument.Parse(System.Text.Json.JsonSerializer.Serialize("FirstRowElseNull"));
                    returnOptionProperty.Value.Value = strReturn.RootElement.Clone();
                }
            }
            // The column types are read from the raw JSON before ConvertGeneric so they can be put
            // back on the converted result type fields. The cast throws if Value is not a
            // JsonElement, and Add throws on a repeated column name.
            JsonElement resultTypePropertyValue = (JsonElement)functionData.Properties.First(p => p.Id == "Result type").Value.Value;

            // The api was taking an uneccesary amount of memory and time to convert it to a newtonsoft JToken instance
            Dictionary<string, Type> fields = new Dictionary<string, Type>();
            // Each entry of the Fields array must have ColumnName and Type string members;
            // GetProperty throws if either is missing.
            foreach (var field in resultTypePropertyValue.GetProperty("Fields").EnumerateArray())
            {
                // Example: a field with ColumnName 'Total' and a type name string produces the
                // entry 'Total' mapped to the Type that TypeHelpers.GetType returns for that
                // string.
                fields.Add(field.GetProperty("ColumnName").GetString(), Helpers.TypeHelpers.GetType(field.GetProperty("Type").GetString()));
            }

            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            var customTypeProperty = data.Properties.First(p => p.Id == "Result type");
            // The converted field objects are accessed dynamically. Each one's TypeReference is
            // replaced by a compiled type reference for the Type recorded above, matched by
            // ColumnName. A column name not in the dictionary throws KeyNotFoundException.
            foreach (dynamic field in (IList)((dynamic)customTypeProperty.Value).Fields)
            {
                field.TypeReference = domainFunction.TypeRegister.CreateCompiled(fields[field.ColumnName]);
            }
            
            int expression = 0;
            // Expression properties are renumbered down by one, so 'Expression1' becomes
            // 'Expression0' and 'Expression2' becomes 'Expression1'. ToList takes the matches
            // first, because RenameProperty changes IDs while the loop runs. int.Parse throws when
            // the text after 'Expression' is not a number.
            foreach (var item in data.Properties.Where(p => p.Id.StartsWith("Expression")).ToList())
            {
                int index = int.Parse(item.Id.Substring("Expression".Length));
                data.RenameProperty(item.Id, $"{"Expression"}{index-1}");
                expression++;
            }
            return data;
        }

        private static FunctionData ConvertExecuteStoredProcedure(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // Same pre-conversion rewrite as ExecuteSql, here on 'Output option':
            // 'FirstRowElseEmptyRow' becomes 'FirstRowElseNull', through a cloned root element.
            var outputOptionProperty = functionData.Properties.First(p => p.Id == "Output option");
            if (outputOptionProperty.Value.Value is JsonElement jsonElement)
            {
                if (jsonElement.ToString() == "FirstRowElseEmptyRow")
                {
                    using var strReturn = System.Text.Json.JsonDocument.Parse(System.Text.Json.JsonSerializer.Serialize("FirstRowElseNull"));
                    outputOptionProperty.Value.Value = strReturn.RootElement.Clone();
                }
            }
            // Generic conversion runs after the JSON edit, so the converted output option already
            // holds the new value.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            // A designer created with a null context is given the converted Parameters value. Its
            // computed OutParametersTypePropertyNamesLookup property is then appended to the
            // result. Indexing throws if the designer does not report that key.
            var domainFunctionDesigner = domainFunction.CreateDesigner(null);
            domainFunctionDesigner.Properties["Parameters"].Value = data.Properties.First(p => p.Id == "Parameters").Value;
            var newFunctionData = domainFunctionDesigner.GetFunctionData();
            data.Properties.Add(newFunctionData.Properties["OutParametersTypePropertyNamesLookup"]);

            return data;
        }

        private static FunctionData ConvertMongoDBRead(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // The return option gets the same 'FirstRowElseEmptyRow' to 'FirstRowElseNull' rewrite
            // before conversion.
            var returnOptionProperty = functionData.Properties.First(p => p.Id == "Return options");
            if (returnOptionProperty.Value.Value is JsonElement jsonElement)
            {
                if (jsonElement.ToString() == "FirstRowElseEmptyRow")
                {
                    using var strReturn = System.Text.Json.JsonDocument.Parse(System.Text.Json.JsonSerializer.Serialize("FirstRowElseNull"));
                    returnOptionProperty.Value.Value = strReturn.RootElement.Clone();
                }
            }
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            // After conversion, 'OutputType' is renamed to 'Result type'. Every ID starting with
            // 'QueryExpression' has that text replaced, so 'QueryExpression3' becomes
            // 'QueryParameter3'. String.Replace changes every occurrence in the ID, not only the
            // prefix.
            data.RenameProperty("OutputType", "Result type");
            foreach (PropertyData item in data.Properties.Where(p => p.Id.StartsWith("QueryExpression")).ToList())
                item.Id = item.Id.Replace("QueryExpression", "QueryParameter");

            return data;
        }

        private static FunctionData ConvertExcelRead(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // The converted Range value is handed to a designer with a context. That designer
            // computes the named-range validity flag and error message, and both are appended as
            // extra properties. Indexing throws if either key is missing.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            var domainFunctionDesigner = domainFunction.CreateDesigner(new FunctionDesignerContext(domainFunction));
            domainFunctionDesigner.Properties["Range"].Value = data.Properties.First(p => p.Id == "Range").Value;
            var newFunctionData = domainFunctionDesigner.GetFunctionData();
            data.Properties.Add(newFunctionData.Properties["Named ranges is valid"]);
            data.Properties.Add(newFunctionData.Properties["Named ranges error message"]);

            return data;
        }

        private static FunctionData ConvertTextFileRead(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // Inside the raw Fields JSON, every occurrence of 'OtherDelimited' is replaced by
            // 'CustomDelimited' as plain text, and the result is parsed again. The root is cloned
            // for the same reason as in ExecuteSql.
            var fieldsProperty = functionData.Properties.First(p => p.Id == "Fields");
            if (fieldsProperty.Value.Value is JsonElement jsonElement)
            {
                if (jsonElement.ToString().Contains("OtherDelimited"))
                {
                    using var strReturn = System.Text.Json.JsonDocument.Parse(jsonElement.ToString().Replace("OtherDelimited", "CustomDelimited"));
                    fieldsProperty.Value.Value = strReturn.RootElement.Clone();
                }
            }

            // Conversion runs on the edited JSON, so the converted Fields already carries the new
            // delimiter name.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            // The input Fields is read again from the old properties, now holding the edited JSON,
            // while the converted Fields is looked up on the new data. Either may be absent.
            Lanmeno.Beltaro.Beltaro5.Data.PropertyData fieldsInputData = functionData.Properties.FirstOrDefault(p => p.Id == "Fields");
            Interfaces.Plugin.ComponentProperties.IPropertyData? fieldsOutputData = data.Properties.FirstOrDefault(p => p.Id == "Fields");
            // When the return option is 'Complete', the converted Fields property is dropped
            // entirely. Otherwise each field in the input JSON is matched by Name to a converted
            // field. That converted field is then swapped, at the same position, for a new Field
            // that keeps its name, skip, format and length but carries a compiled type reference
            // chosen from the input type name.
            if (data.Properties.First(p => p.Id == "Return options").Value.ToString() == "Complete" && fieldsOutputData != null)
            {
                data.Properties.Remove(fieldsOutputData);
            }
            else if (fieldsInputData != null && fieldsOutputData != null)
            {
                // The JSON is deserialized into the small private classes at the end of this
                // class, which keep only each field's Name and Type.Name. A null result gives an
                // empty loop.
                var input = System.Text.Json.JsonSerializer.Deserialize<TextFileReadFields>(((JsonElement)fieldsInputData.Value.Value));
                foreach (var inputField in input?.FieldList ?? Enumerable.Empty<FieldInfo>())
                {
                    bool found = false;
                    int fieldListIndex = -1;
                    // Placeholder so the dynamic variable is assigned before the search. It is
                    // only read when a match was found.
                    dynamic matchedField = new { };
                    // Linear search over the converted FieldList, where fieldListIndex ends at the
                    // matched position. Example: looking for 'Amount' in [Id, Amount, Date] stops
                    // at index 1.
                    foreach (dynamic outputField in (IList)((dynamic)fieldsOutputData.Value).FieldList)
                    {
                        fieldListIndex++;
                        if (outputField.Name == inputField.Name)
                        {
                            matchedField = outputField;
                            found = true;
                            break;
                        }
                    }
                    // Every input field must exist in the converted list. Otherwise the whole
                    // conversion fails with this message.
                    if (!found)
                        throw new Exception($"Cannot locate field with name \"{inputField.Name}\".");

                    ((IList)((dynamic)fieldsOutputData.Value).FieldList).RemoveAt(fieldListIndex);
                    // The input type name picks a compiled type from this fixed set, where 'Int32'
                    // maps to long. Any other name throws NotSupportedException.
                    ITypeReference fieldTypeReference;
                    switch (inputField.Type.Name)
                    {
                        case "Boolean": fieldTypeReference = domainFunction.TypeRegister.CreateCompiled(typeof(bool)); break;
                        case "Byte": fieldTypeReference = domainFunction.TypeRegister.CreateCompiled(typeof(byte)); break;
                        case "DateTime": fieldTypeReference = domainFunction.TypeRegister.CreateCompiled(typeof(DateTime)); break;
                        case "Decimal": fieldTypeReference = domainFunction.TypeRegister.CreateCompiled(typeof(decimal)); break;
                        case "Double": fieldTypeReference = domainFunction.TypeRegister.CreateCompiled(typeof(double)); break;
                        case "Int32": fieldTypeReference = domainFunction.TypeRegister.CreateCompiled(typeof(long)); break;
                        case "String": fieldTypeReference = domainFunction.TypeRegister.CreateCompiled(typeof(string)); break;
                        default: throw new NotSupportedException($"Unknown type \"{inputField.Type.Name}\".");
                    }
                    // Field is created by reflection from the provider assembly, with a
                    // five-argument constructor taking name, skip, format, length and type
                    // reference. Inserting at the index it was removed from keeps the order of
                    // FieldList unchanged.
                    var fieldType = domainFunction.GetComponentType().Assembly.GetType("Lanmeno.Beltaro.Plugins.File.TextFileRead.Field");
                    var newField = Activator.CreateInstance(fieldType,
                        new object[] { matchedField.Name, matchedField.Skip, matchedField.Format, matchedField.Length, fieldTypeReference });
                    ((IList)((dynamic)fieldsOutputData.Value).FieldList).Insert(fieldListIndex, newField);
                }
            }

            // The execution path named 'ForEachLine' gets that same string as its ID and a Line
            // iteration hint. The cast to ExecutionPathData yields null for another type, and when
            // no such path exists nothing changes.
            var forEachData = data.ExecutionPaths.FirstOrDefault(ex => ex.Name == "ForEachLine") as ExecutionPathData;
            if (forEachData != null)
            {
                forEachData.Id = "ForEachLine";
                forEachData.IterationHint = Interfaces.Plugin.FunctionProvider.IterationHint.Line;
            }
            return data;
        }

        private static FunctionData ConvertPdfAddWatermark(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // The display-name IDs are replaced with the identifier-style IDs listed here.
            // RenameProperty skips any name this function does not have.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            data.RenameProperty("Input authentication type", "InputAuthenticationType");
            data.RenameProperty("Watermark authentication type", "WatermarkAuthenticationType");
            data.RenameProperty("Input PDF file path", "InputFilePath");
            data.RenameProperty("Output PDF file path", "OutputFilePath");
            data.RenameProperty("Watermark PDF file path", "WatermarkFilePath");
            data.RenameProperty("Input PDF password", "InputPassword");
            data.RenameProperty("Watermark PDF password", "WatermarkPassword");
            data.RenameProperty("Watermark certificate source", "WatermarkCertificateSource");
            data.RenameProperty("Watermark certificate file path", "WatermarkCertificateFilePath");
            data.RenameProperty("Watermark certificate file password", "WatermarkCertificateFilePassword");

            return data;
        }

        private static FunctionData ConvertPdfChangeProtection(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            // Some renames change the wording as well as the form. 'Output PDF protection' becomes
            // 'OutputAuthenticationType', 'Document open password' becomes 'OutputPassword', and
            // the certificate settings gain an 'Output' prefix.
            data.RenameProperty("Input authentication type", "InputAuthenticationType");
            data.RenameProperty("Output PDF protection", "OutputAuthenticationType");
            data.RenameProperty("Input PDF file path", "InputFilePath");
            data.RenameProperty("Output PDF file path", "OutputFilePath");
            data.RenameProperty("Input PDF password", "InputPassword");
            data.RenameProperty("Document open password", "OutputPassword");
            data.RenameProperty("Add document restrictions", "AddDocumentRestrictions");
            data.RenameProperty("Don't encrypt metadata", "DontEncryptMetadata");
            data.RenameProperty("Certificate source", "OutputCertificateSource");
            data.RenameProperty("Certificate file path", "OutputCertificateFilePath");
            data.RenameProperty("Certificate file password", "OutputCertificateFilePassword");
            data.RenameProperty("Allow changes", "AllowChanges");
            data.RenameProperty("Allow copying", "AllowCopying");
            data.RenameProperty("Allow printing", "AllowPrinting");
            data.RenameProperty("Allow screen readers", "AllowScreenReaders");
            data.RenameProperty("Permissions password", "PermissionsPassword");

            return data;
        }

        private static FunctionData ConvertPdfConcatenate(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // Only two IDs change for concatenation: the list of inputs and the output path.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            data.RenameProperty("Input PDF files", "InputFilePaths");
            data.RenameProperty("Output PDF file path", "OutputFilePath");

            return data;
        }

        private static FunctionData ConvertPdfFillForm(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // Four display names are renamed to identifier form, and then a mapping property is
            // added.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            data.RenameProperty("Input authentication type", "InputAuthenticationType");
            data.RenameProperty("Input PDF file path", "InputFilePath");
            data.RenameProperty("Output PDF file path", "OutputFilePath");
            data.RenameProperty("Form data", "FormData");
            data.RenameProperty("Input PDF password", "InputPassword");

            // PropertyMapping is read from a designer with a context but without any value set on
            // it first, so it carries the designer's default mapping. Indexing throws if the key
            // is missing.
            var providerDesignData = domainFunction.CreateDesigner(new FunctionDesignerContext(domainFunction)).GetFunctionData();
            data.Properties.Add(providerDesignData.Properties["PropertyMapping"]);

            return data;
        }

        private static FunctionData ConvertPdfRead(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // Besides the identifier-style renames, the certificate settings gain an 'Input'
            // prefix, and 'Sample PDF' becomes 'SamplePDF'.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            data.RenameProperty("Authentication type", "InputAuthenticationType");
            data.RenameProperty("PDF file path", "InputFilePath");
            data.RenameProperty("Read form data", "ReadFormData");
            data.RenameProperty("Read signature", "ReadSignature");
            data.RenameProperty("Read text", "ReadText");
            data.RenameProperty("PDF password", "InputPassword");
            data.RenameProperty("Certificate source", "InputCertificateSource");
            data.RenameProperty("Certificate file path", "InputCertificateFilePath");
            data.RenameProperty("Certificate file password", "InputCertificateFilePassword");
            data.RenameProperty("Extraction strategy", "ExtractionStrategy");
            data.RenameProperty("Split text", "SplitText");
            data.RenameProperty("Form data type", "FormDataType");
            data.RenameProperty("Sample PDF", "SamplePDF");

            // Renamed before the lookup below, which searches by the new ID.
            data.RenameProperty("Return form data as", "FormDataSpecificationType");

            // When this property is absent, no mapping properties are added at all.
            var formDataSpecificationTypeProperty = data.Properties.FirstOrDefault(p => p.Id == "FormDataSpecificationType");
            if (formDataSpecificationTypeProperty != null)
            {
                // For 'CustomType', the designer is first given ReadFormData true and the
                // specification type, and then both ComputedPropertyMapping and
                // PropertyMappingOverrides are copied. Indexing throws if the designer does not
                // report either one.
                if (formDataSpecificationTypeProperty.Value?.ToString() == "CustomType")
                {
                    var designer = domainFunction.CreateDesigner(new FunctionDesignerContext(domainFunction));
                    designer.Properties["ReadFormData"].Value = true;
                    designer.Properties["FormDataSpecificationType"].Value = formDataSpecificationTypeProperty.Value;
                    var providerDesignData = designer.GetFunctionData();
                    data.Properties.Add(providerDesignData.Properties["ComputedPropertyMapping"]);
                    data.Properties.Add(providerDesignData.Properties["PropertyMappingOverrides"]);
                }
                // For 'Infer', the converted sample PDF is also passed in. ComputedPropertyMapping
                // is copied only when the designer produced it, while PropertyMappingOverrides
                // must always be present.
                if (formDataSpecificationTypeProperty.Value?.ToString() == "Infer")
                {
                    var designer = domainFunction.CreateDesigner(new FunctionDesignerContext(domainFunction));
                    designer.Properties["ReadFormData"].Value = true;
                    designer.Properties["FormDataSpecificationType"].Value = formDataSpecificationTypeProperty.Value;
                    // First throws if no SamplePDF property remains after the renames above.
                    designer.Properties["SamplePDF"].Value = data.Properties.First(p => p.Id == "SamplePDF").Value;
                    var providerDesignData = designer.GetFunctionData();
                    if (providerDesignData.Properties.ContainsKey("ComputedPropertyMapping"))
                    {
                        data.Properties.Add(providerDesignData.Properties["ComputedPropertyMapping"]);
                    }
                    data.Properties.Add(providerDesignData.Properties["PropertyMappingOverrides"]);
                }
            }

            return data;
        }

        private static FunctionData ConvertPdfSign(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // Identifier-style renames for the signing settings. The certificate names are mapped
            // to the exact IDs listed, including the repeated 'Certificate' word.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            data.RenameProperty("Background image", "BackgroundImage");
            data.RenameProperty("Field name", "FieldName");
            // Unit suffixes are dropped from the old names. For example, 'Height (mm)' becomes
            // 'Height' and 'Position X (mm)' becomes 'PositionX'.
            data.RenameProperty("Height (mm)", "Height");
            data.RenameProperty("Input authentication type", "InputAuthenticationType");
            data.RenameProperty("Input PDF file path", "InputFilePath");
            data.RenameProperty("Input PDF password", "InputPassword");
            data.RenameProperty("Output PDF file path", "OutputFilePath");
            data.RenameProperty("Lock document after signing", "LockAfterSigning");
            data.RenameProperty("Position X (mm)", "PositionX");
            data.RenameProperty("Position Y (mm)", "PositionY");
            data.RenameProperty("Signature placement", "SignaturePlacement");
            data.RenameProperty("Signed at", "SignedAt");
            data.RenameProperty("Signing certificate file password", "SigningCertificateCertificateFilePassword");
            data.RenameProperty("Signing certificate file path", "SigningCertificateCertificateFilePath");
            data.RenameProperty("Signing certificate source", "SigningCertificateCertificateSource");
            data.RenameProperty("Width (mm)", "Width");

            return data;
        }

        private static FunctionData ConvertPdfSplit(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // Five IDs are renamed to identifier form for splitting. Names absent on this function
            // are skipped.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            data.RenameProperty("Input authentication type", "InputAuthenticationType");
            data.RenameProperty("Input PDF file path", "InputFilePath");
            data.RenameProperty("Input PDF password", "InputPassword");
            data.RenameProperty("Loop results", "LoopResults");
            data.RenameProperty("Output PDF file path", "OutputFilePath");

            return data;
        }

        private static FunctionData ConvertRabbitMQReader(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // 'NextMessageElseEmpty' becomes 'NextMessageElseNull' in the old JSON before
            // conversion, through a cloned root element as in the other converters.
            var returnTypeProperty = functionData.Properties.First(p => p.Id == "Return option");
            if (returnTypeProperty.Value.Value is JsonElement jsonValue)
            {
                if (jsonValue.ToString() == "NextMessageElseEmpty")
                {
                    using var strReturn = System.Text.Json.JsonDocument.Parse(System.Text.Json.JsonSerializer.Serialize("NextMessageElseNull"));
                    returnTypeProperty.Value.Value = strReturn.RootElement.Clone();
                }
            };

            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            // The converted return option decides where the message type lives. For single-message
            // options it is the Message property of Result, for a list it is the element type of
            // an enumerable Result, and for looping it is the first execution path's result. An
            // unknown option throws.
            var selectedReturnType = data.Properties.First(p => p.Id == "Return option").Value.ToString();
            ITypeReference typeRef;
            switch (selectedReturnType)
            {
                case "NextMessage":
                case "NextMessageElseNull":
                    typeRef = data.Result?.GetProperty("Message")?.TypeReference;
                    break;
                case "ListOfMessages":
                    typeRef = data.Result?.GetEnumerableContentType();
                    break;
                case "LoopMessages":
                    typeRef = data.ExecutionPaths[0].Result;
                    break;
                default: throw new Exception($"Unknown return option \"{selectedReturnType}\" specified.");
            }

            // SingleOrDefault throws if more than one property is named Headers. With none, the
            // converted headers value is left as it is.
            var headersTypeProperty = typeRef.GetProperties().SingleOrDefault(p => p.Name == "Headers");
            if (headersTypeProperty is not null)
            {
                // For each header, its name is passed through NameUtility.GetValidName to find the
                // matching property on the Headers type. A new header object of the same runtime
                // type is then built with that property's type reference. The rebuilt collection
                // then replaces the converted value.
                var context = new FunctionDesignerContext(domainFunction);

                var headersProperty = data.Properties.First(p => p.Id == "Headers");
                dynamic headersValue = headersProperty.Value;
                // A new empty instance of the property's declared collection type is created, so
                // that type needs a parameterless constructor and an Add method reachable through
                // dynamic dispatch.
                dynamic headersResult = Activator.CreateInstance(headersProperty.TypeReference.GetUnderlyingType());
                foreach (var header in headersValue)
                {
                    ITypeReference convertedHeaderType = ((ITypeProperty)headersTypeProperty.TypeReference.GetProperty(context.NameUtility.GetValidName(header.Name))).TypeReference;
                    // An int header type is widened to a compiled long before the header is
                    // rebuilt. Every other type is kept.
                    if (convertedHeaderType.GetUnderlyingType() == typeof(int))
                    {
                        convertedHeaderType = domainFunction.TypeRegister.CreateCompiled(typeof(long));
                    }
                    // The header's constructor is called with (Name, PropertyName, type reference)
                    // in that order, copying the first two from the converted header.
                    headersResult.Add(Activator.CreateInstance(header.GetType(), new object[] 
                        { header.Name, header.PropertyName, convertedHeaderType }));
                }

                ((PropertyData)headersProperty).Value = headersResult;
            }
            return data;
        }

        private static FunctionData ConvertRabbitMQWriter(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            // Renaming happens only when Headers holds a non-empty list. For each header, the
            // value property whose ID is the valid name plus 'Value' is renamed to 'HeaderValue'
            // plus a counter that advances only on a match. Example: with headers A and B where
            // only 'BValue' exists, B's value becomes 'HeaderValue0'.
            if (data.Properties.First(p => p.Id == "Headers").Value is IList headersList && headersList.Count > 0)
            {
                var context = new FunctionDesignerContext(domainFunction);
                int headerCounter = 0;
                foreach (dynamic header in headersList)
                {
                    string convertedValuePropertyName = $"{context.NameUtility.GetValidName(header.Name)}Value";
                    var convertedValueProperty = data.Properties.FirstOrDefault(p => p.Id == convertedValuePropertyName);
                    if (convertedValueProperty != null)
                        ((PropertyData)convertedValueProperty).Id = $"HeaderValue{headerCounter++}";
                }
            }

            return data;
        }

        private static FunctionData ConvertIfElse(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            // The default Conditions property comes from a designer with a null context, is added
            // to the data, and is then filled in place. Its value is a generic list, and the
            // element type is taken from its first generic argument.
            var domainFunctionDesignerData = domainFunction.CreateDesigner(null).GetFunctionData();
            var conditionsProperty = domainFunctionDesignerData.Properties["Conditions"];
            data.Properties.Add(conditionsProperty);

            // Properties 'Name_0', 'Name_1' and so on are consumed in sequence up to the first
            // missing index. A gap stops the scan, so 'Name_2' is ignored when 'Name_1' is absent.
            int counter = 0;
            while (true)
            {
                var conditionExpressionProperty = data.Properties.FirstOrDefault(p => p.Id == $"Name_{counter}");
                if (conditionExpressionProperty == null)
                    break;
                var conditionsType = conditionsProperty.Value.GetType().GetGenericArguments()[0];
                dynamic condition = Activator.CreateInstance(conditionsType);
                // The condition's name is the property value cast to string. Its ExecutionPathId
                // is the ID of the first converted execution path with that Name, and First throws
                // if none matches.
                condition.Name = (string)conditionExpressionProperty.Value;
                condition.ExecutionPathId = data.ExecutionPaths.First(ex => ex.Name == condition.Name).Id;
                ((dynamic)conditionsProperty.Value).Add(condition);

                // The consumed Name_n property is removed, so only the Conditions list remains
                // once the loop ends.
                data.Properties.Remove(conditionExpressionProperty);
                counter++;
            }

            return data;
        }

        private static FunctionData ConvertRegularExpression(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            // Loop is irrelevant for the operation `replace` but the Ixnoto always sets it to `true`, so remove this
            // property for the "Replace" operation.
            var operationProperty = data.Properties.First(p => p.Id == "Action");
            // 'Replace' drops 'Loop results'. 'FirstMatch' drops both 'Loop results' and 'Replace
            // with'. Any other action drops only 'Replace with'. Each First throws if the property
            // it expects is absent.
            if (operationProperty.Value.ToString() == "Replace")
            {
                var loopResultsProperty = data.Properties.First(p => p.Id == "Loop results");
                data.Properties.Remove(loopResultsProperty);
            }
            else if (operationProperty.Value.ToString() == "FirstMatch")
            {
                var loopResultsProperty = data.Properties.First(p => p.Id == "Loop results");
                data.Properties.Remove(loopResultsProperty);
                var replacementProperty = data.Properties.First(p => p.Id == "Replace with");
                data.Properties.Remove(replacementProperty);
            }
            else
            {
                var replacementProperty = data.Properties.First(p => p.Id == "Replace with");
                data.Properties.Remove(replacementProperty);
            }

            return data;
        }

        private static FunctionData ConvertXmlReader(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // Schema and Property map are set on a designer with a null context. That designer
            // then computes the element name lookup and the property map's validity flag and error
            // message, and these three are appended. Indexing throws if any key is missing.
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            var domainFunctionDesigner = domainFunction.CreateDesigner(null);
            domainFunctionDesigner.Properties["Schema"].Value = data.Properties.First(p => p.Id == "Schema").Value;
            domainFunctionDesigner.Properties["Property map"].Value = data.Properties.First(p => p.Id == "Property map").Value;
            var newFunctionData = domainFunctionDesigner.GetFunctionData();
            data.Properties.Add(newFunctionData.Properties["Element name lookup"]);
            data.Properties.Add(newFunctionData.Properties["Property map valid"]);
            data.Properties.Add(newFunctionData.Properties["Property map error message"]);

            return data;
        }

        private static FunctionData ConvertSetValue(
            Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            // Built without ConvertGeneric, so the result holds only the converted Target and
            // Source, with no Result type and no execution paths. The version comes from this
            // designer's function data.
            var functionDesignerInstance = domainFunction.CreateDesigner(null);

            var data = new FunctionData
            {
                Version = functionDesignerInstance.GetFunctionData().Version
            };

            // Single requires exactly one 'Target' property, and zero or several throw. The same
            // rule applies to 'Source' below.
            var targetPropertyData = functionData.Properties.Single(p => p.Id == "Target");
            // The target is converted first because it may leave a dotted remainder, when the
            // expression map only matched a longer key. That remainder is then passed into the
            // source conversion.
            var target = ConvertTarget(targetPropertyData, out var expressionReplacementRemainder);
            data.Properties.Add(target);

            var sourcePropertyData = functionData.Properties.Single(p => p.Id == "Source");
            var source = sourcePropertyData.ConvertSetValueSource(domainFunction, customTypeMap, processMap,
                expressionReplacementMap, expressionReplacementRemainder);
            data.Properties.Add(source);

            return data;

            // Local function that uses domainFunction and the maps from the enclosing method. The
            // ID is kept, the type reference is converted, and ValueUsage is parsed from its
            // stored name into the enum, which throws on an unknown name.
            Interfaces.Plugin.ComponentProperties.IPropertyData ConvertTarget(Lanmeno.Beltaro.Beltaro5.Data.PropertyData targetProperty, out string[] remainder) =>
                new Lanmeno.Beltaro.Convert.Api.Data.PropertyData
                {
                    Id = targetProperty.Id,
                    TypeReference = targetProperty.TypeReference.Convert(domainFunction.TypeRegister, customTypeMap, processMap),
                    Value = ConvertTargetValue(targetProperty.Value, expressionReplacementMap, domainFunction.GetDataInScope(),
                        out remainder),
                    ValueUsage = (Interfaces.Plugin.ComponentProperties.ValueUseOption)Enum.Parse(typeof(Interfaces.Plugin.ComponentProperties.ValueUseOption), targetProperty.ValueUsage)
                };
        }

        /// <summary>
        /// Generic conversion followed by renames applied in order. Each rename sees the IDs left
        /// by the previous one, so a chain such as A to B followed by B to C ends at C.
        /// </summary>
        internal static FunctionData RenameProperties(
            this Lanmeno.Beltaro.Beltaro5.Data.FunctionData functionData,
            IEnumerable<(string oldName, string newName)> renames,
            Function domainFunction,
            IReadOnlyDictionary<string, CustomType> customTypeMap,
            IReadOnlyDictionary<string, ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            var data = ConvertGeneric(functionData, domainFunction, customTypeMap, processMap, expressionReplacementMap);

            foreach (var (oldName, newName) in renames)
                data.RenameProperty(oldName, newName);

            return data;
        }

        /// <summary>
        /// Same rename loop, run on data that is already converted, with the pairs passed as
        /// params.
        /// </summary>
        internal static void RenameConvertedProperties(
            this FunctionData functionData,
            params (string oldName, string newName)[] renames
            )
        {
            foreach (var (oldName, newName) in renames)
                functionData.RenameProperty(oldName, newName);
        }

        /// <summary>
        /// Only the first property with the old ID is renamed, and only when it is a Convert.Api
        /// PropertyData. Properties of another IPropertyData type are left unchanged, and a missing
        /// name does nothing.
        /// </summary>
        private static void RenameProperty(
            this FunctionData functionData,
            string oldName,
            string newName)
        {
            var property = functionData.Properties.FirstOrDefault(p => p.Id == oldName) as PropertyData;
            if (property != null)
                property.Id = newName;
        }

        /// <summary>
        /// Removes the first property with the given ID, and does nothing when there is none.
        /// </summary>
        private static void RemoveProperty(
            this FunctionData functionData,
            string name)
        {
            var property = functionData.Properties.FirstOrDefault(p => p.Id == name);
            if (property != null)
                functionData.Properties.Remove(property);
        }

        /// <summary>
        /// The properties are copied to an array once, and each replacement looks up its property
        /// by ID in that array. The pairs are tried in order against the current value, so a later
        /// pair can match the output of an earlier one: with pairs (a, b) and (b, c), a stored 'a'
        /// ends as 'c'.
        /// </summary>
        private static void ReplaceJsonPropertyValues(
            IEnumerable<Lanmeno.Beltaro.Beltaro5.Data.PropertyData> properties,
            params ValueReplacement[] replacements
            )
        {
            var propertyArray = properties.ToArray();
            foreach (var replacement in replacements)
            {
                var property = propertyArray.FirstOrDefault(p => p.Id == replacement.PropertyId);
                if (property is null) continue;
                foreach (var (oldValue, newValue) in replacement.Replacements)
                {
                    // The new value becomes a JSON string element, made by wrapping it in quotes
                    // and parsing it.
                    if (property.Value.Value.ToString() == oldValue)
                        property.Value.Value = JsonDocument.Parse("\"" + newValue + "\"").RootElement;
                }
            }
        }

        /// <summary>
        /// Resolves a target path string against the expression map. An exact key match returns its
        /// replacement with no remainder. Otherwise the first key that extends the source by a dot
        /// wins, and its trailing segments become the remainder. With no match at all, the source
        /// itself is turned into an expression.
        /// </summary>
        internal static object ConvertTargetValue(Lanmeno.Beltaro.Beltaro5.Data.PropertyDataValue value,
            IReadOnlyDictionary<string, string> expressionReplacementMap, Domain.ScopedData scopedData, out string[] expressionReplacementRemainder)
        {
            // The value must be a JsonElement holding a string, since GetString throws for other
            // value kinds.
            var source = ((JsonElement)value.Value).GetString();
            // The dictionary's enumeration order decides which prefix key wins when several extend
            // the source. An exact match also wins only if it is reached before a prefix match.
            foreach (var item in expressionReplacementMap)
            {
                if (item.Key == source)
                {
                    expressionReplacementRemainder = null;
                    return Domain.CSharpExpression.Create(item.Value, scopedData);
                }
                else if (item.Key.StartsWith(source + "."))
                {
                    // Example: source 'a.b' with key 'a.b.c.d' starts at index 4, and the
                    // remainder splits into ['c', 'd'].
                    var key = item.Key;
                    var start = source.Length + 1;
                    expressionReplacementRemainder = key.Substring(start, key.Length - start).Split('.');
                    return Domain.CSharpExpression.Create(item.Value, scopedData);
                }
            }

            expressionReplacementRemainder = null;
            return Domain.CSharpExpression.Create(source, scopedData);
        }

        /// <summary>
        /// Pairs one property ID with the (old value, new value) pairs to apply to it. It is built
        /// only through Create, so callers can pass the pairs as params.
        /// </summary>
        private sealed class ValueReplacement
        {
            public string PropertyId { get; }
            public (string fromValue, string toValue)[] Replacements { get; }
            private ValueReplacement(string propertyId, (string, string)[] replacements)
            {
                PropertyId = propertyId;
                Replacements = replacements;
            }

            public static ValueReplacement Create(string propertyId, params (string, string)[] replacements)
            {
                return new ValueReplacement(propertyId, replacements);
            }
        }

        /// <summary>
        /// Minimal shape for deserializing the text-file Fields JSON. Only FieldList is read, and
        /// members missing from the JSON keep their empty defaults. With default System.Text.Json
        /// options, member names match case-sensitively.
        /// </summary>
        class TextFileReadFields
        {
            public List<FieldInfo> FieldList { get; set; } = new List<FieldInfo>();
        }

        /// <summary>
        /// One input field, holding only its name and a nested type object.
        /// </summary>
        class FieldInfo
        {
            public string Name { get; set; } = "";
            public TypeInfo Type { get; set; } = new TypeInfo();
        }

        /// <summary>
        /// Holds just the type name that selects the compiled type in ConvertTextFileRead.
        /// </summary>
        class TypeInfo
        {
            public string Name { get; set; } = "";
        }
    }
}
