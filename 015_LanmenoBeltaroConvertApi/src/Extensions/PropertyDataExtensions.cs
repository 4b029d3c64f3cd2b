/*
 * Turns legacy Beltaro 5 property data into the converter's Data.PropertyData. The public
 * overloads take the in-scope data and type register from a domain function or service and pass
 * them to one private Convert. That Convert converts the type reference first, then hands the raw
 * value to ConvertValue. ConvertValue deserializes the stored JsonElement into the CLR type named
 * by ValueType and can pull a nested value out of JSON text through TryGetProperty. It wraps
 * expression strings as C# or JSON expressions after applying the replacement map.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using Lanmeno.Beltaro.Convert.Api.Converters;
using Lanmeno.Beltaro.Convert.Api.Helpers;
using Lanmeno.Json;
using Lanmeno.Beltaro.Convert.Api.Data;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using BeltaroIComponentProperties = Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using BeltaroITypeReference = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference;
using BeltaroValueUseOption = Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties.ValueUseOption;

namespace Lanmeno.Beltaro.Convert.Api.Extensions;

/// <summary>
/// Provides extension methods on the PropertyData class.
/// </summary>
public static class PropertyDataExtensions
{
    /// <summary>
    /// Converts a BeltaroRev5 property data instance into an .NETCore2 instance.
    /// </summary>
    /// <param name="propertyData">The BeltaroRev5 property data to convert.</param>
    /// <param name="domainFunction">The BeltaroDomain function in which this property is used.</param>
    /// <param name="customTypeMap">The map of BeltaroDomain custom types.</param>
    /// <param name="processMap">The map of BeltaroDomain processes.</param>
    /// <param name="expressionReplacementMap">A map of replacements to perform on C# or JSON expressions.</param>
    /// <returns>The .NETCore2 property data.</returns>
    public static Data.PropertyData Convert(
        this Lanmeno.Beltaro.Beltaro5.Data.PropertyData propertyData,
        Function domainFunction,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap,
        IReadOnlyDictionary<string, string> expressionReplacementMap)
        => Convert(propertyData,
            domainFunction.GetDataInScope(), domainFunction.TypeRegister,
            customTypeMap, processMap, expressionReplacementMap);

    /// <summary>
    /// This variant supplies a JSON path remainder that ConvertValue follows into a deserialized
    /// string value. It also flags the property so that an absent list value becomes null instead
    /// of "[]".
    /// </summary>
    public static Data.PropertyData ConvertSetValueSource(
        this Lanmeno.Beltaro.Beltaro5.Data.PropertyData propertyData,
        Function domainFunction,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap,
        IReadOnlyDictionary<string, string> expressionReplacementMap,
        string[] expressionReplacementRemainder)
        => Convert(propertyData,
            domainFunction.GetDataInScope(), domainFunction.TypeRegister,
            customTypeMap, processMap, expressionReplacementMap, expressionReplacementRemainder, true);

    /// <summary>
    /// Services get an empty replacement map and no path remainder, so their expression text is
    /// kept as stored.
    /// </summary>
    public static Data.PropertyData Convert(
        this Lanmeno.Beltaro.Beltaro5.Data.PropertyData propertyData,
        Service domainService,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap)
        => Convert(propertyData,
            domainService.GetDataInScope(), domainService.TypeRegister,
            customTypeMap, processMap, new Dictionary<string, string>());

    private static Data.PropertyData Convert(
        this Lanmeno.Beltaro.Beltaro5.Data.PropertyData propertyData,
        ScopedData scopedData, ITypeReferenceFactory typeReferenceFactory,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap, IReadOnlyDictionary<string, string> expressionReplacementMap,
        string[]? expressionReplacementRemainder = null,
        bool isSetValueSourceProperty = false)
    {
        // This is converted before the value because ConvertValue uses its IsList to choose the
        // default for an absent value. ValueUsage below must be a ValueUseOption name, or
        // Enum.Parse throws.
        var propertyTypeReference = propertyData.TypeReference.Convert(typeReferenceFactory, customTypeMap, processMap);
        return new()
        {
            Id = propertyData.Id,
            TypeReference = propertyTypeReference,
            Value = ConvertValue(propertyData.Value, propertyTypeReference, isSetValueSourceProperty,
                scopedData, typeReferenceFactory, customTypeMap, processMap, expressionReplacementMap, expressionReplacementRemainder),
            ValueUsage = (BeltaroValueUseOption)Enum.Parse(typeof(BeltaroIComponentProperties.ValueUseOption), propertyData.ValueUsage)
        };
    }

    private static object? ConvertValue(Beltaro5.Data.PropertyDataValue value, BeltaroITypeReference propertyTypeReference, bool isSetValueSourceProperty,
        ScopedData scopedData, ITypeReferenceFactory typeReferenceFactory,
        IReadOnlyDictionary<string, CustomType> customTypeMap, IReadOnlyDictionary<string, ProcessBase> processMap,
        IReadOnlyDictionary<string, string> expressionReplacementMap, string[]? expressionReplacementRemainder)
    {
        // A null ValueType means no stored value. List-typed properties then get the JSON text
        // "[]" so they start empty. Set-value-source properties get null, the same as non-list
        // properties.
        if (value.ValueType is null)
            return propertyTypeReference.IsList && !isSetValueSourceProperty ? "[]" : null;

        // The raw value is cast to JsonElement, and this cast throws if it holds anything else.
        // The recorded type name is resolved to the target type through TypeHelpers.GetType.
        object? deserializedValue = GetDeserializedValue((JsonElement)value.Value, TypeHelpers.GetType(value.ValueType), typeReferenceFactory, customTypeMap, processMap);

        // Only string results are probed. For example, the remainder ["a","b"] on the text
        // {"a":{"b":1}} yields "1". Plain text such as "x > 5" does not parse as JSON, so it is
        // kept unchanged.
        if (expressionReplacementRemainder is not null)
        {
            // It's possible that it's not the replaced expression, but something else, like the Expression property of the Condition component
            if (deserializedValue is string expressionString && TryGetProperty(expressionString, expressionReplacementRemainder, out JsonElement? result))
                deserializedValue = result.ToString();
        }

        // The expression flags are checked before IsTypeReference, so an expression flag wins. The
        // value must then be a string, otherwise the cast throws.
        if (value.IsCSharpExpression)
            return CSharpExpression.Create(UpdateUsingExpressionReplacementMap((string)deserializedValue!, expressionReplacementMap), scopedData);
        if (value.IsJsonExpression)
            return new JsonExpression(UpdateUsingExpressionReplacementMap((string)deserializedValue!, expressionReplacementMap), scopedData);

        // A type-reference value that did not deserialize to a Beltaro 5 TypeReference yields
        // null, not the raw object.
        if (value.IsTypeReference)
            return deserializedValue is Beltaro5.Data.TypeReference beltaro5TypeReference ? beltaro5TypeReference.Convert(typeReferenceFactory, customTypeMap, processMap) : null;

        return deserializedValue;
    }

    // Some default property values cannot deserialize directly to the available JSON value Types.
    private static object? GetDeserializedValue(JsonElement value, Type valueType,
        ITypeReferenceFactory typeReferenceFactory, IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        // The first attempt adds WithTypeConverterConverter to string enums and the type-reference
        // converter. If it throws for any reason, the value is deserialized again without that
        // converter, and any exception from the second attempt propagates. New options are built
        // on every call.
        try
        {
            JsonSerializerOptions jsonSerializerOptions = new JsonSerializerOptions().WithTypeConverterConverter().WithStringEnumConverter();
            jsonSerializerOptions.Converters.Add(new JsonITypeReferenceConverter(typeReferenceFactory, customTypeMap, processMap));
            return JsonSerializer.Deserialize(value, valueType, jsonSerializerOptions);
        }
        catch
        {
            JsonSerializerOptions jsonSerializerOptions = new JsonSerializerOptions().WithStringEnumConverter();
            jsonSerializerOptions.Converters.Add(new JsonITypeReferenceConverter(typeReferenceFactory, customTypeMap, processMap));
            return JsonSerializer.Deserialize(value, valueType, jsonSerializerOptions);
        }
    }

    /// <summary>
    /// Replacements run in dictionary enumeration order, each applied to the previous output, so
    /// keys can chain. With {"a":"b","b":"c"}, "a" may end up as "c" depending on the order.
    /// Matching is ordinal and case-sensitive.
    /// </summary>
    private static string UpdateUsingExpressionReplacementMap(string expression, IReadOnlyDictionary<string, string> expressionReplacementMap)
    {
        foreach ((string oldString, string newString) in expressionReplacementMap)
            expression = expression.Replace(oldString, newString);
        return expression;
    }

    // Inefficient but we need a valid JSON string to get from the JsonElement type, and there's no function to take a raw string.
    internal static bool TryGetProperty(string expressionString, string[] path, [NotNullWhen(true)] out JsonElement? result)
    {
        // The text is encoded to UTF-8 because Utf8JsonReader reads bytes. A false return and a
        // JsonException from TryParseValue both end in false with a null result.
        Utf8JsonReader reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(expressionString));
        JsonElement? jsonElement;
        bool parsed;
        try
        {
            parsed = JsonElement.TryParseValue(ref reader, out jsonElement);
        }
        catch (JsonException)
        {
            jsonElement = null;
            parsed = false;
        }
        if (!parsed)
        {
            result = null;
            return false;
        }
        // Each segment must land on an object that has a property with exactly that name, compared
        // case-sensitively. An empty path returns the whole parsed value.
        foreach (string segment in path)
        {
            if (jsonElement!.Value.ValueKind != JsonValueKind.Object
                || !jsonElement.Value.TryGetProperty(segment, out JsonElement property))
            {
                result = null;
                return false;
            }
            jsonElement = property;
        }
        result = jsonElement;
        return true;
    }
}
