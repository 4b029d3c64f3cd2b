/*
 * Checks whether text parses as a JSON object or array and can hand back its root element; a
 * schema is judged only by that plus containing "$schema".
 */
using System;
using System.Text.Json;

namespace Lanmeno.Beltaro.Common.Sdk.Helpers
{
    public static class JsonHelpers
    {
        public static bool IsValidJson(string value)
        {
            return IsValidJson(value, out _);
        }

        public static bool IsValidJson(string value, out JsonElement root)
        {
            root = default;

            // Null becomes empty, and trimming lets surrounding whitespace pass the bracket test.
            value = (value ?? string.Empty).Trim();
            bool returnValue;

            // Only text wrapped in braces or brackets is parsed; bare values such as 42 or true
            // return false.
            if ((value.StartsWith("{") && value.EndsWith("}")) || (value.StartsWith("[") && value.EndsWith("]")))
            {
                try
                {
                    using (var document = JsonDocument.Parse(value))
                    {
                        // Clone lets the element outlive the document, which is disposed when the
                        // using block ends.
                        root = document.RootElement.Clone();
                        return true;
                    }
                }
                catch
                {
                    returnValue = false;
                }
            }
            else
            {
                return false;
            }


            return returnValue;
        }

        public static bool IsValidJsonSchema(string value)
        {
            // No way of checking if it's a valid schema at the moment - just 
            // check if it looks like one!
            return IsValidJson(value) && value.Contains("$schema");
        }
    }
}
