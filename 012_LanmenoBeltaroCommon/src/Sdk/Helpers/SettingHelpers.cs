namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text.RegularExpressions;

    /// <summary>
    /// Setting helpers.
    /// </summary>
    public static class SettingHelpers
    {
        /// <summary>
        /// Matches the innermost braces only; e.g. "{a{b}}" yields the reference "{b}".
        /// </summary>
        private const string referenceRegexStr = @"\{([^{}]*?)\}";
        private static readonly Regex referenceRegex;

        static SettingHelpers()
        {
            referenceRegex = new Regex(referenceRegexStr, RegexOptions.Compiled);
        }

        /// <summary>
        /// Finds setting references of the form {setting name} in a setting value.
        /// </summary>
        /// <param name="settingValue">The value of the setting be checked for references</param>
        /// <returns>A list of <see cref="Reference"/> objects</returns>
        public static IEnumerable<Reference> FindReferences(string settingValue)
        {
            // Group 0 is the whole match with braces; group 1 is the name, trimmed, so "{ x }" has
            // name "x". A null value throws.
            return GetReferenceMatches(settingValue).Select(m => new Reference(m.Groups[0].Value, m.Groups[1].Value.Trim()));
        }

        private static IEnumerable<Match> GetReferenceMatches(string settingValue)
        {
            foreach (Match match in referenceRegex.Matches(settingValue))
            {
                yield return match;
            }
        }

        /// <summary>
        /// Represents a setting value reference.
        /// </summary>
        public class Reference
        {
            /// <summary>
            /// Initialises a new instance of <see cref="Reference"/>.
            /// </summary>
            /// <param name="text">The matched Regex text</param>
            /// <param name="settingName">The name of the referenced setting</param>
            internal Reference(string text, string settingName)
            {
                Text = text;
                SettingName = settingName;
            }

            /// <summary>
            /// The matched Regex text, i.e. {setting name}.
            /// </summary>
            public string Text { get; private set; }

            /// <summary>
            /// The name of the referenced setting.
            /// </summary>
            public string SettingName { get; private set; }
        }
    }
}
