using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Json.Serialization;

namespace Lanmeno.Json
{
    /// <summary>
    /// Extension methods for the <see cref="JsonSerializerOptions"/>.
    /// </summary>
    public static class JsonSerializerOptionsExtensions
    {
        /// <summary>
        /// Adds the <see cref="JsonISerializableConverter"/> to the converters in the options.
        /// </summary>
        /// <param name="options">The options to amend.</param>
        public static JsonSerializerOptions WithISerializableConverter(this JsonSerializerOptions options)
        {
            return AddConverter(options, () => new JsonISerializableConverter());
        }

        /// <summary>
        /// Adds the <see cref="JsonStringEnumConverter"/> to the converters in the options.
        /// </summary>
        /// <param name="options">The options to amend.</param>
        public static JsonSerializerOptions WithStringEnumConverter(this JsonSerializerOptions options)
        {
            return AddConverter(options, () => new JsonStringEnumConverter());
        }

        /// <summary>
        /// Adds the <see cref="JsonTypeConverterConverter"/> to the converters in the options.
        /// </summary>
        /// <param name="options">The options to amend.</param>
        public static JsonSerializerOptions WithTypeConverterConverter(this JsonSerializerOptions options)
        {
            return AddConverter(options, () => new JsonTypeConverterConverter());
        }

        /// <summary>
        /// Makes a copy of the existing options with the encoder set to <see cref="JavaScriptEncoder.UnsafeRelaxedJsonEscaping"/>.
        /// </summary>
        /// <param name="options">The options to convert.</param>
        public static JsonSerializerOptions WithRelaxedEncoding(this JsonSerializerOptions options)
        {
            // Always copies, even when the encoder is already relaxed, so the caller's options are
            // never changed.
            return new JsonSerializerOptions(options) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        }

        /// <summary>
        /// Returns the same instance when a converter of type T is already present, so repeated
        /// calls never add duplicates.
        /// </summary>
        private static JsonSerializerOptions AddConverter<T>(JsonSerializerOptions options, Func<T> createNew) where T : JsonConverter
        {
            if (options.Converters.OfType<T>().Any())
                return options;
            // Copies rather than mutating, because options that have been used for serialization
            // become read-only and Add would throw.
            options = new JsonSerializerOptions(options);
            options.Converters.Add(createNew());
            return options;
        }
    }
}
