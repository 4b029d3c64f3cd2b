using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    /// <summary>
    /// A helper class for parsing expressions in Beltaro workflows
    /// </summary>
    public static class ExpressionParser
    {
        public const string expressionPrefix = "=";
        public const string expressionSuffix = "";

        public const string settingsResourcesId = "$.Settings";
        public const string inputResourcesId = "$.Parameters";
        public const string outputResourcesId = "$.Result";

        /// <summary>
        /// Captures a dotted identifier path, optionally after "$.", that is not preceded by a dot
        /// or "$" and not followed by "(" or a dot, except when a method call follows on the path.
        /// </summary>
        public const string variableMatchRegex = @"(?i)(?<!\.|\$)(\$\.)?\b(?<variablePath>[A-Z_](\.?\w)*)\b((?!\s*\(|\.|\$)|(?=(\.\w+\()))";
        public const string variableReplaceRegex = @"(?i)(?<!\.)\b(?<variablePath>{0})(?!\s*\(|\$)";
        public const string systemVariableReplaceRegex = @"(?i)(?<!\.)\B(?<variablePath>{0})(?!\s*\(|\$)";
        /// <summary>
        /// Same path shape as the variable pattern, but it only matches when "(" follows directly,
        /// so it finds function names.
        /// </summary>
        public const string functionMatchRegex = @"(?i)(?<!\.|\$)(\$\.)?\b(?<variablePath>[A-Z_](\.?\w)*)\(";
        public const string functionReplaceRegex = @"(?i)(?<!\.|\$)(\$\.)?\b(?<variablePath>{0})\(";
        /// <summary>
        /// Matches a double-quoted literal with C-style escapes; a quote right after a backslash or
        /// a single quote does not start one.
        /// </summary>
        public const string stringRegex = @"(?<![\\'])""(\\(['\""\\abfnrtv]|0[0-7]{0,2}|x[a-fA-F0-9]{1,4})|[^\\\""\f\n\r])*?""";
        /// <summary>
        /// Matches a single-quoted character literal holding one character or one escape sequence.
        /// </summary>
        public const string characterRegex = @"(?<![\\""])'(\\(['\""\\abfnrtv]|0[0-7]{0,2}|x[a-fA-F0-9]{1,4})|[^\\'\f\n\r])'";

        public const string ExpressionHeader = "BeltaroExpression";

        private static readonly Regex varRegex = new Regex(variableMatchRegex, RegexOptions.Compiled);
        private static readonly Regex funcRegex = new Regex(functionMatchRegex, RegexOptions.Compiled);
        private static readonly Regex strRegex = new Regex(stringRegex, RegexOptions.Compiled);
        private static readonly Regex charRegex = new Regex(characterRegex, RegexOptions.Compiled);

        /// <summary>
        /// Returns the reference value contained in the specified expression, when the expression only contains a single reference
        /// </summary>
        /// <param name="val">The object to extract the reference from</param>
        public static string RefValue(this string val)
        {
            // Returns null for anything that is not an expression, including null or whitespace
            // input.
            if (!val.IsExpression())
                return null;

            // Remove the expression prefix and suffix
            var expression = val.Substring(expressionPrefix.Length, val.Length - expressionPrefix.Length - expressionSuffix.Length).Trim();

            // Extract the variables from the expression
            var variableMatches = Regex.Match(expression, variableMatchRegex);

            // Returns the trimmed expression only when one variable match covers all of it, e.g.
            // "=$.Settings.Url" gives "$.Settings.Url", while "=a + b" gives null.
            return variableMatches.Success && variableMatches.Index == 0 && variableMatches.Length == expression.Length ? expression : null;
        }

        /// <summary>
        /// Gets whether the specified expression has the potential to be a reference to a Setting variable
        /// </summary>
        /// <param name="val">The object to test</param>
        public static bool IsPossibleSettingVariable(this string val)
        {
            var refValue = RefValue(val);

            // The trailing dot excludes "$.Settings" on its own; there must be a setting name
            // after it.
            return refValue != null && refValue.StartsWith($"{settingsResourcesId}.");
        }

        /// <summary>
        /// Gets the expression type when this expression is a reference to a single variable.
        /// </summary>
        /// <param name="expression">The object to test</param>
        public static ITypeReference GetExpressionType(this string expression, ScopedData scopedData)
        {
            // Check whether the expression is valid
            if (!expression.IsExpression())
                return null;

            // Extract the strings from the expression
            if (strRegex.Matches(expression).OfType<Capture>().ToList() is List<Capture> strings && strings.Any())
            {
                // Any string literal makes the type unknown, even when a single variable also
                // appears.
                return null;
            }

            // Try to find a single variable in the expression
            var variableMatches = varRegex.Matches(expression);
            // The pattern runs on the whole value, prefix included; zero or several matches give
            // no type.
            if (variableMatches.Count != 1 || expression.RefValue() == null)
            {
                return null;
            }

            // If this variable is part of input, return the type of the referenced item
            if (ResolveFromInput(scopedData, variableMatches[0].Value).ToList() is List<IReference> references && references.Count > 0)
            {
                // The last reference is the deepest resolved part of the path, e.g. for "a.b.c" it
                // is the property c, or an earlier part when later names do not resolve.
                return references.Last().Type;
            }


            return null;
        }

        /// <summary>
        /// Gets whether the specified expression is a valid reference to a setting variable
        /// </summary>
        /// <param name="val">The object to test</param>
        /// <param name="settings">A collection of setting</param>
        internal static bool IsValidSettingVariable(this string val, Settings settings)
        {
            return IsValidSettingVariable(val, settings, out var s);
        }

        /// <summary>
        /// Try to get the setting reference that is contained in the value
        /// </summary>
        /// <param name="val">The value to inspect</param>
        /// <param name="settings">All settings</param>
        /// <param name="setting">The found setting if the function returns true</param>
        private static bool IsValidSettingVariable(string val, Settings settings, out Setting setting)
        {
            setting = null;

            if (!val.IsPossibleSettingVariable())
                return false;

            if (settings == null)
                return false;

            // Drops "$.Settings." (its length plus the dot), so "$.Settings.Url" gives "Url".
            // Nested paths keep their dots and must equal a setting name exactly.
            var variablePath = val.RefValue().Substring(settingsResourcesId.Length + 1);

            // Get the setting with this name
            var s = settings.FirstOrDefault(x => x.Name == variablePath);
            if (s != null)
            {
                setting = s;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to get the value the specified setting variable refers to
        /// </summary>
        /// <param name="val">The object to test</param>
        internal static bool TryGetSettingVariableValue(this string val, Settings settings, out object value)
        {
            value = null;

            if (!IsValidSettingVariable(val, settings, out var setting))
                return false;

            try
            {
                // Any exception thrown while resolving the default value is swallowed and reported
                // as false, with value left null.
                value = setting.GetResolvedDefaultValue();
                return true;
            }
            catch { }

            return false;
        }

        private static IEnumerable<IReference> ResolveFromInput(ScopedData scopedData, string qualifiedName)
        {
            var names = qualifiedName.Split('.');
            IReference reference = scopedData.References.FirstOrDefault(r => r.Name == names[0]);
            // When the first segment is not a reference, the first two segments joined are tried,
            // so names such as "$.Parameters" can match a reference whose name contains a dot.
            if (reference == null && names.Length > 1)
            {
                var exePathName = names[0] + "." + names[1];
                reference = scopedData.References.FirstOrDefault(r => r.Name == exePathName);
            }
            if (reference == null)
                yield break;

            yield return reference;

            // A path that is just the reference name yields only that reference.
            if (reference.Name.Length == qualifiedName.Length)
                yield break;

            // Remaining segments are walked as properties; resolution stops at the first one not
            // found, keeping the references yielded so far.
            foreach (var name in qualifiedName.Substring(reference.Name.Length + 1).Split('.'))
            {
                reference = reference.GetProperties().FirstOrDefault(x => x.PropertyName == name);
                if (reference == null)
                    yield break;

                yield return reference;
            }
        }
        
    }
}
