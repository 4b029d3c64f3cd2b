namespace Lanmeno.Beltaro.Runtime.SDK
{
    using Lanmeno.Beltaro.Common.SDK.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    // Represents the setting values of a service at runtime (after input arguments have been passed in).
    public class ResolvedSettingValues
    {
        private readonly IDictionary<string, object> resolvedValues;

        /// <summary>
        /// Only keys present in defaultValues are kept; supplied values override defaults, and
        /// references are then resolved against the merged map.
        /// </summary>
        public ResolvedSettingValues(SettingValues values, IDictionary<string, object> defaultValues)
        {
            var mergedValues = defaultValues.Keys.ToDictionary(k => k, k => values.ContainsSettingName(k) ? values[k] : defaultValues[k]);
            resolvedValues = defaultValues.Keys.ToDictionary(k => k, k => GetResolvedValue(mergedValues[k], mergedValues, new HashSet<string> { k }));
        }

        public T GetValue<T>(string key)
        {
            // Convert.ChangeType requires IConvertible values, so types such as complex objects
            // will throw.
            return (T)Convert.ChangeType(resolvedValues[key], typeof(T));
        }

        private static object GetResolvedValue(object value, IDictionary<string, object> settingMap)
        {
            return GetResolvedValue(value, settingMap, new HashSet<string>());
        }

        private static object GetResolvedValue(object value, IDictionary<string, object> settingMap, ISet<string> resolving)
        {
            // Null and non-string values are returned as they are.
            if (value == null || value.GetType() != typeof(string)) return value;
            string result = (string)value;
            foreach (var reference in SettingHelpers.FindReferences(result))
            {
                if (settingMap.ContainsKey(reference.SettingName) && resolving.Add(reference.SettingName))
                {
                    var refValue = settingMap[reference.SettingName];
                    // References are resolved recursively; a reference back to a setting already
                    // being resolved is left as literal text. Reference names missing from the map
                    // are left as literal text.
                    result = result.Replace(reference.Text, GetResolvedValue(refValue, settingMap, resolving)?.ToString());
                    resolving.Remove(reference.SettingName);
                }
            }
            return result;
        }
    }
}
