using System;
using Microsoft.Extensions.Configuration;
using System.Runtime.CompilerServices;

namespace Lanmeno.Beltaro.Installation.Helpers
{
    /// <summary>
    /// A helper class for retrieving values from configuration.
    /// </summary>
    public static class ConfigurationHelpers
    {
        /// <summary>
        /// Stays null until Initialize is called, and until then every lookup returns its default.
        /// </summary>
        private static IConfigurationRoot configuration;

        /// <summary>
        /// Initializes this class for use.
        /// </summary>
        /// <param name="configurationRoot">Configuration to use</param>
        public static void Initialize(IConfigurationRoot configurationRoot)
        {
            configuration = configurationRoot ?? throw new ArgumentNullException(nameof(configurationRoot));
        }

        /// <summary>
        /// Retireves the configuration value, <paramref name="defaultValue"/> if not found.
        /// </summary>
        /// <typeparam name="T">Expected return type</typeparam>
        /// <param name="defaultValue">Value to use if not found in configuration</param>
        /// <param name="key">Configuration key to retrieve</param>
        /// <returns>Configuration value</returns>
        public static T GetConfigValue<T>(T defaultValue, [CallerMemberName] string? key = null)
        {
            // Lookups before Initialize quietly return the default instead of failing.
            if (configuration == null)
                return defaultValue;

            // A key found in configuration with an empty string is not null, so it is converted
            // rather than defaulted.
            var value = configuration[key ?? throw new ArgumentNullException(nameof(key))];
            if (value == null)
                return defaultValue;

            return ConvertToType<T>(key, value);
        }

        private static T ConvertToType<T>(string key, string value)
        {
            try
            {
                // Conversion uses the current culture, for example "1,5" to double depends on the
                // locale.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                // The inner exception is not attached; only the key, value and type name are kept.
                throw new Exception($"Cannot convert value [{value}] for key [{key}] to type [{typeof(T).Name}].");
            }
        }
    }
}
