namespace Lanmeno.Beltaro.Domain.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Converts the specified string to a Expression, by adding the header and appropriate symbols
        /// </summary>
        /// <param name="val">The string to convert to an expression</param>
        public static string ToExpression(this string val)
        {
            // Only the prefix is added; the suffix is empty, so "x" becomes "=x".
            return $"{Helpers.ExpressionParser.expressionPrefix}{val}";
        }

        /// <summary>
        /// Removes the value from any potential surrounding expression symbols and header
        /// </summary>
        /// <param name="val">The string to remove the expression symbols from</param>
        public static string RemoveExpression(this string val)
        {
            // Remove the prefix if one exists
            if (!val.IsExpression())
                return val;

            int start = Helpers.ExpressionParser.expressionPrefix.Length;
            // The suffix is empty, so this strips only the leading "=", e.g. "=a+b" gives "a+b".
            int length = val.Length - start - Helpers.ExpressionParser.expressionSuffix.Length;

            return val.Substring(start, length);
        }
        /// <summary>
        /// Indicates whether a string is an expression
        /// </summary>
        /// <param name="val">The object to test</param>
        public static bool IsExpression(this string val)
        {
            // Null, empty and whitespace-only values are never expressions.
            if (string.IsNullOrWhiteSpace(val))
                return false;

            // Any value starting with "=" counts, since every string ends with the empty suffix.
            return val.StartsWith(Helpers.ExpressionParser.expressionPrefix) && val.EndsWith(Helpers.ExpressionParser.expressionSuffix);
        }

        /// <summary>
        /// Indicates whether a string is a JSON with an embedded expression
        /// </summary>
        /// <param name="val">The object to test</param>
        public static bool IsJsonWithExpression(this string val)
        {
            return JSONExpression.IsJSONWithExpression(val);
        }

        /// <summary>
        /// Indicates whether a string is a XML with an embedded expression
        /// </summary>
        /// <param name="val">The object to test</param>
        public static bool IsXmlWithExpression(this string val)
        {
            return XMLExpression.IsXMLWithExpression(val);
        }
    }
}
