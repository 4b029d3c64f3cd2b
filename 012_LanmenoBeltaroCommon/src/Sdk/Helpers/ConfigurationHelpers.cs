/*
 * Reads typed values from the application's appSettings. When the key is absent it returns the
 * default the caller supplied, and when a present value cannot be converted it logs an error and
 * throws.
 */
namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    using global::System;
    using global::System.Configuration;
    using global::System.Runtime.CompilerServices;

    /// <summary>
    /// Configuration values helpers.
    /// </summary>
    public static class ConfigurationHelpers
    {
        /// <summary>
        /// Gets a configuration value from app settings.
        /// </summary>
        public static T GetConfigValue<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            // CallerMemberName fills the key with the calling member's name, so a property named
            // Timeout reads the Timeout setting; the key is null only when null is passed
            // explicitly.
            if (key == null)
                throw new ArgumentNullException("key");
            string value = ConfigurationManager.AppSettings.Get(key);
            // Only an absent key returns the default; a present but empty value still goes to
            // conversion.
            if (value == null)
                return defaultValue;
            return ConvertToType<T>(key, value);
        }

        /// <summary>
        /// Converts the string value to the specified type.
        /// </summary>
        private static T ConvertToType<T>(string key, string value)
        {
            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                string str = $"Cannot convert value [{value}] for key [{key}] to type [{typeof(T).Name}].";
                Sdk.Logging.LogManager.Instance.GetCurrentClassLogger().Log(Sdk.Logging.LogLevel.Error, str);
                throw new Exception(str);
            }
        }
    }
}
