/*
 * Builds Parameter models from descriptors and turns a text value into an object for a given
 * parameter. Complex or collection parameters are parsed as JSON into nested immutable
 * dictionaries and lists. Inside them, strings stay strings, numbers become decimal, true and
 * false become bool, and null stays null. All other parameters are converted through
 * parameterType.ConvertValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.SolutionHost.Api.Model;

namespace Lanmeno.Beltaro.SolutionHost.Api.Helpers
{
    internal static class ParameterHelper
    {
        /// <summary>
        /// A null value returns null before the parameter's flags or parameterType are looked at.
        /// </summary>
        internal static object ConvertToActualType(this Parameter parameter, string value, Type parameterType)
        {
            if (value == null) { return null; }
            // For example, the value [1, "a"] becomes an immutable list holding 1m and "a".
            if (parameter.IsComplex || parameter.IsCollection) { return DeserializeJson(value); }
            return parameterType.ConvertValue(parameter.Name, value);
        }

        internal static Parameter[] Create(ParameterDescriptor[] parameters)
        {
            // Unlike the other helpers, this keeps the descriptors' order and does not sort by
            // name.
            return parameters
                .Select(parameter => new Parameter
                {
                    Name = parameter.Name,
                    TypeName = parameter.TypeName,
                    IsComplex = parameter.IsComplex,
                    IsCollection = parameter.IsCollection
                })
                .ToArray();
        }

        private static dynamic DeserializeJson(string value)
        {
            // The dynamic result of deserializing is a JsonElement, which is turned into plain
            // immutable .NET values; the JSON literal null deserializes to null and stays null.
            return (object)JsonSerializer.Deserialize<dynamic>(value) is JsonElement jsonElement ? ConvertJsonElement(jsonElement) : null;
        }

        /// <summary>
        /// Recurses through objects and arrays. Every JSON number goes through GetDecimal, so a
        /// number that a decimal cannot represent throws.
        /// </summary>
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
                _ => throw new Exception("Unhandled JSON value type: " + jsonElement.ValueKind),
            };
        }

        private static IDictionary<string, object> ConvertJsonObject(JsonElement jsonObject)
        {
            return jsonObject.EnumerateObject().ToImmutableDictionary(jsonProperty => jsonProperty.Name, jsonProperty => ConvertJsonElement(jsonProperty.Value));
        }

        private static IList<object> ConvertJsonArray(JsonElement jsonArray)
        {
            return jsonArray.EnumerateArray().Select(jsonElement => ConvertJsonElement(jsonElement)).ToImmutableList();
        }
    }
}
