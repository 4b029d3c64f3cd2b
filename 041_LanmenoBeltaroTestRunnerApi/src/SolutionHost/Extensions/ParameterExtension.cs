/*
 * Converts parameter text into runtime values and builds Parameter models from descriptors.
 * Complex or collection parameters are parsed as JSON and turned recursively into immutable
 * dictionaries, immutable lists, strings, decimals, booleans and nulls; other values go to the
 * type's ConvertValue extension.
 */
using System;
using System.Text.Json;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Extensions;

internal static class ParameterExtension
{
    internal static object ConvertToActualType(this Model.Parameter parameter, string value, Type parameterType)
    {
        if (value is null)
        {
            return null;
        }

        // The parameter's flags, not parameterType, choose the JSON path, so a complex or
        // collection parameter never reaches ConvertValue.
        if (parameter.IsComplex || parameter.IsCollection)
        {
            return DeserializeJson(value);
        }

        return parameterType.ConvertValue(parameter.Name, value, true);
    }

    /// <summary>
    /// Keeps descriptor order; unlike the process, service and event lists, parameters are not
    /// sorted.
    /// </summary>
    internal static Model.Parameter[] Create(ParameterDescriptor[] parameters) => parameters.Select
    (
        (parameter) => new Model.Parameter
        {
            Name = parameter.Name,
            TypeName = parameter.TypeName,
            IsComplex = parameter.IsComplex,
            IsCollection = parameter.IsCollection
        }
    ).ToArray();

    private static object DeserializeJson(string value)
    {
        // Deserializing to dynamic yields a JsonElement for a JSON value, which is then unwrapped;
        // the JSON literal null gives null.
        return (object)JsonSerializer.Deserialize<dynamic>(value) is JsonElement jsonElement ? ConvertJsonElement(jsonElement) : null;
    }

    private static object ConvertJsonElement(JsonElement jsonElement)
    {
        return jsonElement.ValueKind switch
        {
            JsonValueKind.Object => ConvertJsonObject(jsonElement),
            JsonValueKind.Array => ConvertJsonArray(jsonElement),
            JsonValueKind.String => jsonElement.GetString(),
            JsonValueKind.Number => jsonElement.GetDecimal(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            JsonValueKind.Undefined => null,
            _ => throw new Exception($"Unhandled JSON value type: {jsonElement.ValueKind}")
        };
    }

    private static IDictionary<string, object> ConvertJsonObject(JsonElement jsonObject)
    {
        // A property name repeated with a different value makes ToImmutableDictionary throw.
        return jsonObject.EnumerateObject().ToImmutableDictionary
        (
            (jsonProperty) => jsonProperty.Name,
            (jsonProperty) => ConvertJsonElement(jsonProperty.Value)
        );
    }

    private static IList<object> ConvertJsonArray(JsonElement jsonArray)
    {
        return jsonArray.EnumerateArray().Select(ConvertJsonElement).ToImmutableList();
    }
}
