using System.Linq;
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Reads expressions that consist of a single reference to a solution setting, such as
    /// "=$.Settings.Url", so their value can be known at design time.
    /// </summary>
    internal static class SettingVariableParser
    {
        /// <summary>
        /// Whether the expression is a reference to one of the given settings.
        /// </summary>
        public static bool IsValidSettingVariable(string expression, Settings settings)
        {
            return TryGetSetting(expression, settings, out _);
        }

        /// <summary>
        /// Gets the resolved value of the setting the expression refers to. Any failure to resolve
        /// the value gives false.
        /// </summary>
        public static bool TryGetSettingVariableValue(string expression, Settings settings, out object value)
        {
            value = null;

            if (!TryGetSetting(expression, settings, out var setting))
                return false;

            try
            {
                value = setting.GetResolvedValue();
                return true;
            }
            catch { }

            return false;
        }

        private static bool TryGetSetting(string expression, Settings settings, out Setting setting)
        {
            setting = null;

            if (settings == null || !expression.IsExpression())
                return false;

            // The whole expression must be the reference, e.g. "$.Settings.Url" names the setting
            // "Url"; anything else around it makes the rest no setting name.
            var settingPrefix = ResourceIds.Settings + ".";
            var reference = expression.ToLiteral().Trim();
            if (!reference.StartsWith(settingPrefix))
                return false;

            var settingName = reference.Substring(settingPrefix.Length);
            setting = settings.FirstOrDefault(s => s.Name == settingName);
            return setting != null;
        }
    }
}
