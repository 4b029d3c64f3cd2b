/*
 * Reads typed application settings, keying each lookup by the calling member's name unless a key
 * is passed.
 */
using System;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace Lanmeno.Beltaro.Packages.API.Helpers
{
    internal static class ConfigurationHelpers
    {
        public static T GetConfigValue<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // A property FeedTimeout calling GetConfigValue(30) reads the FeedTimeout setting. An
            // absent key returns 30, but a present empty string is still converted and, for int,
            // throws.
            var value = ConfigurationManager.AppSettings.Get(key);

            return value == null ? defaultValue : ConvertToType<T>(key, value);
        }

        private static T ConvertToType<T>(string key, string value)
        {
            try
            {
                return (T)System.Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                // The new exception replaces the conversion error and names the key, the value and
                // the target type.
                throw new Exception($"Cannot convert value [{value}] for key [{key}] to type [{typeof(T).Name}].");
            }
        }
    }
}
