namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    using Newtonsoft.Json;
    using global::System;
    using Lanmeno.Beltaro.Common.SDK.Extensions;

    /// <summary>
    /// Conversion helpers.
    /// </summary>
    public static class ConversionHelpers
    {
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        static ConversionHelpers()
        {
            // Enums are written by name rather than number, and null members are left out.
            serializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
        }

        /// <summary>
        /// Returns true if the value is a complex type.
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>True if the value is a complex type</returns>
        public static bool IsComplexTypeValue(object value)
        {
            if (value is null)
                return false;
            return value.GetType().IsComplexType();
        }

        /// <summary>
        /// Converts a complex type value to its string representation.
        /// </summary>
        /// <param name="value">The complex type value to convert</param>
        /// <param name="indented">True to indent the output</param>
        /// <returns>The string representation</returns>
        /// <exception cref="Exception">Thrown if the value is not a complex type</exception>
        public static string ConvertComplexTypeValueToString(object value, bool indented = false)
        {
            if (!IsComplexTypeValue(value))
                throw new Exception("[" + (value?.GetType()?.FullName ?? "<NULL>") + "] is not a complex type.");

            // A type converter that can produce a string takes priority; JSON is the fallback, and
            // then the indented flag has no effect.
            if (!value.GetType().HasTypeConverter(out global::System.ComponentModel.TypeConverter converter) || !converter.CanConvertTo(typeof(string)))
                return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None, serializerSettings);

            return converter.ConvertToString(value);
        }
    }
}
