/*
 * Turns complex-type values into strings, preferring a TypeConverter that can produce a string and
 * otherwise serializing to JSON with System.Text.Json. Callers should check IsComplexTypeValue
 * first, because the conversion throws for null and for non-complex values.
 */
using System;
using System.Text.Json;
using Lanmeno.Json;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.SDK.Extensions;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    public static class ConversionHelpers
    {
        public static bool IsComplexTypeValue(object value)
        {
            return value == null ? false : value.GetType().IsComplexType();
        }

        public static string ConvertComplexTypeValueToString(object value, bool indented = false)
        {
            if (!IsComplexTypeValue(value))
            {
                throw new Exception($"[{value?.GetType().FullName ?? "<NULL>"}] is not a complex type.");
            }

            if (value.GetType().HasTypeConverter(out var converter) && converter.CanConvertTo(typeof(string)))
            {
                return converter.ConvertToString(value);
            }

            // Options are built fresh on each call. Null-valued properties are left out of the
            // JSON, and indentation follows the argument.
            return JsonSerializer.Serialize(value, GetOptions(indented));
        }

        private static JsonSerializerOptions GetOptions(bool indented)
        {
            return new JsonSerializerOptions
            {
                WriteIndented = indented,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            }.WithStringEnumConverter();
        }
    }
}
