namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// JSON helpers.
    /// </summary>
    public static class JsonHelpers
    {
        #region Methods

        /// <summary>
        /// Determines if the given string is well formed JSON.
        /// </summary>
        /// <param name="value">The JSON content</param>
        /// <returns>True if well formed, otherwise false</returns>
        public static bool IsValidJson(string value)
        {
            JToken ignored;
            return IsValidJson(value, out ignored);
        }

        /// <summary>
        /// Determines if the given string is well formed JSON.
        /// </summary>
        /// <param name="value">The JSON content</param>
        /// <param name="root">The returned JSON object if well formed, otherwise null</param>
        /// <returns>True if well formed, otherwise false</returns>
        public static bool IsValidJson(string value, out JToken root)
        {
            root = null;

            value = (value ?? string.Empty).Trim();
            // Only objects and arrays count; bare JSON values such as a number or a quoted string
            // return false.
            if ((value.StartsWith("{") && value.EndsWith("}")) || (value.StartsWith("[") && value.EndsWith("]")))
            {
                try
                {
                    root = JToken.Parse(value);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the given string is a valid JSON schema document.
        /// </summary>
        /// <param name="value">The JSON Schema content</param>
        /// <returns>True if the content is a valid JSON Schema, otherwise false</returns>
        public static bool IsValidJsonSchema(string value)
        {
            // The text "$schema" may appear anywhere, even inside a string value; the schema
            // itself is not checked.
            return IsValidJson(value) && value.Contains(@"$schema");
        }

        #endregion
    }
}
