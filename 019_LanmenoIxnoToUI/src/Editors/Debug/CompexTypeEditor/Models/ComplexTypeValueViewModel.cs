/*
 * Turns a debug property's string value into a JSON "name":value fragment. Non-compiled or complex
 * types have their text inserted as raw JSON. Simple compiled types are parsed into bool, long,
 * double, decimal or DateTime where possible, and otherwise serialized as a JSON string.
 */
using System;
using System.Globalization;
using System.Text.Json;

using Lanmeno.Json;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;


namespace Lanmeno.IxnoTo.UI.Editors.Debug.CompexTypeEditor.Models;

public class ComplexTypeValueViewModel : DebugValueViewModel
{
    private static readonly JsonSerializerOptions options = new JsonSerializerOptions().WithRelaxedEncoding();



    public ComplexTypeValueViewModel(ITypeProperty property, string value)
        : base(property, value) { }

    public override string Name => DataType.Name;

    internal override string ToJson()
    {
        if (Value is null)
            return null;
        string valueJson;

        if (!DataType.TypeReference.IsCompiled || DataType.TypeReference.IsComplexCompiledType())
        {
            // Blank text falls back to an empty list or object, so the fragment stays valid JSON;
            // any other text goes in unchanged.
            valueJson = string.IsNullOrWhiteSpace(Value) ? DataType.TypeReference.IsList ? "[]" : "{}" : Value;
        }
        else
        {
            Type type = DataType.TypeReference.GetUnderlyingType();
            // If it's a nullable type, get the underlying type of it
            if (type.IsNullableType(out Type t))
                type = t;
            // If no branch below parses, val stays the original string, so "abc" for a bool type
            // serializes as "\"abc\"".
            object val = Value;
            if (type == typeof(bool) && bool.TryParse(Value, out bool boolVal))
                val = boolVal;
            else if (type == typeof(Int64) && Int64.TryParse(Value, out Int64 longVal))
                val = longVal;
            else if (type == typeof(double) && (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double doubleVal) || double.TryParse(Value, out doubleVal)))
                val = doubleVal;
            else if (type == typeof(decimal) && (decimal.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal decimalVal) || decimal.TryParse(Value, out decimalVal)))
                val = decimalVal;
            else if (type == typeof(DateTime) && DateTime.TryParse(Value, out DateTime datetimeVal))
                val = datetimeVal;

            valueJson = JsonSerializer.Serialize<object>(val, options);
        }
        // The fragment has no surrounding braces, e.g. "Count":5.
        return $"\"{Name}\":{valueJson}";
    }
}
