/*
 * Renders a runtime value as a C# literal of the given type for generated code. Empty strings
 * count as null, null becomes the type's default, and other values are converted with
 * Convert.ChangeType before type-specific formatting.
 */
using System;
using System.Globalization;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using CsharpUtilities = Lanmeno.Beltaro.Plugin.Common.CodeGeneration.CSharpUtilities;

namespace Lanmeno.Beltaro.Runtime.Compiler.Extensions
{
    static class TypeExtensions
    {
        public static string CreateCodeValue(this Type type, object val)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            
            // Only empty strings become null; a whitespace string is kept as it is.
            var paramVal = val is string && string.IsNullOrEmpty((string)val) ? null : val;

            paramVal = (paramVal == null) ? Lanmeno.Beltaro.Common.SDK.Extensions.TypeExtensions.GetDefaultValue(type) : Convert.ChangeType(paramVal, type);

            if (type == typeof(bool))
                return CsharpUtilities.BoolAsString((bool)paramVal);
            // Ticks rebuild the exact instant, e.g. "new DateTime(630822816000000000)".
            if (type == typeof(DateTime))
                return string.Format("new DateTime({0})", ((DateTime)paramVal).Ticks);
            // Invariant culture keeps '.' as the separator, so 1.5 becomes "1.5m" on any machine
            // culture.
            if (type == typeof(decimal))
                return string.Format(CultureInfo.InvariantCulture, "{0}m", paramVal);
            if (type == typeof(double))
                return string.Format(CultureInfo.InvariantCulture, "{0}d", paramVal);
            if (type == typeof(Enum))
                return CsharpUtilities.EnumAsString(paramVal);
            if (type == typeof(string))
                return CsharpUtilities.ToVerbatimString((string)paramVal);

            // Other types fall back to ToString, and a null default, as for reference types,
            // becomes "null".
            return paramVal?.ToString() ?? "null";
        }
    }
}
